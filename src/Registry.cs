/*
 * Reads and writes application settings in the Windows registry, with policy keys layered over the
 * user and machine settings. Value lookups try the policy location under HKLM and then HKCU, then
 * the normal location under HKCU and then HKLM, and fall back to the caller's default. A hit in a
 * policy location sets readOnly. All writes go to the normal HKCU location, so a value set by
 * policy still wins after a write. Typed getters and setters wrap the two GetValue overloads,
 * PathExists and SubKeyExists check keys before they are opened, and _openSubKey opens keys in an
 * explicit registry view. It also builds a Windows version string.
 */
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Principal;
using System.Windows.Markup;

namespace melsaTor
{
    class Registry
    {
        /// <summary>
        /// Normal settings location: writes go under HKCU, and reads try HKCU and then HKLM.
        /// </summary>
        private const string regString = @"SOFTWARE\Busylight";
        /// <summary>
        /// Policy location: a value found here, under HKLM or HKCU, wins over the normal location
        /// and is reported as read-only.
        /// </summary>
        private const string regStringPolicy = @"SOFTWARE\Policies\Busylight";

        // Open an existing registry key.
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 RegOpenKeyEx(
          IntPtr hKey,
          string subKey,
          Int32 ulOptions,
          Int32 samDesired,
          out Int32 phkResult);

        // Create a registry key.
        [DllImport("advapi32.dll", CharSet = CharSet.Unicode)]
        public static extern Int32 RegCreateKeyEx(
          IntPtr hKey,
          string lpSubKey,
          Int32 Reserved,
          string lpClass,
          RegOption dwOptions,
          RegSAM samDesired,
          IntPtr lpSecurityAttributes,
          out IntPtr phkResult,
          out RegResult lpdwDisposition);

        /// <summary>
        /// Access-right flags for the RegCreateKeyEx import; Read and Execute share 0x20019, and
        /// WOW64_Res combines both view bits.
        /// </summary>
        [Flags]
        public enum RegSAM
        {
            QueryValue = 0x00000001,
            SetValue = 0x00000002,
            CreateSubKey = 0x00000004,
            EnumerateSubKeys = 0x00000008,
            Notify = 0x00000010,
            CreateLink = 0x00000020,
            WOW64_32Key = 0x00000200,
            WOW64_64Key = 0x00000100,
            WOW64_Res = 0x00000300,
            Read = 0X00020019,
            Write = 0x00020006,
            Execute = 0x00020019,
            AllAccess = 0x000f003f
        }
        public enum RegResult
        {
            CreatedNewKey = 0x00000001,
            OpenedExistingKey = 0x00000002
        }

        [Flags]
        public enum RegOption
        {
            NonVolatile = 0x00000000,   // (default) key is not volatile; this key is stored in a file and is preserved when the system is restarted.
            Volatile = 0x00000001,
            CreateLink = 0x00000002,
            BackupRestore = 0x00000004,
            OpenLink = 0x00000008
        }

        /// <summary>
        /// The same numbers as RegSAM.Read and RegSAM.Write, written in decimal: 131097 is 0x20019
        /// and 131078 is 0x20006.
        /// </summary>
        private enum RegistryRights
        {
            ReadKey = 131097,
            WriteKey = 131078
        }

        /// <summary>
        /// Tries the four locations in order and stops at the first one that holds the name: HKLM
        /// policy, HKCU policy, HKCU, HKLM, then the default. Example: if the HKCU policy key holds
        /// 1 and HKCU holds 0, the result is 1 with readOnly true. Nothing here catches exceptions,
        /// so a failure while opening a key reaches the caller.
        /// </summary>
        private static object GetValue(string name, object defaultvalue, out bool readOnly)
        {
            object value = null;
            readOnly = false;


            RegistryKey rk = _openSubKey(Microsoft.Win32.Registry.LocalMachine, regStringPolicy, false, RegWow64Options.KEY_WOW64_64KEY);
            if (rk != null)
            {
                value = rk.GetValue(name);
                if (value != null)
                {
                    readOnly = true;
                    Logger.WriteLine("HKLM Policy regkey: " + name + " = " + value?.ToString());
                }
            }
            if (value == null)
            {
                rk = _openSubKey(Microsoft.Win32.Registry.CurrentUser, regStringPolicy, false, RegWow64Options.KEY_WOW64_64KEY);
                if (rk != null)
                {
                    value = rk.GetValue(name);
                    if (value != null)
                    {
                        readOnly = true;
                        Logger.WriteLine("HKCU Policy regkey: " + name + " = " + value?.ToString());
                    }
                }
            }
            if (value == null)
            {
                rk = _openSubKey(Microsoft.Win32.Registry.CurrentUser, regString, false, RegWow64Options.KEY_WOW64_64KEY);
                if (rk != null)
                    value = rk.GetValue(name);
            }
            if (value == null)
            {
                rk = _openSubKey(Microsoft.Win32.Registry.LocalMachine, regString, false, RegWow64Options.KEY_WOW64_64KEY);
                if (rk != null)
                    value = rk.GetValue(name);
            }

            if (value == null)
            {
                value = defaultvalue;
            }

            return value;
        }
        /// <summary>
        /// Uses the same lookup order as the overload above, but under a named subkey of each
        /// location. Policy reads and normal reads sit in separate try blocks, so a policy key that
        /// cannot be read still lets the normal locations answer. Errors in the policy part are
        /// logged only on a domain-joined machine.
        /// </summary>
        internal static object GetValue(string subkey, string name, object defaultvalue, out bool readOnly)
        {
            object value = null;
            readOnly = false;

            try
            {
                RegistryKey rk = _openSubKey(Microsoft.Win32.Registry.LocalMachine, regStringPolicy + @"\" + subkey, false, RegWow64Options.KEY_WOW64_64KEY);
                if (rk != null)
                    value = rk.GetValue(name);
                if (value != null)
                {
                    readOnly = true;
                    Logger.WriteLine("HKLM Policy regkey: " + name + "." + subkey + " = " + value?.ToString());
                }

                if (value == null)
                {
                    rk = _openSubKey(Microsoft.Win32.Registry.CurrentUser, regStringPolicy + @"\" + subkey, false, RegWow64Options.KEY_WOW64_64KEY);
                    if (rk != null)
                        value = rk.GetValue(name);
                    if (value != null)
                    {
                        readOnly = true;
                        Logger.WriteLine("HKCU Policy regkey: " + name + "." + subkey + " = " + value?.ToString());
                    }
                }
            }
            catch
            {
                if (Win32Helper.ISDomainJoined())
                {
                    Logger.WriteLine("Exception accessing Policy registry ");
                }
            }

            try
            {
                if (value == null)
                {
                    // CreateSubKey opens the HKCU key and creates it when it is missing, so this
                    // read can leave an empty subkey behind.
                    RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString + @"\" + subkey, false);
                    if (rk != null)
                        value = rk.GetValue(name);
                }
                if (value == null)
                {
                    // Opened through the process's default view rather than _openSubKey, so a
                    // 32-bit process reads the redirected 32-bit HKLM branch here, while the
                    // policy reads above use the 64-bit view.
                    RegistryKey rk = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(regString + @"\" + subkey, false);
                    if (rk != null)
                        value = rk.GetValue(name);
                }
            }
            catch
            {
                Logger.WriteLine("Exception accessing registry ");
            }


            if (value == null)
            {
                value = defaultvalue;
            }

            return value;
        }


        /// <summary>
        /// Check Policies registry if setting for given path are readonly
        /// </summary>
        /// <param name="path">registry location</param>
        /// <returns>True if registry path is readonly / Globally set</returns>
        public static bool IsReadOnly(string path)
        {
            // Counts as read-only when the policy key holds at least one value, checked in HKLM
            // and then HKCU; subkeys alone do not count, and any exception leaves the answer
            // false.
            bool readonlymode = false;

            try
            {
                readonlymode = HasPathValues(Microsoft.Win32.Registry.LocalMachine, regStringPolicy + @"\" + path);
                if (!readonlymode)
                    readonlymode = HasPathValues(Microsoft.Win32.Registry.CurrentUser, regStringPolicy + @"\" + path);
            }
            catch
            {
                if (Win32Helper.ISDomainJoined())
                {
                    Logger.WriteLine("Exception accessing Policy registry ");
                }
            }

            return readonlymode;
        }

        public static bool IsReadOnly_old(string path)
        {
            // Counts a policy key as read-only as soon as the key exists, even with no values,
            // which is where it differs from IsReadOnly.
            bool readonlymode = false;

            try
            {
                RegistryKey rk = _openSubKey(Microsoft.Win32.Registry.LocalMachine, regStringPolicy + @"\" + path, false, RegWow64Options.KEY_WOW64_64KEY);
                if (rk != null)
                {
                    readonlymode = true;
                }
                else
                {
                    rk = _openSubKey(Microsoft.Win32.Registry.CurrentUser, regStringPolicy + @"\" + path, false, RegWow64Options.KEY_WOW64_64KEY);
                    if (rk != null)
                    {
                        readonlymode = true;
                    }
                }
            }
            catch
            {
                if (Win32Helper.ISDomainJoined())
                {
                    Logger.WriteLine("Exception accessing Policy registry ");
                }
            }

            return readonlymode;
        }

        /// <summary>
        /// Confirms that each segment of the path exists before opening it, and returns true only
        /// when the final key has at least one value name; a missing path gives false.
        /// </summary>
        public static bool HasPathValues(RegistryKey parentKey, string path)
        {
            bool? result = null;
            if (PathExists(parentKey, path))
            {
                RegistryKey pk = _openSubKey(parentKey, path, false, RegWow64Options.KEY_WOW64_64KEY);
                string[] names = pk.GetValueNames();
                result = names.Count() > 0;
            }

            return result ?? false;
        }

        /// <summary>
        /// Walks the path one segment at a time from the root key. For "SOFTWARE\Policies\X" it
        /// checks for SOFTWARE under the root, opens SOFTWARE, checks for Policies there, opens
        /// SOFTWARE\Policies, and so on. It returns false at the first missing segment.
        /// </summary>
        private static bool PathExists(RegistryKey parentKey, string path)
        {
            bool? result = null;
            RegistryKey rk = parentKey;
            try
            {
                string[] parts = path.Split('\\');
                string s = string.Empty;
                for (int i = 0; i < parts.Length; i++)
                {
                    if (!string.IsNullOrEmpty(s))
                    {
                        s += @"\";
                    }
                    s += parts[i];
                    if (!SubKeyExists(rk, parts[i]))
                    {
                        result = false;
                        break;
                    }
                    // The prefix built so far is reopened from the hive root in the 64-bit view,
                    // so parentKey must be a hive root, as _openSubKey expects.
                    rk = _openSubKey(parentKey, s, false, RegWow64Options.KEY_WOW64_64KEY);
                }
            }
            catch (Exception ex)
            {
                if (Win32Helper.ISDomainJoined())
                {
                    Logger.WriteLine("Exception accessing registry " + path + ": " + ex?.ToString());
                }
            }
            // result is set only when a segment is missing; a finished walk and an exception both
            // leave it null, which reads as true. An empty path splits into one empty segment,
            // which no key matches, so it gives false.
            return result ?? true;
        }

        /// <summary>
        /// Matches the name against the parent's subkey names while ignoring case, as registry key
        /// names are case-insensitive; a null parent or a read error gives false.
        /// </summary>
        private static bool SubKeyExists(RegistryKey parentKey, string path)
        {
            bool result = false;

            try

            {
                var subkeyList = parentKey.GetSubKeyNames().ToList();
                result = subkeyList.Contains(path, new StringIEqualityComparer());
            }
            catch (Exception ex)
            {
                if (Win32Helper.ISDomainJoined())
                {
                    Logger.WriteLine("Exception accessing registry " + path + ": " + ex?.ToString());
                }
            }
            return result;
        }

        /// <summary>
        /// Lists the HKCU subkeys under the normal location plus an optional relative path. The
        /// path is checked first so a missing key is not created, and an absent key gives an empty
        /// array, not null. An empty path lists the normal location itself.
        /// </summary>
        public static string[] GetHotKeysSubkeyList(string path)
        {
            string extrapath = string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                extrapath = @"\" + path;
            }
            if (PathExists(Microsoft.Win32.Registry.CurrentUser, regString + extrapath))
            {
                RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString + extrapath, false);
                if (rk != null)
                    return rk.GetSubKeyNames();
            }

            return new List<string>().ToArray();
        }

        public static string[] GetSubkeyList(string path)
        {
            string extrapath = string.Empty;
            if (!string.IsNullOrEmpty(path))
            {
                extrapath = @"\" + path;
            }
            // CreateSubKey creates the key when it is missing, so a first call returns an empty
            // array rather than failing; the result is null only if CreateSubKey returns null.
            RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString + extrapath, false);
            if (rk != null)
                return rk.GetSubKeyNames();

            return null;
        }
        public static bool KeyMissingOrEmpty(string path, string keyname)
        {
            return false;
        }

        private static bool newcontains(string[] slist, string keytosearch)
        {
            // does string[] contain given entry (case insensitive)
            bool value = false;
            foreach (var item in slist)
            {
                // Both sides are lowercased with the current culture; the loop returns at the
                // first match, and an empty array gives false.
                if (item.ToLower() == keytosearch.ToLower())
                {
                    return true;
                }
            }
            return value;
        }

        public static bool KeyExists(string path, string keyname)
        {
            /// returns true if given key exists somewhere in registry (fGPOInstalled, hkcu, hklm)

            bool value = false;
            string extrapath = string.Empty;
            RegistryKey rk = null;
            if (!string.IsNullOrEmpty(path))
            {
                extrapath = @"\" + path;
            }
            // Each location is tested with PathExists first, so the HKCU CreateSubKey calls below
            // only open keys that already exist and never create one. keyname is matched among
            // subkey names, not value names.
            if (PathExists(Microsoft.Win32.Registry.LocalMachine, regStringPolicy + extrapath))
            {
                try
                {
                    rk = _openSubKey(Microsoft.Win32.Registry.LocalMachine, regStringPolicy + extrapath, false, RegWow64Options.KEY_WOW64_64KEY);
                }
                catch
                {

                    if (Win32Helper.ISDomainJoined())
                    {
                        Logger.WriteLine("Registry.ValueExists (HKLM\\SOFTWARE\\Policies\\Busylight" + extrapath + "): Exception accessing registry ");
                    }
                };
                if (rk != null)
                {
                    value = newcontains(rk.GetSubKeyNames(), keyname);
                };
            };

            // Later locations are checked only while no earlier one had the subkey: HKLM policy,
            // then HKCU policy, then HKCU, then HKLM.
            if (!value)
            {
                if (PathExists(Microsoft.Win32.Registry.CurrentUser, regStringPolicy + extrapath))
                {
                    RegistryKey rkcu = null;
                    try
                    {
                        rkcu = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regStringPolicy + extrapath, false);
                    }
                    catch
                    {
                        if (Win32Helper.ISDomainJoined())
                        {
                            Logger.WriteLine("Registry.ValueExists (HKCU\\SOFTWARE\\Policies\\Busylight" + extrapath + "): Exception accessing registry ");
                        }
                    }
                    if (rkcu != null)
                    {
                        value = newcontains(rkcu.GetSubKeyNames(), keyname);
                    };
                };
            };

            if (!value)
            {
                if (PathExists(Microsoft.Win32.Registry.CurrentUser, regString + extrapath))
                {
                    RegistryKey rk1 = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString + extrapath, false);
                    if (rk1 != null)
                    {
                        value = newcontains(rk1.GetSubKeyNames(), keyname);
                    };
                };
            };

            if (!value)
            {
                if (PathExists(Microsoft.Win32.Registry.LocalMachine, regString + extrapath))
                {
                    RegistryKey rk2 = _openSubKey(Microsoft.Win32.Registry.LocalMachine, regString + extrapath, false, RegWow64Options.KEY_WOW64_64KEY);
                    if (rk2 != null)
                    {
                        value = newcontains(rk2.GetSubKeyNames(), keyname);
                    };
                };
            };

            return value;
        }

        public static string GetStringValue(string name)
        {
            bool readonlymode;
            // A missing value comes back as the empty string; the cast fails when the stored value
            // is not a string, such as a DWORD.
            return (string)GetValue(name, "", out readonlymode);
        }
        public static string GetStringValue(string name, string defaultvalue)
        {
            bool readonlymode;    // we do not care about readonly here
            return (string)GetValue(name, defaultvalue, out readonlymode);
        }
        public static string GetStringValue(string subkey, string name, string defaultvalue)
        {
            bool readonlymode;    // we do not care about readonly here
            return (string)GetValue(subkey, name, defaultvalue, out readonlymode);
        }

        public static string GetStringValue(string name, string defaultvalue, out bool readOnly)
        {
            readOnly = false;

            return (string)GetValue(name, defaultvalue, out readOnly);
        }


        public static int GetDwordValue(string name)
        {
            bool readonlymode;    // we do not care about readonly here
            // Values read this way must be stored as DWORD, since the object is unboxed to int; a
            // missing value gives 0.
            return (int)GetValue(name, 0, out readonlymode);
        }

        public static int GetDwordValue(string name, int defaultValue)
        {
            bool readonlymode;    // we do not care about readonly here
            return (int)GetValue(name, defaultValue, out readonlymode);
        }
        public static int GetDwordValue(string name, out bool readOnly)
        {
            readOnly = false;

            return (int)GetValue(name, 0, out readOnly);
        }
        public static int GetDwordValue(string name, int defaultValue, out bool readOnly)
        {
            readOnly = false;

            return (int)GetValue(name, defaultValue, out readOnly);
        }
        /// <summary>
        /// Reads a DWORD and maps any positive number to true, and sets readwrite false when a
        /// policy key supplied the value. Example: a policy DWORD of 2 gives boolvalue true and
        /// readwrite false, while a stored 0xFFFFFFFF reads as -1 and gives false.
        /// </summary>
        public static RegistryBoolProperty GetBoolPropertyValue(string name, Boolean defaultValue)
        {
            RegistryBoolProperty rbl = new RegistryBoolProperty();

            bool localReadOnly;
            rbl.boolvalue = GetDwordValue(name, defaultValue ? 1 : 0, out localReadOnly) > 0;
            rbl.readwrite = !localReadOnly;

            return rbl;
        }

        /// <summary>
        /// defaultValue must be a boxed int, because it is returned unchanged when no location has
        /// the value and is then unboxed to int.
        /// </summary>
        public static int GetDwordValue(string subkey, string name, object defaultValue)
        {
            bool readonlymode;    // we do not care about readonly here
            return (int)GetValue(subkey, name, defaultValue, out readonlymode);
        }

        public static int GetDwordValue(string subkey, string name, object defaultValue, out bool readOnly)
        {
            return (int)GetValue(subkey, name, defaultValue, out readOnly);
        }

        public static List<string> GetStringList(string name, out bool readOnly)
        {
            List<string> stringList = new List<string>();
            List<bool> readOnlyList = new List<bool>();
            object ostringList;

            readOnly = false;

            // With a null default, a missing value leaves the list empty; a value that is present
            // must be a multi-string, which comes back as string[].
            ostringList = GetValue(name, null, out readOnly);
            if (ostringList != null)
            {
                string[] sList = (string[])ostringList;
                for (int i = 0; i < sList.Length; i++)
                {
                    stringList.Add(sList[i]);
                    readOnlyList.Add(readOnly);
                }
            }

            return stringList;
        }

        public static List<string> GetStringList(string subkey, string name, out bool readOnly)
        {
            List<string> stringList = new List<string>();
            List<bool> readOnlyList = new List<bool>();
            object ostringList;

            readOnly = false;

            // Works like the overload above, but looks the value up under the named subkey; the
            // returned list is a new list holding the stored strings.
            ostringList = GetValue(subkey, name, null, out readOnly);

            if (ostringList != null)
            {
                string[] sList = (string[])ostringList;
                for (int i = 0; i < sList.Length; i++)
                {
                    stringList.Add(sList[i]);
                    readOnlyList.Add(readOnly);
                }
            }

            return stringList;
        }

        /// <summary>
        /// Writes go only to the normal HKCU location, which is created when needed and closed by
        /// the using block; a policy value with the same name still wins on the next read.
        /// </summary>
        public static void SetStringValue(string name, string value)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString))
                rk.SetValue(name, value, RegistryValueKind.String);
        }

        public static void SetStringValue(string subkey, string name, string value)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString + @"\" + subkey))
                rk.SetValue(name, value, RegistryValueKind.String);
        }

        /// <summary>
        /// Stored as REG_DWORD, so GetDwordValue can unbox it to int.
        /// </summary>
        public static void SetDwordValue(string name, int value)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString))
                rk.SetValue(name, value, RegistryValueKind.DWord);
        }

        public static void SetDwordValue(string subkey, string name, int value)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString + @"\" + subkey))
                rk.SetValue(name, value, RegistryValueKind.DWord);
        }


        /// <summary>
        /// The single-argument DeleteValue throws ArgumentException when the value does not exist,
        /// so the value must be present.
        /// </summary>
        public static void DeleteValue(string subkey, string name)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString + @"\" + subkey))
                rk.DeleteValue(name);
        }

        /// <summary>
        /// Stored as REG_MULTI_SZ, which GetStringList reads back as string[].
        /// </summary>
        public static void SetStringListValue(string name, string[] value)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString))
                rk.SetValue(name, value, RegistryValueKind.MultiString);
        }

        public static void SetStringListValue(string subkey, string name, string[] value)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString + @"\" + subkey))
                rk.SetValue(name, value, RegistryValueKind.MultiString);
        }

        /// <summary>
        /// An empty or null keyname is skipped, and a missing subkey is not an error because
        /// throwOnMissingSubKey is false; otherwise the whole tree under keyname is removed.
        /// </summary>
        public static void RemoveKey(string subkey, string keyname)
        {
            if (!string.IsNullOrEmpty(keyname))
            {
                using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString + @"\" + subkey))
                    rk.DeleteSubKeyTree(keyname, false);
            };
        }

        /// <summary>
        /// Creates the path under the normal HKCU location if needed, then creates keyname under it
        /// and closes the new subkey at once.
        /// </summary>
        public static void CreateKey(string path, string keyname)
        {
            using (RegistryKey rk = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(regString + @"\" + path))
                rk.CreateSubKey(keyname).Close();
        }

        /// <summary>
        /// Values match RegSAM's WOW64_64Key and WOW64_32Key bits.
        /// </summary>
        enum RegWow64Options
        {
            None = 0x00000000,
            KEY_WOW64_64KEY = 0x0100,
            KEY_WOW64_32KEY = 0x0200
        }

        /// <summary>
        /// Uses nothing from parentKey except its hive: HKEY_LOCAL_MACHINE maps to LocalMachine and
        /// any other key maps to CurrentUser. subKeyName is opened relative to that hive's root, in
        /// the view chosen from options. A parentKey that is itself a subkey, such as
        /// HKLM\SOFTWARE, has a longer Name and so falls back to CurrentUser. The result is null
        /// when the subkey does not exist.
        /// </summary>
        private static RegistryKey _openSubKey(RegistryKey parentKey, string subKeyName, bool writable, RegWow64Options options)
        {
            // directly from https://stackoverflow.com/questions/18904046/need-to-access-registry-path-of-exact-bit-value-64-vs-32-using-c-sharp/24381907#24381907
            // This is the core problem:
            //  RegistryKey::OpenSubKey does not have any parameters to specify WOW64 access. 
            //  All WOW64 access modifier flags are valid only when creating or opening a registry key.
            //  However, it would be nice if we could just extend an existing RegistryKey object like we can do in native code. 

            RegistryHive hive = RegistryHive.CurrentUser;   // default for old registry (e.g. SetExpirationDate)
                                                            // Note: "parentKey.Name" not always identical to "parentKey.ToString()" (via overloaded ToString method, where name prefix is stripped off)
            if (parentKey.Name == @"HKEY_LOCAL_MACHINE")
            {
                hive = RegistryHive.LocalMachine;
            }
            else if (parentKey.Name == @"HKEY_CURRENT_USER")
            {
                hive = RegistryHive.CurrentUser;
            }
            else
            {
            }


            // On 32-bit Windows, a request for the 64-bit view is served from the 32-bit view.
            var view = RegistryView.Registry64; // default

            switch (options)
            {
                case RegWow64Options.KEY_WOW64_32KEY:
                    view = RegistryView.Registry32;
                    break;
                case RegWow64Options.KEY_WOW64_64KEY:
                    view = RegistryView.Registry64;
                    break;
                case RegWow64Options.None:
                    view = RegistryView.Default;
                    break;
            }

            // The base key is closed here; only the returned subkey reaches the caller.
            using (RegistryKey baseKey = RegistryKey.OpenBaseKey(hive, view))  // use ViewRegistry32 or ViewRegistry64 to force running in 32-bit or 64-bit mode or _Default for default
            {
                return baseKey.OpenSubKey(subKeyName, writable);
            }
        }
        /// <summary>
        /// Builds a description such as "Windows 11 Professional, Version 23H2, Build 22631.3155,
        /// 64 bit" from the Kernel32.dll file version and the CurrentVersion key. Any exception
        /// replaces the whole result with the exception's message.
        /// </summary>
        internal static string WindowsVersion()
        {
            string versiondetail = "";
            try
            {
                string pathToKernel32 = System.IO.Path.Combine(Environment.SystemDirectory, "Kernel32.dll");

                System.Diagnostics.FileVersionInfo version = System.Diagnostics.FileVersionInfo.GetVersionInfo(pathToKernel32);

                using (RegistryKey registry = RegistryKey.OpenBaseKey(Microsoft.Win32.RegistryHive.LocalMachine, Microsoft.Win32.RegistryView.Registry64))
                {
                    using (RegistryKey subKey = registry.OpenSubKey(@"Software\Microsoft\Windows NT\CurrentVersion", false))
                    {
                        // The Kernel32 build number decides Windows 11: major version 10 with
                        // build 22000 or higher; otherwise the registry ProductName is used.
                        if (version.ProductMajorPart == 10 && version.ProductBuildPart >= 22000)
                        {
                            versiondetail = "Windows 11";
                            object ed_details = subKey.GetValue("EditionID");
                            if (ed_details is string)
                            {
                                versiondetail += " " + ed_details?.ToString();
                            }
                        }
                        else
                        {
                            versiondetail = (string)subKey.GetValue("ProductName");
                        }

                        // DisplayVersion is used first, with ReleaseId as the fallback; when
                        // neither is present, no version part is added.
                        object releaseID = subKey.GetValue("ReleaseId");
                        object displayVersion = subKey.GetValue("DisplayVersion");
                        if (displayVersion is string)
                        {
                            versiondetail = versiondetail + ", Version " + displayVersion?.ToString();
                        }
                        else if (releaseID is string)
                        {
                            versiondetail = versiondetail + ", Version " + releaseID?.ToString();
                        }

                        // Without a UBR value the text ends in a bare dot, as in "Build 19045.".
                        versiondetail = versiondetail + ", Build " + version.ProductBuildPart.ToString() + "." + subKey.GetValue("UBR")?.ToString();       /// HKLM\SOFTWARE\Microsoft\Windows NT\CurrentVersion
                        if (Environment.Is64BitOperatingSystem)
                        {
                            versiondetail += ", 64 bit";
                        }
                        else
                        {
                            versiondetail += ", 32 bit";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                versiondetail = ex.Message;
            }

            return versiondetail;

        }

        // this whole thing helped: https://stackoverflow.com/questions/336633/how-to-detect-windows-64-bit-platform-with-net/336636#336636
    }
}
