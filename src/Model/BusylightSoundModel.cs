/*
 * Pairs a sound name with an optional busylight sound clip.
 */
using Busylight;

namespace melsaTor.Model
{
    public class BusylightSoundModel
    {
        public string soundname { get; set; }
        public BusylightSoundClip? SoundClip { get; set; }
    }
}
