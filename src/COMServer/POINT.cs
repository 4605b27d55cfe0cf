/*
 * Sequential-layout pair of 32-bit integers, X then Y, shaped for native calls that take a point.
 */
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;


namespace melsaTor.COMServer
{
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
    internal struct POINT
    {
        public POINT(int x, int y)
        {
            X = x;
            Y = y;
        }
        public int X;
        public int Y;
    }

}
