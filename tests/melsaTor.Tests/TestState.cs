using System;
using Microsoft.Win32;
using Xunit;
using melsaTor.BusylightManager;

// The tests share static state (priorities, command queue, registry), so they run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace melsaTor.Tests
{
    /// <summary>
    /// Resets what the tests touch before and after each test, and removes the settings keys that
    /// did not exist before the run.
    /// </summary>
    public class TestState : IDisposable
    {
        internal const string Settings = @"SOFTWARE\Busylight";
        internal const string Policies = @"SOFTWARE\Policies\Busylight";
        internal const string Name = "melsaTorTest";

        static readonly bool hadSettings = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Settings) != null;
        static readonly bool hadPolicies = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(Policies) != null;
        static readonly bool hadPolicyRoot = Microsoft.Win32.Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Policies") != null;

        public TestState()
        {
            Reset();
        }

        public virtual void Dispose()
        {
            Reset();
        }

        static void Reset()
        {
            BusylightManager.BusylightManager.prios.Clear();
            BusylightManager.BusylightManager.commandqueue.Clear();
            BusylightManager.BusylightManager.sources.Clear();
            RegistryKey cu = Microsoft.Win32.Registry.CurrentUser;
            cu.DeleteSubKeyTree(Settings + @"\BusylightPriorities", false);
            cu.DeleteSubKeyTree(Settings + @"\BusylightSources\" + Name, false);
            cu.DeleteSubKeyTree(Settings + @"\" + Name, false);
            cu.DeleteSubKeyTree(Policies + @"\" + Name, false);
            using (RegistryKey k = cu.OpenSubKey(Settings, true)) k?.DeleteValue(Name, false);
            using (RegistryKey k = cu.OpenSubKey(Policies, true)) k?.DeleteValue(Name, false);
            if (!hadSettings) cu.DeleteSubKeyTree(Settings, false);
            if (!hadPolicies) cu.DeleteSubKeyTree(Policies, false);
            if (!hadPolicyRoot) cu.DeleteSubKeyTree(@"SOFTWARE\Policies", false);
        }
    }
}
