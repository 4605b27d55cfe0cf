/*
 * A button that swaps its background between a normal brush and a hover brush as the mouse enters
 * and leaves. Each colour property first asks Registry for a value under "HubColors\" plus Label.
 * It falls back to the value assigned in code only when that lookup gives null or empty. Because
 * the getters query on every access, a changed stored colour shows up at the next hover or leave.
 */
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace melsaTor.Controls
{
    public class bl_Button : Button
    {
        public string Label { get; set;}

        private string _BusylightColor;

        private SolidColorBrush _HoverBackground;

        private SolidColorBrush _NormalBackground;

        public string BusylightColor
        {
            get
            {
                // The empty default makes a missing entry fall through to the assigned field.
                string bltempvalue = GetHubColorValue(Label, "BusylightColor", string.Empty);
                if (string.IsNullOrEmpty(bltempvalue))
                {
                    return _BusylightColor;
                }
                else
                {
                    return bltempvalue;
                }
            }
            set
            {
                _BusylightColor = value;
            }
        }
        public SolidColorBrush HoverBackground
        {
            get 
            {
                string hovertempvalue = GetHubColorValue(Label, "HoverBackground", string.Empty);
                if (string.IsNullOrEmpty(hovertempvalue))
                {
                    return _HoverBackground;
                }
                else
                {
                    // Stored text is parsed into a fresh brush on every read.
                    return String2Brush(hovertempvalue);
                }
            }
            set
            {
                _HoverBackground = value;
            }
        }

        public SolidColorBrush NormalBackground
        {
            get 
            {
                string normaltempvalue = GetHubColorValue(Label, "NormalBackground", string.Empty);
                if (string.IsNullOrEmpty(normaltempvalue))
                {
                    return _NormalBackground;
                }
                else
                {
                    return String2Brush(normaltempvalue);
                }
            }
            // Besides storing the brush, the setter applies Background at once. It prefers a
            // stored override, so a value set from markup shows up before any mouse movement.
            set 
            {
                _NormalBackground = value;
                string normaltempvalue = GetHubColorValue(Label, "NormalBackground", string.Empty);
                if (string.IsNullOrEmpty(normaltempvalue))
                {
                    Background = value;
                }
                else
                {
                    Background = String2Brush(normaltempvalue);
                }
            }
        }

        public bl_Button()
        {
            // This runs before any property setter, so Label is still null and the lookup key is
            // just "HubColors\". The NormalBackground setter reapplies Background later.
            Background = NormalBackground;
            this.MouseEnter += Bl_Button_MouseEnter;
            this.MouseLeave += Bl_Button_MouseLeave;
        }

        void Bl_Button_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Background = NormalBackground;
       }

        void Bl_Button_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            Background = HoverBackground;
        }

        internal static string GetHubColorValue(string label, string valname, string defaultvalue)
        {
            bool readonlymode;
            // The readonlymode output is ignored.
            return (string)Registry.GetValue("HubColors\\" + label, valname, defaultvalue, out readonlymode);
        }

        private static SolidColorBrush String2Brush(string colorcode)
        {
            // ColorConverter accepts forms such as "#FF0000" or a named colour, and throws on text
            // it cannot parse.
            Color color = (Color)ColorConverter.ConvertFromString(colorcode);
            return new SolidColorBrush(color);
        }
    }
}
