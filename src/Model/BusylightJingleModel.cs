/*
 * Pairs a sound name with an optional busylight jingle clip.
 */
using Busylight;

namespace melsaTor.Model
{
    public class BusylightJingleModel
    {
        public string soundname { get; set; }
        public BusylightJingleClip? JingleClip { get; set; }
    }
}
