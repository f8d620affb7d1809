/*
 * Computes peak statistics for one vector inside a gate. Callers set Gate, SampleMax and the two
 * flags first, then assign the vector property, whose setter does all the work. It finds the
 * largest envelope value and the largest absolute sample above Gate.LevelADC together with their
 * offsets, and copies Ctp and the packet number from A1560 vectors.
 */
namespace MathildaCrossHatchGUI.Controllers
{
    using AcousticInspectionDataTypes;
    using MathNet.Numerics.LinearAlgebra;
    using System;
    using System.Linq;

    public class VectorStats
    {
        public Gate Gate { get; set; } = new Gate();

        public int SampleMax { get; set; } = 2048;

        public int[] Ctp;
        public int No { get; set; }

        public bool MaxEnvelopeCalculated { get; set; }

        public int MaxEnvelopeValue { get; set; } = 0;
        public int MaxEnvelopeOffset { get; set; } = 0;

        public bool MaxPointCalculated { get; set; }

        public int MaxPointValue { get; set; } = 0;
        public int MaxPointOffset { get; set; } = 0;

        public int SampleRateMhz { get; set; }
        public int Speed { get; set; }
        public int Length { get; set; }


        /// <summary>
        /// Stays empty unless MaxEnvelopeCalculated is true when the vector is assigned.
        /// </summary>
        public AcousticInspectionVector Envelope { get; private set; } = new AcousticInspectionVector(0);

        public AcousticInspectionVector vector
        {
            set
            {
                // Orders the gate bounds so a reversed gate still works, then clamps them to the
                // vector. The end is exclusive: a gate of 800..200 on 500 samples scans 200
                // through 499.
                int sampleStart = Math.Min(Gate.EndSamples, Gate.StartSamples);
                int sampleEnd = Math.Max(Gate.EndSamples, Gate.StartSamples);
                Length = value.Count;
                if (sampleEnd > Length)
                {
                    sampleEnd = Length;
                }

                if (sampleStart < 0)
                {
                    sampleStart = 0;
                }

                if (MaxEnvelopeCalculated)
                {
                    Envelope = EnvelopeBuilder.BuildEnvelope(value);

                    for (int i = sampleStart; i < sampleEnd; i++)
                    {
                        // A value must be strictly above the gate level. The search starts from
                        // the current MaxEnvelopeValue, which is 0 on a new instance.
                        if (Envelope[i] > Gate.LevelADC && Envelope[i] > MaxEnvelopeValue)
                        {
                            MaxEnvelopeValue = Envelope[i];
                            MaxEnvelopeOffset = i;
                        }
                    }

                    // Caps the reported envelope value at SampleMax.
                    if (MaxEnvelopeValue > SampleMax)
                    {
                        MaxEnvelopeValue = SampleMax;
                    }
                }

                if (MaxPointCalculated)
                {
                    for (int i = sampleStart; i < sampleEnd; i++)
                    {
                        // Compares absolute values but stores the signed sample, and the first of
                        // two equal peaks wins. With level 500, samples -900 and 800 give -900.
                        if (Math.Abs(value[i]) > Gate.LevelADC && Math.Abs(value[i]) > Math.Abs(MaxPointValue))
                        {
                            MaxPointValue = value[i];
                            MaxPointOffset = i;
                        }
                    }
                }

                var ava = value as A1560V01AcousticInspectionVector;
                if (ava != null)
                {
                    // Copies only the first three Ctp entries into a new array.
                    Ctp = new int[] { ava.Ctp[0], ava.Ctp[1], ava.Ctp[2]};
                    No = ava.PacketNo;
                }
            }
        }
    }
}
