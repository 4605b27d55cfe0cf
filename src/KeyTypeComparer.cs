/*
 * Sorts keys so that Ctrl comes before Alt, Alt before Shift, and all three before any other key.
 */
using System.Collections.Generic;
using System.Windows.Input;


namespace melsaTor
{
    public class KeyTypeComparer : IComparer<Key>
    {
        public int Compare(Key x, Key y)
        {
            // Subtracts class ranks: Compare(LeftShift, RightCtrl) is 3 - 1 = 2, so Shift sorts
            // after Ctrl; any two non-modifier keys give 0.
            return KeyClass(x) - KeyClass(y);
        }
        private int KeyClass(Key key)
        {
            // Define the class of each key
            int retval = 10;
            switch (key)
            {
                case Key.LeftCtrl:
                case Key.RightCtrl:
                    retval = 1;
                    break;
                case Key.LeftAlt:
                case Key.RightAlt:
                    retval = 2;
                    break;
                case Key.LeftShift:
                case Key.RightShift:
                    retval = 3;
                    break;
            }
            return retval;
        }
    }
}
