// Stand-in for the Busylight device SDK (the USB status light's vendor library, not served by any
// package registry): the colour and the sound, jingle and volume values the SDK calls take.
namespace Busylight
{
    /// <summary>
    /// A light colour, each channel in percent (0–100). Plain properties, so JSON serializers can
    /// read and write it.
    /// </summary>
    public class BusylightColor
    {
        public int RedRgbValue { get; set; }
        public int GreenRgbValue { get; set; }
        public int BlueRgbValue { get; set; }

        /// <summary>
        /// All channels 0. A new object on each read, as callers change the one they get.
        /// </summary>
        public static BusylightColor Off
        {
            get { return new BusylightColor(); }
        }
    }

    /// <summary>
    /// The sound clips of Alert and its variants; 0 plays no sound.
    /// </summary>
    public enum BusylightSoundClip
    {
        NoSound = 0,
        Chime = 1,
        Bell = 2,
        Beep = 3,
        Melody = 4,
        Train = 5,
        PhoneRing = 6,
        PhoneClassic = 7,
        PhoneUpbeat = 8,
        IM1 = 9,
        IM2 = 10
    }

    /// <summary>
    /// The jingles of Jingle and JingleAndColor; 0 plays none.
    /// </summary>
    public enum BusylightJingleClip
    {
        None = 0,
        Jingle1 = 1,
        Jingle2 = 2,
        Jingle3 = 3,
        Jingle4 = 4,
        Jingle5 = 5,
        Jingle6 = 6,
        Jingle7 = 7,
        Jingle8 = 8,
        Jingle9 = 9,
        Jingle10 = 10,
        Jingle11 = 11,
        Jingle12 = 12,
        Jingle13 = 13,
        Jingle14 = 14,
        Jingle15 = 15
    }

    /// <summary>
    /// Sound volume in percent; callers cast other ints into it as well.
    /// </summary>
    public enum BusylightVolume
    {
        Mute = 0,
        Low = 25,
        Middle = 50,
        High = 75,
        Max = 100
    }
}
