/*
 * Contract for checking a value's membership and reporting the valid extremes.
 */
using System;

namespace ValidValueRange
{
    public interface IKnowValidValues<TValue> where TValue : IComparable
    {
        bool Contains(TValue comparable);
        TValue Max();
        TValue Min();
    }
}
