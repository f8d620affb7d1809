/*
 * Turns one raw A-scan packet from the device into a list of 16-bit samples. The byte-array
 * constructor checks a magic number at offset 0 and that the buffer length is exactly the header
 * plus two bytes per sample. Only when both checks pass does it read the packet number and three
 * CTP header values. Samples are decoded from offset 28 even for an invalid packet, and ToString
 * reports either an invalid marker or the length, CTP and packet number.
 */
namespace AcousticInspectionDataTypes
{
    /// <summary>
    /// Acoustic Inspection Data型のコレクション＝超音波探傷装置(UT:ultrasonic-testing)の機種A1560Versionに対応したAクラススキャンのデータ型
    /// </summary>
    public class A1560V01AcousticInspectionVector:AcousticInspectionVector
    {
        public const uint MagicNumber = 0x31487446;
        public const int MagicNumberOffset = 0;
        public const int CtpOffset = 8;
        public const int PacketTotalCountOffset = 20;
        public const int PacketNumberOffset = 24;
        public const int VectorOffset = 28; //ヘッダーサイズ=28[byte]

        public bool IsValid { get; set; } = true;
        public int[] Ctp { get; set; } = new int[3];//Carriage, Traverse, Pickup の略
        public int PacketNo;

        /// <summary>
        /// Expected packet size in bytes: for example, 100 samples give 100 * 2 + 28 = 228 bytes.
        /// </summary>
        public static int CalcVectorBytesCount(int vectorLength) => vectorLength * 2 + VectorOffset;
        public A1560V01AcousticInspectionVector(System.Collections.Generic.IEnumerable<short> collection) : base(collection) { }
        public A1560V01AcousticInspectionVector() { }
        public A1560V01AcousticInspectionVector(byte[] bytes
                                                , int actualVectorLength
            )
        {
            var mgcNo = System.BitConverter.ToUInt32(bytes, MagicNumberOffset);
            // The length must match exactly, so a longer buffer is also rejected.
            IsValid = (mgcNo == MagicNumber) && (bytes.Length == CalcVectorBytesCount(actualVectorLength));
            if(IsValid)
            {
                // When the packet is invalid, PacketNo stays 0 and Ctp keeps its default of three
                // zeros.
                PacketNo = System.BitConverter.ToInt32(bytes, PacketNumberOffset);
                Ctp = new int[]
                    {
                        System.BitConverter.ToInt32(bytes, CtpOffset + 4 * 0)
                        , System.BitConverter.ToInt32(bytes, CtpOffset + 4 * 1)
                        , System.BitConverter.ToInt32(bytes, CtpOffset + 4 * 2)
                    };
            }
            // The bound stops at the last complete byte pair, so a short buffer yields fewer
            // samples instead of throwing.
            for (uint i = 0; i < actualVectorLength && VectorOffset + 2 * i + 1 < bytes.Length; i++)
            {
                var j = 2*i;
                // Low byte first: for example, 0x34, 0x12 gives 0x1234, and 0xFF, 0xFF casts to
                // -1.
                this.Add((short)(bytes[VectorOffset + j] + bytes[VectorOffset + j + 1] * 0x100));
            }
        }

        public override string ToString()
        {
            if (!IsValid) { return "invalid A-Scan"; }

            return $"IsValid A-Scan len:{ this.Count} CTP:{ Ctp[0]:X8}.{Ctp[1]:X8}.{Ctp[2]:X8} No:{ PacketNo }";
        }


    }
}
