namespace TrigerAlgorithm
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using CommonUtilities;

    /// <summary>
    /// Pairs raster points, in order, with trigger points from the PLC. Each raster point gets the
    /// last trigger point before the distance to it starts growing again.
    /// </summary>
    public class DataDistanceSelection : ISelection
    {
        // есть или нет входных данных 
        protected bool _isInit;
        // начал ли новый ряд
        protected bool _startNewLine;

        // входные точки растра
        protected List<List<RasterPoint>> _raster;
        // текущий ряд растра
        protected List<RasterPoint> _currentRasterLine;
        // следующая точка растра 
        protected RasterPoint _nextRasterPoint;

        protected TriggerPoint _lastPoint;
        private List<TriggerResultPoint> _lineAccumulator;
        private float _currentLineNumber;

        protected List<long> _notUsedData;
        protected long _lastProcessedID;

        #region Constructor, Setter, Property

        public DataDistanceSelection()
        {
            _isInit = false;
        }


        /// <summary>
        /// The second argument is ignored. Rows are removed from the passed list as they are taken,
        /// so the caller's raster is consumed.
        /// </summary>
        public void SetRaster(List<List<RasterPoint>> raster, int dummy)
        {
            _raster = raster;
            _isInit = true;
            _lastPoint = null;

            _lineAccumulator = new List<TriggerResultPoint>();

            _startNewLine = true;
            // Starts below any line number, so the first point opens row 0. Each opened row adds
            // one.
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
        // так же если координата дальше по дистанции от целевой то просто отчитать координату для текущего растра и выбрать следующую точку
        public void NewTriggerPoint(TriggerPoint point)
        {
            if (!_isInit)
                return;

            // A higher line number opens the next row even if the current one is unfinished. The
            // matches collected so far for that row are cleared without a NewCoordinatesLine.
            if (_currentLineNumber < point.LineNumber)
                _startNewLine = true;

            if (_startNewLine)
            {
                if (_raster.Count == 0)
                    return;
                // The row is copied, so removing its points leaves the caller's row intact. An
                // empty row makes the indexing below throw.
                _currentRasterLine = _raster[0].ToList();
                _raster.RemoveAt(0);
                _startNewLine = false;

                // error detection
                ++_currentLineNumber;

                _nextRasterPoint = _currentRasterLine[0];
                _currentRasterLine.RemoveAt(0);
                _lineAccumulator.Clear();
                _lastPoint = null;
            }

            // error detection
            if (_currentLineNumber > point.LineNumber) // if only starting trigger_inc, return
                return;

            // The first point of a row only becomes _lastPoint. A repeated point is not compared
            // but still replaces it.
            if (_lastPoint != null && !_lastPoint.IsEqualTo(point))
                if (CheckPoint(point))
                    ProcessNewPoint();
            _lastPoint = point;
        }

        
        private bool CheckPoint(TriggerPoint point)
        {
            // Here distance belongs to the previous point and lastDistance to the new one. True
            // means the new point is farther away, so _lastPoint was the closest. Equal distances
            // keep waiting.
            var distance = _nextRasterPoint.Distance(_lastPoint);
            var lastDistance = _nextRasterPoint.Distance(point);
            //if min distance
            if (distance >= lastDistance)
                return false;
            
            return true;
        }
        #endregion


        #region Events

        //Событие для возвращения найденных меток звука "+2" - но по правильному!!! 
        public event Action<List<TriggerResultPoint>> NewCoordinatesPortion;

        protected void OnNewFoundDataPortion(List<TriggerResultPoint> matching)
        {
            if (NewCoordinatesPortion != null)
                NewCoordinatesPortion(matching);
        }

        public event Action<List<TriggerResultPoint>> NewCoordinatesLine;

        protected void OnNewFoundDataLine(List<TriggerResultPoint> matching)
        {
            if (NewCoordinatesLine != null)
                NewCoordinatesLine(matching);
        }

        public event Action<List<long>> NotUsedData;

        protected void OnNotUsedData(List<long> notUsed)
        {
            if (NotUsedData != null)
                NotUsedData(notUsed);
        }

        #endregion

        #region HelpFunctions
        private void ProcessNewPoint()
        {
            if (!_isInit || _lastPoint == null || _nextRasterPoint == null)
                return;
            var temp = new TriggerResultPoint
            {
                Coordinate = new OrientedPoint{X = _lastPoint.X, Y = _lastPoint.Y, Z = _lastPoint.Z, 
                                                A = _lastPoint.A, B = _lastPoint.B, C = _lastPoint.C},
                Id = _nextRasterPoint.ID,
                TrgId = _lastPoint.ID,
                dist = _nextRasterPoint.Distance(_lastPoint)
            };

            OnNewFoundDataPortion(new List<TriggerResultPoint> { temp });

            _lineAccumulator.Add(temp);

            FilterUsedData(_lastPoint.ID);

            // если закончилась строка то отдать накопленный ряд и перейти на следующую строку 
            if (_currentRasterLine.Count == 0)
            {
                // The same list instance is passed and then cleared, so subscribers must copy it
                // to keep its content. The not-used list behaves the same way.
                OnNewFoundDataLine(_lineAccumulator);
                _lineAccumulator.Clear();
                _startNewLine = true;
            }
            // переходим на следующую точку растра
            else
            {
                _nextRasterPoint = _currentRasterLine[0];
                _currentRasterLine.RemoveAt(0);
            }
        }

        /// <summary>
        /// Reports the trigger IDs skipped between the previous match and this one. Example: last
        /// ID 10 and used ID 14 give 11, 12, 13; a used ID of 11 or less reports nothing.
        /// </summary>
        private void FilterUsedData(long usedID)
        {
            // error detection

            // check that from last processed id(+1) not used data id
            long new_lastID = usedID;
            for (long notUsedID = _lastProcessedID + 1; notUsedID < new_lastID; ++notUsedID)
                _notUsedData.Add(notUsedID);

            //set last id
            _lastProcessedID = new_lastID;

            if (_notUsedData.Count > 0)
                OnNotUsedData(_notUsedData);

            _notUsedData.Clear();

        }
        #endregion



        #region Interface

        public bool IsInitialized()
        {
            return _isInit;
        }

        /// <summary>
        /// если есть недосчитанные точки то для них ищутся точки
        /// </summary>
        public void Finish()
        {
            // No later point can show the distance growing, so the last received point is taken as
            // the match for the pending raster point.
            if (!_startNewLine) // else the last line is done
                ProcessNewPoint();
        }
        #endregion
    }
}
