/*
 * Holds a test variant of the predictor, the point types shared by the algorithm, and
 * RasterSelection, which matches recorded trigger points to raster lines. HardwarePredictorForTest
 * keeps one integer ID per sample, in a window parallel to the samples, and reports found or lost
 * points as text lines through PacketSenderForTest. RasterSelection consumes one raster line per
 * trigger line. It collects trigger points until IsEndOfLine, fixes the per-line point count once,
 * and emits 2 * half + 1 results around the trigger point nearest the raster line's middle.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonUtilities;

namespace TrigerAlgorithm {
    public class HardwarePredictorForTest : HardwarePredictor {
        public HardwarePredictorForTest(int storageDepth) : base(storageDepth) { }
        public new PacketSenderForTest SetRaster(List<List<RasterPoint>> raster) {
            base.SetRaster(raster);
            return packetSender;
        }

        public void NewLANDALIAPoint(LANDALIAPoint point, int id) {
            if (!CheckRasterIndex(point)) { return; }
            AddToBuffer(point, id);
            ProceedPoint();
        }

        protected List<int> _idBuffer = new List<int>();

        protected new PacketSenderForTest packetSender { get { return (PacketSenderForTest)_packetSender; } }

        protected override void InitializePacketSender() {
            _packetSender = new PacketSenderForTest();
        }

        protected override void ClearBuffers() {
            base.ClearBuffers();
            _idBuffer.Clear();
        }

        /// <summary>
        /// Trims the ID window before the base call, which sees the same count and trims the sample
        /// window. This keeps LastId paired with LastLandaliaPoint.
        /// </summary>
        protected void AddToBuffer(LANDALIAPoint point, int id) {
            if (_landaliaPointsBuffer.Count == _depth) {
                _idBuffer.RemoveAt(0);
            }
            _idBuffer.Add(id);
            AddToBuffer(point);
        }

        protected LANDALIAPoint LastLandaliaPoint { get { return _landaliaPointsBuffer[_landaliaPointsBuffer.Count - 1]; } }
        protected int LastId { get { return _idBuffer[_idBuffer.Count - 1]; } }

        protected override void SendFoundPosition(float timeToRasterPoint) {
            packetSender.SendPacket(_currentIndex_k, _currentScan_i, LastId, timeToRasterPoint);
        }
    }
    public class PacketSenderForTest : PacketSender {
        public event Action<string> TestLineEvent;

        public override void PositionLost(int index, int scan) {
            // Packs the index into the high 32 bits and the scan into the low bits: index 2 and
            // scan 5 give 2 * 4294967296 + 5 = 8589934597.
            long id = (((long)index) << 32) + scan;
            if (TestLineEvent != null) { TestLineEvent(String.Format("Position {0}-{1} ({2}) is lost", index, scan, id)); }
        }

        public void SendPacket(int index, int scan, int id, float timeToRasterPoint) {
            long id2 = (((long)index) << 32) + scan;
            if (TestLineEvent != null) {
                TestLineEvent(String.Format("Position {0}-{1} ({2}) after ID={3} wait {4} us", index, scan, id2, id, timeToRasterPoint));
            }
        }
    }

    public class TriggerResultPoint {
        public OrientedPoint Coordinate; // координаты точки
        public long Id; // уникальный идентификатор точки (pltIndex, pointIndex)
        public long TrgId; // уникальный идентификатор из триггер-файла
        public float dist; // расстояние до растрового скана
        /// <summary>
        /// Unpacks Id in the layout CreateNewRasterLine builds: the low 32 bits hold the slot in
        /// the line and the high bits hold the line index.
        /// </summary>
        public override string ToString() {
            return String.Format("scan={0} index={1} trgId={2} coord={3}",
                (int)Id, (int)(Id >> 32), TrgId, Coordinate);
        }
    }
    public class TriggerPoint : OrientedPointID {
        public int LineNumber;
        public float TimeDelay_mus;
        /// <summary>
        /// Copies position and orientation into a new raster point that carries the given ID.
        /// </summary>
        public RasterPoint ToRasterPoint(long id) { return new RasterPoint() { 
                ID = id,
                X = X, Y = Y, Z = Z,
                A = A, B = B, C = C 
            }; }
    }

    public class LANDALIAPoint : OrientedPoint {
        public int LineNumber;//CurrentLineNumber of LANDALIA
    }

    public class RasterPoint : OrientedPointID {
    }

    public class RasterSelection : ISelection {
        protected const float startDistance = 500;

        protected bool _isInit;

        protected bool _startNewLine;

        protected List<List<RasterPoint>> _raster;
        protected List<RasterPoint> _currentRasterLine;
        protected RasterPoint _lastRasterPoint;
        
        protected List<TriggerPoint> _currentLANDALIALine;

        protected float longRasterLine;
        protected int _rasterLineHalfPointCount;
        protected int _rasterLineMiddleIndex;

        protected int _currentIndex;
        protected float _currentDist;

        public RasterSelection() {
            _isInit = false;
        }

        /// <summary>
        /// Lines are later removed from the list passed in here, one per trigger line. The half
        /// point count stays -1 until the first line ends.
        /// </summary>
        public void SetRaster(List<List<RasterPoint>> raster, int multiplicityFactor) {
            _raster = raster;
            AnalyseRaster();
            _isInit = true;
            
            _startNewLine = true;
            _rasterLineHalfPointCount = -1;
            _currentIndex = -1;
            _currentLANDALIALine = new List<TriggerPoint>();
        }

        /// <summary>
        /// Records the length of the longest line, measured as the sum of distances between
        /// consecutive points, and the middle index of the first line, which is then used for every
        /// line.
        /// </summary>
        protected void AnalyseRaster() {
            float maxLineLength = 0;
            for (int i = 0; i < _raster.Count; i++) {
                float rasterLineLength = LineLength(_raster[i]);
                if (maxLineLength < rasterLineLength) {
                    maxLineLength = rasterLineLength;
                }
            }
            longRasterLine = maxLineLength;
            _rasterLineMiddleIndex = _raster[0].Count / 2;
        }

        private float LineLength(List<RasterPoint> rasterLine) {
            float result = 0;
            for (int i = 0; i < rasterLine.Count - 1; i++) {
                result += rasterLine[i].Distance(rasterLine[i + 1]);
            }
            return result;
        }

        /// <summary>
        /// Each new line takes and removes the first remaining raster line, so the raster must
        /// still have a line left. Points are collected until IsEndOfLine; the result line is then
        /// published, and the next point starts a new line.
        /// </summary>
        public void NewTriggerPoint(TriggerPoint point) {
            if (!_isInit) { return; }
            if (_startNewLine) {
                _currentLANDALIALine.Clear();
                _currentRasterLine = _raster[0];
                _raster.RemoveAt(0);
                _lastRasterPoint = _currentRasterLine[_currentRasterLine.Count - 1];
                _currentDist = startDistance;
                _currentIndex++;
                _startNewLine = false;
            }

            _currentLANDALIALine.Add(point);
            if (!IsEndOfLine(point)) { return; }
            
            if (_rasterLineHalfPointCount == -1) { FindLandaliaResolution(); }

            TriggerResultPoint[] matching = CreateNewRasterLine();
            OnNewFoundData(matching);

            _startNewLine = true;
        }

        /// <summary>
        /// Ends the line when the distance to the raster line's last point grows after having
        /// dropped below 1. Example: distances 5, 2, 0.6, 0.9 end the line at 0.9. The point that
        /// ends the line stays in the collected line.
        /// </summary>
        private bool IsEndOfLine(TriggerPoint point) {
            float distance = _lastRasterPoint.Distance(point);
            if (distance > _currentDist && _currentDist < 1) {
                return true;
            } else {
                _currentDist = distance;
                return false;
            }
        }
        /// <summary>
        /// Runs once, on the first line. The largest spacing between consecutive trigger points,
        /// skipping about 10% at each end, sets the half count. A longest raster line of 100 and a
        /// spacing of 2.5 give 40 / 2 = 20, so every result line has 41 points.
        /// </summary>
        private void FindLandaliaResolution() {
            float maxDiff = 0;
            int index = (int)(0.1f * _currentLANDALIALine.Count);
            for (int i = index; i < _currentLANDALIALine.Count - index && i + 1 < _currentLANDALIALine.Count; i++) {
                float diff = _currentLANDALIALine[i].Distance(_currentLANDALIALine[i + 1]);
                if (maxDiff < diff) {
                    maxDiff = diff;
                }
            }

            _rasterLineHalfPointCount = (int)(longRasterLine / maxDiff) / 2;
        }

        /// <summary>
        /// Odd lines run in reverse, so their middle raster point is mirrored and their results
        /// fill from the top slot down. The trigger point nearest the middle must lie within
        /// startDistance, otherwise this throws.
        /// </summary>
        private TriggerResultPoint[] CreateNewRasterLine() {
            RasterPoint middleRasterPoint =
                _currentRasterLine[_currentIndex % 2 == 0 ? _rasterLineMiddleIndex : _currentRasterLine.Count - _rasterLineMiddleIndex - 1];
            
            int middleLandaliaPointIndex = -1;
            float minDistance = startDistance;
            for (int i = 0; i < _currentLANDALIALine.Count; i++) {
                float distance = middleRasterPoint.Distance(_currentLANDALIALine[i]);
                if (minDistance > distance) {
                    minDistance = distance;
                    middleLandaliaPointIndex = i;
                }
            }

            if (middleLandaliaPointIndex == -1) { throw new Exception(); }

            TriggerResultPoint[] resultLine = new TriggerResultPoint[2 * _rasterLineHalfPointCount + 1];

            int begin = middleLandaliaPointIndex - _rasterLineHalfPointCount;
            int end = middleLandaliaPointIndex + _rasterLineHalfPointCount;

            // With half count 2 and middle trigger index 10, an even line writes points 8, 9, 10,
            // 11 and 12 to slots 0 to 4, and an odd line writes them to slots 4 down to 0. Indices
            // outside the collected line reuse its first or last point.
            int j = _currentIndex % 2 == 0 ? 0 : 2 * _rasterLineHalfPointCount;
            for (int i = begin; i < middleLandaliaPointIndex; i++) {
                TriggerPoint pt = i < 0 ? _currentLANDALIALine[0] : _currentLANDALIALine[i];
                resultLine[j] = new TriggerResultPoint() 
                    { Coordinate = pt, Id = ((long)_currentIndex << 32) + j, TrgId = pt.ID };
                if (_currentIndex % 2 == 0) { j++; } else { j--; }
            }

            resultLine[j] = new TriggerResultPoint() 
                { Coordinate = _currentLANDALIALine[middleLandaliaPointIndex], Id = ((long)_currentIndex << 32) + j, TrgId = _currentLANDALIALine[middleLandaliaPointIndex].ID };

            if (_currentIndex % 2 == 0) { j++; } else { j--; }

            for (int i = middleLandaliaPointIndex + 1; i <= end; i++) {
                TriggerPoint pt = i >= _currentLANDALIALine.Count ? _currentLANDALIALine[_currentLANDALIALine.Count - 1] : _currentLANDALIALine[i];
                resultLine[j] = new TriggerResultPoint() 
                    { Coordinate = pt, Id = ((long)_currentIndex << 32) + j, TrgId = pt.ID };
                if (_currentIndex % 2 == 0) { j++; } else { j--; }
            }

            return resultLine;
        }

        public event Action<List<TriggerResultPoint>> NewCoordinatesLine;

        protected void OnNewFoundData(TriggerResultPoint[] matching) {
            if (NewCoordinatesLine != null) { NewCoordinatesLine(matching.ToList()); }
        }

        public event Action<List<TriggerResultPoint>> NewCoordinatesPortion;

        public event Action<List<long>> NotUsedData;

        public bool IsInitialized() {
            return _isInit;
        }


        public void Finish() {
        }
    }
}
