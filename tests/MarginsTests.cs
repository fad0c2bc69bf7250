using AlveTra;
using Xunit;

namespace Tests
{
    public class MarginsTests
    {
        [Fact]
        public void MarginsCompareBySidesAndCloneKeepsThem()
        {
            Margins margins = new Margins(10, 20, 30, 40);
            Margins copy = (Margins)margins.Clone();

            Assert.True(margins == copy);
            Assert.Equal(margins.GetHashCode(), copy.GetHashCode());
            Assert.True(margins != new Margins(20, 10, 30, 40));
            Assert.Equal(30, new Margins(10.9f, 20f, 30.5f, 40f).Top);
        }
    }
}
