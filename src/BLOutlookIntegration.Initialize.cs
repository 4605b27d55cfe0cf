using Microsoft.Office.Interop.Outlook;

namespace melsaTor
{
    public partial class BLOutlookIntegration
    {
        /// <summary>
        /// Connects to Outlook and lets each new mail call OutlookApplication_NewMail.
        /// </summary>
        private static void Initialize()
        {
            outlookApplication = new ApplicationClass();
            outlookApplication.NewMail += new ApplicationEvents_11_NewMailEventHandler(OutlookApplication_NewMail);
        }
    }
}
