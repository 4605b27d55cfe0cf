/*
 * Declares brightness levels with explicit values and the command set that BusylightStatus
 * dispatches on.
 */
namespace melsaTor
{
    internal enum BusylightBrigthness
    {
        High = 2,
        Normal = 1,
        Low = 0
    } 
    public enum BusylightCommand
    {  
        Light,
        Alert,
        Jingle,
        Pulse,
        Alert2,
        AlertAndReturn,
        ColorWithFlash,
        Blink,
        AlertSpecificTime,
        JingleAndColor
    }
}
