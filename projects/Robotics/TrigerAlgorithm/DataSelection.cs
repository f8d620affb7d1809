namespace TrigerAlgorithm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CommonUtilities;

    /// <summary>
    /// Buffers trigger points until the closest approach to the current raster point has passed
    /// within 0.5. Each pending raster point then gets a position between its two nearest buffered
    /// points.
    /// </summary>
    public class DataSelection : ISelection
    {
        // есть или нет входных данных 
        protected bool _isInit;

        /// <summary>
        /// Number of raster points resolved per closest-approach event. A value of 1 or less
        /// resolves one.
        /// </summary>
        protected int _multiplicityFactor;

        // входные точки растра
        protected List<List<RasterPoint>> _raster;
        // начал ли новый ряд
        protected bool _startNewLine;

        protected TriggerPoint _lastPoint;

        // точки растра для которых ищуться точки из входных данных 
        protected List<RasterPoint> _currentRasterLine;
        // текущая точка растра для которой ищется точка
        protected RasterPoint _nextRasterPoint;
        protected List<RasterPoint> _rasterPoints; // если multiplicityFactor > 1, то за раз мы берем множ-ть фактор новых точек

        // точки пришедшие с таймингами диапазон которых содержит точнку растра для которой ищут 
        private List<TriggerPoint> _betweenPoints;
        /// <summary>
        /// Smallest distance to _nextRasterPoint seen since it was selected. 500 means none yet, so
        /// points at 500 or farther never count.
        /// </summary>
        private float _currentDist;

        private List<TriggerResultPoint> _lineAccumulator;

        protected List<long> _notUsedData;
        protected long _lastProcessedID;

        #region Constructor, Setter, Property

        public DataSelection()
        {
            _isInit = false;
        }

        /// <summary>
        /// Rows are not copied here. Both the outer list and its rows lose their points as they are
        /// used.
        /// </summary>
        public void SetRaster(List<List<RasterPoint>> raster, int multiplicityFactor)
        {
            _raster = raster;
            _multiplicityFactor = multiplicityFactor;

            _rasterPoints = new List<RasterPoint>();
            _betweenPoints = new List<TriggerPoint>();

            _isInit = true;
            _startNewLine = true;
            _lastPoint = null;

            _lineAccumulator = new List<TriggerResultPoint>();

            _notUsedData = new List<long>();
            _lastProcessedID = -1;
        }

        #endregion

        #region Main functions

        // Добавить новую координату приехавшую из плк
        // Если это первая координата то выбрать первый ряд и первую точку растра
        // так же если координата дальше по дистанции от целевой то просто отчитать координату для текущего растра и выбрать следующую точку
        public void NewTriggerPoint(TriggerPoint point)
        {
            if (!_isInit)
                return;
            if (_startNewLine)
            {
                if (_raster.Count == 0)
                    return;
                _currentRasterLine = _raster[0];
                _raster.RemoveAt(0);
                _startNewLine = false;

                _betweenPoints.Clear();
                _rasterPoints.Clear();

                _nextRasterPoint = _currentRasterLine[0];
                _currentRasterLine.RemoveAt(0);

                _currentDist = 500F;
            }

            else if (_lastPoint.IsEqualTo(point)) // it can be a problem because _lastPoint is only in finding distance
                return;

            _lastPoint = point;

            // CheckPoint buffers the point in _betweenPoints even when it returns false.
            if (CheckPoint())
                ProcessNewPoint();
        }

        protected void ProcessNewPoint()
        {
            // добавляеться точка растра и происходит поиск всех для добавленных растров не найденных данных 
            _rasterPoints.Add(_nextRasterPoint);
            TriggerResultPoint[] resultPoints = FindPrecisePoints();

            OnNewFoundDataPortion(resultPoints);

            _lineAccumulator.AddRange(resultPoints);
            FilterUsedData(resultPoints);

            // сброс всех данных принявших участие в поиске
            TriggerPoint temp1 = _betweenPoints[_betweenPoints.Count - 2];
            TriggerPoint temp2 = _betweenPoints[_betweenPoints.Count - 1];
            _betweenPoints.Clear();
            _betweenPoints.Add(temp1);
            _betweenPoints.Add(temp2);

            _rasterPoints.Clear();

            // если закончилась строка то отдать накопленный ряд и перейти на следующую строку 
            if (_currentRasterLine.Count == 0)
            {
                // The same list instance is passed and then cleared, so subscribers must copy it
                // to keep it.
                OnNewFoundDataLine(_lineAccumulator);
                _lineAccumulator.Clear();
                _startNewLine = true;
            }
            // переходим на следующую точку растра
            else
            {
                // Takes up to factor−1 extra points but always leaves one to become
                // _nextRasterPoint. Example: factor 3 with 5 points left adds 2, picks the 3rd as
                // next and leaves 2.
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
        /// True only when the distance grows after having come within 0.5, so the previous point
        /// was the closest. Equal distance still counts as approaching. If the closest approach
        /// stays above 0.5, the raster point stays pending and points keep piling up.
        /// </summary>
        protected bool CheckPoint()
        {
            _betweenPoints.Add(_lastPoint);

            #region check if next point is correct

            var distance = _nextRasterPoint.Distance(_lastPoint);
            if (_currentDist >= distance)
            {
                _currentDist = distance;
                return false;
            }

            // it is added because of RobotJittering, so if it is lowered my distance parameters, then the packs can be overlapped 

            if (_currentDist > 0.5F)
                return false;
            #endregion

            return true;
        }
        /// <summary>
        /// Each raster point needs two buffered points closer than 500. Otherwise an index stays −1
        /// and the lookup below throws.
        /// </summary>
        private TriggerResultPoint[] FindPrecisePoints()
        {
            TriggerResultPoint[] result = new TriggerResultPoint[_rasterPoints.Count];

            for (int rInd = 0; rInd < _rasterPoints.Count; ++rInd)
            {
                int minInd = -1;    // index of closest to raster point
                int nextMinInd = -1;   // index of second closest to point

                float minDist = 500F;
                float nextMinDist = 500F;

                #region find minInd and nextMinInd

                for (int pInd = 0; pInd < _betweenPoints.Count; pInd++)
                {
                    var r = _rasterPoints[rInd].Distance(_betweenPoints[pInd]);

                    if (minDist > r)
                    {
                        nextMinDist = minDist;
                        nextMinInd = minInd;
                        minDist = r;
                        minInd = pInd;
                    }
                    else if (nextMinDist > r)
                    {
                        nextMinDist = r;
                        nextMinInd = pInd;
                    }
                }

                #endregion

                OrientedPoint closestPoint;
                long id;
                float dist;
                SelectData(_rasterPoints[rInd], _betweenPoints[minInd], _betweenPoints[nextMinInd], out closestPoint, out id, out dist);

                result[rInd] = new TriggerResultPoint
                {
                    Coordinate = closestPoint,
                    Id = _rasterPoints[rInd].ID,
                    TrgId = id,
                    dist = dist
                };
            }
            return result;
        }

        /// <summary>
        /// p0 is the raster point, p1 the nearest and p2 the second nearest trigger point. Equal or
        /// adjacent IDs leave no sample between them, so p1 is taken as is.
        /// </summary>
        private void SelectData(OrientedPointID p0, OrientedPointID p1, OrientedPointID p2, 
                out OrientedPoint coordinate, out long id, out float dist)
        {
            var p01 = p0.Distance(p1);
            var or = (int) (p2.ID - p1.ID);

            if (or == 0 || Math.Abs(or) == 1)
            {
                coordinate = new OrientedPoint { X = p1.X, Y = p1.Y, Z = p1.Z, A = p1.A, B = p1.B, C = p1.C };
                id = p1.ID;
                dist = p01;
                return;
            }

            var p02 = p0.Distance(p2);
            var p21 = p1.Distance(p2);



            // True when the projection of p0 falls at or beyond p2, so p2 is the nearest end. If
            // p1 and p2 coincide, p01 equals p02 and this returns, so p21 is never zero below.
            if (p01 >= Math.Sqrt(p02*p02 + p21*p21))
            {
                coordinate = new OrientedPoint { X = p2.X, Y = p2.Y, Z = p2.Z, A = p2.A, B = p2.B, C = p2.C };
                id = p2.ID;
                dist = p02;
                return;
            }

            if (p02 >= Math.Sqrt(p01*p01 + p21*p21))
            {
                coordinate = new OrientedPoint { X = p1.X, Y = p1.Y, Z = p1.Z, A = p1.A, B = p1.B, C = p1.C };
                id = p1.ID;
                dist = p01;
                return;
            }

            // Projection parameter from p1 by the law of cosines, t = (p01² − p02² + p21²) /
            // (2·p21²), here between 0 and 1. Example: p01²=1.25, p02²=3.25, p21²=4 give t=0.25.
            var tempUp = ((p01*p01 - p02*p02)/(p21*p21) + 1F)/2F;
            coordinate = new OrientedPoint
            {
                X = p1.X + tempUp*(p2.X - p1.X),
                Y = p1.Y + tempUp*(p2.Y - p1.Y),
                Z = p1.Z + tempUp*(p2.Z - p1.Z),
                A = p1.A + tempUp*(p2.A - p1.A),
                B = p1.B + tempUp*(p2.B - p1.B),
                C = p1.C + tempUp*(p2.C - p1.C)
            };
            // IDs are treated as evenly spaced along the segment: t=0.25 between IDs 100 and 104
            // gives 101.
            id = p1.ID + (int)Math.Round(tempUp*or);
            dist = p0.Distance(coordinate);

            if (id < Math.Min(p1.ID, p2.ID) || id > Math.Max(p1.ID, p2.ID))
                throw new Exception();
        }

        /// <summary>
        /// Sorts the matched trigger IDs, interpolated ones included, and reports every ID skipped
        /// before each. Example: last 10 with matches 14 and 12 gives 11 and 13.
        /// </summary>
        private void FilterUsedData(TriggerResultPoint[] matching)
        {
            // error detection

            // convert to indexes (for simplification)
            var checkID = new List<long>();
            for (int i = 0; i < matching.Length; ++i)
                checkID.Add(matching[i].TrgId);

            // order ids
            checkID.Sort();

            while (checkID.Count > 0)
            {
                // get indexes as long
                long usedID = checkID[0];

                // check if from last processed id(+1) not used data indexes
                long new_lastID = usedID;
                for (long notUsedID = _lastProcessedID + 1; notUsedID < new_lastID; ++notUsedID)
                    _notUsedData.Add(notUsedID);

                // remove added elem
                checkID.RemoveAt(0);

                //set last id
                _lastProcessedID = new_lastID;
            }

            if (_notUsedData.Count > 0)
                OnNotUsedData(_notUsedData);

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

        //Событие для возвращения найденных меток звука 
        public event Action<List<TriggerResultPoint>> NewCoordinatesPortion;

        /// <summary>
        /// Each call hands out a fresh list, unlike the line event.
        /// </summary>
        protected void OnNewFoundDataPortion(TriggerResultPoint[] matching)
        {
            if (NewCoordinatesPortion != null)
                NewCoordinatesPortion(matching.ToList());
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
        /// Does nothing, so a raster point still pending when input ends gets no result and its row
        /// is never sent through NewCoordinatesLine.
        /// </summary>
        public void Finish()
        {
        }
        #endregion


    }
}
