/*
 * Pairs a display label with an integer brightness value, both given to the constructor.
 */
namespace melsaTor.Model
{
    public class BusylightBrightness
    {
        public string label { get; set; }
        public int bright { get; set; }
        public BusylightBrightness(string Label, int Brightness)
        {
            label = Label;
            bright = Brightness;
        }

    }
}
