/*
 * Enumerates the sampling rates the driver accepts, which are 1, 2, 4, 6 and 12 ms. They are
 * static instances that register themselves by their millisecond Value in a shared dictionary.
 * GetFrom turns a received code into its instance, and GetValues lists every registered rate.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace FastSendDriver.Enumerations
{    
    public sealed class FSDRate    
    {    
        /// <summary>
        /// Declared before the rates so that it exists when their constructors add to it. Moving it
        /// below them would leave it null during initialization.
        /// </summary>
        static Dictionary<Int32, FSDRate> _CodeDict = new Dictionary<Int32, FSDRate>();    

        #region Enumeration
    
        public static readonly FSDRate Rate_1ms     = new FSDRate(1, "1", "1 ms rate");
        
        public static readonly FSDRate Rate_2ms     = new FSDRate(2, "2", "2 ms rate");
        
        public static readonly FSDRate Rate_4ms     = new FSDRate(4, "4", "4 ms rate");

        public static readonly FSDRate Rate_6ms     = new FSDRate(6, "6", "6 ms rate");
        
        public static readonly FSDRate Rate_12ms    = new FSDRate(12, "12", "12 ms rate");        

        #endregion
    
        #region Attributes

        public Int32 Value { get; private set; }    
        
        public String Name { get; private set; }    
        
        public String Description { get; private set; }

        #endregion

        #region Constructors

        /// <summary>
        /// Value doubles as the dictionary key, so two rates with the same milliseconds make type
        /// initialization throw.
        /// </summary>
        private FSDRate(Int32 rate, String name = "", String description = "")    
        {    
            Value = rate;    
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
        /// Gets the FSDRate from the numeric value. Throws an exception if the value is unknown.    
        /// </summary>    
        /// <param name="code">The numeric id.</param>    
        /// <returns>FSDRate</returns>    
        public static FSDRate GetFrom(Int32 code)    
        {    
            FSDRate v = null;        
            // Only listed codes resolve: GetFrom(6) returns Rate_6ms, while GetFrom(3) throws.
            if (_CodeDict.TryGetValue(code, out v))    
            {    
                return v;    
            }        
            throw new Exception("FSD: unknown code for FSD rate");    
        }

        public static List<FSDRate> GetValues()
        {
            // ToList copies the values, so a caller that changes the returned list leaves the
            // registry untouched.
            return _CodeDict.Values.ToList();

        }
        #endregion    

        #region ToString

        public override String ToString()    
        {    
            return String.Format("{{code={0} name={1} description={2}}}", Value, Name, Description);    
        }

        #endregion    
    } // EOC
} // EON
