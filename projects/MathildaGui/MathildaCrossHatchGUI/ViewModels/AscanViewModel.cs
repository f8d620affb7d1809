/*
 * Holds the state an OxyPlot A-scan chart binds to: raw signal, envelope and mirrored envelope,
 * maximum markers with their text, a gate marker and axis label formatters. New data arrives
 * through the DataPoints and VectorStats setters, which replace whole collections and then raise
 * change notices. PlotDisplayType decides which series those setters refresh. AscanUnits and the
 * last seen sample rate turn sample offsets and ADC values into labels, so changing units
 * re-raises the formatter and text notices.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using MathildaCrossHatchGUI.Controllers;
using WPFShared;
using OxyPlot;
using System.Collections.Concurrent;
using System.Linq;
using System.Windows;
using MathildaCrossHatchGUI.Properties;


namespace MathildaCrossHatchGUI.ViewModels
{
    public class AscanViewModel : ViewModelBase
    {
        /// <summary>
        /// The Y range is fixed at -2048..2048 and does not follow AscanUnits.
        /// </summary>
        public double PlotYMax { get; } = 2048;
        public double PlotYMin { get; } = -2048;


        private double _plotXMax = 1024;
        /// <summary>
        /// This rate converts offsets for labels and marker text. It starts at 100 and changes only
        /// when a DataPoints assignment finds a different AscanUnits.SampleRateMhz.
        /// </summary>
        private int _lastVectorSamplingRate = 100;

        private AscanUnitsHelper _ascanUnits = new AscanUnitsHelper();


        private VectorStats _vectorStats = new VectorStats();
        
        public VectorStats VectorStats
        {
            get { return this._vectorStats; }
            set
            {
                this._vectorStats = value;
                // The envelope marker needs a positive maximum, while the point marker below
                // accepts any nonzero value, negative peaks included.
                MaxEnvelopeMarkerVisible = value.MaxEnvelopeCalculated &&
                                           value.MaxEnvelopeValue > 0;
                if (this.MaxEnvelopeMarkerVisible)
                {
                    MaxEnvelopePosition = new DataPoint(VectorStats.MaxEnvelopeOffset, VectorStats.MaxEnvelopeValue);
                    OnPropertyChanged(nameof(MaxEnvelopePosition));
                    OnPropertyChanged(nameof(this.MaxEnvelopeText));
                }
                else
                {
                    // A hidden marker is parked at x = -100, above SampleMax, away from the
                    // plotted data rather than removed; its text is not re-raised in this case.
                    MaxEnvelopePosition = new DataPoint(-100, AscanUnits.SampleMax + 100);
                    OnPropertyChanged(nameof(MaxEnvelopePosition));
                }

                MaxPointMarkerVisible = value.MaxPointCalculated &&
                                           value.MaxPointValue != 0;
                if (this.MaxPointMarkerVisible)
                {
                    MaxPointPosition = new DataPoint(VectorStats.MaxPointOffset, VectorStats.MaxPointValue);
                    OnPropertyChanged(nameof(MaxPointPosition));
                    OnPropertyChanged(nameof(this.MaxPointText));
                }
                else
                {
                    MaxPointPosition = new DataPoint(-100, AscanUnits.SampleMax + 100);
                    OnPropertyChanged(nameof(MaxPointPosition));
                }

                // When the envelope is hidden, the previous envelope series stay as they were and
                // are not cleared.
                if (EnvelopeIsVisible)
                {
                    this.AscanEnvelopeDataPoints = new ObservableCollection<DataPoint>(ToDataPoints(value.Envelope));
                    // The mirror is a negated copy: an envelope sample of 300 becomes -300.
                    this.AscanEnvelopeDataPointsMirror = new ObservableCollection<DataPoint>(ToDataPoints(value.Envelope, true));
                    OnPropertyChanged(nameof(AscanEnvelopeDataPoints));
                    OnPropertyChanged(nameof(AscanEnvelopeDataPointsMirror));
                }

            }
        }

        public string MaxEnvelopeText
        {
            get
            {
                // The offset is converted with the rate of the last vector, not any newer rate
                // already set in AscanUnits.
                var sample = AscanUnitsHelper.FromSamples(this.VectorStats.MaxEnvelopeOffset, AscanUnits.PlotXUnits, this._lastVectorSamplingRate, AscanUnits.SpeedOfSoundMetersPerSec);
                string strSample = sample.ToString(System.Globalization.CultureInfo.CurrentCulture);

                var ampl = AscanUnits.FromAdcValue(this.VectorStats.MaxEnvelopeValue);
                string strAmpl = ampl.ToString(System.Globalization.CultureInfo.CurrentCulture);

                string strAmplUnits = AscanUnits.PlotYUnits == PlotYUnitsEnum.Percent ? "%" : "";

                // Only mm and μS get a suffix; any other X unit shows the bare number.
                string strSampleUnits = (AscanUnits.PlotXUnits == PlotXUnitsEnum.mm ? "mm" : AscanUnits.PlotXUnits == PlotXUnitsEnum.μS ? "μS" : "");

                // Gives text such as "↙ 12,5mm , 40%" under a culture with comma decimals; the
                // arrow leads here and trails in MaxPointText.
                string maxEnvText = "↙ " + strSample + strSampleUnits + " , " + strAmpl + strAmplUnits;

                return maxEnvText;
            }
        }

        public string MaxPointText
        {
            get
            {
                var sample = AscanUnitsHelper.FromSamples(this.VectorStats.MaxPointOffset, AscanUnits.PlotXUnits, this._lastVectorSamplingRate, AscanUnits.SpeedOfSoundMetersPerSec);
                string strSample = sample.ToString(System.Globalization.CultureInfo.CurrentCulture);

                var ampl = AscanUnits.FromAdcValue(this.VectorStats.MaxPointValue);
                string strAmpl = ampl.ToString(System.Globalization.CultureInfo.CurrentCulture);

                string strAmplUnits = AscanUnits.PlotYUnits == PlotYUnitsEnum.Percent ? "%" : "";

                string strSampleUnits = (AscanUnits.PlotXUnits == PlotXUnitsEnum.mm ? "mm" : AscanUnits.PlotXUnits == PlotXUnitsEnum.μS ? "μS" : "");

                string maxEnvText = strSample + strSampleUnits + " , " + strAmpl + strAmplUnits + " ↘";

                return maxEnvText;
            }
        }

        private bool _maxEnvelopeMarkerVisible = false;
        /// <summary>
        /// Индикатор амплитуды огибающей в строке состояния
        /// </summary>
        public bool MaxEnvelopeMarkerVisible
        {
            get { return this._maxEnvelopeMarkerVisible; }
            set
            {
                this._maxEnvelopeMarkerVisible = value;
                OnPropertyChanged(nameof(MaxEnvelopeMarkerVisible));
            }
        }

        private bool _maxPointMarkerVisible = false;
        /// <summary>
        /// Индикатор амплитуды в строке состояния
        /// </summary>
        public bool MaxPointMarkerVisible
        {
            get { return this._maxPointMarkerVisible; }
            set
            {
                this._maxPointMarkerVisible = value;
                OnPropertyChanged(nameof(MaxPointMarkerVisible));
            }
        }

        private bool _signalIsVisible = false;
        /// <summary>
        /// y_signal
        /// </summary>
        public bool SignalIsVisible
        {
            get { return this._signalIsVisible; }
            set
            {
                this._signalIsVisible = value;
                OnPropertyChanged(nameof(SignalIsVisible));
            }
        }

        private bool _envelopeIsVisible = false;

        /// <summary>
        /// y_enveloppe
        /// </summary>
        public bool EnvelopeIsVisible
        {
            get { return this._envelopeIsVisible; }
            set
            {
                this._envelopeIsVisible = value;
                OnPropertyChanged(nameof(EnvelopeIsVisible));
            }
        }

        private ObservableCollection<DataPoint> _gateMarker;
        /// <summary>
        /// gate
        /// </summary>
        public ObservableCollection<DataPoint> GateMarker
        {
            get { return this._gateMarker; }
            private set
            {
                this._gateMarker = value;
                OnPropertyChanged(nameof(GateMarker));
                // A new gate also re-raises the Y formatter, so the Y labels are redrawn together
                // with the gate.
                OnPropertyChanged(nameof(PlotYLabelFormatter));
            }
        }

        /// <summary>
        /// Evaluates to 1638 unless assigned; assigning it raises no change notice.
        /// </summary>
        public int RulerLevel { get; set; } = 1024 + 614;

        public double PlotXMax
        {
            get { return this._plotXMax; }
            set
            {
                // Skipping an equal value avoids a notice for each vector of unchanged length.
                if (value == this._plotXMax) return;
                this._plotXMax = value;
                OnPropertyChanged(nameof(PlotXMax));
            }
        }

        /// <summary>
        /// форматтер оси х
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string xFormatter(double value)
        {
            var format = AscanUnits.PlotXUnits == PlotXUnitsEnum.mm ? "mm" : AscanUnits.PlotXUnits == PlotXUnitsEnum.μS ? "μS" : "";
            // Tick values are truncated to whole samples before conversion, so a tick at 10.7 is
            // labelled as sample 10.
            double data = AscanUnitsHelper.FromSamples((int)value, AscanUnits.PlotXUnits, this._lastVectorSamplingRate, AscanUnits.SpeedOfSoundMetersPerSec);
            return data.ToString(System.Globalization.CultureInfo.CurrentCulture) + format;
        }
        /// <summary>
        /// форматтер оси у
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private string yFormatter(double value)
        {
            // The tick value is truncated to int before conversion, as on the X axis.
            double data = AscanUnits.FromAdcValue((int)value);
            return data.ToString(System.Globalization.CultureInfo.CurrentCulture);
        }

        /// <summary>
        /// форматтер оси х
        /// </summary>
        public Func<double, string> PlotXLabelFormatter
        {
            get
            {
                // Each read returns a new delegate over this instance; the axis only picks up new
                // units when this property is re-raised, as the AscanUnits setter does.
                return this.xFormatter;
            }
        }

        /// <summary>
        /// форматтер оси y
        /// </summary>
        public Func<double, string> PlotYLabelFormatter
        {
            get
            {
                return this.yFormatter;
            }
        }


        public ObservableCollection<DataPoint> AscanDataPoints { get; set; } = new ObservableCollection<DataPoint>();
        public ObservableCollection<DataPoint> AscanEnvelopeDataPoints { get; set; } = new ObservableCollection<DataPoint>();
        public ObservableCollection<DataPoint> AscanEnvelopeDataPointsMirror { get; set; } = new ObservableCollection<DataPoint>();

        public DataPoint MaxEnvelopePosition { get; set; } = new DataPoint(-10000, 0);
        public DataPoint MaxPointPosition { get; set; } = new DataPoint(-10000, 0);


        public List<DataPoint> DataPoints
        {
            set
            {

                // The X range follows the vector length, for example 512 points give a maximum of
                // 512, even while the signal is hidden.
                this.PlotXMax = value.Count;

                // The Gate notice is raised only on the first vector at a new rate, because the
                // stored rate is updated right after.
                if (this._lastVectorSamplingRate != this.AscanUnits.SampleRateMhz)
                {
                    OnPropertyChanged(nameof(Gate));
                    this._lastVectorSamplingRate = this.AscanUnits.SampleRateMhz;
                }

                // With the signal hidden, the X range and rate still update, but the old
                // AscanDataPoints are kept.
                if (!SignalIsVisible) return;
                AscanDataPoints = new ObservableCollection<DataPoint>(value);
                OnPropertyChanged(nameof(AscanDataPoints));
            }
        }

        public AscanUnitsHelper AscanUnits
        {
            get { return this._ascanUnits; }
            set
            {
                // Marker positions are not recomputed here; only the formatters and marker texts
                // are re-raised.
                this._ascanUnits = value;
                OnPropertyChanged(nameof(PlotXLabelFormatter));
                OnPropertyChanged(nameof(PlotYLabelFormatter));
                OnPropertyChanged(nameof(MaxEnvelopeText));
                OnPropertyChanged(nameof(MaxPointText));
            }
        }

        private Gate _gate = new Gate() { StartSamples = 0 }; 

        /// <summary>
        /// Write-only: the gate is turned into GateMarker at once, and nothing keeps the gate
        /// itself.
        /// </summary>
        public Gate Gate { set => GateMarker = MakeGateMarker(value); }

        /// <summary>
        /// Draws a tick at each end plus a line at the gate level. Start 100, end 300, level 500
        /// give (100,515), (100,499), (100,500), (300,500), (300,499), (300,515).
        /// </summary>
        private ObservableCollection<DataPoint> MakeGateMarker(Gate value)
        {
            return new ObservableCollection<DataPoint>
            {
                new DataPoint(value.StartSamples, value.LevelADC + 15),
                new DataPoint(value.StartSamples, value.LevelADC - 1),
                new DataPoint(value.StartSamples, value.LevelADC),
                new DataPoint(value.EndSamples, value.LevelADC),
                new DataPoint(value.EndSamples, value.LevelADC - 1),
                new DataPoint(value.EndSamples, value.LevelADC + 15)
            };
        }

        /// <summary>
        /// The stored type starts as rf, but both visibility flags stay false until PlotDisplayType
        /// is assigned.
        /// </summary>
        private int _plotDisplayType = ((int)  PlotDisplayTypeEnum.rf);

        public int PlotDisplayType
        {
            get { return this._plotDisplayType; }
            set
            {
                this._plotDisplayType = value;
                // rf shows both series, envelope and signal show one each, and any other value
                // hides both.
                this.EnvelopeIsVisible = this._plotDisplayType == (int) PlotDisplayTypeEnum.rf ||
                                         this._plotDisplayType == (int) PlotDisplayTypeEnum.envelope;
                this.SignalIsVisible = this._plotDisplayType == (int) PlotDisplayTypeEnum.rf ||
                                       this._plotDisplayType == (int) PlotDisplayTypeEnum.signal;
            }
        }

        /// <summary>
        /// X is the sample index counted from 0.
        /// </summary>
        private List<DataPoint> ToDataPoints(List<short> ascan, bool invert = false)
        {
            var resultDataPoints =
                new List<DataPoint>(ascan.Count);
            int i = 0;
            foreach (var item in ascan)
            {
                // Negation is done in int, so -32768 becomes 32768 without wrapping.
                resultDataPoints.Add(new DataPoint(i++, invert ? -item : item));
            }

            return resultDataPoints;
        }
    }
}
