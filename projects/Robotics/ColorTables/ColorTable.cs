/*
 * Describes a color map as a named dictionary from a percentage of a value range to a color, plus
 * the range's bounds, which ColorFunction turns into interpolation stops. The static properties
 * build preset maps. Each get returns a new instance with its own dictionary, so a caller may
 * change one without affecting later ones. Clone copies the dictionary into a new one, so the
 * copy's stops can also change independently.
 */
using System;
using System.Collections.Generic;
using System.Drawing;

namespace ColorTables
{
    public class ColorTable:ICloneable
    {
        public string Name;
        /// <summary>
        /// Keys are percentages, normally 0 to 100; the default constructor leaves this null, which
        /// ColorFunction.SetUserColorTable rejects.
        /// </summary>
        public Dictionary<float, Color> table;
        /// <summary>
        /// These are the bounds of the raw value range that the percentages map onto; unless set,
        /// they are 0 and 0x7fff.
        /// </summary>
        public ushort minValue;
        public ushort maxValue;

        public ColorTable() { minValue = 0; maxValue = 0x7fff; }

        /// <summary>
        /// values[i] is paired with colors[i]; a repeated value makes Dictionary.Add throw, and a
        /// colors list shorter than values throws on indexing.
        /// </summary>
        public ColorTable(List<float> values, List<Color> colors)
            : this()
        {
            table = new Dictionary<float, Color>();
            for (int i = 0; i < values.Count; i++)
            {
                table.Add(values[i], colors[i]);
            }
        }

        /// <summary>
        /// Black to white over 0..255 in eleven stops; with ColorFunction at gain 1, the stop at 50
        /// percent falls at 127.5.
        /// </summary>
        public static ColorTable GrayScale
        {
            get
            {
                Dictionary<float, Color> tbl = new Dictionary<float, Color>();
                tbl.Add(0, Color.FromArgb(0, 0, 0));
                tbl.Add(10, Color.FromArgb(46, 46, 46));
                tbl.Add(20, Color.FromArgb(70, 70, 70));
                tbl.Add(30.000002F, Color.FromArgb(93, 93, 93));
                tbl.Add(40, Color.FromArgb(116, 116, 116));
                tbl.Add(50, Color.FromArgb(139, 139, 139));
                tbl.Add(60.000004F, Color.FromArgb(162, 162, 162));
                tbl.Add(70, Color.FromArgb(185, 185, 185));
                tbl.Add(80, Color.FromArgb(209, 209, 209));
                tbl.Add(90, Color.FromArgb(232, 232, 232));
                tbl.Add(100, Color.FromArgb(255, 255, 255));
                return new ColorTable() { table = tbl, minValue = 0, maxValue = 255, Name = "GrayScale" };
            }
        }

        /// <summary>
        /// Keeps the default 0..0x7fff range. White fades to pure blue at 50 percent, then blends
        /// from blue to yellow up to 60 percent and on through orange shades to red.
        /// </summary>
        public static ColorTable IdealColorTable
        {
            get
            {
                Dictionary<float, Color> tbl = new Dictionary<float, Color>();
                tbl.Add(0, Color.FromArgb(255, 255, 255));
                tbl.Add(10, Color.FromArgb(205, 202, 255));
                tbl.Add(20, Color.FromArgb(147, 149, 255));
                tbl.Add(30, Color.FromArgb(99, 101, 255));
                tbl.Add(40, Color.FromArgb(49, 48, 255));
                tbl.Add(50, Color.FromArgb(0, 0, 255));
                tbl.Add(60, Color.FromArgb(255, 255, 0));
                tbl.Add(65, Color.FromArgb(255, 190, 0));
                tbl.Add(70, Color.FromArgb(255, 145, 0));
                tbl.Add(75, Color.FromArgb(255, 105, 0));
                tbl.Add(80, Color.FromArgb(255, 80, 0));
                tbl.Add(90, Color.FromArgb(255, 48, 0));
                tbl.Add(100, Color.FromArgb(255, 0, 0));
                return new ColorTable() { table = tbl, Name = "Ideal" };
            }
        }

        /// <summary>
        /// Nine stops every 12.5 percent run from black through blue, cyan, green and yellow to
        /// red, over the default range.
        /// </summary>
        public static ColorTable ACSColorTable
        {
            get
            {
                Dictionary<float, Color> tbl = new Dictionary<float, Color>();
                tbl.Add(0, Color.FromArgb(0, 0, 0));
                tbl.Add(12.5F, Color.FromArgb(0, 0, 127));
                tbl.Add(25, Color.FromArgb(0, 0, 255));
                tbl.Add(37.5F, Color.FromArgb(0, 127, 255));
                tbl.Add(50, Color.FromArgb(0, 255, 255));
                tbl.Add(62.5F, Color.FromArgb(0, 255, 127));
                tbl.Add(75, Color.FromArgb(0, 255, 0));
                tbl.Add(87.5F, Color.FromArgb(255, 255, 0));
                tbl.Add(100, Color.FromArgb(255, 0, 0));
                return new ColorTable() { table = tbl, Name = "ACS" };
            }
        }

        /// <summary>
        /// The spacing is uneven: most of the change happens in the first half, and from 50 to 100
        /// percent yellow shades into red.
        /// </summary>
        public static ColorTable OlympusColorTable
        {
            get
            {
                Dictionary<float, Color> tbl = new Dictionary<float, Color>();
                tbl.Add(0, Color.White);
                tbl.Add(10, Color.FromArgb(0, 127, 255));
                tbl.Add(30, Color.FromArgb(0, 0, 255));
                tbl.Add(45, Color.FromArgb(0, 255, 0));
                tbl.Add(50, Color.FromArgb(255, 255, 0));
                tbl.Add(100, Color.FromArgb(255, 0, 0));
                return new ColorTable() { table = tbl, Name = "Olympus" };
            }
        }

        /// <summary>
        /// Gray ramp reversed: white at 0 percent to black at 100, in ten equal steps over the
        /// default range.
        /// </summary>
        public static ColorTable GrayColorTable
        {
            get
            {
                Dictionary<float, Color> tbl = new Dictionary<float, Color>();
                tbl.Add(0, Color.FromArgb(255, 255, 255));
                tbl.Add(10, Color.FromArgb(229, 229, 229));
                tbl.Add(20, Color.FromArgb(204, 204, 204));
                tbl.Add(30, Color.FromArgb(178, 178, 178));
                tbl.Add(40, Color.FromArgb(153, 153, 153));
                tbl.Add(50, Color.FromArgb(127, 127, 127));
                tbl.Add(60, Color.FromArgb(102, 102, 102));
                tbl.Add(70, Color.FromArgb(76, 76, 76));
                tbl.Add(80, Color.FromArgb(51, 51, 51));
                tbl.Add(90, Color.FromArgb(25, 25, 25));
                tbl.Add(100, Color.FromArgb(0, 0, 0));
                return new ColorTable() { table = tbl, Name = "Gray" };
            }
        }

        /// <summary>
        /// Stops sit at fractions of 100 computed in float arithmetic; over 0..255, the 100/9
        /// percent stop lands at about 28.3.
        /// </summary>
        public static ColorTable JetColorTable
        {
            get
            {
                Dictionary<float, Color> tbl = new Dictionary<float, Color>();
                tbl.Add(0, Color.FromArgb(0, 0, 143));
                tbl.Add(100.0F / 9, Color.FromArgb(0, 0, 255));
                tbl.Add(100.0F * 23 / 63, Color.FromArgb(0, 255, 255));
                tbl.Add(100.0F * 39 / 63, Color.FromArgb(255, 255, 0));
                tbl.Add(100.0F * 55 / 63, Color.FromArgb(255, 0, 0));
                tbl.Add(100.0F, Color.FromArgb(127, 0, 0));
                return new ColorTable() { table = tbl, minValue = 0, maxValue = 255, Name = "Jet" };
            }
        }

        /// <summary>
        /// Over 0..255 the middle stops fall at about 2.01 and 4.02, so values 0 to 4 pass through
        /// blue, red and near-white, and the rest fade to near-black at 255.
        /// </summary>
        public static ColorTable LowColorTable
        {
            get
            {
                Dictionary<float, Color> tbl = new Dictionary<float, Color>();
                tbl.Add(0, Color.FromArgb(0, 0, 179));
                tbl.Add(100.0F / 127, Color.FromArgb(179, 0, 0));
                tbl.Add(100.0F * 2 / 127, Color.FromArgb(251, 251, 251));
                tbl.Add(100.0F, Color.FromArgb(1, 1, 1));
                return new ColorTable() { table = tbl, minValue = 0, maxValue = 255, Name = "Low" };
            }
        }

        /// <summary>
        /// Over 0..255 the middle stop falls at about 252.99, so almost the whole range runs from
        /// white to near-black and only the top values turn toward red.
        /// </summary>
        public static ColorTable HighColorTable
        {
            get
            {
                Dictionary<float, Color> tbl = new Dictionary<float, Color>();
                tbl.Add(0, Color.FromArgb(255, 255, 255));
                tbl.Add(100 * 126.0F / 127, Color.FromArgb(3, 3, 3));                
                tbl.Add(100.0F, Color.FromArgb(179, 1, 1));
                return new ColorTable() { table = tbl, minValue = 0, maxValue = 255, Name = "High" };
            }
        }

        #region ICloneable Members

        public object Clone()
        {
            ColorTable retVal = new ColorTable();
            retVal.maxValue = this.maxValue;
            retVal.minValue = this.minValue;
            retVal.Name = this.Name;
            Dictionary<float, Color> tableCopy = new Dictionary<float, Color>();
            // Color is a struct, so the copied entries share no state with the source; table must
            // not be null here or the foreach throws.
            foreach (KeyValuePair<float, Color> item in table)
            {
                tableCopy.Add(item.Key, item.Value);
            }
            retVal.table = tableCopy;
            return retVal;
        }

        #endregion
        /// <summary>
        /// Name stays null unless set, so a table from either constructor shows as null until it is
        /// named.
        /// </summary>
        public override string ToString()
        {
            return Name;
        }

    }
}
