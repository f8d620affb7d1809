namespace TrigerAlgorithm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CommonUtilities;

    /// <summary>
    /// Matches trigger points arriving from the PLC against raster points, line by line. It raises
    /// a portion event per matched batch and a line event when a raster line is used up. It also
    /// reports the trigger IDs skipped between matches.
    /// </summary>
    public class DataTimeSelection : ISelection
    {
        // есть или нет входных данных 
        protected bool _isInit;

        /// <summary>
        /// Times are in microseconds, as in TimeDelay_mus. Consecutive positions are one
        /// KUKAstepTime apart, and KUKAdelayTime is subtracted from every delay before
        /// interpolation.
        /// </summary>
        private const float KUKAstepTime = 4000F;
        private const float KUKAdelayTime = 8000F;

        protected int _multiplicityFactor;

        // начал ли новый ряд
        protected bool _startNewLine;

        // входные точки растра
        protected List<List<RasterPoint>> _raster;
        
        // текущий ряд растра
        protected List<RasterPoint> _currentRasterLine; 
        // точки растра для которых ищуться точки из входных данных
        protected List<RasterPoint> _rasterPoints; // если multiplicityFactor > 1, то за раз мы берем множ-ть фактор новых точек
        // текущая точка растра для которой ищется точка
        protected RasterPoint _nextRasterPoint; 
     
        protected TriggerPoint _lastPoint; 

        // точки пришедшие с таймингами диапазон которых содержит точку растра для которой ищут 
        private List<TriggerPoint> _betweenPoints;
        // точки с одинаковым временем (они имеют различную задержку, # Sync_ID)
        private List<TriggerPoint> _samePointsWithDiffTime;
        private List<TriggerResultPoint> _lineAccumulator;
        private float _currentLineNumber;
        private float _currentDist;

        protected List<long> _notUsedData;
        protected long _lastProcessedID;

        #region Constructor, Setter, Property

        public DataTimeSelection()
        {
            _isInit = false;
        }

        public void SetRaster(List<List<RasterPoint>> raster, int multiplicityFactor)
        {
            _multiplicityFactor = multiplicityFactor;

            // The outer list is copied because lines are removed from it as they are consumed.
            // Each line is copied again when it is taken.
            _raster = raster.ToList();

            _isInit = true;

            _rasterPoints = new List<RasterPoint>();
            _lastPoint = null;

            _betweenPoints = new List<TriggerPoint>();
            _samePointsWithDiffTime = new List<TriggerPoint>();

            _lineAccumulator = new List<TriggerResultPoint>();

            _startNewLine = true;
            _currentLineNumber = -1F;

            // for error detection
            _notUsedData = new List<long>();
            _lastProcessedID = -1;
        }

        public float RobotJitteringDistance_mm { get; set; }
        #endregion

        #region Main functions


        // Добавить новую координату приехавшую из плк
        // Если это первая координата то выбрать первый ряд и первую точку растра
        // точки с одинаковым временем но с разным Sync_ID переводяться в точки находящиеся на одинаковом расстоянии друг от друга
        public void NewTriggerPoint(TriggerPoint point)
        {
            if (!_isInit)
                return;

            // A point from a later line abandons the current raster line. Each such call opens
            // only one more line, so a jump of two line numbers takes two calls.
            if (_currentLineNumber < point.LineNumber)
                _startNewLine = true;

            if (_startNewLine)
            {
                // Once every raster line is consumed, all further points are ignored.
                if (_raster.Count == 0)
                    return;
                _currentRasterLine = _raster[0].ToList();
                _raster.RemoveAt(0);
                _startNewLine = false;

                // error detection
                ++_currentLineNumber;

                _rasterPoints.Clear();

                // Each raster line must hold at least one point.
                _nextRasterPoint = _currentRasterLine[0];
                _currentRasterLine.RemoveAt(0);

                _betweenPoints.Clear();
                _samePointsWithDiffTime.Clear();
                _lineAccumulator.Clear();

                // 500 means "not yet approached". CheckPoint only fires after the distance has
                // fallen below it and started to grow.
                _currentDist = 500F;
            }

            // error detection
            if (_currentLineNumber > point.LineNumber) // if only starting trigger_inc, return
                return;

            // The first point, and points equal to the previous one, are only buffered. The
            // buffered group is spread along the segment when the next distinct point arrives.
            if (_lastPoint != null && !_lastPoint.IsEqualTo(point))
            {
                var tempPoints = ConvertTimeToPoints(point);

                while (tempPoints.Count > 0)
                {
                    TriggerPoint t = tempPoints.Dequeue();
                    // если найдена точка попавшая в диапозон растра то получить эти точки
                    if (CheckPoint(t))
                        ProcessNewPoint();

                    // newRasterLine начался новый ряд - решил  проблему,когда не обработалась последняя точка 
                    if (_startNewLine)
                        break;

                    // The point that completed a match is added after the candidates were cleared,
                    // so it becomes the first candidate for the next raster point.
                    _betweenPoints.Add(t);
                }
            }

            _lastPoint = point;
            _samePointsWithDiffTime.Add(point);

        }

        /// <summary>
        /// Places every buffered point (the previous position plus its same-time duplicates) on the
        /// segment from _lastPoint to point, according to its delay. The buffered objects are
        /// modified in place and returned. _lastPoint must be set.
        /// </summary>
        private Queue<TriggerPoint> ConvertTimeToPoints(TriggerPoint point)
        {
            int repeatTime = 1;
            var lastDelay = 0F;

            for (int i = 0; i < _samePointsWithDiffTime.Count; i++)
            {
                // A delay lower than the previous one means the sequence wrapped into the next
                // step, which adds KUKAstepTime. Example: delays 1000, 3000, 500 become -7000,
                // -5000 and 500+4000-8000 = -3500.
                if (_samePointsWithDiffTime[i].TimeDelay_mus < lastDelay)
                    repeatTime++;

                lastDelay = _samePointsWithDiffTime[i].TimeDelay_mus;

                _samePointsWithDiffTime[i].TimeDelay_mus = _samePointsWithDiffTime[i].TimeDelay_mus + (repeatTime - 1) * KUKAstepTime - KUKAdelayTime;
            }

            var lastX = _lastPoint.X;
            var lastY = _lastPoint.Y;
            var lastZ = _lastPoint.Z;

            var dx = point.X - lastX;
            var dy = point.Y - lastY;
            var dz = point.Z - lastZ;

            var normMult = (float)Math.Sqrt(dx * dx + dy * dy + dz * dz);

            var normX = dx / normMult;
            var normY = dy / normMult;
            var normZ = dz / normMult;

            // Distance per microsecond, assuming the segment took repeatTime steps. Example: 20
            // over one step gives 0.005, so a delay of -7000 puts the point 35 behind _lastPoint.
            var stepDist = normMult / (KUKAstepTime * repeatTime);

            var result = new Queue<TriggerPoint>();

            // расчитваеться смещение точек повышения уровня сигнала для различных Sync_ID
            for (int i = 0; i < _samePointsWithDiffTime.Count; i++)
            {
                TriggerPoint tempPoint = _samePointsWithDiffTime[i];
                float correctDist = stepDist * tempPoint.TimeDelay_mus;

                tempPoint.X = lastX + normX * correctDist;
                tempPoint.Y = lastY + normY * correctDist;
                tempPoint.Z = lastZ + normZ * correctDist;

                result.Enqueue(tempPoint);
            }

            // Cleared here; the caller adds the current point back as the first entry of the next
            // group.
            _samePointsWithDiffTime.Clear();

            return result;
        }

        /// <summary>
        /// Returns true once the distance to _nextRasterPoint grows after its minimum came within
        /// RobotJitteringDistance_mm. Growth while the minimum is still farther is ignored and does
        /// not update the minimum.
        /// </summary>
        private bool CheckPoint(TriggerPoint point)
        {
            #region check if next point is correct

            var distance = _nextRasterPoint.Distance(point);
            if (_currentDist >= distance)
            {
                _currentDist = distance;
                return false;
            }

            // it is added because of RobotJittering, so if it is lowered my distance parameters, then the packs can be overlapped 

            if (_currentDist > RobotJitteringDistance_mm)
                return false;
            #endregion

            return true;
        }
        /// <summary>
        /// _rasterPoints may already hold up to _multiplicityFactor - 1 earlier raster points.
        /// Adding _nextRasterPoint completes the batch, and the whole batch is matched against the
        /// same candidates.
        /// </summary>
        private void ProcessNewPoint()
        {
            // добавляеться точка растра и происходит поиск всех для добавленных растров не найденных данных 
            _rasterPoints.Add(_nextRasterPoint);

            List<TriggerResultPoint> result = FindPoints();
            List<long> ids = result.Select(m => m.TrgId).ToList();


            OnNewFoundDataPortion(result);

            _lineAccumulator.AddRange(result);


            FilterUsedData(ids);

            // сброс всех данных принявших участие в поиске
            _betweenPoints.Clear();

            _rasterPoints.Clear();

            // если закончилась строка то отдать накопленный ряд и перейти на следующую строку 
            if (_currentRasterLine.Count == 0)
            {
                // Handlers receive _lineAccumulator itself, which is cleared right after, so a
                // handler must copy the list to keep it.
                OnNewFoundDataLine(_lineAccumulator);
                _lineAccumulator.Clear();
                _startNewLine = true;
            }
            // переходим на следующую точку растра
            else
            {
                // At least one point stays in the line to become _nextRasterPoint. Example: factor
                // 3 with 5 points left moves 2 into the batch, takes the third as next and leaves
                // 2.
                for (var i = 0; i < _multiplicityFactor - 1 && _currentRasterLine.Count > 1; i++) // the line's last point stays the next one
                {
                    _rasterPoints.Add(_currentRasterLine[0]);
                    _currentRasterLine.RemoveAt(0);
                }
                _nextRasterPoint = _currentRasterLine[0];
                _currentRasterLine.RemoveAt(0);
            }

            _currentDist = 500F;
        }

        /// <summary>
        /// For each batched raster point, picks the nearest candidate closer than 500. Raster
        /// points with no such candidate are left out, so the result can be shorter than the batch,
        /// and two raster points can share a TrgId.
        /// </summary>
        private List<TriggerResultPoint> FindPoints()
        {

            var result = new List<TriggerResultPoint>(_rasterPoints.Count);

            for (int rind = 0; rind < _rasterPoints.Count; ++rind)
            {
                int minInd = -1;    // index of closest point to raster index

                float minDist = 500F;
                #region find minInd

                for (int pind = 0; pind < _betweenPoints.Count; pind++)
                {
                    var r = _rasterPoints[rind].Distance(_betweenPoints[pind]);

                    if (minDist > r)
                    {
                        minDist = r;
                        minInd = pind;
                    }
                }

                #endregion
                if (minInd < 0)
                    continue; // no trigger within reach of this raster point
                var bp = _betweenPoints[minInd];
                result.Add(
                    new TriggerResultPoint
                    {
                        Coordinate = new OrientedPoint { X = bp.X, Y = bp.Y, Z = bp.Z, 
                                                         A = bp.A, B = bp.B, C = bp.C},
                        Id = _rasterPoints[rind].ID,
                        TrgId = bp.ID,
                        dist = minDist
                    }
                    );
            }
            return result;
        }

        /// <summary>
        /// Reports the IDs skipped between consecutive used trigger IDs. Example: last processed 4
        /// and used 9, 7 give 5, 6 and 8. A duplicate, or an ID not above the last one, adds
        /// nothing but still becomes the last ID.
        /// </summary>
        private void FilterUsedData(List<long> usedIDs)
        {
            // error detection

            // order ids
            usedIDs.Sort();

            while (usedIDs.Count > 0)
            {
                // get id as long
                long usedID = usedIDs[0];

                // check if from last processed id(+1) not used data ids
                long new_lastID = usedID;
                for (long notUsedID = _lastProcessedID + 1; notUsedID < new_lastID; ++notUsedID)
                    _notUsedData.Add(notUsedID);

                // remove data
                usedIDs.RemoveAt(0);

                //set last id
                _lastProcessedID = new_lastID;
            }

            if (_notUsedData.Count > 0)
                OnNotUsedData(_notUsedData);

            // Cleared after the event, so handlers must copy the list to keep it.
            _notUsedData.Clear();
        }
        #endregion

        #region Events

        // Событие возвращения пришедших из плк координат скомпонованных для одного ряда 
        public event Action<List<TriggerResultPoint>> NewCoordinatesLine;

        protected void OnNewFoundDataLine(List<TriggerResultPoint> matching)
        {
            if (NewCoordinatesLine != null)
                NewCoordinatesLine(matching);
        }

        //Событие для возвращения найденных меток звука "+2" - но по правильному!!! 
        public event Action<List<TriggerResultPoint>> NewCoordinatesPortion;

        protected void OnNewFoundDataPortion(List<TriggerResultPoint> matching)
        {
            if (NewCoordinatesPortion != null)
                NewCoordinatesPortion(matching);
        }

        public event Action<List<long>> NotUsedData;

        protected void OnNotUsedData(List<long> notUsed)
        {
            if (NotUsedData != null)
                NotUsedData(notUsed);
        }

        #endregion

        #region Interface

        public bool IsInitialized()
        {
            return _isInit;
        }

        /// <summary>
        /// Matches the pending raster point against the candidates gathered so far, since no later
        /// point will move the robot past its minimum.
        /// </summary>
        public void Finish()
        {
            if (!_startNewLine) // else the last line is done
                ProcessNewPoint();
        }
        #endregion


    }
}
