/*
 * Extends the predictor so that each sample carries a list of ID/delay pairs, kept in
 * _idDelayBuffer parallel to the sample window. A found raster point is reported with the nearest
 * ID and with the coordinate the robot had at that ID's delay. PacketSenderExtend collects the
 * results in a line-by-scan grid and raises DataEvent when the grid's last cell is written or when
 * Finish is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CommonUtilities;

namespace TrigerAlgorithm {
    public class HardwarePredictorExtend : HardwarePredictor {
        public HardwarePredictorExtend(int storageDepth) : base(storageDepth) { }

        /// <summary>
        /// Hides the base SetRaster so that it returns the typed sender that InitializePacketSender
        /// created.
        /// </summary>
        public new PacketSenderExtend SetRaster(List<List<RasterPoint>> raster) {
            base.SetRaster(raster);
            return packetSender;
        }

        public void NewLANDALIAPoint(LANDALIAPoint point, List<IDdelay> idDelay) {
            if (!CheckRasterIndex(point)) { return; }
            AddToBuffer(point, idDelay);
            ProceedPoint();
        }

        protected List<List<IDdelay>> _idDelayBuffer = new List<List<IDdelay>>();

        protected new PacketSenderExtend packetSender { get { return (PacketSenderExtend)_packetSender; } }

        /// <summary>
        /// Sizes the grid as the number of raster lines by the length of the longest line. An empty
        /// raster makes Max throw, so SetRaster needs at least one line.
        /// </summary>
        protected override void InitializePacketSender() {
            _packetSender = new PacketSenderExtend(_raster.Count, _raster.Max(line => line.Count));
        }

        protected override void ClearBuffers() {
            base.ClearBuffers();
            _idDelayBuffer.Clear();
        }

        /// <summary>
        /// The trim check must come before the base AddToBuffer call. The base call sees the same
        /// count and trims the sample window, which keeps the two windows aligned.
        /// </summary>
        protected void AddToBuffer(LANDALIAPoint point, List<IDdelay> delays) {
            if (_landaliaPointsBuffer.Count == _depth) {
                _idDelayBuffer.RemoveAt(0);
            }
            _idDelayBuffer.Add(delays);
            AddToBuffer(point);
        }

        protected LANDALIAPoint LastLandaliaPoint { get { return _landaliaPointsBuffer[_landaliaPointsBuffer.Count - 1]; } }
        protected List<IDdelay> LastIdDelay { get { return _idDelayBuffer[_idDelayBuffer.Count - 1]; } }

        protected override void SendFoundPosition(float timeToRasterPoint) {
            IDdelay idDelay = FindDelayID(timeToRasterPoint);
            
            OrientedPointID realCoordinate = GetRealCoordinate(idDelay.Delay);
            realCoordinate.ID = idDelay.ID;

            packetSender.PositionTimer(_currentIndex_k, _currentScan_i, idDelay.ID, realCoordinate);
        }

        /// <summary>
        /// Finds the pair with delays[i] &lt;= t &lt; delays[i + 1] and takes whichever of the two
        /// is nearer. Example: delays 0, 1000, 2000 with IDs 7, 8, 9 and t = 1400 give 2800 &lt;
        /// 3000, which selects ID 8 with delay 1000. When t lies outside the list, the result is
        /// the ID before the first entry with delay 0, or the ID after the last entry with delay
        /// KUKAstepTime. The list must not be empty.
        /// </summary>
        private IDdelay FindDelayID(float timeToRasterPoint) {
            List<IDdelay> delays = LastIdDelay;
            
            int index = -1;
            for (int i = 0; i < delays.Count - 1; i++) { 
                if (delays[i].Delay <= timeToRasterPoint && timeToRasterPoint < delays[i + 1].Delay) {
                    index = i; break;
                }
            }
            long ID; float Delay;
            if (index == -1) {
                if (timeToRasterPoint < delays[0].Delay) {
                    ID = delays[0].ID - 1;
                    Delay = 0;
                } else {
                    ID = delays[delays.Count - 1].ID + 1;
                    Delay = KUKAstepTime;
                }
            } else {
                if (2 * timeToRasterPoint < delays[index].Delay + delays[index + 1].Delay) {
                    ID = delays[index].ID;
                    Delay = delays[index].Delay;
                } else {
                    ID = delays[index + 1].ID;
                    Delay = delays[index + 1].Delay;
                }
            }

            return new IDdelay() { Delay = Delay, ID = ID };
        }

        /// <summary>
        /// Steps back from the latest sample along the last direction by Velocity * (KUKAdelayTime
        /// - delay). For example, velocity 0.0005 and delay 1000 give 3.5 units. Only X, Y and Z
        /// are set.
        /// </summary>
        private OrientedPointID GetRealCoordinate(float delay) {
            float s = Velocity * (KUKAdelayTime - delay);
            
            Vector3 vector = LastVector;
            LANDALIAPoint lastPoint = LastLandaliaPoint;
            
            float x = lastPoint.X - vector.X * s;
            float y = lastPoint.Y - vector.Y * s;
            float z = lastPoint.Z - vector.Z * s;

            OrientedPointID point = new OrientedPointID();
            point.X = x; point.Y = y; point.Z = z;
            return point;
        }

        public void Finish() {
            packetSender.Finish(_currentIndex_k, _currentScan_i);
        }
    }

    public class PacketSenderExtend : PacketSender {
        protected OrientedPointID[,] dataIDs;

        public event Action<OrientedPointID[,]> DataEvent;

        public PacketSenderExtend(int indexCount, int scanCount) {
            dataIDs = new OrientedPointID[indexCount, scanCount];
        }

        public override void PositionLost(int index, int scan) {
            base.PositionLost(index, scan);
            dataIDs[index, scan] = null;
            CheckLastPoint(index, scan);
        }
        public void PositionTimer(int index, int scan, long id, OrientedPointID opID) {
            OnPositionTimer(index, scan, id);
            dataIDs[index, scan] = opID;
            CheckLastPoint(index, scan);
        }
        /// <summary>
        /// Fires only when the written cell is in both the grid's last row and its last column.
        /// </summary>
        protected void CheckLastPoint(int index, int scan) {
            if (index < dataIDs.GetLength(0) - 1) { return; }
            if (scan < dataIDs.GetLength(1) - 1) { return; }
            if (DataEvent != null) { DataEvent(dataIDs); }
        }

        /// <summary>
        /// Clears the cell at the current cursor, the rest of that row and every later row, then
        /// publishes the grid. With index -1 only the second loop runs, and the whole grid is
        /// cleared.
        /// </summary>
        public void Finish(int index, int scan) {
            if (index < dataIDs.GetLength(0)) {
                for (int y = scan; index >= 0 && y < dataIDs.GetLength(1); y++) {
                    dataIDs[index, y] = null;
                }

                for (int x = index + 1; x < dataIDs.GetLength(0); x++) {
                    for (int y = 0; y < dataIDs.GetLength(1); y++) {
                        dataIDs[x, y] = null;
                    }
                }
            }

            if (DataEvent != null) { DataEvent(dataIDs); }
        }
    }
    public class IDdelay {
        public long ID;
        public float Delay;
    }

    public class Vector3 {
        public float X, Y, Z;
        public Vector3() { }

        public Vector3(float x, float y, float z) {
            X = x;
            Y = y;
            Z = z;
        }

        public override string ToString() {
            return String.Format("[X = {0}, Y = {1}, Z = {2}]", X, Y, Z);
        }
    }
}
