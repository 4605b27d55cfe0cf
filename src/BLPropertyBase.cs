/*
 * Exposes application-wide settings as static properties backed by Registry values, and keeps
 * App.httpServer in step with the http_enabled and http_uri settings. Setters write to the
 * per-user registry location and raise StaticPropertyChanged with the property name. The
 * http_enabled setter raises it only when the stored flag changes. It also reports the assembly
 * name and file version, and whether the shared SDK instance supports input events.
 */
using Busylight;
using System;
using System.ComponentModel;
using System.Data.SqlTypes;
using System.Reflection;
using System.Windows;
using System.Windows.Threading;

namespace melsaTor
{
    public class BLPropertyBase
    {
        internal const string prineniaHUB_Standard_GUID = "D0B18852-FE61-4A10-9E42-FA78050C8653";
        internal const string prineniaHUB_Innovaphone_GUID = "B27F3569-6DF4-4103-9847-1806B5C4B422";

        internal static Dispatcher dispatcher = null;

        /// <summary>
        /// Created once when the class is first used, and shared by every caller;
        /// PrineniaBoxConnected queries this single instance.
        /// </summary>
        internal static SDK busylight = new SDK();
        /// <summary>
        /// Raised with a null sender because the properties are static; WPF bindings to static
        /// properties listen for an event with this name and signature.
        /// </summary>
        public static event EventHandler<PropertyChangedEventArgs> StaticPropertyChanged;

        public static string http_token
        {
            get
            {
                // Registry.GetStringValue returns an empty string when no location holds the
                // value, so a missing token reaches the branch below.
                string token = Registry.GetStringValue("http_token");
                if (String.IsNullOrEmpty(token))
                {
                    // Base64 of the 16 GUID bytes gives a 24-character token ending in "==";
                    // storing it makes later reads return the same token.
                    token = Convert.ToBase64String(Guid.NewGuid().ToByteArray());
                    Registry.SetStringValue("http_token", token);
                }
                return token;
            }
            set {
                Registry.SetStringValue("http_token", value);
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("http_token"));
            }
        }

        public static bool http_enabled
        {
            get
            {
                // Any positive DWORD counts as enabled; 0, a missing value and negative numbers
                // read as disabled.
                return (Registry.GetDwordValue("http_enabled", 0) > 0);
            }
            set
            {
                bool isset = (Registry.GetDwordValue("http_enabled", 0) > 0);
                if (isset != value)
                {
                    Registry.SetDwordValue("http_enabled", value ? 1 : 0);
                    StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("http_enabled"));
                }
                // Runs even when the stored flag did not change, so setting true again starts a
                // server if none exists.
                process_http_enabled_changed(value);
            }
        }
        internal static void process_http_enabled_changed(bool newvalue)
        {
            // Acts only when the server's existence disagrees with the flag: it starts one on the
            // current http_uri, or stops the existing one and drops it.
            if (App.httpServer == null & newvalue) {
                App.httpServer = new HttpServer.HttpServer(http_uri);
            }
            else if (App.httpServer != null && !newvalue) {
                    App.httpServer.Stop();
                    App.httpServer = null;
            }
        }
        
        public static string http_uri
        {
            get
            {
                return (Registry.GetStringValue("http_uri", "http://localhost:8989/"));
            }
            set
            {
                string oldstringvalue = Registry.GetStringValue("http_uri", "http://localhost:8989/");
                // A new address restarts a running server on that address before the value is
                // stored; with HTTP disabled, only the stored value changes.
                if (oldstringvalue != value)
                {
                    if (http_enabled)
                    {
                        App.httpServer.Stop();
                        App.httpServer = null;
                        App.httpServer = new HttpServer.HttpServer(value);
                    }
                }
                Registry.SetStringValue("http_uri", value);
                StaticPropertyChanged?.Invoke(null, new PropertyChangedEventArgs("http_uri"));

            }
        }


        public static string AssemblyVersion
        {
            get
            {
                string l_strAssemblyFileVersion = "";
                object[] attrib;	// Array of all assembly attributes
                attrib = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyFileVersionAttribute), true);
                // Returns an empty string when the assembly carries no file-version attribute.
                if ((attrib != null) && (attrib.Length > 0) && (attrib[0] != null))
                {
                    l_strAssemblyFileVersion = (attrib[0] as AssemblyFileVersionAttribute).Version;
                }
                return l_strAssemblyFileVersion;
            }
        }

        public static string AssemblyName
        {
            get
            {
                AssemblyName l_AssemblyName = Assembly.GetExecutingAssembly().GetName(false);
                return l_AssemblyName.Name;
            }
        }

        public static bool PrineniaBoxConnected
        {
            // returns true, if there is a prineniaBox connected.
            get {
                    // The SDK reports input event support; that capability is taken as the sign a
                    // prineniaBox is attached.
                    return busylight.IsInputEventSupported;
            }
        }
    }
}
