using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

namespace ThresholdResults;

/// <summary>
/// Encapsulates checkable error conditions and presents them in a unified <see cref="TaskDialog"/>.
/// </summary>
public class ErrorHandler
{
    // Error Items
    private bool allgood;
    /// <summary>
    /// Clearing goodenough makes AllGood false and forces ShowMessage true, whatever allgood and
    /// showmessage hold.
    /// </summary>
    private bool goodenough;
    private bool showmessage;
    private string errorTitle;
    private string errorMainInstruction;
    private string errorMainContent;
    private List<string> errorItems;
    private string errorExpandedContent;
    private string errorCheckbox;
    private string errorButtonInstructions;
    private TaskDialogCommonButtons errorButtons;
    private TaskDialogResult errorDefaultButton;

    /// <summary>
    /// Initializes a new instance of the <see cref="ErrorHandler"/> class.
    /// </summary>
    public ErrorHandler(string titl = "")
    {
        // A null or empty title falls back to the resource title.
        errorTitle = string.IsNullOrEmpty(titl) ? ThresholdResultsResources.Title : titl;
        errorMainInstruction = string.Empty;
        errorMainContent = string.Empty;
        // Starts empty, so ErrorContent returns an empty string until items are added.
        errorItems = [];
        errorButtonInstructions = string.Empty;
        errorExpandedContent = string.Empty;
        errorCheckbox = string.Empty;
        errorButtons = TaskDialogCommonButtons.None;
        errorDefaultButton = TaskDialogResult.None;
        allgood = true;
        goodenough = true;
        showmessage = false;
    }

    /// <summary>
    /// Gets or sets the list of error items to display.
    /// </summary>
    public List<string> ErrorItems { get => errorItems; set => errorItems = value; }

    /// <summary>
    /// Gets or sets a value indicating whether all checks have passed.
    /// </summary>
    public bool AllGood { get => goodenough && allgood; set => allgood = value; }

    /// <summary>
    /// Gets or sets a value indicating whether the results are acceptable despite some issues.
    /// </summary>
    public bool GoodEnough { get => goodenough; set => goodenough = value; }

    /// <summary>
    /// Gets a value indicating whether an error message should be displayed.
    /// When <c>GoodEnough</c> is false, this is always true.
    /// Otherwise it reflects the stored <c>showmessage</c> flag.
    /// </summary>
    public bool ShowMessage
    {
        get => !goodenough || showmessage;
        set => showmessage = value;
    }

    /// <summary>
    /// Main content shown in the <see cref="TaskDialog"/>.
    /// </summary>
    public string ErrorMainContent { get => errorMainContent; set => errorMainContent = value; }

    /// <summary>
    /// Button-specific instructions appended to the main content.
    /// </summary>
    public string ErrorButtonInstructions { get => errorButtonInstructions; set => errorButtonInstructions = value; }

    /// <summary>
    /// Main instruction text shown at the top of the <see cref="TaskDialog"/>.
    /// </summary>
    public string ErrorMainInstruction { get => errorMainInstruction; set => errorMainInstruction = value; }

    /// <summary>
    /// Expanded content of the <see cref="TaskDialog"/>.
    /// </summary>
    public string ErrorExpandedContent { get => errorExpandedContent; set => errorExpandedContent = value; }

    /// <summary>
    /// Verification checkbox text.
    /// </summary>
    public string ErrorCheckbox { get => errorCheckbox; set => errorCheckbox = value; }

    /// <summary>
    /// Buttons to display.
    /// </summary>
    public TaskDialogCommonButtons ErrorButtons { get => errorButtons; set => errorButtons = value; }

    /// <summary>
    /// Default button pre-selected.
    /// </summary>
    public TaskDialogResult ErrorDefaultButton { get => errorDefaultButton; set => errorDefaultButton = value; }

    /// <summary>
    /// Concatenates the current <see cref="ErrorItems"/> into a single string.
    /// </summary>
    public string ErrorContent()
    {
        // Items are joined with no separator, so each item must carry its own line break, e.g.
        // ["a\n", "b\n"] gives "a\nb\n".
        string[] items = [.. ErrorItems];
        return string.Join(string.Empty, items);
    }

    /// <summary>
    /// Builds a <see cref="TaskDialog"/> populated with the current error state.
    /// </summary>
    public TaskDialog GetErrorDialog()
    {
        // Turned off so the title appears exactly as given, without Revit's automatic prefix.
        TaskDialog errorDialog = new(errorTitle)
        {
            TitleAutoPrefix = false,
            MainInstruction = ErrorMainInstruction
        };

        // The newline is added only after non-empty main content, so a missing main content leaves
        // no leading blank line, e.g. "Main" with items "x" gives "Main\nx".
        string mainContent = ErrorMainContent;
        if (!string.IsNullOrEmpty(mainContent))
            mainContent += "\n";
        errorDialog.MainContent = mainContent + ErrorContent();
        // Button instructions go on their own line after the items. Nothing is appended when they
        // are empty.
        errorDialog.MainContent += string.IsNullOrEmpty(ErrorButtonInstructions)
            ? ""
            : "\n" + ErrorButtonInstructions;

        // Each optional part is assigned only when set, so unset values leave the TaskDialog
        // defaults in place.
        if (!string.IsNullOrEmpty(ErrorExpandedContent))
            errorDialog.ExpandedContent = ErrorExpandedContent;

        if (ErrorButtons != TaskDialogCommonButtons.None)
            errorDialog.CommonButtons = ErrorButtons;

        if (ErrorDefaultButton != TaskDialogResult.None)
            errorDialog.DefaultButton = ErrorDefaultButton;

        if (!string.IsNullOrEmpty(ErrorCheckbox)) {
            errorDialog.VerificationText = errorCheckbox;
        }

        return errorDialog;
    }

    /// <summary>
    /// Shows a warning when the View has incompatible or multiple Design Options on Create View.
    /// </summary>
    public static void WarnDesignOptionsOnInit(View viewSpd, ErrorHandler errs)
    {
        // Only the incompatible case logs the collected items. Merely multiple options get a
        // generic instruction.
        if (!errs.GoodEnough)
        {
            RDALogger.LogMessage(RDALogger.MainLog, $"* View [{viewSpd.Name}] has incompatible Design Options on Create View", RDACommandQuality.Information, false);
            RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.LogMultiline, errs.ErrorContent()), RDACommandQuality.Information, false);
            // These helpers overwrite the text fields on errs but keep ErrorItems, so the items
            // gathered earlier still appear in the dialog.
            errs.ErrorMainInstruction = string.Format(ThresholdResultsResources.WarnDesignOptionsMain_IfIncompatible, viewSpd.Name);
        }
        else
        {
            RDALogger.LogMessage(RDALogger.MainLog, $"- View [{viewSpd.Name}] has multiple Design Options on Create View", RDACommandQuality.Information, false);
            errs.ErrorMainInstruction = ThresholdResultsResources.WarnDesignOptionsMain_IfMultiple;
        }

        // Content and details are shared by both branches, so they are set after the branch.
        errs.ErrorMainContent = ThresholdResultsResources.WarnDesignOptionsContent;
        errs.ErrorExpandedContent = ThresholdResultsResources.WarnDesignOptionsExpanded_Details + ThresholdResultsResources.WarnDesignOptionsExpanded_Workflow;

        // Informational only: no buttons are set and the result of Show is ignored, so this never
        // cancels.
        TaskDialog errorDia = errs.GetErrorDialog();
        errorDia.Show();
    }

    /// <summary>
    /// Shows a blocking warning when Design Options are mismatched.
    /// User must choose Yes to continue or No to cancel.
    /// </summary>
    public static void WarnDesignOptionsMismatch(View view, ErrorHandler errs)
    {
        RDALogger.LogMessage(RDALogger.MainLog, $"* View [{view.Name}] has mismatched Design Options", RDACommandQuality.Information, false);
        errs.ErrorMainInstruction = string.Format(ThresholdResultsResources.WarnDesignOptionsMain_IfIncompatible, view.Name);
        errs.ErrorMainContent = ThresholdResultsResources.WarnDesignOptionsContent;
        errs.ErrorButtonInstructions = ThresholdResultsResources.WarnDesignOptionsToDo_Incompatible;
        errs.ErrorExpandedContent = ThresholdResultsResources.WarnDesignOptionsExpanded_Details + ThresholdResultsResources.WarnDesignOptionsExpanded_Workflow;
        // No is the default, so accepting the dialog without choosing does not continue with
        // mismatched options.
        errs.ErrorButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
        errs.ErrorDefaultButton = TaskDialogResult.No;

        TaskDialog errorDia = errs.GetErrorDialog();
        TaskDialogResult r = errorDia.Show();

        // Any result other than Yes, including closing the dialog, takes the cancel path.
        if (r == TaskDialogResult.Yes)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "* User chose to continue with the mismatched Design Options", RDACommandQuality.Information, false);
            RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.LogMultiline, errs.ErrorContent()), RDACommandQuality.Information, false);
        }
        else
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- User chose to cancel and manage the Design Options manually (*throwing Exception)", RDACommandQuality.Information, false);
            // Cancellation reaches the caller only as this exception. There is no return value to
            // signal it.
            throw new Exception("User cancelled process");
        }
    }

    /// <summary>
    /// Shows a blocking warning on Run New Analysis when Design Options are incompatible.
    /// User must choose Yes to continue or No to cancel.
    /// </summary>
    public static void WarnDesignOptionsOnNewRun(View viewSpd, ErrorHandler errs)
    {
        // Same dialog and outcomes as WarnDesignOptionsMismatch. Only this first log line differs.
        RDALogger.LogMessage(RDALogger.MainLog, $"* View [{viewSpd.Name}] has incompatible Design Options on Run New Analysis", RDACommandQuality.Information, false);
        errs.ErrorMainInstruction = string.Format(ThresholdResultsResources.WarnDesignOptionsMain_IfIncompatible, viewSpd.Name);
        errs.ErrorMainContent = ThresholdResultsResources.WarnDesignOptionsContent;
        errs.ErrorButtonInstructions = ThresholdResultsResources.WarnDesignOptionsToDo_Incompatible;
        errs.ErrorExpandedContent = ThresholdResultsResources.WarnDesignOptionsExpanded_Details + ThresholdResultsResources.WarnDesignOptionsExpanded_Workflow;
        errs.ErrorButtons = TaskDialogCommonButtons.Yes | TaskDialogCommonButtons.No;
        errs.ErrorDefaultButton = TaskDialogResult.No;

        TaskDialog errorDia = errs.GetErrorDialog();
        TaskDialogResult r = errorDia.Show();

        if (r == TaskDialogResult.Yes)
        {
            RDALogger.LogMessage(RDALogger.MainLog, "* User chose to continue with the mismatched Design Options", RDACommandQuality.Information, false);
            RDALogger.LogMessage(RDALogger.MainLog, string.Format(ThresholdResultsResources.LogMultiline, errs.ErrorContent()), RDACommandQuality.Information, false);
        }
        else
        {
            RDALogger.LogMessage(RDALogger.MainLog, "- User chose to cancel and manage the Design Options manually (*throwing Exception)", RDACommandQuality.Information, false);
            throw new Exception("User cancelled process");
        }
    }
}
