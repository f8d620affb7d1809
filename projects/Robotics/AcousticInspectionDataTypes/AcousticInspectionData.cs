/*
 * Device-independent containers for A-scan data: each vector is a list of 16-bit samples, and
 * AcousticInspectionData holds a sequence of such vectors.
 */
namespace AcousticInspectionDataTypes
{
    /// <summary>
    /// A-Scanベクトル（＝１本分のデータ）のコレクション＝連続したビーム信号を意味する
    /// </summary>
    public class AcousticInspectionVector : System.Collections.Generic.List<short> {
        public AcousticInspectionVector(int capacity) : base(capacity) { }
        public AcousticInspectionVector(System.Collections.Generic.IEnumerable<short> collection) : base(collection) { }
        /// <summary>
        /// Protected, so only derived types such as the A1560 vector can start empty and add their
        /// decoded samples themselves.
        /// </summary>
        protected AcousticInspectionVector() { }
    }

    /// <summary>
    /// Acoustic Inspection Data型のコレクション＝超音波探傷装置(UT:ultrasonic-testing)の機種に依存しないAクラススキャンのデータ型
    /// </summary>
    public class AcousticInspectionData : System.Collections.Generic.List<AcousticInspectionVector>
    {
        public AcousticInspectionData(int capacity) : base(capacity) { }
        public AcousticInspectionData() { }
    }
}
