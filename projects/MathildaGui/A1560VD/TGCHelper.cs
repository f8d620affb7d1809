/*
 * Builds a per-sample gain array for an A-scan from gain points spaced evenly in time.
 * GetTgcArrayForA1560 converts the start and the spacing into sample counts. It then uses
 * GainCorrector once to pick a single fixed gain for the whole scan. For each sample, it asks the
 * same GainCorrector for a fine gain measured against that fixed gain. GainCorrector keeps only
 * the results of its last SetGainDb call, so each result must be read before the next call.
 */
using System;
using System.Linq;

namespace A1560VD
{
    class TGCHelper
    {
        /// <summary>
        /// Holds the fixed gain chosen by the last GetTgcArrayForA1560 call; it keeps its old value
        /// when that call returns null or the A-scan has zero samples.
        /// </summary>
        public int BaseGain { get; private set; }
        /// <summary>
        /// обработка массива точек ВРЧ.
        /// </summary>
        /// <param name="tgcPoints">массив точек ВРЧ, полученных с ПК</param>
        /// <param name="tgcStartmm">Начало ВРЧ в мм</param>
        /// <param name="mmToSamples">количество отсчетов, за которое звук проходит 1мм</param>
        /// <param name="sampleRate">частота дискретизации</param>
        /// <param name="baseGain">базовый коэффициент усиления</param>
        /// <param name="ascanSamplesCount">колличество отсчетов А-скана</param>
        /// <returns>массив коэффициентов усиления для A1560</returns>
        public int[] GetTgcArrayForA1560(float[] tgcPoints, float tgcStartmm, float tgcPointsInterval_ns, float mmToSamples, int sampleRate,
            int baseGain, int ascanSamplesCount)
        {
            // Returns null rather than an empty array when the points are null, fewer than two, or
            // the spacing is not positive.
            if (tgcPoints == null || tgcPointsInterval_ns <= 0 || tgcPoints.Length < 2)
            {
                return null;
            }

            // Both casts truncate. Example: 2 mm at 10 samples per mm gives a start of 20, and 500
            // ns with a sampleRate of 100 gives (500 / 1000) * 100 = 50 samples per point.
            int tgcStart = (int)(tgcStartmm * mmToSamples);
            int tgcInterval = (int)(tgcPointsInterval_ns / 1000f * sampleRate);
            int[] tgcArray = new int[ascanSamplesCount];

            var gc = new GainCorrector();
            // one fixed gain for the whole A-scan, the one of its lowest gain: the fine gains are set against it
            gc.SetGainDb(baseGain + Math.Min(0, tgcPoints.Min()));
            int fixedGain = gc.FixedGain;

            for (int i = 0; i < ascanSamplesCount; i++)
            {
                // With start 20 and 50 samples per point, sample 125 gives (125 - 20) / 50 = 2 and
                // takes tgcPoints[2]. Sample 10 gives -10 / 50, which C# truncates to 0, so only
                // the i >= tgcStart test below keeps samples before the start out of point 0.
                int tgcPointNum = (i - tgcStart) / tgcInterval;

                if (i >= tgcStart && tgcPointNum >= 0 && tgcPointNum < tgcPoints.Length)
                {
                    gc.SetGainDb(baseGain + tgcPoints[tgcPointNum], fixedGain);
                }
                else
                {
                    // Samples before the start or past the last point get only the base gain.
                    gc.SetGainDb(baseGain, fixedGain);
                }

                tgcArray[i] = gc.FineGain;
                // The fixed gain was passed in, so this value is the same on every pass.
                this.BaseGain = gc.FixedGain;
            }

            return tgcArray;
        }
    }

    /// <summary>
    /// Splits a gain in dB into a fixed step and a fine value; callers read FixedGain and FineGain
    /// after SetGainDb.
    /// </summary>
    class GainCorrector
    {
        private const int tgc0VoltsValue = 8200;
        private const int tgcHalfRangeValue = 6928;

        private const int minTgcValue = 1272;
        private const int tgcRange = 13856;

        public int FixedGain { get; private set; }
        public int FineGain { get; private set; }

        /// <summary>
        /// A given fixedGain is used as is; otherwise it is derived from gainDb. The remainder
        /// above it is clamped to 0..40 and mapped inversely: 40 gives 1272, 20 gives 6928 + 1272 =
        /// 8200, 0 gives 15128. Example: 35 dB with fixed 20 leaves 15, giving (25 / 40) * 13856 +
        /// 1272 = 9932.
        /// </summary>
        public void SetGainDb(float gainDb, int? fixedGain = null)
        {
            this.FixedGain = fixedGain ?? GetFixedGain(gainDb);

            float gainAdc = gainDb - FixedGain;

            if (gainAdc > 40)
                gainAdc = 40;

            if (gainAdc < 0)
                gainAdc = 0;

            this.FineGain = (int)((40 - gainAdc) / 40 * tgcRange + minTgcValue);

        }

        /// <summary>
        /// Later tests override earlier ones. The result is -20 below 0, 0 from 0 up to 20, 20 from
        /// 20 up to 40, and 40 from 40 up, values above 80 included.
        /// </summary>
        private int GetFixedGain(float value)
        {
            int result = 0;

            if (value < -20)
            {
                result = -20;
            }

            if (value > 80)
            {
                result = 80;
            }

            if (value < 0)
            {
                result = -20;
            }

            if (value >= 20)
            {
                result = 20;
            }

            if (value >= 40)
            {
                result = 40;
            }

            return result;
        }
    }
}
