/*
 * Pairs a registry flag's value with whether it may be changed.
 */
namespace melsaTor
{
    public class RegistryBoolProperty
    {
        public bool boolvalue { get; set; }
        public bool readwrite { get; set; }
    }
}
