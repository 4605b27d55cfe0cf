/*
 * Turns HTTP query parameters into Busylight commands or JSON answers. Process first checks
 * access, then finds the target device path from path or deviceindex, then switches on action.
 * Light-changing actions build a parameter object, serialize it into a BusylightHubCommand with
 * sender "HTTP", and pass the JSON text to BusylightManager.ExternalMessageReceived. Query actions
 * return serialized state from the manager or the attached device list instead. Every answer,
 * including the errors, is a JSON string, and all requests share one static serializer and sender
 * name.
 */
using Busylight;
using melsaTor.BusylightManager;
using melsaTor.Model;
using Newtonsoft.Json;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Web.Script.Serialization;


namespace melsaTor.HttpServer
{
    class GetRequestHandler
    {


        /// <summary>
        /// One serializer serves every request and builds both the parameter JSON and the command
        /// JSON that wraps it.
        /// </summary>
        static JavaScriptSerializer jsser = new JavaScriptSerializer();

        /// <summary>
        /// Each command built here uses this as its sender, and the currentpresence query looks up
        /// the same "HTTP" sender.
        /// </summary>
        static string mydatasource = "HTTP";
        /// <summary>
        /// Loopback callers skip the token check unless a web page sent the request (it carries an
        /// Origin header). Other callers must send a matching token as an accesstoken or
        /// http_token query value, or as an http_token header.
        /// </summary>
        internal static string Process(NameValueCollection parameters, IPAddress remoteaddress, NameValueCollection Headers)
        {

            // This default answer is returned for actions that only queue a command, and also when
            // no action parameter is given.
            string retVal = "{ \"response\": \"OK\"}";
            if (!IPAddress.IsLoopback(remoteaddress) || Headers.Get("Origin") != null)
            {
                // When the query has both accesstoken and http_token, only accesstoken is checked.
                var tokenparams = parameters.GetValues("accesstoken");
                if (tokenparams == null)
                {
                    tokenparams = parameters.GetValues("http_token");
                }

                string headerparams = Headers.Get("http_token");

                if (tokenparams == null && headerparams == null)
                {
                    Logger.WriteLine("http_token not found.");
                    return "{ \"response\": \"Access denied\"}";
                }

                // A token in the query decides on its own, and the header is compared only when
                // the query has none. When a key is repeated, only its first value is compared.
                if(tokenparams != null)
                {
                    if (tokenparams[0] != BLPropertyBase.http_token)
                    {
                        Logger.WriteLine("http_token invalid.");
                        return "{ \"response\": \"Access denied\"}";
                    }
                } else if(headerparams != BLPropertyBase.http_token)
                {
                    Logger.WriteLine("http_token invalid.");
                    return "{ \"response\": \"Access denied\"}";
                }
                }


            // Without path or deviceindex, the command carries an empty path.
            string mypath = string.Empty;
            var pathparams = parameters.GetValues("path");
            if (pathparams != null)
            {
                mypath = pathparams[0];
            }

            // A valid deviceindex overrides path. An invalid one is answered with an error and the
            // action does not run.
            var deviceindexparams = parameters.GetValues("deviceindex");
            if (deviceindexparams != null)
            {
                int deviceindex;
                if (int.TryParse(deviceindexparams[0], out deviceindex))
                {
                    IBusylightDevice[] devices = BLPropertyBase.busylight.GetAttachedBusylightDeviceList();
                    // Indexes are zero-based over the list attached right now: with two devices, 0
                    // and 1 are accepted and 2 gets the error.
                    if (deviceindex >= 0 && deviceindex < devices.Count())
                    {
                        mypath = devices[deviceindex].HIDDevicePath;
                    }
                    else
                    {
                        return "{ \"response\": \"Device Index not found\"}";
                    }
                }
                else
                {
                    return "{ \"response\": \"Device Index not found\"}";
                }
            }

            var actionparams = parameters.GetValues("action");
            if (actionparams != null)
            {
                // Matching ignores case, so action=Light and action=LIGHT both reach the light
                // case.
                switch (actionparams[0].ToLower())
                {
                    case "light":
                        // Channels missing from the query are 0, so a bare action=light sends
                        // black.
                        var mycolor = ParseColor(parameters);
                        // The parameter is serialized to a string first and then placed in the
                        // command, so the message carries JSON inside a JSON string field.
                        string light_parameterjson = jsser.Serialize(mycolor);
                        var lightcommand = new BusylightHubCommand { action = "Light", eventtype = "Presence", eventname = "Light", sender = mydatasource, parameter = light_parameterjson, path = mypath };

                        var tmpMessage_light = jsser.Serialize(lightcommand);

                        // Handing over the command leaves retVal at OK; nothing returned from the
                        // manager is read.
                        BusylightManager.BusylightManager.ExternalMessageReceived(tmpMessage_light);
                        break;
                    case "alert":

                        var alertmycolor = ParseColor(parameters);
                        // sound defaults to 3 and volume to 75. Casting an int to an enum accepts
                        // any number, so values with no named member are passed on as they are.
                        int alertsound = TryGetValue("sound", parameters, 3);
                        int alertvolume = TryGetValue("volume", parameters, 75);
                        BusylightHubAlertParameter alert_parameter = new BusylightHubAlertParameter { color = alertmycolor, clip = (BusylightSoundClip)alertsound, volume = (BusylightVolume)alertvolume };
                        var alert_parameterjson = jsser.Serialize(alert_parameter);

                        var alertcommand = new BusylightHubCommand { action = "Alert", eventtype = "Alert", eventname = "Alert", sender = mydatasource, parameter = alert_parameterjson, path = mypath };
                        var tmpMessage_alert = jsser.Serialize(alertcommand);

                        BusylightManager.BusylightManager.ExternalMessageReceived(tmpMessage_alert);
                        break;
                    case "blink":

                        var blinkmycolor = ParseColor(parameters);
                        int blinkontime = TryGetValue("ontime", parameters, 5);
                        int blinkofftime = TryGetValue("offtime", parameters, 5);

                        // The casts keep only the low byte: ontime=300 becomes 44, and -1 becomes
                        // 255.
                        BusylightHubBlinkParameter blink_parameter = new BusylightHubBlinkParameter { color = blinkmycolor, offtime = (byte)blinkofftime, ontime = (byte)blinkontime };
                        var blink_parameterjson = jsser.Serialize(blink_parameter);

                        var blinkcommand = new BusylightHubCommand { action = "Blink", eventtype = "Presence", eventname = "Blink", sender = mydatasource, parameter = blink_parameterjson, path = mypath };
                        var tmpMessage_blink = jsser.Serialize(blinkcommand);

                        BusylightManager.BusylightManager.ExternalMessageReceived(tmpMessage_blink);
                        break;
                    case "jingle":

                        var jinglemycolor = ParseColor(parameters);
                        // Here sound picks a jingle clip and defaults to 1, unlike alert's default
                        // of 3.
                        int jinglejingle = TryGetValue("sound", parameters, 1);
                        int jinglevolume = TryGetValue("volume", parameters, 75);
                        BusylightHubJingleParameter jingle_parameter = new BusylightHubJingleParameter { clip = (BusylightJingleClip)jinglejingle, color = jinglemycolor, volume = (BusylightVolume)jinglevolume };

                        var jingle_parameterjson = jsser.Serialize(jingle_parameter);
                        var jinglecommand = new BusylightHubCommand { action = "Jingle", eventtype = "Alert", eventname = "Alert", sender = mydatasource, parameter = jingle_parameterjson, path = mypath };
                        var tmpMessage_jingle = jsser.Serialize(jinglecommand);
                        BusylightManager.BusylightManager.ExternalMessageReceived(tmpMessage_jingle);
                        break;
                    case "pulse":

                        var pulsemycolor = ParseColor(parameters);
                        BusylightHubPulseParameter pulse_parameter = new BusylightHubPulseParameter { color = pulsemycolor };

                        var pulse_parameterjson = jsser.Serialize(pulse_parameter);
                        var pulsecommand = new BusylightHubCommand { action = "Pulse", eventtype = "Presence", eventname = "Flash", sender = mydatasource, parameter = pulse_parameterjson, path = mypath };
                        var tmpMessage_pulse = jsser.Serialize(pulsecommand);
                        BusylightManager.BusylightManager.ExternalMessageReceived(tmpMessage_pulse);
                        break;

                    case "colorwithflash":

                        var mycolor_colorwithflash = ParseColor(parameters);
                        // The second color reads flashred, flashgreen and flashblue.
                        var myflash_colorwithflash = ParseColor(parameters, "flash");
                        BusylightHubColorWithFlashParameter colorwithflash_parameter = new BusylightHubColorWithFlashParameter { color = mycolor_colorwithflash, flash = myflash_colorwithflash };

                        var colorwithflash_parameterjson = jsser.Serialize(colorwithflash_parameter);

                        var colorwithflashcommand = new BusylightHubCommand { action = "ColorWithFlash", eventtype = "Presence", eventname = "Flash", sender = mydatasource, parameter = colorwithflash_parameterjson, path = mypath };

                        var tmpMessage_colorwithflash = jsser.Serialize(colorwithflashcommand);

                        BusylightManager.BusylightManager.ExternalMessageReceived(tmpMessage_colorwithflash);
                        break;
                    case "off":
                        // Turning off is sent as a Logout action whose parameter is black as a
                        // plain string, not a serialized object.
                        var blcommand = new BusylightHubCommand { action = "Logout", eventtype = "Presence", eventname = "Off", sender = mydatasource, parameter = "#000000", path = mypath };
                        var tmpMessage = jsser.Serialize(blcommand);
                        BusylightManager.BusylightManager.ExternalMessageReceived(tmpMessage);
                        break;
                    case "kuandotimer":
                        // Without a command value, the timer gets "stop".
                        string timercommand = TryGetStringValue("command", parameters, "stop");
                        App.vmTimeManagement.Action(timercommand);
                        break;

                    case "currentpresence":
                        BusylightHubPresenceResponse status = new BusylightHubPresenceResponse { };
                        var myprio = BusylightManager.BusylightManager.FindHighestRunningPriority();
                        // The "HTTP" sender matches mydatasource, so mycommand reports this
                        // handler's own highest running command, while runningcommand reports the
                        // highest running one from any sender.
                        var myhttpprio = BusylightManager.BusylightManager.FindMyHighestRunningPriority("HTTP", null, null);

                        // Each part is filled only when a matching priority is running; otherwise
                        // it is serialized as the response object leaves it.
                        if (myhttpprio != null)
                        {

                            status.mycommand.sender = myhttpprio.sender;
                            status.mycommand.eventtype = myhttpprio.blstatus.ActualEventType;
                            status.mycommand.eventname = myhttpprio.blstatus.ActualEventName;
                            status.mycommand.parameter = myhttpprio.blstatus.ActualParameter;
                        }
                        if (myprio != null)
                        {

                            status.runningcommand.sender = myprio.sender;
                            status.runningcommand.eventtype = myprio.blstatus.ActualEventType;
                            status.runningcommand.eventname = myprio.blstatus.ActualEventName;
                            status.runningcommand.parameter = myprio.blstatus.ActualParameter;
                        }

                        retVal = jsser.Serialize(status);
                        break;

                    case "prioritylist":
                        var prios = BusylightManager.BusylightManager.sortedprios;
                        // This list is serialized with Newtonsoft.Json instead of jsser, so
                        // Newtonsoft's JsonIgnore attributes apply to it.
                        retVal = JsonConvert.SerializeObject(prios, Formatting.None);
                        break;
                    case "busylightdevices":
                        BusylightHubDeviceResponse list = new BusylightHubDeviceResponse
                        {
                            busylightDevices = BLPropertyBase.busylight.GetAttachedBusylightDeviceList()
                        };
                        // Only the device array is serialized, so the answer is a bare JSON array
                        // rather than an object with a busylightDevices field.
                        retVal = jsser.Serialize(list.busylightDevices);
                        break;
                    case "about":
                        BusylightHubAboutResponse about = new BusylightHubAboutResponse
                        {
                            programname = BLPropertyBase.AssemblyName,
                            version = BLPropertyBase.AssemblyVersion,
                            datasources = BusylightManager.BusylightManager.SourcesAndVersion()
                        };
                        retVal = jsser.Serialize(about);
                        break;
                    default:
                        // An action that matches no case queues nothing.
                        retVal = "{ \"response\": \"UNKNOWN COMMAND\"}";
                        break;
                }

            }
            return retVal;
        }

        /// <summary>
        /// prefix is placed in front of each key. The empty default reads red, green and blue,
        /// while "flash" reads flashred and the rest. Each channel falls back to 0.
        /// </summary>
        static BusylightColor ParseColor(NameValueCollection parameters, string prefix = "")
        {
            BusylightColor retVal = new BusylightColor();
            retVal.RedRgbValue = TryGetValue(prefix + "red", parameters, 0);
            retVal.BlueRgbValue = TryGetValue(prefix + "blue", parameters, 0);
            retVal.GreenRgbValue = TryGetValue(prefix + "green", parameters, 0);
            return retVal;
        }

        /// <summary>
        /// Returns the first value of key, or defaultvalue when the key is absent. An empty value
        /// is returned as it is, not replaced.
        /// </summary>
        static string TryGetStringValue(string key, NameValueCollection parameters, string defaultvalue = "")
        {
            string retVal = defaultvalue;
            var tmpparams = parameters.GetValues(key);
            if (tmpparams != null)
            {
                retVal = tmpparams[0];
            }
            return retVal;
        }


        /// <summary>
        /// A missing key keeps defaultvalue, but a value that is present and does not parse gives
        /// 0, because int.TryParse writes 0 on failure: volume=abc gives 0, not 75.
        /// </summary>
        static int TryGetValue(string key, NameValueCollection parameters, int defaultvalue = 0)
        {
            int retVal = defaultvalue;
            var tmpparams = parameters.GetValues(key);
            if (tmpparams != null)
            {
                int.TryParse(tmpparams[0], out retVal);
            }
            return retVal;
        }
    }
}
