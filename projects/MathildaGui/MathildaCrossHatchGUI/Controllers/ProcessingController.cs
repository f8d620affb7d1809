/*
 * Provides static helpers for signal amplitude and the CorrectionCurve used on B-scan data.
 * CorrectionCurve averages each vector's peak amplitude by position Ctp[1], keeping separate
 * tables for even and odd Ctp[0]. It then scales vectors so that each position's average matches
 * the largest average of the same parity. MaxAmplitudeValue supplies the per-vector peak for it,
 * and CalculateDscan reduces a batch to one peak-to-peak value per vector.
 */
namespace MathildaCrossHatchGUI.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using AcousticInspectionDataTypes;
    using Utilities;

#pragma warning disable 1591
    public class ProcessingController : IDisposable
    {
        int _prevCtp2;
        int _vectorsSinceLastDensityCheck;

        public AcousticInspectionData CorrectionCurve { get; private set; }

        public bool DataQueueValid { get; set; }

        public int AscanLength { get; set; }

        /// <summary>
        /// Returns the largest absolute sample over an inclusive range: GateStart 10 and GateEnd 20
        /// cover 11 samples. Casting to int before Math.Abs lets -32768 become 32768 without
        /// overflow. GetRange throws if the range runs past the vector.
        /// </summary>
        public static int MaxAmplitudeValue(AcousticInspectionVector Ascan, int GateStart, int GateEnd)
        {
            List<short> range = Ascan.GetRange(GateStart, GateEnd - GateStart + 1);
            int m = Math.Abs((int)range.Max());
            int mm = Math.Abs((int)range.Min());
            return (m > mm) ? m : mm;
        }

        private void Init()
        {      
        }

        public void Dispose()
        {
        }



        /// <summary>
        /// Returns one vector holding one peak-to-peak value per input vector, clamped to
        /// short.MaxValue: a max of 1000 and a min of -500 give 1500. An empty input vector makes
        /// Max throw.
        /// </summary>
        public static AcousticInspectionData CalculateDscan(AcousticInspectionData aScans)
        {
            AcousticInspectionVector result =new A1560V01AcousticInspectionVector();
            foreach (var vector in aScans)
            {
                result.Add((short)Math.Min(short.MaxValue, vector.Max() - vector.Min()));
            }
            AcousticInspectionData data = new AcousticInspectionData(1);
            data.Add(result);
            return data;
        }
    } 
#pragma warning restore 1591

    /// <summary>
    /// Per-position gain table built once from calibration data and then applied by Correct.
    /// </summary>
    public class CorrectionCurve
    {
        /// <summary>
        /// Maps Ctp[1] to the integer running mean of peak amplitude. The matching counts table
        /// holds the number of vectors behind each mean.
        /// </summary>
        private Dictionary<int, int> even = new Dictionary<int, int>();
        private Dictionary<int, int> even_counts = new Dictionary<int, int>();
        private Dictionary<int, int> odd = new Dictionary<int, int>();
        private Dictionary<int, int> odd_counts = new Dictionary<int, int>();
        /// <summary>
        /// The largest mean of each parity, or 0 when that parity has no data. It is the target
        /// every position is scaled to.
        /// </summary>
        private int even_level;
        private int odd_level;

        public CorrectionCurve(AcousticInspectionData data)
        {
            foreach (A1560V01AcousticInspectionVector vector in data)
            {
                // Null entries are skipped. The foreach cast makes a vector of another type throw.
                if (vector != null)
                {
                    int cscan_pt = vector.Ctp[1];
                    int ascan_no = vector.Ctp[0];
                    var ascan_type = (ascan_no % 2 == 0) ? even : odd;
                    var counts_type = (ascan_no % 2 == 0) ? even_counts : odd_counts;
                    // The peak is taken over the whole vector, not a gate.
                    int amp_value = ProcessingController.MaxAmplitudeValue(vector, 0, vector.Count - 1);
                    if (counts_type.ContainsKey(cscan_pt))
                    {
                        counts_type[cscan_pt] += 1;
                        // A mean of 100 that becomes count 2 with a new amplitude of 150 gives
                        // (100*1+150)/2 = 125.
                        ascan_type[cscan_pt] = (ascan_type[cscan_pt]*(counts_type[cscan_pt]-1) + 
                                                amp_value)/counts_type[cscan_pt];
                    }
                    else
                    {
                        counts_type[cscan_pt] = 1;
                        ascan_type[cscan_pt] = amp_value;
                    }
                }
            }

            // Aggregate keeps the entry with the larger value, and the left one on ties.
            even_level = even.Count == 0 ? 0 : even.Aggregate((l, r) => l.Value > r.Value ? l : r).Value;
            odd_level = odd.Count == 0 ? 0 : odd.Aggregate((l, r) => l.Value > r.Value ? l : r).Value;
        }

        /// <summary>
        /// Performs Vector correction
        /// </summary>
        /// <param name="vector">Vector instance to be corrected</param>
        public void Correct(AcousticInspectionVector vector)
        {
            int cscan_pt;
            int ascan_no;
            
            // Vectors without Ctp data are left unchanged.
            var av = vector as A1560V01AcousticInspectionVector;
            if (av != null)
            {
                cscan_pt = av.Ctp[1];
                ascan_no = av.Ctp[0];
            }
            else
            {
                return;
            }
            
            var ascan_type = (ascan_no % 2 == 0) ? even : odd;
            int level = (ascan_no % 2 == 0) ? even_level : odd_level;
            // Skipping a zero mean also prevents division by zero in the loop below.
            if (!ascan_type.ContainsKey(cscan_pt) || ascan_type[cscan_pt] == 0)
                return; // no calibration at this point: left as it is
            for (int i = 0; i < vector.Count; ++i)
            {
                // The gain is level divided by mean, and multiplying first keeps integer
                // precision: with level 200, mean 100 and sample 50, the result is 100. It is then
                // clamped to the short range.
                int correctedValue = vector[i]*level/ascan_type[cscan_pt];
                vector[i] = (short) Math.Max(short.MinValue, Math.Min(short.MaxValue, correctedValue));
            }
        }

        /// <summary>
        /// Performs AcousticInspectionData correction
        /// </summary>
        /// <param name="vectors">AcousticInspectionData instance to be corrected</param>
        public void Correct(AcousticInspectionData vectors)
        {
            // Corrects each vector in place.
            for (int i = 0; i < vectors.Count; ++i)
            {
                Correct(vectors[i]);
            }           
        }

        /// <summary>
        /// Retrieves correction curve data 
        /// </summary>
        public AcousticInspectionData Data
        {
            // Exports only the even-parity curve as one single-sample vector per position, with
            // Ctp set to {0, position, 0}, in dictionary order.
            get
            {
                AcousticInspectionData data = new AcousticInspectionData(even.Count);
                foreach (KeyValuePair<int, int> pair in even)
                {
                    var vector = new A1560V01AcousticInspectionVector() {Ctp = new[] {0, pair.Key, 0}};
                    vector.Add((short) pair.Value);
                    data.Add(vector);
                }
                return data;
            }
        }
    }
}
