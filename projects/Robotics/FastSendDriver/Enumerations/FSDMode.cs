using System;
using System.Collections.Generic;
using System.Linq;

namespace FastSendDriver.Enumerations
{
    /// <summary>
    /// Provides modes of the FSD
    /// </summary>
    public sealed class FSDMode
    {
        /// <summary>
        /// Filled by the constructor. Static initializers run in text order, so this must stay
        /// above TBM and PGM or it would still be null when they register.
        /// </summary>
        private static Dictionary<int, FSDMode> _CodeDict = new Dictionary<int, FSDMode>();

        /// <summary>
        /// Sets the mode to standard timebase.
        /// </summary>
        public static readonly FSDMode TBM = new FSDMode(0, "TBM", "Time Base Mode");

        /// <summary>
        /// Sets the mode to position grid. 
        /// Events are exactly marked at intervals of the grid size. 
        /// The raster size must be set by SGRD.
        /// </summary>
        public static readonly FSDMode PGM = new FSDMode(1, "PGM", "Position Grid Mode");

        /// <summary>
        /// The code of FSD mode
        /// </summary>
        public int Value { get; private set; }
        /// <summary>
        /// The name of FSD mode
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        /// The description of FSD mode
        /// </summary>
        public string Description { get; private set; }

        private FSDMode(int mode, string name = "", string description = "")
        {
            this.Value = mode;
            this.Name = name;
            this.Description = description;

            // Codes must be unique. A duplicate code throws during type initialization, and every
            // later use of FSDMode then fails.
            if (FSDMode._CodeDict.ContainsKey(Value))
                throw new Exception("FSD: key already exists");

            FSDMode._CodeDict.Add(Value, this);
        }

        /// <summary>
        /// Gets the object of the <see cref="FSDMode"/> with the given code
        /// </summary>
        /// <param name="code">The code of fsd mode</param>
        /// <returns>The object of the fsd mode</returns>
        public static FSDMode GetFrom(int code)
        {
            FSDMode mode = null;
            if (FSDMode._CodeDict.TryGetValue(code, out mode))
                return mode;

            // Unknown codes throw instead of returning null.
            throw new Exception("FSD: unknown code for FSD mode");
        }

        public static List<FSDMode> GetValues()
        {
            return FSDMode._CodeDict.Values.ToList();
        }

        public override string ToString()
        {
            // Doubled braces print literal braces, e.g. "{code=1 name=PGM description=Position
            // Grid Mode}".
            return string.Format("{{code={0} name={1} description={2}}}",
                this.Value,
                this.Name,
                this.Description);
        }
    }
}
