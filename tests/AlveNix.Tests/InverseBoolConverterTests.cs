using System.Globalization;
using AlveNix.Core;
using Xunit;

namespace AlveNix.Tests
{
    public class InverseBoolConverterTests
    {
        [Fact]
        public void InvertsBooleansAndPassesOtherValuesThrough()
        {
            var converter = new InverseBoolConverter();

            Assert.Equal(false, converter.Convert(true, typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Equal(true, converter.Convert(false, typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Equal("yes", converter.Convert("yes", typeof(bool), null, CultureInfo.InvariantCulture));
            Assert.Null(converter.Convert(null, typeof(bool), null, CultureInfo.InvariantCulture));
        }
    }
}
