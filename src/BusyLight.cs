using System;
using System.Linq;
using Busylight;
using melsaTor.BusylightManager;
using System.Windows.Media;

namespace melsaTor
{
    internal class BusyLight
    {
        /// <summary>
        /// Converts a number an Ox-Color-Code to (three) percent values
        /// </summary>
        /// <param name="colorcode"></param>
        /// <returns>Three percent values as integer Tuple for Red, Green and Blue</returns>
        internal static Tuple<int,int,int> ConvertFromColorCode(Color colorcode)
        {
            Tuple<int, int, int> newvalue = new Tuple<int, int, int>(0,0,0);

            int percentaged_blue;
            int percentaged_green;
            int percentaged_red;

            // Example: 255 * 100 / 255 = 100, so full intensity maps to 100. Integer division
            // truncates.
            percentaged_red = colorcode.R * 100 / 255;      // convert red to percent of 255
            percentaged_green = colorcode.G * 100 / 255;    // convert green to percent of 255
            percentaged_blue = colorcode.B * 100 / 255;     // convert blue to percent of 255

            newvalue = new Tuple<int, int, int> (percentaged_red, percentaged_green, percentaged_blue );

            return newvalue;
        }

        /// <summary>
        /// Expects "#RRGGBB". Shorter strings throw from Substring, and non-hex digits throw from
        /// Parse.
        /// </summary>
        internal static BusylightColor ConvertFromColorString(string colorstring)
        {
            // convert from colorcode strings like #112233

            BusylightColor busylightcolor = BusylightColor.Off;

            int red = int.Parse(colorstring.Substring(1, 2),System.Globalization.NumberStyles.HexNumber);
            int green = int.Parse(colorstring.Substring(3, 2), System.Globalization.NumberStyles.HexNumber);
            int blue = int.Parse(colorstring.Substring(5, 2), System.Globalization.NumberStyles.HexNumber);

            busylightcolor.BlueRgbValue = blue;
            busylightcolor.GreenRgbValue = green;
            busylightcolor.RedRgbValue = red;

            return busylightcolor;
        }

        internal static int ConvertFromSoundString(string soundstring)
        {
            // convert kind of sound

            int newsound = 0;

            // Unknown sound names fall back to 0 instead of throwing.
            if (Enum.TryParse(soundstring, out BusylightSoundClip mySoundClip))
                newsound = (int)mySoundClip;

            return newsound;
        }
    }
}
