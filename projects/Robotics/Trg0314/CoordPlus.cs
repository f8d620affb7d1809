/*
 * Holds one robot pose as six float coordinates, two 64-bit identifiers and six integer fields. It
 * renders the coordinates and an identifier as a one-line XML fragment with a Rob root of type
 * LANDALIA. The emulator's LANDALIA handler reads back this same element layout, PX through PC
 * plus SL.
 */
using System;

namespace Trg0314
{
    public class CoordPlus
    {
        public float X
        {
            get;
            set;
        }

        public float Y
        {
            get;
            set;
        }

        public float Z
        {
            get;
            set;
        }

        public float A
        {
            get;
            set;
        }

        public float B
        {
            get;
            set;
        }

        public float C
        {
            get;
            set;
        }

        /// <summary>
        /// Only the upper 32 bits of this value reach the SL element of ToLandaliaFormat; the debug
        /// format writes it whole.
        /// </summary>
        public long ID
        {
            get;
            set;
        }

        public long ID_debug
        {
            get;
            set;
        }
        /// <summary>
        /// Neither format method writes SX through SC.
        /// </summary>
        public int SX
        {
            get; 
            set; 
        }
        
        public int SY
        {
            get; 
            set; 
        }
        
        public int SZ
        {
            get; 
            set; 
        }
        
        public int SA
        {
            get; 
            set; 
        }
        
        public int SB
        {
            get; 
            set; 
        }
        
        public int SC
        {
            get; 
            set; 
        }

        /// <summary>
        /// Each coordinate uses the "G25" general format in the current culture. SL carries ID
        /// shifted right by 32: for ID = 0x0000000500000007 the element reads 5 and the low half
        /// (7) is dropped.
        /// </summary>
        public string ToLandaliaFormat()
        {
            string str_X = X.ToString("G25");
            string str_Y = Y.ToString("G25");
            string str_Z = Z.ToString("G25");
            string str_A = A.ToString("G25");
            string str_B = B.ToString("G25");
            string str_C = C.ToString("G25");
            return string.Format("<Rob Type=\"LANDALIA\"><PX>{0}</PX><PY>{1}</PY><PZ>{2}</PZ><PA>{3}</PA><PB>{4}</PB><PC>{5}</PC><SL>{6}</SL></Rob>", str_X, str_Y, str_Z, str_A, str_B, str_C, ID >> 32);
        }

        /// <summary>
        /// Unlike ToLandaliaFormat, SL holds the full ID rather than its upper half, and an extra
        /// ID element carries ID_debug.
        /// </summary>
        public string ToLandaliaFormatDebug()
        {
            string str_X = X.ToString("G25");
            string str_Y = Y.ToString("G25");
            string str_Z = Z.ToString("G25");
            string str_A = A.ToString("G25");
            string str_B = B.ToString("G25");
            string str_C = C.ToString("G25");
            return string.Format("<Rob Type=\"LANDALIA\"><PX>{0}</PX><PY>{1}</PY><PZ>{2}</PZ><PA>{3}</PA><PB>{4}</PB><PC>{5}</PC><SL>{6}</SL><ID>{7}</ID></Rob>", 
                str_X, str_Y, str_Z, str_A, str_B, str_C, ID, ID_debug);
        }
    }
}
