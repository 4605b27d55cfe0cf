/*
 * Checks two static BusyLight converters: "#64321E" read as hex gives 100, 50 and 30, and a sound
 * name gives its clip number, or 0 for a name that is not a clip.
 */
using Xunit;

namespace melsaTor.Tests
{
    public class ConversionTests
    {
        [Fact]
        public void ColorStringGivesTheHexChannels()
        {
            var c = BusyLight.ConvertFromColorString("#64321E");

            Assert.Equal(new[] { 100, 50, 30 }, new[] { c.RedRgbValue, c.GreenRgbValue, c.BlueRgbValue });
        }

        [Theory]
        [InlineData("IM2", 10)]
        [InlineData("Siren", 0)]
        public void SoundNameGivesTheClipNumber(string name, int expected)
        {
            Assert.Equal(expected, BusyLight.ConvertFromSoundString(name));
        }
    }
}
