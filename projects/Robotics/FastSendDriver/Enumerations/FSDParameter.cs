/*
 * Defines a closed set of fast send parameter codes as static instances, and each one registers
 * itself under its numeric Value in a shared dictionary when the type is initialized. GetFrom maps
 * a received code back to its instance, and ToString renders code, name and description for logs.
 * Codes must be unique because the constructor rejects duplicates.
 */
using System;
using System.Collections.Generic;

namespace FastSendDriver.Enumerations
{    
    public sealed class FSDParameter    
    {    
        /// <summary>
        /// This must stay declared above the instances, because static initializers run in text
        /// order. If it came later, the constructor would find it still null and type
        /// initialization would fail.
        /// </summary>
        static Dictionary<Int32, FSDParameter> _CodeDict = new Dictionary<Int32,FSDParameter>();    

        #region Enumeration
    
        /// <summary>
        /// X, Y, Z, A, B and C use the single bit values 1, 2, 4, 16, 32 and 64. E1 to E6 use 129
        /// to 134, which share bits with X and others, so a lookup matches a code as a whole number
        /// and not by its bits.
        /// </summary>
        public static readonly FSDParameter X = new FSDParameter(1, "FSD_PARAM_X", "");
    
        public static readonly FSDParameter Y = new FSDParameter(2, "FSD_PARAM_Y", "");
    
        public static readonly FSDParameter Z = new FSDParameter(4, "FSD_PARAM_Z", "");
    
        public static readonly FSDParameter A = new FSDParameter(16, "FSD_PARAM_A", "");
    
        public static readonly FSDParameter B = new FSDParameter(32, "FSD_PARAM_B", "");
    
        public static readonly FSDParameter C = new FSDParameter(64, "FSD_PARAM_C", "");

        public static readonly FSDParameter E1 = new FSDParameter(129, "FSD_PARAM_E1", "E1 Achswerte");
	
        public static readonly FSDParameter E2 = new FSDParameter(130, "FSD_PARAM_E2", "E2 Achswerte");
	
        public static readonly FSDParameter E3 = new FSDParameter(131, "FSD_PARAM_E3", "E3 Achswerte");
	
        public static readonly FSDParameter E4 = new FSDParameter(132, "FSD_PARAM_E4", "E4 Achswerte");
	
        public static readonly FSDParameter E5 = new FSDParameter(133, "FSD_PARAM_E5", "E5 Achswerte");
	
        public static readonly FSDParameter E6 = new FSDParameter(134, "FSD_PARAM_E6", "E6 Achswerte");

        public static readonly FSDParameter STATUS  = new FSDParameter(0x0400 , "FSD_PARAM_STATUS", "");
	
        public static readonly FSDParameter COUNT   = new FSDParameter(0x0800 , "FSD_PARAM_COUNT", "");
	
        public static readonly FSDParameter TICK    = new FSDParameter(0x1000 , "FSD_PARAM_TICK", "ticker = system time");
	
        public static readonly FSDParameter TIME    = new FSDParameter(0x2000 , "FSD_PARAM_TIME", "appl. spec. time stamp");
	
        public static readonly FSDParameter IOS     = new FSDParameter(0x4000 , "FSD_PARAM_IOS", "IO-Status");
	
        public static readonly FSDParameter GPR     = new FSDParameter(0x8000 , "FSD_PARAM_GPR", "general purpose register");
	
        /// <summary>
        /// A1 to A6 below equal this value plus 1 to 6, for example 0x10003 = 65536 + 3 for A3.
        /// </summary>
        public static readonly FSDParameter VAXIS   = new FSDParameter(0x10000, "FSD_PARAM_VAXIS", "virtual axis");
	
        public static readonly FSDParameter A1      = new FSDParameter(0x10001, "FSD_PARAM_A1", "");
	
        public static readonly FSDParameter A2      = new FSDParameter(0x10002, "FSD_PARAM_A2", "");
	
        public static readonly FSDParameter A3      = new FSDParameter(0x10003, "FSD_PARAM_A3", "");
	
        public static readonly FSDParameter A4      = new FSDParameter(0x10004, "FSD_PARAM_A4", "");
	
        public static readonly FSDParameter A5      = new FSDParameter(0x10005, "FSD_PARAM_A5", "");
	
        public static readonly FSDParameter A6      = new FSDParameter(0x10006, "FSD_PARAM_A6", "");

        #endregion
    
        #region Attributes

        public Int32 Value { get; private set; }    
        
        public String Name { get; private set; }    
        
        public String Description { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Runs once per instance during static initialization. A repeated Value throws, and that
        /// surfaces as a type initialization failure on the first use of FSDParameter.
        /// </summary>
        private FSDParameter(Int32 parameter, String name = "", String description = "")    
        {    
            Value = parameter;    
            Name = name;
            Description = description;
            if (_CodeDict.ContainsKey(Value))
            {
                throw new Exception("FSD: key already exists");    
            }        
            _CodeDict.Add(Value, this);    
        } 
	
        #endregion

        #region Getters
    
        /// <summary>    
        /// Gets the FSDParameter from the numeric value. Throws an exception if the value is unknown.    
        /// </summary>    
        /// <param name="code">The numeric id.</param>    
        /// <returns>FSDParameter</returns>    
        public static FSDParameter GetFrom(Int32 code)    
        {    
            FSDParameter v = null;        
            // Only exact matches resolve. GetFrom(0x2000) returns TIME, while GetFrom(3) finds no
            // entry and throws, even though 3 is X plus Y.
            if (_CodeDict.TryGetValue(code, out v))    
            {    
                return v;    
            }        
            throw new Exception("FSD: unknown code for FSD parameter");    
        }

        #endregion    
    
        #region ToString    
    
        public override String ToString()    
        {    
            // Doubled braces are literal, so X prints as {code=1 name=FSD_PARAM_X description=}.
            return String.Format("{{code={0} name={1} description={2}}}", Value, Name, Description);    
        }

        #endregion    
    } // EOC
} // EON
