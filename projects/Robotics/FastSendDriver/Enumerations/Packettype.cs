using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace FastSendDriver.Enumerations
{
    /// <summary>
    /// Enumeration-like class. The private constructor registers every instance under its code, so
    /// GetFrom can map received codes back to instances.
    /// </summary>
    public sealed class Packettype
    {
        #region STATIC

        /// <summary>
        /// Must stay declared above the static instances. Static initializers run in text order,
        /// and each instance's constructor adds itself here.
        /// </summary>
        private static Dictionary<int, Packettype> _CodeDict = new Dictionary<int, Packettype>();
        /// <summary>
        /// Built on first use, not inline. An inline initializer here would run before the
        /// instances exist and fail on null keys.
        /// </summary>
        private static Dictionary<Packettype, Packettype> _ResponseDict;

        private static Dictionary<Packettype, Packettype> responseDict
        {
            get
            {
                // Types absent from this table, such as the responses and USER, get no response
                // type. SYNC and STOP are listed with null, so no reply is expected for them
                // either.
                if (Packettype._ResponseDict == null)
                    Packettype._ResponseDict = new Dictionary<Packettype, Packettype>
                    {
                        { Packettype.HELO, Packettype.VERS},
                        { Packettype.RSCR, Packettype.ISCR},
                        { Packettype.SSCR, Packettype.ISCR},
                        { Packettype.RMOD, Packettype.IMOD},
                        { Packettype.SMOD, Packettype.IMOD},
                        { Packettype.RGRD, Packettype.IGRD},
                        { Packettype.SGRD, Packettype.IGRD},
                        { Packettype.POSQ, Packettype.POSD},
                        { Packettype.RORI, Packettype.ORID},
                        { Packettype.VERQ, Packettype.VERS},
                        { Packettype.RADJ, Packettype.IADJ},
                        { Packettype.SADJ, Packettype.IADJ},
                        { Packettype.SYNC, null},
                        { Packettype.FSD1, Packettype.SCN1},
                        { Packettype.FSD0, Packettype.SCN0},
                        { Packettype.STOP, null},
                    };

                return Packettype._ResponseDict;
            }
        }

        #endregion

        /// <summary>
        /// This request is sent by a client which wants to register for K-scan messages. 
        /// FSD responds with a VERS answer.
        /// </summary>
        public static readonly Packettype HELO = new Packettype(1212501071, "HELO", "Register client");

        /// <summary>
        /// Tells FSD to cease operation of a certain instance of FSDView. 
        /// This request must not always be active when the dialog on the KCP is left being in the FSD menu.
        /// </summary>
        public static readonly Packettype STOP = new Packettype(1398034256, "STOP", "Unregister client");

        /// <summary>
        /// This request starts scanning
        /// It will be actively generate scan events while the robot is located 
        /// on a point selected according to the selected mode and raster (adjustment factor, used for shifting all marked events)
        /// </summary>
        public static readonly Packettype FSD1 = new Packettype(1179862065, "FSD1", "Start scanning");

        /// <summary>
        /// This request stops scanning.
        /// No more scan events will be generated 
        /// for the said client. The driver FSD thus becomes inactive for the given client.
        /// </summary>
        public static readonly Packettype FSD0 = new Packettype(1179862064, "FSD0", "Stop scanning");

        /// <summary>
        /// Sets the sampling rate in the range 1 to 20 milliseconds.
        /// Standard rate is 1 ms. If values less than 1 are transmitted, 
        /// parameter error 1 (bad value) occurs.
        /// </summary>
        public static readonly Packettype SSCR = new Packettype(1397965650, "SSCR", "Set sampling rate in ms");

        /// <summary>
        /// Gets the sampling rate in the range 1 to 20 milliseconds.
        /// It stands for Read SCan Rate. The answer is ISCR.
        /// </summary>
        public static readonly Packettype RSCR = new Packettype(1381188434, "RSCR", "Get sampling rate in ms");

        /// <summary>
        /// Turns on/off position grid mode.
        /// If position grid mode is switched on the raster size must be set by SGRD.
        /// </summary>
        public static readonly Packettype SMOD = new Packettype(1397575492, "SMOD", "Set mode");

        /// <summary>
        /// Gets position grid mode flag
        /// </summary>
        public static readonly Packettype RMOD = new Packettype(1380798276, "RMOD", "Get mode");

        /// <summary>
        /// Sets the raster size in μm (standard 10 000 = 10 mm) 
        /// for generating scan events.
        /// </summary>
        public static readonly Packettype SGRD = new Packettype(1397183044, "SGRD", "Set raster/grid size in μm");

        /// <summary>
        /// Gets raster size in μm.
        /// </summary>
        public static readonly Packettype RGRD = new Packettype(1380405828, "RGRD", "Get raster/grid size in μm");

        /// <summary>
        /// Gets special datapackage with variables that are important e.g. for some analyzation.
        /// Following variables are sent:
        /// - *new* count of generated scan events or marks
        /// - complete 4 byte IOS status register - program counter of currently executed line
        /// - current axis positions
        /// - whether in singular point or not
        /// - tick counter, changing tick rate will change tick counter rate
        /// - Remaining system variables are NOT SUPPORTED yet. 
        /// </summary>
        public static readonly Packettype POSQ = new Packettype(1347375953, "POSQ", string.Empty);

        /// <summary>
        /// Gets origin registers $MARKER_ORIGIN and $GRID_ORIGIN.
        /// </summary>
        public static readonly Packettype RORI = new Packettype(1380930121, "RORI", string.Empty);

        /// <summary>
        /// Gets version of fsd, which will be sent in FSD’s startup message in named format
        /// </summary>
        public static readonly Packettype VERQ = new Packettype(1447383633, "VERQ", "Get version of fsd");

        /// <summary>
        /// Sets adjustment factor of a mark (default is 300).
        /// Value range is 0 to 5000, otherwise a parameter error appears (BAD 
        /// VALUE).
        /// When the adjustment factor is set to zero the marks occur at the 
        /// nominal position.
        /// If the adjustment factor is greater than zero, then all marks occur 
        /// after reaching the raster point and lasts as long as the controller needs to 
        /// reach the point. For example if the adjustment factor is 5000 µs then the 
        /// controller needs 3 interpolation cycles to get to a raster point. With active 
        /// adjustment the positions are named RMC+, RMM+ and RPM+.
        /// If the adjustment factor is smaller than zero, then marks occur before 
        /// reaching the raster point. For example if the adjustment factor is -5000 µs 
        /// then the controller needs 3 interpolation cycles to get to a raster point. 
        /// With active adjustment the positions are named RMC-, RMM- and RPM-.
        /// </summary>
        public static readonly Packettype SADJ = new Packettype(1396786250, "SADJ", "Set adjustment factor in μs");

        /// <summary>
        /// Gets adjustment factor of a mark in µs (default is 300).
        /// </summary>
        public static readonly Packettype RADJ = new Packettype(1380009034, "RADJ", "Get adjustment factor in μs");

        /// <summary>
        /// Switches a line through, which is the next line to achieve, of the running program you are currently in. 
        /// </summary>
        public static readonly Packettype SYNC = new Packettype(1398361667, "SYNC", string.Empty);

        /// <summary>
        /// The response of FSD to the request with <see cref="RSCR"/> or <see cref="SSCR"/> packet type
        /// </summary>
        public static readonly Packettype ISCR = new Packettype(1230193490, "ISCR", "Answer of fsd with sampling rate in ms");

        /// <summary>
        /// The response of FSD to the request with <see cref="RMOD"/> or <see cref="SMOD"/> packet type.
        /// </summary>
        public static readonly Packettype IMOD = new Packettype(1229803332, "IMOD", "Answer of fsd with with its mode");

        /// <summary>
        /// The responce of FSD to the request with <see cref="RGRD"/> or <see cref="SGRD"/> packet type.
        /// </summary>
        public static readonly Packettype IGRD = new Packettype(1229410884, "IGRD", "Answer of fsd with raster/grid size in μm");

        /// <summary>
        /// The responce of FSD to the request with <see cref="RADJ"/> or <see cref="SADJ"/> packet type.
        /// </summary>
        public static readonly Packettype IADJ = new Packettype(1229014090, "IADJ", "Answer of fsd with adjustment factor in μs");

        /// <summary>
        /// The responce of FSD to the request with <see cref="RORI"/> packet type.
        /// </summary>
        public static readonly Packettype ORID = new Packettype(1330792772, "ORID", string.Empty);

        /// <summary>
        /// The responce of FSD to the request with <see cref="VERQ"/> packet type.
        /// </summary>
        public static readonly Packettype VERS = new Packettype(1447383635, "VERS", "Answer of fsd with its version");

        /// <summary>
        /// The answer of fsd to the request with <see cref="FSD1"/> packet type. 
        /// It reports that the fsd successfully started scanning.
        /// </summary>
        public static readonly Packettype SCN1 = new Packettype(1396919857, "SCN1", "Answer of fsd that it has started scanning");

        /// <summary>
        /// The answer of fsd to the request with <see cref="FSD0"/> packet type. 
        /// It reports that the fsd has stopeed scanning successfully.
        /// </summary>
        public static readonly Packettype SCN0 = new Packettype(1396919856, "SCN0", "Answer of fsd that it has stopeed scanning");

        /// <summary>
        /// Not a key in the response table, so its ResponseFunctionCode is null.
        /// </summary>
        public static readonly Packettype USER = new Packettype(1431520594, "USER", string.Empty);

        /// <summary>
        /// The response of fsd to the request with <see cref="POSQ"/> packet type.
        /// </summary>
        public static readonly Packettype POSD = new Packettype(1347375940, "POSD", "Answer of fsd with current position of the LANDALIA");


        /// <summary>
        /// Unique per instance and used as the lookup key in GetFrom.
        /// </summary>
        public int FunctionCode { get; private set; }
        public string Name { get; private set; }
        public string Description { get; private set; }
        /// <summary>
        /// The byte array of the function code.
        /// </summary>
        public byte[] PType_b { get; private set; }
        /// <summary>
        /// The response <see cref="Packettype"/> object for the given one.
        /// </summary>
        public Packettype ResponseFunctionCode 
        {
            // Null when no reply is expected or when the type is itself a response.
            get
            {
                Packettype code = null;
                Packettype.responseDict.TryGetValue(this, out code);
                return code;
            }
        }


        /// <summary>
        /// Name and description default to empty strings; the code must not repeat another
        /// instance's code.
        /// </summary>
        private Packettype(int packettype, string name = "", string description = "")
        {
            this.FunctionCode = packettype;
            // Most significant byte first on a little-endian host, e.g. 0x01020304 gives 01 02 03
            // 04. On a big-endian host the reverse yields the opposite order.
            this.PType_b = BitConverter.GetBytes(FunctionCode).Reverse().ToArray();
            this.Name = name;
            this.Description = description;

            // A duplicate code throws during static initialization, which surfaces as a
            // TypeInitializationException on the first use of Packettype.
            if (Packettype._CodeDict.ContainsKey(FunctionCode))
                throw new Exception("FSD: key already exists");

            Packettype._CodeDict.Add(FunctionCode, this);
        }

        /// <summary>
        /// Gets the object of <see cref="Packettype"/> from the given code
        /// </summary>
        /// <param name="code">Function code of the fsd packet</param>
        /// <returns>fsd type object</returns>
        public static Packettype GetFrom(int code)
        {
            Packettype type = null;
            if (Packettype._CodeDict.TryGetValue(code, out type))
                return type;

            // An unknown code throws rather than returning null, so callers decoding received
            // packets must catch it.
            throw new Exception("FSD: unknown function code");
        }

        public override string ToString()
        {
            // The doubled braces emit literal braces around the text.
            return string.Format("{{code={0} name={1} decription={2}}}", 
                this.FunctionCode,
                this.Name,
                this.Description);
        }
    }
}
