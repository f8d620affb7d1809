/*
 * Holds valid values as an explicit list: Contains is the inherited List method, which tests
 * equality, while the bounds come from scanning every element.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ValidValueRange
{
    public class ValidValueList<TValue> : List<TValue>, IKnowValidValues<TValue> where TValue : IComparable
    {
        public ValidValueList()
        {
        }

        public ValidValueList(IEnumerable<TValue> collection) : base(collection)
        {
        }

        public TValue Max()
        {
            // Compares with the default comparer; an empty list of value types throws
            // InvalidOperationException.
            return Enumerable.Max<TValue>(this);
        }

        public TValue Min()
        {
            return Enumerable.Min<TValue>(this);
        }
    }

    public class ValidValueListInt : ValidValueList<int>
    {
        public ValidValueListInt()
        {
        }
    }

    public class ValidValueListFloat : ValidValueList<float>
    {
        public ValidValueListFloat()
        {
        }
    }
}
