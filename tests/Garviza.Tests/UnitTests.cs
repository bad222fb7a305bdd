using Garviza.Util;
using Xunit;

namespace Garviza.Tests
{
    /// <summary>
    /// Job 11: the display unit.
    /// </summary>
    public class UnitTests
    {
        [Fact]
        public void ConvertsBothWaysWithFactorAndOffset()
        {
            UnitCalculator uc = UnitCalculator.Instance;
            Unit u = uc.addUnit(new Unit("test-unit", 2.0, 1.0));
            int index = uc.Units.IndexOf(u);
            Assert.Equal(7.0, uc.barToValue(3.0, index));
            Assert.Equal(3.0, uc.valueToBar(7.0, index));
            Assert.True(double.IsNaN(uc.barToValue(double.NaN, index)));
        }
    }
}
