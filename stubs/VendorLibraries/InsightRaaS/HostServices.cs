// Stand-in for the rendering service's client library (InsightRaaS): the checks it makes of its host.
// BrowserUtility.IsJournalReplaying reads the Revit stand-in's ReplayingJournal (set when the host was
// started to replay a journal); FedRampSupportService answers that this is not a FedRAMP environment.
namespace InsightRaaS
{
    public static class BrowserUtility
    {
        /// <summary>True when the host was started to replay a journal.</summary>
        public static bool IsJournalReplaying()
        {
            return Autodesk.Revit.ApplicationServices.Application.ReplayingJournal != null;
        }
    }

    public static class FedRampSupportService
    {
        /// <summary>True in a FedRAMP (US government cloud) environment, where the service is not offered.</summary>
        /// <param name="showMessage">Tell the user when it is one.</param>
        public static bool CheckFedRampEnvironment(bool showMessage)
        {
            return false;
        }
    }
}
