// The start: does Revit's part and no more. It loads the add-in as Revit does, opens a model, runs one
// of the add-in's entry points, then saves and closes the model and shuts the add-in down.
//
//   RevitHost.exe <model> button [idle-seconds] [presses]   the ribbon button (UI mode: dialogs need a display)
//   RevitHost.exe <model> analyze <type> <quality> [wait-seconds]   a calling program's run (AnalyzeLighting)
//   RevitHost.exe <model> journal <journal-file>           the ribbon button while replaying a journal
//   RevitHost.exe <model> command <class> [<class> ...]    external commands of the add-in, by class name, in turn
//
// The user answers the task dialogs on standard input (a choice's name; an empty line takes the default).
using System;
using System.Diagnostics;
using System.Threading;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using CCManager;
using LightThresholds;
using ThresholdResults;
using RevitApplication = Autodesk.Revit.ApplicationServices.Application;

namespace RevitHost
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            // Fewer than two arguments and an unknown mode both end with exit code 2, before any
            // model is opened or closed.
            if (args.Length < 2)
            {
                Console.WriteLine("usage: RevitHost <model> button [idle-seconds] [presses] | analyze <type> <quality> | journal <journal-file> | command <class>...");
                return 2;
            }

            // Set before OnStartup, so a task dialog shown while the add-in starts up also reads
            // its answer from standard input.
            TaskDialog.AnswerFromInput = true;
            var uiApp = new UIApplication(new RevitApplication());
            uiApp.ActiveAddInId = new AddInId(new Guid("5B0D2F4E-7A41-4C55-9A1B-3E5C4D2A9F10"));
            var uiControlled = new UIControlledApplication(uiApp);
            var addIn = new LightAnalysisCommand();
            // A start-up failure is only logged: the host still opens the model and runs the mode,
            // as Revit keeps running when an add-in fails to start.
            try
            {
                Console.WriteLine("Add-in start-up: " + addIn.OnStartup(uiControlled));
            }
            catch (Exception e)
            {
                Console.WriteLine("The add-in LightThresholds failed to start up: " + e.GetType().Name + ": " + e.Message);
            }

            // Set before the model opens, and only when a journal file is given.
            if (args[1] == "journal" && args.Length > 2)
                RevitApplication.ReplayingJournal = args[2];

            UIDocument uiDoc = uiApp.OpenAndActivateDocument(args[0]);
            int exitCode = 0;
            switch (args[1])
            {
                case "analyze":
                    var settings = new LightAnalysisSettings(
                        (AnalysisType)Enum.Parse(typeof(AnalysisType), args.Length > 2 ? args[2] : "Daylighting"),   // names differ by case: sDA, SDA
                        (AnalysisQuality)Enum.Parse(typeof(AnalysisQuality), args.Length > 3 ? args[3] : "Medium", true));
                    // A calling program waits for AnalyzeLighting; this one gives up after a time limit (a run
                    // that cannot be paid for waits for credits).
                    int waitSeconds = args.Length > 4 ? int.Parse(args[4]) : 300;
                    // Fires once, after waitSeconds (300 gives 300000 ms), on a pool thread. Exit
                    // code 3 leaves the model unsaved and open, and the add-in never shuts down.
                    var watchdog = new Timer(_ =>
                    {
                        Console.WriteLine("AnalyzeLighting has not returned after " + waitSeconds + " s; the host stops waiting.");
                        foreach (string line in LightAnalysisCommand.GetErrorMessage())
                            Console.WriteLine("  " + line);
                        Environment.Exit(3);
                    }, null, waitSeconds * 1000, Timeout.Infinite);
                    LightAnalysisCalculationStatus status = LightAnalysisCommand.AnalyzeLighting(uiApp, settings);
                    // Stops the timer so it cannot end the process while the model is saved and
                    // closed.
                    watchdog.Dispose();
                    Console.WriteLine("AnalyzeLighting returned " + status);
                    foreach (string line in LightAnalysisCommand.GetErrorMessage())
                        Console.WriteLine("  " + line);
                    exitCode = status == LightAnalysisCalculationStatus.Success ? 0 : 1;
                    break;
                case "button":
                    // The exit code reflects only the last press.
                    int idleSeconds = args.Length > 2 ? int.Parse(args[2]) : 120;
                    int presses = args.Length > 3 ? int.Parse(args[3]) : 1;
                    for (int press = 0; press < presses; press++)
                    {
                        Result result = PressButton(addIn, uiApp);
                        exitCode = result == Result.Succeeded ? 0 : 1;
                        // Lets the Idling handlers a press subscribed run out before the next
                        // press, or stops after idleSeconds.
                        Idle(uiApp, idleSeconds);
                    }
                    break;
                case "journal":
                    // Revit plays the journal back: the input recorded in it answers the add-in's dialogs, no user
                    // does. The study's journal presses the button twice: "Run New Analysis" and Start (the add-in
                    // takes the jobs' results from the study recorded beside the model), then the run's results
                    // (the first run of the list, OK).
                    int journalPress = 0;
                    // On each Windows Forms idle, every visible modal form is accepted with OK. On
                    // the second press, a run list with more than one entry gets index 1 selected
                    // first.
                    EventHandler playBack = (sender, e) =>
                    {
                        // Setting DialogResult closes a modal form and changes OpenForms, so the
                        // forms are copied out before they are changed.
                        var shown = new System.Collections.Generic.List<System.Windows.Forms.Form>();
                        foreach (System.Windows.Forms.Form form in System.Windows.Forms.Application.OpenForms)
                            if (form.Visible && form.Modal)
                                shown.Add(form);
                        foreach (System.Windows.Forms.Form form in shown)
                        {
                            foreach (System.Windows.Forms.Control control in form.Controls)
                                if (journalPress == 1 && form is LightThresholds.UI.AnalysisListSelect
                                    && control is System.Windows.Forms.ListBox runList && runList.Items.Count > 1)
                                    runList.SelectedIndex = 1;
                            form.DialogResult = System.Windows.Forms.DialogResult.OK;
                        }
                    };
                    System.Windows.Forms.Application.Idle += playBack;
                    // The lambda captures journalPress, so the counter tells playBack which press
                    // is running.
                    for (; journalPress < 2; journalPress++)
                    {
                        Result result = PressButton(addIn, uiApp);
                        exitCode = result == Result.Succeeded ? 0 : 1;
                        Idle(uiApp, 120);
                    }
                    // Unsubscribed so no later dialog is accepted automatically.
                    System.Windows.Forms.Application.Idle -= playBack;
                    break;
                case "command":
                    // Revit makes each command from the class the add-in manifest names, as the user runs it
                    for (int i = 2; i < args.Length; i++)
                    {
                        // Takes a full type name from the add-in's assembly. An unknown name, a
                        // missing public parameterless constructor or a class that is not an
                        // IExternalCommand throws, and nothing catches it.
                        Type commandClass = typeof(LightAnalysisCommand).Assembly.GetType(args[i], true);
                        Result result = PressButton((IExternalCommand)Activator.CreateInstance(commandClass), uiApp);
                        // Any failed command keeps the exit code at 1.
                        if (result != Result.Succeeded) exitCode = 1;
                        Idle(uiApp, 120);
                    }
                    break;
                default:
                    Console.WriteLine("unknown mode " + args[1]);
                    return 2;
            }

            Document doc = uiDoc.Document;
            // A model without a path is not saved. Close(false) then discards nothing already
            // saved.
            if (!string.IsNullOrEmpty(doc.PathName))
                doc.Save();
            doc.Close(false);
            Console.WriteLine("Add-in shut-down: " + addIn.OnShutdown(uiControlled));
            return exitCode;
        }

        /// <summary>The ribbon button: Revit hands the command the application and the active view.</summary>
        static Result PressButton(IExternalCommand command, UIApplication uiApp)
        {
            // Needs an active UI document, which OpenAndActivateDocument provides.
            var data = new ExternalCommandData { Application = uiApp, View = uiApp.ActiveUIDocument.ActiveView };
            string message = "";
            Result result = command.Execute(data, ref message, new ElementSet());
            Console.WriteLine("Command returned " + result + (string.IsNullOrEmpty(message) ? "" : ": " + message));
            return result;
        }

        /// <summary>Revit's idle loop: raises Idling while a handler is subscribed, up to a time limit.</summary>
        static void Idle(UIApplication uiApp, int seconds)
        {
            Stopwatch watch = Stopwatch.StartNew();
            // Ends as soon as no handler is subscribed. With 250 ms between raises, 120 s allows
            // about 480 raises.
            while (uiApp.HasIdlingHandlers && watch.Elapsed.TotalSeconds < seconds)
            {
                uiApp.RaiseIdling();
                Thread.Sleep(250);
            }
        }
    }
}
