/*
 * Predicts, from a stream of measured robot positions, when the robot will pass each planned
 * raster point, and reports each point either as found with a wait time or as lost. SetRaster must
 * run first. After that, every sample goes through NewLANDALIAPoint: CheckRasterIndex selects the
 * raster line, AddToBuffer adds the sample to a sliding window, and ProceedPoint decides points
 * from the window's last step and average velocity. PacketSender turns each decision into event
 * text.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace TrigerAlgorithm {
    public class HardwarePredictor {

        public bool IsInitialized { 
            get { return _isInit; }
        }

        public HardwarePredictor(int storageDepth) {
            _isInit = false;
            _depth = storageDepth;
        }

        public PacketSender SetRaster(List<List<RasterPoint>> raster) {
            _raster = raster;
            _isInit = true;
            
            _startNewLine = true;
            _currentIndex_k = -1;
            _currentScan_i = -1;

            InitializePacketSender();
            return packetSender;
        }

        /// <summary>
        /// A pending switch or a higher LineNumber advances k by exactly one and resets the scan
        /// cursor, the closest distance and the window. After a line is finished, the next sample
        /// advances k even if it still has the old LineNumber, so samples are rejected until their
        /// LineNumber reaches k.
        /// </summary>
        protected bool CheckRasterIndex(LANDALIAPoint point) {
            if (!_isInit) { return false; }

            if (_currentIndex_k < point.LineNumber) { _startNewLine = true; }

            if (_startNewLine) {
                if (_raster.Count == 0) { return false; }
                _startNewLine = false;
                
                _currentIndex_k++;
                
                _currentScan_i = 0;
                _currentDistance = startDistance;
                
                ClearBuffers();
            }

            if (_currentIndex_k > point.LineNumber) { return false; }
            if (_currentIndex_k >= _raster.Count) { return false; }

            return true;
        }

        /// <summary>
        /// Needs a non-zero step in the window, because Velocity and GetLastStep depend on it. Each
        /// decided point advances the scan cursor and is checked again with the same sample, so one
        /// sample can settle several raster points in a row.
        /// </summary>
        protected void ProceedPoint() {
            if (NotReadyToPredict) { return; }

            if (RobotJittering()) { return; }

            while (FindNextPoint()) {
                _currentScan_i++;
                _currentDistance = startDistance;

                if (_currentScan_i == _raster[_currentIndex_k].Count) { _startNewLine = true; return; }
            }
        }

        public void NewLANDALIAPoint(LANDALIAPoint point) {
            if (!CheckRasterIndex(point)) { return; }
            AddToBuffer(point);
            ProceedPoint();
        }

        /// <summary>
        /// Skips prediction when the sample has moved farther from the current raster point than
        /// the closest distance seen so far, unless it is within distanceEpsilon of that point. A
        /// nearer sample updates the minimum.
        /// </summary>
        protected bool RobotJittering() {
            RasterPoint currentRasterPoint = _raster[_currentIndex_k][_currentScan_i];
            LANDALIAPoint currentPoint = LastPoint;

            float distance = currentRasterPoint.Distance(currentPoint);

            if (distance <= _currentDistance) {
                _currentDistance = distance;
                return false;
            }
            return (distance > distanceEpsilon);
        }

        /// <summary>
        /// With sigma = 100 and KUKAstepTime = 4000: a time below -100 means the point was already
        /// passed (lost); a time from -100 to 4100 falls within the next sample period (found); a
        /// larger time waits for a later sample.
        /// </summary>
        protected bool FindNextPoint() {
            RasterPoint rasterPoint = _raster[_currentIndex_k][_currentScan_i];
            
            float timeToRasterPoint;
            if (!TimeToNextRasterPoint(rasterPoint, out timeToRasterPoint)) { return false; }
            
            if (timeToRasterPoint < -sigma) {   // position is lost
                packetSender.PositionLost(_currentIndex_k, _currentScan_i);
                return true;
            } else if (timeToRasterPoint <= KUKAstepTime + sigma) { // position is found
                SendFoundPosition(timeToRasterPoint);
                return true;
                
            } else {
                return false;
            }
        }

        /// <summary>
        /// Projects the raster point onto the line through the last two distinct samples.
        /// MathHelper returns the distance from the current sample to that projection, positive
        /// when the projection lies ahead, and dividing by Velocity turns it into time. Except on a
        /// line's first scan point, both samples are first shifted forward along the last direction
        /// by Velocity * KUKAdelayTime, for example 0.0005 * 8000 = 4 units.
        /// </summary>
        protected bool TimeToNextRasterPoint(RasterPoint rasterPoint, out float timeToRasterPoint) {
            timeToRasterPoint = float.NaN;
                    
            LANDALIAPoint	landaliaPointPrev, landaliaPointCurr;
            GetLastStep(out landaliaPointPrev, out landaliaPointCurr);

            float realLandaliaPointCurrX = landaliaPointCurr.X, realLandaliaPointCurrY = landaliaPointCurr.Y, realLandaliaPointCurrZ = landaliaPointCurr.Z;
            float realLandaliaPointPrevX = landaliaPointPrev.X, realLandaliaPointPrevY = landaliaPointPrev.Y, realLandaliaPointPrevZ = landaliaPointPrev.Z;

			if (_currentScan_i != 0) {
				float delayDistance = Velocity * KUKAdelayTime;
                Vector3 vector = LastVector;

				realLandaliaPointCurrX += vector.X * delayDistance; realLandaliaPointCurrY += vector.Y * delayDistance; realLandaliaPointCurrZ += vector.Z * delayDistance;
				realLandaliaPointPrevX += vector.X * delayDistance; realLandaliaPointPrevY += vector.Y * delayDistance; realLandaliaPointPrevZ += vector.Z * delayDistance;
			} 
            float distance;
            
            if (!MathHelper.DistanceFromVectorToProjection(
					realLandaliaPointPrevX, realLandaliaPointPrevY, realLandaliaPointPrevZ,
					realLandaliaPointCurrX, realLandaliaPointCurrY, realLandaliaPointCurrZ,
					rasterPoint.X, rasterPoint.Y, rasterPoint.Z,
					out distance)) {
                return false;
            }
            timeToRasterPoint = distance / Velocity;
            return true;
        }

        protected virtual void SendFoundPosition(float timeToRasterPoint) {
            packetSender.PositionTimer(_currentIndex_k, _currentScan_i, timeToRasterPoint);
        }


        protected const float KUKAstepTime = 4000;
        protected const float KUKAdelayTime = 8000;
        protected const float sigma = 100;
        protected const float startDistance = 500;
        protected const float distanceEpsilon = 0.5f;

        protected bool _isInit;
        protected List<List<RasterPoint>> _raster;
        protected int _currentIndex_k;
        protected int _currentScan_i;
        protected float _currentDistance;

        protected bool _startNewLine;

        /// <summary>
        /// These are parallel windows: _distancesBuffer[i] and _vectorsBuffer[i] describe the step
        /// from _landaliaPointsBuffer[i] to _landaliaPointsBuffer[i + 1].
        /// </summary>
        protected List<LANDALIAPoint> _landaliaPointsBuffer = new List<LANDALIAPoint>();
        protected List<float> _distancesBuffer = new List<float>();
        protected List<Vector3> _vectorsBuffer = new List<Vector3>();

        protected PacketSender _packetSender;
        protected PacketSender packetSender { get { return _packetSender; } }
        protected virtual void InitializePacketSender() {
            _packetSender = new PacketSender();
        }

        protected int _depth;

        protected virtual void ClearBuffers() {
            _landaliaPointsBuffer.Clear();
            _distancesBuffer.Clear();
            _vectorsBuffer.Clear();
        }

        /// <summary>
        /// When the window is full, the oldest sample and its step are dropped together, which
        /// keeps that alignment. A zero-length step stores a null direction that LastVector skips.
        /// Samples (0,0,0) then (3,4,0) store length 5 and direction (0.6, 0.8, 0).
        /// </summary>
        protected void AddToBuffer(LANDALIAPoint point) {
            if (_landaliaPointsBuffer.Count == _depth) {
                _landaliaPointsBuffer.RemoveAt(0);
                _distancesBuffer.RemoveAt(0);
                _vectorsBuffer.RemoveAt(0);
            }
            _landaliaPointsBuffer.Add(point);
            if (_landaliaPointsBuffer.Count > 1) {
                LANDALIAPoint p1 = _landaliaPointsBuffer[_landaliaPointsBuffer.Count - 2];
                LANDALIAPoint p2 = _landaliaPointsBuffer[_landaliaPointsBuffer.Count - 1];
                float dx = p2.X - p1.X, dy = p2.Y - p1.Y, dz = p2.Z - p1.Z;
                float d = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);

                _distancesBuffer.Add(d);

                if (d == 0) {
                    _vectorsBuffer.Add(null);
                } else {
                    _vectorsBuffer.Add(new Vector3(dx / d, dy / d, dz / d));
                }
            }
        }

        protected float Distance {
            get {
                float sum = 0;
                for (int i = 0; i < _distancesBuffer.Count; i++) {
                    sum += _distancesBuffer[i];
                }
                return sum;
            }
        }

        /// <summary>
        /// Treats samples as KUKAstepTime apart: steps of 2, 2 and 2 give 6 / (4000 * 3) = 0.0005
        /// per time unit.
        /// </summary>
        protected float Velocity {
            get {
                if (_distancesBuffer.Count == 0) { return 0; }
				return Distance / (KUKAstepTime * _distancesBuffer.Count);
            }
        }

        protected Vector3 LastVector {
            get {
                for (int i = _vectorsBuffer.Count - 1; i >= 0; i--) {
                    if (_vectorsBuffer[i] != null) {
                        return _vectorsBuffer[i];
                    }
                }
                return new Vector3();
            }
        }
        
        protected LANDALIAPoint LastPoint { 
            get {
                if (_landaliaPointsBuffer.Count == 0) { throw new Exception(); }
                return _landaliaPointsBuffer[_landaliaPointsBuffer.Count - 1]; 
            }
        }

        /// <summary>
        /// Scans backwards over zero-length steps to the latest pair of samples that moved. Callers
        /// must ensure Distance is non-zero.
        /// </summary>
        protected void GetLastStep(out LANDALIAPoint p1, out LANDALIAPoint p2) {
            if (Distance == 0) { throw new Exception(); }
            int index = _distancesBuffer.Count - 1;
            for (; index >= 0; index--) {
                if (_distancesBuffer[index] != 0) { break; }
            }
            if (index == -1) { throw new Exception(); }
            p1 = _landaliaPointsBuffer[index];
            p2 = _landaliaPointsBuffer[index + 1];
        }

        protected bool NotReadyToPredict { get { return Distance == 0; } }
    }

    /// <summary>
    /// TCPEvent carries lost and found notices, and CTPEvent carries the timed send. IDcounter
    /// numbers found points starting from zero; each PositionTimer call uses the current value and
    /// then increments it.
    /// </summary>
    public class PacketSender {
        protected long IDcounter;

        public event Action<String> TCPEvent;
        public event Action<String> CTPEvent;

        public virtual void PositionLost(int index, int scan) {
            if (TCPEvent != null) {
                TCPEvent(String.Format("Position {0}-{1} is lost", index, scan));
            }
        }
        protected void OnPositionTimer(int index, int scan, long id) {
            if (TCPEvent != null) {
                TCPEvent(String.Format("Position {0}-{1} with ID = {2}", index, scan, id));
            }
        }
        public void PositionTimer(int index, int scan, float time) {
            if (CTPEvent != null) {
                CTPEvent(String.Format("Send CTP in {0} musec; ID = {1}", time, IDcounter));
            }
            OnPositionTimer(index, scan, IDcounter);
            IDcounter++;
        }
        protected void OnTCPEvent(string str) {
            if (TCPEvent != null) {
                TCPEvent(str);
            }
        }
    }
}
