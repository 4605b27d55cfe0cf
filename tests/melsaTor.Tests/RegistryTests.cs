/*
 * Tests the registry helpers and the objects built on them, working under HKCU at TestState's
 * Settings and Policies paths. Set writes a DWORD and creates the key if needed. The tests write
 * user values under Settings and policy values under Policies, then check that the policy copy
 * wins and marks the setting read-only. Further tests cover subkey listing, creation of the HTTP
 * token, and source read-back.
 */
using Microsoft.Win32;
using Xunit;
using melsaTor.BusylightManager;

namespace melsaTor.Tests
{
    public class RegistryTests : TestState
    {
        static void Set(string key, string name, int value)
        {
            // CreateSubKey opens the key for writing, or creates it if missing, and the using
            // block closes it after the write.
            using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(key))
                k.SetValue(name, value, RegistryValueKind.DWord);
        }

        [Theory]
        [InlineData(null, null, false, true)]   // nothing stored: default, editable
        [InlineData(1, null, true, true)]       // user value
        [InlineData(1, 0, false, false)]        // policy value wins and locks the setting
        public void PolicyValueWinsAndIsReadOnly(int? user, int? policy, bool value, bool readwrite)
        {
            // For example, in the third row the user stores 1 and the policy stores 0, so the
            // result is false and the setting cannot be written.
            if (user.HasValue) Set(Settings, Name, user.Value);
            if (policy.HasValue) Set(Policies, Name, policy.Value);

            RegistryBoolProperty p = Registry.GetBoolPropertyValue(Name, false);

            Assert.Equal(value, p.boolvalue);
            Assert.Equal(readwrite, p.readwrite);
        }

        [Fact]
        public void PolicyValueWinsUnderASubkey()
        {
            Set(Settings + @"\" + Name, "enabled", 1);
            Set(Policies + @"\" + Name, "enabled", 0);

            // Both copies exist, so the default of 5 is never used, and the policy's 0 under the
            // same subkey name wins.
            int value = Registry.GetDwordValue(Name, "enabled", 5, out bool readOnly);

            Assert.Equal(0, value);
            Assert.True(readOnly);
        }

        [Theory]
        [InlineData(false, false, false)]
        [InlineData(true, false, false)]   // policy key without values locks nothing
        [InlineData(true, true, true)]
        public void PolicyPathWithValuesIsReadOnly(bool createKey, bool addValue, bool expected)
        {
            // CreateSubKey returns an open handle, so it is closed at once. The second row shows
            // that an empty policy key alone locks nothing.
            if (createKey) Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Policies + @"\" + Name).Close();
            if (addValue) Set(Policies + @"\" + Name, "sender", 1);

            Assert.Equal(expected, Registry.IsReadOnly(Name));
        }

        [Fact]
        public void HotkeySubkeysAreListed()
        {
            // Only the subkey under Settings\Name is expected, listed by its own name.
            Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Settings + @"\" + Name + @"\busy").Close();

            Assert.Equal(new[] { "busy" }, Registry.GetHotKeysSubkeyList(Name));
        }

        [Fact]
        public void HttpTokenIsCreatedOnceAndKept()
        {
            // Removing the stored token forces the getter to create a 24-character value. The
            // second read and the stored string must equal it, which shows it is kept rather than
            // made again.
            using (RegistryKey k = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(Settings))
                k.DeleteValue("http_token", false);

            string first = BLPropertyBase.http_token;

            Assert.Equal(24, first.Length);
            Assert.Equal(first, BLPropertyBase.http_token);
            Assert.Equal(first, Registry.GetStringValue("http_token"));
        }

        [Fact]
        public void SourceReadsItsStoredEventTypes()
        {
            // Lower-case type names: Mono's registry lists subkey names in lower case.
            var stored = new BusylightSource { DataSourceName = Name, Version = "2.1" };
            stored.eventnames.Add("presence", new BusylightEventType { EventNames = { "Busy", "Away" } });
            // This event type has the alert flag but no names, so the read-back must give an empty
            // name list, not a missing one.
            stored.eventnames.Add("notification", new BusylightEventType { IsAlertPriority = true });
            stored.SaveToRegistry();

            var read = new BusylightSource(Name);

            Assert.Equal("2.1", read.Version);
            Assert.Equal(new[] { "Busy", "Away" }, read.eventnames["presence"].EventNames);
            Assert.False(read.eventnames["presence"].IsAlertPriority);
            Assert.Empty(read.eventnames["notification"].EventNames);
            Assert.True(read.eventnames["notification"].IsAlertPriority);
        }

        [Fact]
        public void UnknownSourceReadsEmpty()
        {
            // Nothing is stored for this source, so it reads as no event types and an empty
            // Version rather than null.
            var read = new BusylightSource(Name);

            Assert.Empty(read.eventnames);
            Assert.Equal("", read.Version);
        }
    }
}
