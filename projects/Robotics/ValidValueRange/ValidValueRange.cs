/*
 * Describes valid values as a closed interval held only by its two bounds, so a membership check
 * needs just two comparisons; the int and float subclasses only fix the type.
 */
using System;

namespace ValidValueRange
{
    public class ValidValueRange<TValue> : IKnowValidValues<TValue> where TValue : IComparable
    {
        private readonly TValue _maxVal;
        private readonly TValue _minVal;

        public ValidValueRange(TValue min, TValue max)
        {
            _minVal = min;
            _maxVal = max;
        }

        public bool Contains(TValue comparable)
        {
            // Both bounds are inclusive: with min 0 and max 10, 10 passes and 11 fails; min above
            // max matches nothing.
            return comparable.CompareTo(_maxVal) <= 0 && comparable.CompareTo(_minVal) >= 0;
        }

        public TValue Max()
        {
            return _maxVal;
        }

        public TValue Min()
        {
            return _minVal;
        }
    }

    public class ValidValueRangeInt : ValidValueRange<int>
    {
        public ValidValueRangeInt(int min, int max) : base(min, max)
        {
        }
    }

    public class ValidValueRangeFloat : ValidValueRange<float>
    {
        public ValidValueRangeFloat(float min, float max) : base(min, max)
        {
        }
    }

}
