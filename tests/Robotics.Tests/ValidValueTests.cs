/*
 * Checks that ValidValueRangeFloat includes both of its bounds, and that ValidValueListInt, used
 * through IKnowValidValues<int>, answers membership, min and max from its elements regardless of
 * the order they were added.
 */
using ValidValueRange;
using Xunit;

namespace Robotics.Tests
{
    public class ValidValueTests
    {
        [Fact]
        public void RangeAndListKnowTheirValues()
        {
            var range = new ValidValueRangeFloat(-20f, 80f);
            Assert.True(range.Contains(-20f));
            Assert.True(range.Contains(80f));
            // 80.5 lies just past the inclusive upper bound.
            Assert.False(range.Contains(80.5f));
            Assert.Equal(-20f, range.Min());
            Assert.Equal(80f, range.Max());

            IKnowValidValues<int> list = new ValidValueListInt { 25, 5, 50 };
            Assert.True(list.Contains(5));
            Assert.False(list.Contains(10));
            Assert.Equal(5, list.Min());
            Assert.Equal(50, list.Max());
        }
    }
}
