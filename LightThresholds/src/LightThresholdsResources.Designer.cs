// The add-in's resource class: strongly typed access to the strings of
// LightThresholdsResources.resx and to the blank placeholder ribbon icon (LightAnalysisIcon.ico).
namespace LightThresholds {
    using System;
    
    
    /// <summary>
    ///   A strongly-typed resource class, for looking up localized strings, etc.
    /// </summary>
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    public class LightThresholdsResources {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal LightThresholdsResources() {
        }
        
        /// <summary>
        ///   Returns the cached ResourceManager instance used by this class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("LightThresholds.LightThresholdsResources", typeof(LightThresholdsResources).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   Overrides the current thread's CurrentUICulture property for all
        ///   resource lookups using this strongly typed resource class.
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   The ribbon button icon, read from the embedded LightThresholds.LightAnalysisIcon.ico.
        /// </summary>
        public static global::System.Drawing.Icon LightAnalysisIcon {
            get {
                using (global::System.IO.Stream stream = typeof(LightThresholdsResources).Assembly.GetManifestResourceStream("LightThresholds.LightAnalysisIcon.ico")) {
                    return new global::System.Drawing.Icon(stream);
                }
            }
        }
        
        public static string All {
            get {
                return ResourceManager.GetString("All", resourceCulture);
            }
        }
        
        public static string AnalysisCompleteMessage {
            get {
                return ResourceManager.GetString("AnalysisCompleteMessage", resourceCulture);
            }
        }
        
        public static string AnalysisGridsSuccessful {
            get {
                return ResourceManager.GetString("AnalysisGridsSuccessful", resourceCulture);
            }
        }
        
        public static string AnalysisPartialDialog {
            get {
                return ResourceManager.GetString("AnalysisPartialDialog", resourceCulture);
            }
        }
        
        public static string AnalysisPartialMsg {
            get {
                return ResourceManager.GetString("AnalysisPartialMsg", resourceCulture);
            }
        }
        
        public static string AnalysisRunningJobsComplete {
            get {
                return ResourceManager.GetString("AnalysisRunningJobsComplete", resourceCulture);
            }
        }
        
        public static string AnalysisRunningJobsFailed {
            get {
                return ResourceManager.GetString("AnalysisRunningJobsFailed", resourceCulture);
            }
        }
        
        public static string AnalysisRunningJobsSubmitted {
            get {
                return ResourceManager.GetString("AnalysisRunningJobsSubmitted", resourceCulture);
            }
        }
        
        public static string AnalysisRunningJobTimestamp {
            get {
                return ResourceManager.GetString("AnalysisRunningJobTimestamp", resourceCulture);
            }
        }
        
        public static string AnalysisRunningMessage {
            get {
                return ResourceManager.GetString("AnalysisRunningMessage", resourceCulture);
            }
        }
        
        public static string AskUpdateAseThresh {
            get {
                return ResourceManager.GetString("AskUpdateAseThresh", resourceCulture);
            }
        }
        
        public static string AskUpdateAseThreshMsg {
            get {
                return ResourceManager.GetString("AskUpdateAseThreshMsg", resourceCulture);
            }
        }
        
        public static string AvailableCredits {
            get {
                return ResourceManager.GetString("AvailableCredits", resourceCulture);
            }
        }
        
        public static string CancelComplete {
            get {
                return ResourceManager.GetString("CancelComplete", resourceCulture);
            }
        }
        
        public static string CheckCompleteNonUser {
            get {
                return ResourceManager.GetString("CheckCompleteNonUser", resourceCulture);
            }
        }
        
        public static string CheckCompleteNonUserIds {
            get {
                return ResourceManager.GetString("CheckCompleteNonUserIds", resourceCulture);
            }
        }
        
        public static string CheckCompleteNonuserInfo {
            get {
                return ResourceManager.GetString("CheckCompleteNonuserInfo", resourceCulture);
            }
        }
        
        public static string CheckCompleteNonUsers {
            get {
                return ResourceManager.GetString("CheckCompleteNonUsers", resourceCulture);
            }
        }
        
        public static string CheckCompleteRuns {
            get {
                return ResourceManager.GetString("CheckCompleteRuns", resourceCulture);
            }
        }
        
        public static string CheckNonuserMessage {
            get {
                return ResourceManager.GetString("CheckNonuserMessage", resourceCulture);
            }
        }
        
        public static string ClimateServerBad {
            get {
                return ResourceManager.GetString("ClimateServerBad", resourceCulture);
            }
        }
        
        public static string CompleteAcceptAndSaveButton {
            get {
                return ResourceManager.GetString("CompleteAcceptAndSaveButton", resourceCulture);
            }
        }
        
        public static string CompleteAcceptAndSaveMsg {
            get {
                return ResourceManager.GetString("CompleteAcceptAndSaveMsg", resourceCulture);
            }
        }
        
        public static string CompleteAcceptButton {
            get {
                return ResourceManager.GetString("CompleteAcceptButton", resourceCulture);
            }
        }
        
        public static string CompleteAndFreeDialog {
            get {
                return ResourceManager.GetString("CompleteAndFreeDialog", resourceCulture);
            }
        }
        
        public static string CompleteAndPaidDialog {
            get {
                return ResourceManager.GetString("CompleteAndPaidDialog", resourceCulture);
            }
        }
        
        public static string CompleteAndPaidMsg {
            get {
                return ResourceManager.GetString("CompleteAndPaidMsg", resourceCulture);
            }
        }
        
        public static string CompleteAndStoreDialog {
            get {
                return ResourceManager.GetString("CompleteAndStoreDialog", resourceCulture);
            }
        }
        
        public static string CompleteAndStoreDialogMsg {
            get {
                return ResourceManager.GetString("CompleteAndStoreDialogMsg", resourceCulture);
            }
        }
        
        public static string CompleteChargeMeMsg {
            get {
                return ResourceManager.GetString("CompleteChargeMeMsg", resourceCulture);
            }
        }
        
        public static string CompleteCloseButton {
            get {
                return ResourceManager.GetString("CompleteCloseButton", resourceCulture);
            }
        }
        
        public static string CompleteDeclineButton {
            get {
                return ResourceManager.GetString("CompleteDeclineButton", resourceCulture);
            }
        }
        
        public static string CompleteDeclineMsg {
            get {
                return ResourceManager.GetString("CompleteDeclineMsg", resourceCulture);
            }
        }
        
        public static string CompletePayLaterMsg {
            get {
                return ResourceManager.GetString("CompletePayLaterMsg", resourceCulture);
            }
        }
        
        public static string ConvertRDAData {
            get {
                return ResourceManager.GetString("ConvertRDAData", resourceCulture);
            }
        }
        
        public static string CreditsEducation {
            get {
                return ResourceManager.GetString("CreditsEducation", resourceCulture);
            }
        }
        
        public static string CreditsNoService {
            get {
                return ResourceManager.GetString("CreditsNoService", resourceCulture);
            }
        }
        
        public static string CreditsUnlimited {
            get {
                return ResourceManager.GetString("CreditsUnlimited", resourceCulture);
            }
        }
        
        public static string DefaultDesignOptionName {
            get {
                return ResourceManager.GetString("DefaultDesignOptionName", resourceCulture);
            }
        }
        
        public static string DefaultPhaseFilterName {
            get {
                return ResourceManager.GetString("DefaultPhaseFilterName", resourceCulture);
            }
        }
        
        public static string DefaultPhaseName {
            get {
                return ResourceManager.GetString("DefaultPhaseName", resourceCulture);
            }
        }
        
        public static string ExceptionLogMessage {
            get {
                return ResourceManager.GetString("ExceptionLogMessage", resourceCulture);
            }
        }
        
        public static string FailedToDownload {
            get {
                return ResourceManager.GetString("FailedToDownload", resourceCulture);
            }
        }
        
        public static string FailedToDownloadException {
            get {
                return ResourceManager.GetString("FailedToDownloadException", resourceCulture);
            }
        }
        
        public static string FailedToExportResults {
            get {
                return ResourceManager.GetString("FailedToExportResults", resourceCulture);
            }
        }
        
        public static string FailedToGenerateResults {
            get {
                return ResourceManager.GetString("FailedToGenerateResults", resourceCulture);
            }
        }
        
        public static string FloorScheduleName {
            get {
                return ResourceManager.GetString("FloorScheduleName", resourceCulture);
            }
        }
        
        public static string GenerateDisplayResults {
            get {
                return ResourceManager.GetString("GenerateDisplayResults", resourceCulture);
            }
        }
        
        public static string HelpLink {
            get {
                return ResourceManager.GetString("HelpLink", resourceCulture);
            }
        }
        
        public static string LEEDRoomScheduleName {
            get {
                return ResourceManager.GetString("LEEDRoomScheduleName", resourceCulture);
            }
        }
        
        public static string LoginFailed {
            get {
                return ResourceManager.GetString("LoginFailed", resourceCulture);
            }
        }
        
        public static string LogMultiline {
            get {
                return ResourceManager.GetString("LogMultiline", resourceCulture);
            }
        }
        
        public static string MessageOnClosing {
            get {
                return ResourceManager.GetString("MessageOnClosing", resourceCulture);
            }
        }
        
        public static string MessageOnClosing2 {
            get {
                return ResourceManager.GetString("MessageOnClosing2", resourceCulture);
            }
        }
        
        public static string MessageOnClosing2Msg {
            get {
                return ResourceManager.GetString("MessageOnClosing2Msg", resourceCulture);
            }
        }
        
        public static string MessageOnClosing2Runs {
            get {
                return ResourceManager.GetString("MessageOnClosing2Runs", resourceCulture);
            }
        }
        
        public static string MessageOnClosingRuns {
            get {
                return ResourceManager.GetString("MessageOnClosingRuns", resourceCulture);
            }
        }
        
        public static string NoCancel {
            get {
                return ResourceManager.GetString("NoCancel", resourceCulture);
            }
        }
        
        public static string NoClearDate {
            get {
                return ResourceManager.GetString("NoClearDate", resourceCulture);
            }
        }
        
        public static string NoClimateData {
            get {
                return ResourceManager.GetString("NoClimateData", resourceCulture);
            }
        }
        
        public static string OnlySuccessfulJobs {
            get {
                return ResourceManager.GetString("OnlySuccessfulJobs", resourceCulture);
            }
        }
        
        public static string OutdatedResultsMessage {
            get {
                return ResourceManager.GetString("OutdatedResultsMessage", resourceCulture);
            }
        }
        
        public static string PerformDaylightingAnalysis {
            get {
                return ResourceManager.GetString("PerformDaylightingAnalysis", resourceCulture);
            }
        }
        
        public static string RemoveCanceledRun {
            get {
                return ResourceManager.GetString("RemoveCanceledRun", resourceCulture);
            }
        }
        
        public static string RequiredCredits {
            get {
                return ResourceManager.GetString("RequiredCredits", resourceCulture);
            }
        }
        
        public static string ResultsPendingButton1 {
            get {
                return ResourceManager.GetString("ResultsPendingButton1", resourceCulture);
            }
        }
        
        public static string ResultsPendingButton2 {
            get {
                return ResourceManager.GetString("ResultsPendingButton2", resourceCulture);
            }
        }
        
        public static string ResultsUnavailable {
            get {
                return ResourceManager.GetString("ResultsUnavailable", resourceCulture);
            }
        }
        
        public static string ResultsUnavailableUser {
            get {
                return ResourceManager.GetString("ResultsUnavailableUser", resourceCulture);
            }
        }
        
        public static string RibbonButtonName {
            get {
                return ResourceManager.GetString("RibbonButtonName", resourceCulture);
            }
        }
        
        public static string RibbonButtonText {
            get {
                return ResourceManager.GetString("RibbonButtonText", resourceCulture);
            }
        }
        
        public static string RibbonPanel {
            get {
                return ResourceManager.GetString("RibbonPanel", resourceCulture);
            }
        }
        
        public static string RibbonTooltip {
            get {
                return ResourceManager.GetString("RibbonTooltip", resourceCulture);
            }
        }
        
        public static string RoomScheduleName {
            get {
                return ResourceManager.GetString("RoomScheduleName", resourceCulture);
            }
        }
        
        public static string RunNewAnalysis {
            get {
                return ResourceManager.GetString("RunNewAnalysis", resourceCulture);
            }
        }
        
        public static string RunningInCloudAll {
            get {
                return ResourceManager.GetString("RunningInCloudAll", resourceCulture);
            }
        }
        
        public static string RunningInCloudAllMsg {
            get {
                return ResourceManager.GetString("RunningInCloudAllMsg", resourceCulture);
            }
        }
        
        public static string RunningInCloudAllRuns {
            get {
                return ResourceManager.GetString("RunningInCloudAllRuns", resourceCulture);
            }
        }
        
        public static string SaveAnalysisStatus {
            get {
                return ResourceManager.GetString("SaveAnalysisStatus", resourceCulture);
            }
        }
        
        public static string SaveDocument {
            get {
                return ResourceManager.GetString("SaveDocument", resourceCulture);
            }
        }
        
        public static string SaveFailed {
            get {
                return ResourceManager.GetString("SaveFailed", resourceCulture);
            }
        }
        
        public static string SaveFailedMsg {
            get {
                return ResourceManager.GetString("SaveFailedMsg", resourceCulture);
            }
        }
        
        public static string SaveJobId {
            get {
                return ResourceManager.GetString("SaveJobId", resourceCulture);
            }
        }
        
        public static string SaveMessage {
            get {
                return ResourceManager.GetString("SaveMessage", resourceCulture);
            }
        }
        
        public static string SetRoomParams {
            get {
                return ResourceManager.GetString("SetRoomParams", resourceCulture);
            }
        }
        
        public static string StoreDaylightingResultRefs {
            get {
                return ResourceManager.GetString("StoreDaylightingResultRefs", resourceCulture);
            }
        }
        
        public static string TimeInHour {
            get {
                return ResourceManager.GetString("TimeInHour", resourceCulture);
            }
        }
        
        public static string TimeInHours {
            get {
                return ResourceManager.GetString("TimeInHours", resourceCulture);
            }
        }
        
        public static string TimeInMinute {
            get {
                return ResourceManager.GetString("TimeInMinute", resourceCulture);
            }
        }
        
        public static string TimeInMinutes {
            get {
                return ResourceManager.GetString("TimeInMinutes", resourceCulture);
            }
        }
        
        public static string TimeInSecond {
            get {
                return ResourceManager.GetString("TimeInSecond", resourceCulture);
            }
        }
        
        public static string TimeInSeconds {
            get {
                return ResourceManager.GetString("TimeInSeconds", resourceCulture);
            }
        }
        
        public static string Title {
            get {
                return ResourceManager.GetString("Title", resourceCulture);
            }
        }
        
        public static string TooFewCredits {
            get {
                return ResourceManager.GetString("TooFewCredits", resourceCulture);
            }
        }
        
        public static string UnableToConnectRenderMessage {
            get {
                return ResourceManager.GetString("UnableToConnectRenderMessage", resourceCulture);
            }
        }
        
        public static string UnableToGetRenderCost {
            get {
                return ResourceManager.GetString("UnableToGetRenderCost", resourceCulture);
            }
        }
        
        public static string UnableToPay {
            get {
                return ResourceManager.GetString("UnableToPay", resourceCulture);
            }
        }
        
        public static string UnableToPayMsg {
            get {
                return ResourceManager.GetString("UnableToPayMsg", resourceCulture);
            }
        }
        
        public static string UnableToReachLogIn {
            get {
                return ResourceManager.GetString("UnableToReachLogIn", resourceCulture);
            }
        }
        
        public static string UnableToReachRenderService {
            get {
                return ResourceManager.GetString("UnableToReachRenderService", resourceCulture);
            }
        }
        
        public static string UnableToReconnectTip3 {
            get {
                return ResourceManager.GetString("UnableToReconnectTip3", resourceCulture);
            }
        }
        
        public static string UnexpectedError {
            get {
                return ResourceManager.GetString("UnexpectedError", resourceCulture);
            }
        }
        
        public static string UploadFailedMessage {
            get {
                return ResourceManager.GetString("UploadFailedMessage", resourceCulture);
            }
        }
        
        public static string UploadingMsg {
            get {
                return ResourceManager.GetString("UploadingMsg", resourceCulture);
            }
        }
        
        public static string ViewNamePrefix {
            get {
                return ResourceManager.GetString("ViewNamePrefix", resourceCulture);
            }
        }
        
        public static string WarnAllJobsFailed {
            get {
                return ResourceManager.GetString("WarnAllJobsFailed", resourceCulture);
            }
        }
        
        public static string WarnChargeForJob {
            get {
                return ResourceManager.GetString("WarnChargeForJob", resourceCulture);
            }
        }
        
        public static string WarnChargeForJobs {
            get {
                return ResourceManager.GetString("WarnChargeForJobs", resourceCulture);
            }
        }
        
        public static string WarnDeleteRuns {
            get {
                return ResourceManager.GetString("WarnDeleteRuns", resourceCulture);
            }
        }
        
        public static string WarnFailedEnvironments {
            get {
                return ResourceManager.GetString("WarnFailedEnvironments", resourceCulture);
            }
        }
        
        public static string WarnFailedSceneRendering {
            get {
                return ResourceManager.GetString("WarnFailedSceneRendering", resourceCulture);
            }
        }
        
        public static string WarnFailedSPD {
            get {
                return ResourceManager.GetString("WarnFailedSPD", resourceCulture);
            }
        }
        
        public static string WarnFailedToSubscribeIdling {
            get {
                return ResourceManager.GetString("WarnFailedToSubscribeIdling", resourceCulture);
            }
        }
        
        public static string WarnJobsFailedMsg {
            get {
                return ResourceManager.GetString("WarnJobsFailedMsg", resourceCulture);
            }
        }
        
        public static string WarnJobsFailing {
            get {
                return ResourceManager.GetString("WarnJobsFailing", resourceCulture);
            }
        }
        
        public static string WarnJobsFailingMsg {
            get {
                return ResourceManager.GetString("WarnJobsFailingMsg", resourceCulture);
            }
        }
        
        public static string WarnJobsFailingNoIds {
            get {
                return ResourceManager.GetString("WarnJobsFailingNoIds", resourceCulture);
            }
        }
        
        public static string WarnJobsFailingToBeRemovedFromRunList {
            get {
                return ResourceManager.GetString("WarnJobsFailingToBeRemovedFromRunList", resourceCulture);
            }
        }
        
        public static string WarnNoAnalysisJob {
            get {
                return ResourceManager.GetString("WarnNoAnalysisJob", resourceCulture);
            }
        }
        
        public static string WarnNoFloors {
            get {
                return ResourceManager.GetString("WarnNoFloors", resourceCulture);
            }
        }
        
        public static string WarnNoFloorsVisible {
            get {
                return ResourceManager.GetString("WarnNoFloorsVisible", resourceCulture);
            }
        }
        
        public static string WarnNoFloorsVisibleMain {
            get {
                return ResourceManager.GetString("WarnNoFloorsVisibleMain", resourceCulture);
            }
        }
        
        public static string WarnNoHoursDirectSun {
            get {
                return ResourceManager.GetString("WarnNoHoursDirectSun", resourceCulture);
            }
        }
        
        public static string WarnNoRaaSConnection {
            get {
                return ResourceManager.GetString("WarnNoRaaSConnection", resourceCulture);
            }
        }
        
        public static string WarnNoRaaSConnectionMsg {
            get {
                return ResourceManager.GetString("WarnNoRaaSConnectionMsg", resourceCulture);
            }
        }
        
        public static string WarnNoSchedule {
            get {
                return ResourceManager.GetString("WarnNoSchedule", resourceCulture);
            }
        }
        
        public static string WarnNoTransaction {
            get {
                return ResourceManager.GetString("WarnNoTransaction", resourceCulture);
            }
        }
        
        public static string WarnOnClosing {
            get {
                return ResourceManager.GetString("WarnOnClosing", resourceCulture);
            }
        }
        
        public static string WarnOnClosingButton1 {
            get {
                return ResourceManager.GetString("WarnOnClosingButton1", resourceCulture);
            }
        }
        
        public static string WarnOnClosingButton2 {
            get {
                return ResourceManager.GetString("WarnOnClosingButton2", resourceCulture);
            }
        }
        
        public static string WarnOnClosingDetail {
            get {
                return ResourceManager.GetString("WarnOnClosingDetail", resourceCulture);
            }
        }
        
        public static string WarnOnClosingMessage1 {
            get {
                return ResourceManager.GetString("WarnOnClosingMessage1", resourceCulture);
            }
        }
        
        public static string WarnOnClosingMessage2 {
            get {
                return ResourceManager.GetString("WarnOnClosingMessage2", resourceCulture);
            }
        }
        
        public static string WarnOnClosingModel {
            get {
                return ResourceManager.GetString("WarnOnClosingModel", resourceCulture);
            }
        }
        
        public static string WarnOnClosingRuns {
            get {
                return ResourceManager.GetString("WarnOnClosingRuns", resourceCulture);
            }
        }
        
        public static string WarnRemovingRunAnalysis {
            get {
                return ResourceManager.GetString("WarnRemovingRunAnalysis", resourceCulture);
            }
        }
        
        public static string WarnRemovingRunModel {
            get {
                return ResourceManager.GetString("WarnRemovingRunModel", resourceCulture);
            }
        }
        
        public static string WarnRemovingRunMsg {
            get {
                return ResourceManager.GetString("WarnRemovingRunMsg", resourceCulture);
            }
        }
        
        public static string WarnRemovingRunNote {
            get {
                return ResourceManager.GetString("WarnRemovingRunNote", resourceCulture);
            }
        }
        
        public static string WarnReopenAfterConvert {
            get {
                return ResourceManager.GetString("WarnReopenAfterConvert", resourceCulture);
            }
        }
        
        public static string WarnSetupSharedParamsFailed {
            get {
                return ResourceManager.GetString("WarnSetupSharedParamsFailed", resourceCulture);
            }
        }
        
        public static string WarnTitleFail {
            get {
                return ResourceManager.GetString("WarnTitleFail", resourceCulture);
            }
        }
        
        public static string WarnTooManyFloors {
            get {
                return ResourceManager.GetString("WarnTooManyFloors", resourceCulture);
            }
        }
        
        public static string WarnTooManyFloorsMsg {
            get {
                return ResourceManager.GetString("WarnTooManyFloorsMsg", resourceCulture);
            }
        }
        
        public static string WarnTooManyJobs {
            get {
                return ResourceManager.GetString("WarnTooManyJobs", resourceCulture);
            }
        }
        
        public static string WarnUnableToGetDialogSelections {
            get {
                return ResourceManager.GetString("WarnUnableToGetDialogSelections", resourceCulture);
            }
        }
        
        public static string WarnUnexpected {
            get {
                return ResourceManager.GetString("WarnUnexpected", resourceCulture);
            }
        }
        
        public static string WarnWeatherStationUnavailable {
            get {
                return ResourceManager.GetString("WarnWeatherStationUnavailable", resourceCulture);
            }
        }
        
        public static string YesCancel {
            get {
                return ResourceManager.GetString("YesCancel", resourceCulture);
            }
        }
    }
}
