namespace melsaTor.Model
{
    /// <summary>
    /// A command of another program, received as JSON over HTTP POST or WM_COPYDATA. A device
    /// index above 0 selects the attached device whose path replaces path.
    /// </summary>
    public class BusylightHubCommand
    {
        public string action { get; set; }
        public string sender { get; set; }
        public string eventtype { get; set; }
        public string eventname { get; set; }
        public string parameter { get; set; }
        public string path { get; set; }
        public int deviceindex { get; set; }
    }
}
