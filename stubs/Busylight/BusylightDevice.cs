// Stand-in for the Busylight device SDK (the USB status light's vendor library, not served by any
// package registry): an attached light, which records what it would show now.
namespace Busylight
{
    /// <summary>
    /// An attached light, addressed by its HID device path.
    /// </summary>
    public interface IBusylightDevice
    {
        string HIDDevicePath { get; }
    }

    /// <summary>
    /// The state the light would show after the last command sent to it.
    /// </summary>
    public class BusylightDevice : IBusylightDevice
    {
        public string HIDDevicePath { get; set; }
        /// <summary>
        /// Name of the last SDK call, empty before the first.
        /// </summary>
        public string LastCommand { get; set; } = string.Empty;
        public BusylightColor Color { get; set; } = BusylightColor.Off;
        public BusylightSoundClip SoundClip { get; set; } = BusylightSoundClip.NoSound;
        public BusylightJingleClip JingleClip { get; set; } = BusylightJingleClip.None;
        public BusylightVolume Volume { get; set; } = BusylightVolume.Mute;

        public BusylightDevice(string path)
        {
            HIDDevicePath = path;
        }
    }
}
