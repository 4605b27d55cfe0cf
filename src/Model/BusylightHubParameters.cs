/*
 * Parameter shapes for the different command kinds. Every class carries a colour; some add a sound
 * or jingle clip with a volume, repeat steps, a flash colour, or on and off times.
 */
using Busylight;

namespace melsaTor.Model
{
    public class BusylightHubAlertParameter
    {
        public BusylightColor color { get; set; }
        public BusylightSoundClip clip { get; set; }
        public BusylightVolume volume { get; set; }
    }

    /// <summary>
    /// Same fields as the alert parameter plus repeatsteps, as in the class below.
    /// </summary>
    public class BusylightHubAlert2Parameter : BusylightHubAlertParameter
    {
        public byte repeatsteps { get; set; }
    }

    public class BusylightHubAlertSpecificTimeParameter : BusylightHubAlertParameter
    {
        public byte repeatsteps { get; set; }
    }

    public class BusylightHubJingleParameter
    {
        public BusylightColor color { get; set; }
        public BusylightJingleClip clip { get; set; }
        public BusylightVolume volume { get; set; }
    }

    public class BusylightHubPulseParameter
    {
        public BusylightColor color { get; set; }
    }

    public class BusylightHubColorWithFlashParameter
    {
        public BusylightColor color { get; set; }
        public BusylightColor flash { get; set; }
    }

    public class BusylightHubBlinkParameter
    {
        public BusylightColor color { get; set; }
        /// <summary>
        /// Byte values, so 0 to 255.
        /// </summary>
        public byte ontime { get; set; }
        public byte offtime { get; set; }
    }
}
