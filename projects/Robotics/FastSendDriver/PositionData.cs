using FastSendDriver.Enumerations;

namespace FastSendDriver
{
    /// <summary>
    /// Every field is nullable. Composite formatting prints a null as an empty string, e.g. "X=
    /// Y=5".
    /// </summary>
    public class PositionData
    {
        /// <summary>
        /// X-Axe of the scanner.
        /// </summary>
        public int? X { get; set; }
        /// <summary>
        /// Y-Axe of the scanner.
        /// </summary>
        public int? Y { get; set; }
        /// <summary>
        /// Z-Axe of the scanner.
        /// </summary>
        public int? Z { get; set; }
        /// <summary>
        /// A-Axe of the scanner.
        /// </summary>
        public int? A { get; set; }
        /// <summary>
        /// B-Axe of the scanner.
        /// </summary>
        public int? B { get; set; }
        /// <summary>
        /// C-Axe of the scanner.
        /// </summary>
        public int? C { get; set; }
        public int? A1 { get; set; }
        public int? A2 { get; set; }
        public int? A3 { get; set; }
        public int? A4 { get; set; }
        public int? A5 { get; set; }
        public int? A6 { get; set; }

        public int? E1 { get; set; }
        public int? E2 { get; set; }
        public int? E3 { get; set; }
        public int? E4 { get; set; }
        public int? E5 { get; set; }
        public int? E6 { get; set; }

        public int? Status { get; set; }
        public int? Count { get; set; }
        public int? Tick { get; set; }
        public int? Time { get; set; }

        /// <summary>
        /// Holds the IO status word. When it is null, ToString shows IOS as empty.
        /// </summary>
        public IOStatusRegister IOS { get; set; }
        public int? GPR { get; set; }
        public int? Vaxis { get; set; }

        public override string ToString()
        {
            return string.Format("{{X={0} Y={1} Z={2} A={3} B={4} C={5} A1={6} A2={7} A3={8} A4={9} A5={10} A6={11} E1={12} E2={13} E3={14} E4={15} E5={16} E6={17} Status={18} Count={19} Tick={20} Time={21} IOS={22} GPR={23} Vaxis={24}}}", X, Y, Z, A, B, C, A1, A2, A3, A4, A5, A6, E1, E2, E3, E4, E5, E6, Status, Count, Tick, Time, IOS, GPR, Vaxis);
        }
    }

    /// <summary>
    /// Decodes bits of the IO status word: bit 0 (1) scan active, bit 4 (16) TBM, bit 5 (32) PGM,
    /// bit 6 (64) sync in. For example, 0x51 = 81 gives scan active, TBM and sync in.
    /// </summary>
    public class IOStatusRegister
    {
        public int? Code { get; private set; }

        public IOStatusRegister(int? code)
        {
            Code = code;
        }

        /// <summary>
        /// Scan mode is active when true, otherwise scanning head is not in scanning mode.
        /// </summary>
        public bool? IsScanActive
        {
            get
            {
                // A null Code yields null from every decoded property rather than false.
                if (Code == null)
                {
                    return null;
                }
                var r = Code & 1;
                return r == 1;
            }
        }

        /// <summary>
        /// Current mode of scanning head.
        /// </summary>
        public FSDMode CurrentMode
        {
            get
            {
                if (Code == null)
                {
                    return null;
                }
                var r = Code & 16;
                // TBM is tested first, so a word with both 16 and 32 set reports TBM.
                if (r == 16)
                {
                    return FSDMode.TBM;
                }
                r = Code & 32;
                if (r == 32)
                {
                    return FSDMode.PGM;
                }
                // Reached when neither mode bit is set, e.g. Code = 1. ToString reads this
                // property, so it throws as well.
                throw new System.Exception("FSD: unknown status found in parameters");
            }
        }

        /// <summary>
        /// Status of a synchronisation, true, if sync is in, false, if sync is out.
        /// </summary>
        public bool? IsSyncIn
        {
            get
            {
                if (Code == null)
                {
                    return null;
                }
                var r = Code & 64;
                return r == 64;
            }
        }

        public override string ToString()
        {
            return string.Format("{{Code={0} IsActive={1} CurrentMode={2} IsSyncIn={3}}}", Code, IsScanActive, CurrentMode, IsSyncIn);
        }
    } // EOC
} // EON
