using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using User = LightThresholds.Properties.Settings;
using Xunit;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

// The add-in keeps its state in statics (as it does inside Revit): tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace LightingAnalysis.Tests
{
    /// <summary>
    /// Does Revit's part for a test, as examples/RevitHost does: a host application with a copy of the
    /// example model (examples/Office.rvt) open in a folder of its own, and default add-in settings.
    /// </summary>
    public sealed class TestHost : IDisposable
    {
        public string Folder { get; }
        public string ModelPath { get; }
        public UIApplication UIApp { get; }
        public UIDocument UIDoc { get; private set; }
        public Document Doc => UIDoc.Document;

        public TestHost(string modelFile = "Office.rvt")
        {
            // Each host gets its own folder under the temp path, so hosts never share a model
            // copy, and Dispose can delete the whole folder.
            Folder = Path.Combine(Path.GetTempPath(), "LightingAnalysisTests", Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Folder);
            ModelPath = Path.Combine(Folder, Path.GetFileName(modelFile));
            // The model is copied because Reopen saves it, and the example model in the output
            // folder must stay unchanged for later tests. The folder is new, so File.Copy never
            // finds a file already there.
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, modelFile), ModelPath);
            // Points the add-in's results location inside the test folder, so Dispose removes it
            // with the folder.
            Environment.SetEnvironmentVariable("LIGHTING_RAAS_RESULTS", Path.Combine(Folder, "raas"));

            // Settings are reset because an earlier test in the same process may have changed
            // them.
            User.Default.Reset();
            TaskDialog.ClearAnswers();
            RevitApplication.ReplayingJournal = null;
            LightThresholds.LightAnalysis.raas = null; // the rendering client belongs to one host application

            // The application is made only after the statics above are cleared.
            UIApp = new UIApplication(new RevitApplication());
            UIApp.ActiveAddInId = new AddInId(new Guid("5B0D2F4E-7A41-4C55-9A1B-3E5C4D2A9F10"));
            UIDoc = UIApp.OpenAndActivateDocument(ModelPath);
        }

        /// <summary>Saves and closes the model, then opens it again, as a user reopening it would.</summary>
        public void Reopen()
        {
            // Close(false) does not save, so without this Save the reopened model would lack the
            // test's changes.
            Doc.Save();
            Doc.Close(false);
            UIDoc = UIApp.OpenAndActivateDocument(ModelPath);
        }

        /// <summary>The whole credits of the local user's account at the credit stand-in.</summary>
        public static int Credits()
        {
            CCManager.MeteringClient.GetJobPriceAndAvailableCredits(Environment.UserName, CCManager.AnalysisQuality.Low, 0, out int available, out _, out _, out _);
            return available;
        }

        /// <summary>Leaves the account with no whole credit (spends what earlier tests gave): 1 credit a 1000 points at Low.</summary>
        public static void SpendAllCredits()
        {
            // Whole credits become points at 1000 each, e.g. 3 credits are debited as 3000 points.
            // With no credits, nothing is debited.
            int credits = Credits();
            if (credits > 0)
                CCManager.MeteringClient.DebitAccount(Environment.UserName, CCManager.AnalysisQuality.Low, credits * 1000, new string[0], out _, out _);
        }

        /// <summary>
        /// Runs an action that shows the add-in's Windows Forms dialogs, closing each dialog it shows with the
        /// answer given for it, as a user (or a replayed journal) would.
        /// </summary>
        public static T AnswerDialogs<T>(Func<Form, DialogResult> answer, Func<T> action)
        {
            EventHandler onIdle = (sender, e) =>
            {
                // The list is copied first because closing a dialog changes OpenForms while it is
                // being enumerated.
                foreach (Form form in System.Windows.Forms.Application.OpenForms.Cast<Form>().ToList())
                    if (form.Visible && form.Modal)
                        form.DialogResult = answer(form);
            };
            // Idle fires while a modal dialog runs its own message loop, so the handler can answer
            // the dialog the action is waiting on.
            System.Windows.Forms.Application.Idle += onIdle;
            // The handler is removed in finally, so a throwing action leaves nothing that would
            // answer a later test's dialogs.
            try { return action(); }
            finally { System.Windows.Forms.Application.Idle -= onIdle; }
        }

        /// <summary>The ribbon button (the command in UI mode), its dialogs answered.</summary>
        public Result PressButton(Func<Form, DialogResult> answer)
        {
            string message = "";
            var data = new ExternalCommandData { Application = UIApp, View = UIDoc.ActiveView };
            return AnswerDialogs(answer, () => ((IExternalCommand)new LightThresholds.LightAnalysisCommand()).Execute(data, ref message, new ElementSet()));
        }

        /// <summary>The run list: the first run (after "Run New Analysis"), processed; any other dialog, OK.</summary>
        public static DialogResult SelectFirstRun(Form form)
        {
            // Index 0 is "Run New Analysis". The list needs at least two entries, or setting the
            // index throws.
            if (form is LightThresholds.UI.AnalysisListSelect)
                form.Controls.OfType<ListBox>().First().SelectedIndex = 1;
            return DialogResult.OK;
        }

        public void Dispose()
        {
            // The model is closed before its folder is deleted. An IOException only leaves the
            // temp folder behind; it does not fail the test.
            Doc.Close(false);
            TaskDialog.ClearAnswers();
            RevitApplication.ReplayingJournal = null;
            try { Directory.Delete(Folder, true); } catch (IOException) { }
        }
    }
}
