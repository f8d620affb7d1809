/*
 * Concrete pipeline stages. The transparent stage forwards batches unchanged and the ignoring
 * stage drops them. The scan-line stage queues each batch and later writes a line counter into
 * Ctp[0], derived from how the position in Ctp[1] moves. The correction stage divides samples by a
 * curve value chosen by that position. The gate stage reduces each vector to its maximum amplitude
 * inside a gate.
 */
using System;
using System.Threading;
using AcousticInspectionDataTypes;
using Utilities;

namespace MathildaCrossHatchGUI.Controllers
{
    public class TransparentAcousticInspectionDataProcessor : AcousticInspectionDataProcessor
    {
        protected override void ProcessData(AcousticInspectionData acousticInspectionData)
        {
            OnDataProcessed(acousticInspectionData);
        }

        public override void Dispose()
        {
        }
    }

    public class IgnoringAcousticInspectionDataProcessor : AcousticInspectionDataProcessor
    {
        protected override void ProcessData(AcousticInspectionData acousticInspectionData)
        {
        }

        public override void Dispose()
        {
        }
    }

    public class ScanLineNumberingProcessor : AcousticInspectionDataProcessor
    {
        public int InvalidDataCounter { get; set; }

        public Parameters Params { get; set; }

        private int _x;
        /// <summary>
        /// Each reversal of the position, and each repeat of the same position, toggles
        /// DirectionFwd, and every toggle advances Y. With DirectionFwd false and X 0, the inputs
        /// 1, 2, 3, 3 give Y = 1 after the 1 and Y = 2 after the second 3.
        /// </summary>
        private int X
        {
            get => _x;
            set
            {
                if (value == X)
                {
                    DirectionFwd = !DirectionFwd;
                }
                else
                    DirectionFwd = value > X;
                _x = value;
            }
        }

        private int Y { get; set; }

        private bool _directionFwd;

        private bool DirectionFwd
        {
            get => _directionFwd;

            set
            {
                if (DirectionFwd == value)
                    return;

                ++Y;
                _directionFwd = value;
            }
        }

        /// <summary>
        /// Only enqueues the batch. Stamping and forwarding happen later, in AddY, when the queue
        /// raises OnProcessData.
        /// </summary>
        protected override void ProcessData(AcousticInspectionData data)
        {
            _queue.QueueData(data);
        }

        /// <summary>
        /// X is assigned before Y is read, so a vector at a turning point already carries the new
        /// line number.
        /// </summary>
        protected virtual void AddY(AcousticInspectionData data)
        {
            foreach (A1560V01AcousticInspectionVector i in data)
            {
                X = i.Ctp[1];

                i.Ctp[0] = Y;
            }
            OnDataProcessed(data);
        }

        public class Parameters
        {
            public int AscanLength { get; set; }
        }

        public ScanLineNumberingProcessor()
        {
            Init();
        }

        private ProcessingQueue<AcousticInspectionData> _queue;

        /// <summary>
        /// Creates and starts the queue only when none exists, so repeated calls do nothing. After
        /// Dispose clears the queue, a call builds a fresh one.
        /// </summary>
        public void Init()
        {
            if (_queue == null)
            {
                _queue = new ProcessingQueue<AcousticInspectionData>(-1, ThreadPriority.Normal, "PreProcessing Internal Queue");
                _queue.OnProcessData += AddY;

                _queue.DoWork();
            }
        }
        public override void Dispose()
        {
            _queue.OnProcessData -= AddY;
            _queue?.Stop();
            _queue?.Dispose();
            _queue = null;
        }
    }

    public class CorrectionCurveApplyingProcessor : AcousticInspectionDataProcessor
    {
        public AcousticInspectionData CorrectionCurve { get; }

        protected override void ProcessData(AcousticInspectionData acousticInspectionData)
        {
            foreach (A1560V01AcousticInspectionVector i in acousticInspectionData)
            {
                if (i == null) continue;

                // A vector without Ctp uses index 0. The divisor comes from the curve's second
                // vector at that index and defaults to 1 when the curve or that vector is null.
                var z = i.Ctp?[1] ?? 0;

                short correction_value = CorrectionCurve?[1]?[z] ?? 1;
                // Skipping zero avoids a division by zero. Other divisors use integer division,
                // which truncates: 250 / 100 gives 2.
                if (correction_value == 0) continue; // no correction at this point
                for (int j = 0; j < i.Count; j++)
                {
                    i[j] = (short)(i[j] / correction_value);
                }
            }

            OnDataProcessed(acousticInspectionData);
        }

        public CorrectionCurveApplyingProcessor(AcousticInspectionData correctionCurve)
        {
            CorrectionCurve = correctionCurve;
        }

        public override void Dispose()
        {
        }
    }

    public class GateAmplitudeFilteringProcessor : AcousticInspectionDataProcessor
    {
        public int GateStart { get; set; }
        public int GateEnd { get; set; } = int.MaxValue;

        protected override void ProcessData(AcousticInspectionData acousticInspectionData)
        {
            var result = new AcousticInspectionData(acousticInspectionData.Count);
            foreach (AcousticInspectionVector line in acousticInspectionData)
            {
                int last = line.Count - 1;
                // The gate is clamped to the vector's last index. For Count 100, GateStart 120 and
                // GateEnd int.MaxValue, both bounds become 99.
                int gateStart = GateStart, gateEnd = last;
                if (gateStart > last)
                    gateStart = last;
                if (GateEnd < last)
                    gateEnd = GateEnd;

                // Empty vectors are left out of the result. For them, last would be -1.
                if (line.Count == 0)
                    continue;
                var ampl = ProcessingController.MaxAmplitudeValue(line, gateStart, gateEnd);

                // The incoming vector object is cleared and reused, so the caller's batch is
                // changed in place, and each kept vector ends up holding one sample.
                line.Clear();
                line.Add((short)ampl);

                result.Add(line);
            }
            OnDataProcessed(result);
        }

        public override void Dispose()
        {
        }
    }
}
