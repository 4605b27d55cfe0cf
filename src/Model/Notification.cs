/*
 * Carries a notification's sender, event type and event name, plus a flash color defaulting to
 * #000000.
 */
namespace melsaTor.Model
{
    public class Notification
    {
        public string sender { get; set; }
        public string eventtype { get; set; }
        public string eventname { get; set; }
        public string ActualBusylightFlashColor { get; set; } = "#000000";


    }
}
