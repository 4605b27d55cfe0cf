using Busylight;

namespace melsaTor.Model
{
    /// <summary>
    /// Sender, event type, event name and parameter of one running command.
    /// </summary>
    public class BusylightHubPresence
    {
        public string sender { get; set; }
        public string eventtype { get; set; }
        public string eventname { get; set; }
        public string parameter { get; set; }
    }

    /// <summary>
    /// The caller's own highest running command and the command the light shows.
    /// </summary>
    public class BusylightHubPresenceResponse
    {
        public BusylightHubPresence mycommand { get; set; } = new BusylightHubPresence();
        public BusylightHubPresence runningcommand { get; set; } = new BusylightHubPresence();
    }

    public class BusylightHubDeviceResponse
    {
        public IBusylightDevice[] busylightDevices { get; set; }
    }

    public class BusylightHubAboutResponse
    {
        public string programname { get; set; }
        public string version { get; set; }
        public string[] datasources { get; set; }
    }
}
