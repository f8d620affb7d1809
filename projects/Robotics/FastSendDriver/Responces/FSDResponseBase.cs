using System;
using System.Linq;
using FastSendDriver.Enumerations;

namespace FastSendDriver.Responces
{
    /// <summary>
    /// Base class for fsd responses
    /// </summary>
    public abstract class FSDResponseBase
    {
        #region Private & protected

        protected byte[] _Datagram;
        protected byte[] _FunctionCode;
        protected int _DataLength;
        // function code
        private Packettype _PType;

        #endregion

        /// <summary>
        /// Gets type of the packet telegram
        /// </summary>
        public Packettype FunctionCode
        {
            get 
            {
                return this._PType;
            }
        }

        /// <summary>
        /// Header layout: bytes 0 to 3 hold the function code, read reversed; bytes 4 to 7 hold the
        /// data length, read in host order. The array is stored by reference, not copied.
        /// </summary>
        public FSDResponseBase(byte[] datagram)
        {
            this._Datagram = datagram;
            this._FunctionCode = GetBytes(4, this._Datagram, 0);

            int pt = GetInt(this._FunctionCode, true);

            this._DataLength = GetInt(GetBytes(4, this._Datagram, 4), false);

            this._PType = Packettype.GetFrom(pt);
        }

        #region Static

        /// <summary>
        /// Copy <paramref name="count">bytes array</paramref> from <paramref name="src">source</paramref> array from <paramref name="srcOffset">the specified position</paramref>
        /// </summary>
        /// <param name="count">The length of array</param>
        /// <param name="src">The array from which to obtain bytes</param>
        /// <param name="srcOffset">The position from which to start</param>
        /// <returns>The array of bytes</returns>
        public static byte[] GetBytes(int count, byte[] src, int srcOffset = 0)
        {
            // Throws ArgumentException when src holds fewer than srcOffset + count bytes.
            byte[] result = new byte[count];

            Buffer.BlockCopy(src, srcOffset, result, 0, count);

            return result;
        }

        /// <summary>
        /// Converts given bytes array to int32 value
        /// </summary>
        /// <param name="intBytes">The bytes array</param>
        /// <param name="reverse">Dependes on where the values stands - start from bottom of higher addres</param>
        /// <returns>The calculated value</returns>
        public static int GetInt(byte[] intBytes, bool reverse = false)
        {
            // reverse flips the bytes before BitConverter, which reads in host order. On a
            // little-endian host, reverse=true reads 00 00 01 2C as 300, and reverse=false reads
            // 2C 01 00 00 as 300. Pass exactly 4 bytes when reversing, because the whole array is
            // reversed and only its first 4 bytes are read.
            if (!reverse)
                return BitConverter.ToInt32(intBytes, 0);

            return BitConverter.ToInt32(intBytes.Reverse().ToArray<byte>(), 0);
        }

        public static short GetShort(byte[] intBytes, bool reverse = false)
        {
            // Same rule as GetInt for 2 bytes. When reversing, pass exactly 2 bytes.
            if (!reverse)
                return BitConverter.ToInt16(intBytes, 0);

            return BitConverter.ToInt16(intBytes.Reverse().ToArray<byte>(), 0);
        }
        #endregion
    }
}
