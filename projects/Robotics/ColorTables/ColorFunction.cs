/*
 * Maps 16-bit sample values to colors by linear interpolation between color stops, each given as a
 * percentage of a value range. SetUserColorTable loads the stops from a ColorTable, and SetGain
 * rescales where those stops fall. Both refresh the amplitudes list, which GetValue searches for
 * the nearest stops below and above a value. Values under the threshold come back fully
 * transparent. GetValueGL packs GetValue's result into a 32-bit integer and caches it per input
 * value, so each setter that changes the mapping clears that cache.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;

namespace ColorTables
{
    public class ColorFunction
    {
        protected ushort minValue;
        protected ushort maxValue;
        /// <summary>
        /// percents, colors and amplitudes are parallel lists: entry i of each describes the same
        /// stop, and amplitudes is derived from percents.
        /// </summary>
        private List<float> percents;
        private List<Color> colors;
        private List<float> amplitudes;
        private float gain;
        private float thresholdPC; // in percents from maxValue
        /// <summary>
        /// Not scaled by gain; e.g. maxValue 32767 and thresholdPC 10 give 3276.7, so inputs 0 to
        /// 3276 come back transparent.
        /// </summary>
        private float ThresholdAmplitude { get { return maxValue * thresholdPC / 100f; } }

        private Dictionary<ushort, uint> glValues;

        public ColorFunction()
        {
            this.minValue = 0;
            this.maxValue = 0x7fff;
            this.gain = 1;
            this.thresholdPC = 0;
            percents = new List<float>();
            percents.Add(0); percents.Add(100);
            colors = new List<Color>();
            colors.Add(Color.FromArgb(255, 255, 255)); colors.Add(Color.FromArgb(0, 0, 0));
            amplitudes = new List<float>();
            amplitudes.Add(minValue); amplitudes.Add(maxValue);

            glValues = new Dictionary<ushort, uint>();
        }

        public void SetUserColorTable(ColorTable colorTable)
        {
            // On null input the current stops and cache stay as they were.
            if ( colorTable==null || colorTable.table ==null ) {Trace.WriteLine("ColorFunction.SetUserColorTable: Color table is null!"); return;}

            this.minValue = colorTable.minValue;
            this.maxValue = colorTable.maxValue;
            this.percents.Clear(); this.colors.Clear();
            this.glValues.Clear();

            // Stops arrive in the dictionary's enumeration order; GetValue does not depend on that
            // order because it scans every stop for the nearest ones.
            foreach (KeyValuePair<float, Color> item in colorTable.table)
            {
                percents.Add(item.Key);
                colors.Add(item.Value);
            }

            UpdateAmplitudes();
        }

        public void SetGain(float gainDB)
        {
            // Decibels to a linear factor: 6 dB gives about 1.995, 20 dB gives 10.
            gain = (float)Math.Pow(10, gainDB / 20.0);
            UpdateAmplitudes();
            glValues.Clear();
        }

        public void SetThreshold(int threshold)
        {
            thresholdPC = threshold;
            glValues.Clear();
        }

        private void UpdateAmplitudes()
        {
            float delta = maxValue - minValue;
            amplitudes.Clear();
            for (int i = 0; i < percents.Count; i++)
            {
                // A higher gain moves each stop to a lower raw value; with range 0..32767, a 50%
                // stop at gain 2 lands at 8191.75.
                float ampl = (float)(minValue + (percents[i] / 100.0) * delta) / gain;
                amplitudes.Add(ampl);
            }
        }

        public Color GetValue(ushort val)
        {
            float v = val;

            if (v < ThresholdAmplitude) return Color.FromArgb(0, 0, 0, 0);

            // -1 marks that no stop has been found yet on that side; ampl1 tracks the closest stop
            // below v and ampl2 the closest above.
            float ampl1 = -1;
            float ampl2 = -1;
            int index1 = -1;
            int index2 = -1;

            for (int i = 0; i < amplitudes.Count; i++)
            {
                if (v == amplitudes[i])
                {
                    ampl1 = amplitudes[i];
                    ampl2 = amplitudes[i];
                    index1 = i;
                    index2 = i;
                    break;
                }

                if (v < amplitudes[i])
                {
                    if ((ampl2 == -1) || (amplitudes[i] < ampl2))
                    {
                        ampl2 = amplitudes[i];
                        index2 = i;
                    }
                }

                if (v > amplitudes[i])
                {
                    if ((ampl1 == -1) || (amplitudes[i] > ampl1))
                    {
                        ampl1 = amplitudes[i];
                        index1 = i;
                    }
                }

            }

            if ((ampl2 == -1) && (ampl1 == -1)) return Color.FromArgb(0, 0, 0);// Undefined;
            // Above the highest stop the highest stop's color is used, and below the lowest stop
            // the lowest stop's color is used.
            if (ampl2 == -1) { return colors[index1]; }
            if (ampl1 == -1) { return colors[index2]; }
            if (ampl1 == ampl2) { return colors[index1]; }

            // Example with the default stops, white at 0 and black at 32767: v 16384 gives dist
            // about 0.50002 and each channel 255 - 127.5, truncated to 127.
            float dist = (v - ampl1) / (ampl2 - ampl1);

            Color c1 = colors[index1];
            Color c2 = colors[index2];

            return Color.FromArgb((int)(c1.R + (dist * (c2.R - c1.R))),
                                  (int)(c1.G + (dist * (c2.G - c1.G))),
                                  (int)(c1.B + (dist * (c2.B - c1.B))));
        }

        public uint GetValueGL(ushort val)
        {
            if (!glValues.ContainsKey(val))
            {
                Color color = GetValue(val);
                // Alpha goes in the top byte, then blue and green, with red in the lowest byte;
                // opaque red becomes 0xFF0000FF.
                uint glValue = (uint)((color.A << 24) +
                            (color.B << 16) +
                            (color.G << 8) +
                            (color.R));
                glValues.Add(val, glValue);
            }
            return glValues[val];
        }
    }
}
