// Stand-in for the Busylight device SDK (the USB status light's vendor library, not served by any
// package registry). The attached lights come from the environment variable BUSYLIGHT_DEVICES (HID
// device paths separated by ';'; one light "busylight-1" when unset or empty), the input box from
// BUSYLIGHT_INPUTBOX ("1" or "true"). Each call records on the addressed lights what they would
// show and writes one Trace line.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Busylight
{
    public class SDK
    {
        private readonly List<BusylightDevice> devices = new List<BusylightDevice>();
        private readonly bool inputbox;

        /// <summary>
        /// Paths of the lights that the broadcast calls skip; the …SingleBL calls still reach them.
        /// </summary>
        public List<string> ExcludedDevicePaths { get; set; } = new List<string>();

        /// <summary>
        /// Reads the attached lights and the input box from the settings, once.
        /// </summary>
        public SDK()
        {
            string setting = Environment.GetEnvironmentVariable("BUSYLIGHT_DEVICES");
            if (string.IsNullOrEmpty(setting))
            {
                devices.Add(new BusylightDevice("busylight-1"));
            }
            else
            {
                foreach (string path in setting.Split(';'))
                {
                    if (path.Trim().Length > 0)
                        devices.Add(new BusylightDevice(path.Trim()));
                }
            }

            string box = Environment.GetEnvironmentVariable("BUSYLIGHT_INPUTBOX");
            inputbox = box == "1" || string.Equals(box, "true", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// True when at least one light is attached.
        /// </summary>
        public bool IsLightSupported
        {
            get { return devices.Count > 0; }
        }

        /// <summary>
        /// True when the settings say the input box is attached.
        /// </summary>
        public bool IsInputEventSupported
        {
            get { return inputbox; }
        }

        /// <summary>
        /// All attached lights, excluded ones too.
        /// </summary>
        public IBusylightDevice[] GetAttachedBusylightDeviceList()
        {
            return devices.ToArray();
        }

        // ************************************ BROADCAST (all lights not excluded) ****************************

        public void Light(BusylightColor color)
        {
            Send(All(), "Light", color, BusylightSoundClip.NoSound, BusylightJingleClip.None, BusylightVolume.Mute, "");
        }

        public void Alert(BusylightColor color, BusylightSoundClip sound, BusylightVolume volume)
        {
            Send(All(), "Alert", color, sound, BusylightJingleClip.None, volume, "");
        }

        public void Alert2(BusylightColor color, BusylightSoundClip sound, BusylightVolume volume, byte repeatsteps)
        {
            Send(All(), "Alert2", color, sound, BusylightJingleClip.None, volume, " repeatsteps " + repeatsteps);
        }

        public void AlertAndReturn(BusylightColor color, BusylightSoundClip sound, BusylightVolume volume)
        {
            Send(All(), "AlertAndReturn", color, sound, BusylightJingleClip.None, volume, "");
        }

        public void AlertSpecificTime(BusylightColor color, BusylightSoundClip sound, BusylightVolume volume, byte repeatsteps)
        {
            Send(All(), "AlertSpecificTime", color, sound, BusylightJingleClip.None, volume, " repeatsteps " + repeatsteps);
        }

        public void Blink(BusylightColor color, int ontime, int offtime)
        {
            Send(All(), "Blink", color, BusylightSoundClip.NoSound, BusylightJingleClip.None, BusylightVolume.Mute, " ontime " + ontime + " offtime " + offtime);
        }

        public void ColorWithFlash(BusylightColor color, BusylightColor flash)
        {
            Send(All(), "ColorWithFlash", color, BusylightSoundClip.NoSound, BusylightJingleClip.None, BusylightVolume.Mute, " flash " + Rgb(flash));
        }

        public void Jingle(BusylightColor color, BusylightJingleClip jingle, BusylightVolume volume)
        {
            Send(All(), "Jingle", color, BusylightSoundClip.NoSound, jingle, volume, "");
        }

        public void JingleAndColor(BusylightColor color, BusylightJingleClip jingle, BusylightVolume volume)
        {
            Send(All(), "JingleAndColor", color, BusylightSoundClip.NoSound, jingle, volume, "");
        }

        public void Pulse(BusylightColor color)
        {
            Send(All(), "Pulse", color, BusylightSoundClip.NoSound, BusylightJingleClip.None, BusylightVolume.Mute, "");
        }

        // ************************************ SINGLE (the light with the given path) *************************

        public void LightSingleBL(BusylightColor color, string path)
        {
            Send(One(path), "Light", color, BusylightSoundClip.NoSound, BusylightJingleClip.None, BusylightVolume.Mute, "");
        }

        public void AlertSingleBL(BusylightColor color, BusylightSoundClip sound, BusylightVolume volume, string path)
        {
            Send(One(path), "Alert", color, sound, BusylightJingleClip.None, volume, "");
        }

        public void Alert2SingleBL(BusylightColor color, BusylightSoundClip sound, BusylightVolume volume, byte repeatsteps, string path)
        {
            Send(One(path), "Alert2", color, sound, BusylightJingleClip.None, volume, " repeatsteps " + repeatsteps);
        }

        public void AlertSpecificTimeSingleBL(BusylightColor color, BusylightSoundClip sound, BusylightVolume volume, byte repeatsteps, string path)
        {
            Send(One(path), "AlertSpecificTime", color, sound, BusylightJingleClip.None, volume, " repeatsteps " + repeatsteps);
        }

        public void BlinkSingleBL(BusylightColor color, int ontime, int offtime, string path)
        {
            Send(One(path), "Blink", color, BusylightSoundClip.NoSound, BusylightJingleClip.None, BusylightVolume.Mute, " ontime " + ontime + " offtime " + offtime);
        }

        public void ColorWithFlashSingleBL(BusylightColor color, BusylightColor flash, string path)
        {
            Send(One(path), "ColorWithFlash", color, BusylightSoundClip.NoSound, BusylightJingleClip.None, BusylightVolume.Mute, " flash " + Rgb(flash));
        }

        public void JingleSingleBL(BusylightColor color, BusylightJingleClip jingle, BusylightVolume volume, string path)
        {
            Send(One(path), "Jingle", color, BusylightSoundClip.NoSound, jingle, volume, "");
        }

        public void JingleAndColorSingleBL(BusylightColor color, BusylightJingleClip jingle, BusylightVolume volume, string path)
        {
            Send(One(path), "JingleAndColor", color, BusylightSoundClip.NoSound, jingle, volume, "");
        }

        public void PulseSingleBL(BusylightColor color, string path)
        {
            Send(One(path), "Pulse", color, BusylightSoundClip.NoSound, BusylightJingleClip.None, BusylightVolume.Mute, "");
        }

        // ************************************ HELPERS ********************************************************

        private List<BusylightDevice> All()
        {
            return devices.Where(d => !ExcludedDevicePaths.Contains(d.HIDDevicePath)).ToList();
        }

        private List<BusylightDevice> One(string path)
        {
            return devices.Where(d => d.HIDDevicePath == path).ToList();
        }

        /// <summary>
        /// Records the state on each target (a copy of the colour) and writes one Trace line.
        /// </summary>
        private void Send(List<BusylightDevice> targets, string command, BusylightColor color, BusylightSoundClip sound,
            BusylightJingleClip jingle, BusylightVolume volume, string details)
        {
            foreach (BusylightDevice d in targets)
            {
                d.LastCommand = command;
                d.Color = new BusylightColor { RedRgbValue = color.RedRgbValue, GreenRgbValue = color.GreenRgbValue, BlueRgbValue = color.BlueRgbValue };
                d.SoundClip = sound;
                d.JingleClip = jingle;
                d.Volume = volume;
            }

            string paths = targets.Count > 0 ? string.Join(", ", targets.Select(d => d.HIDDevicePath)) : "no device";
            Trace.WriteLine("Busylight: " + command + " on " + paths + ": color " + Rgb(color) + " sound " + sound
                + " jingle " + jingle + " volume " + volume + details);
        }

        private static string Rgb(BusylightColor c)
        {
            return c.RedRgbValue + "," + c.GreenRgbValue + "," + c.BlueRgbValue;
        }
    }
}
