/*
 * Writes lines such as "Name (14:03:07): text" to the Debug output, prefixed with the assembly
 * name and the time; these calls only run in builds with DEBUG defined.
 */
using System;
using System.Diagnostics;
using System.Reflection;

namespace melsaTor
{
    class Logger
    {
        public static void WriteLine(string message)
        {
            Debug.WriteLine(BLPropertyBase.AssemblyName + " (" + DateTime.Now.ToString("HH:mm:ss") + "): " + message);
        }
        public static void WriteLine(string format, params object[] args)
        {  
            Debug.WriteLine(BLPropertyBase.AssemblyName + " (" + DateTime.Now.ToString("HH:mm:ss") + "): " + String.Format(format, args));
        }
    }
}
