// Stand-in for Autodesk Revit's API: TaskDialog. Show() writes the dialog to the console and returns the next
// answer queued with QueueAnswer; with none queued and AnswerFromInput set (by the host), the answer the user
// types on standard input (a choice's name, such as CommandLink2, Yes or No); else (an empty line, the end of
// input) its DefaultButton; else the first choice it offers, in this order: the first command link, then Ok,
// Yes, Retry, Close, No, Cancel; a dialog with no buttons answers Close.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Autodesk.Revit.UI
{
    [Flags]
    public enum TaskDialogCommonButtons { None = 0, Ok = 1, Yes = 2, No = 4, Cancel = 8, Retry = 16, Close = 32 }

    public enum TaskDialogResult { None = 0, Ok = 1, Cancel = 2, Retry = 4, Yes = 6, No = 7, Close = 8, CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

    public enum TaskDialogCommandLinkId { CommandLink1 = 1001, CommandLink2 = 1002, CommandLink3 = 1003, CommandLink4 = 1004 }

    public class TaskDialog
    {
        static readonly Queue<TaskDialogResult> answers = new Queue<TaskDialogResult>();
        readonly SortedDictionary<TaskDialogCommandLinkId, string> links = new SortedDictionary<TaskDialogCommandLinkId, string>();

        /// <summary>Stand-in only: the answer the next shown dialog gives (answers are used in order).</summary>
        public static void QueueAnswer(TaskDialogResult answer) => answers.Enqueue(answer);

        /// <summary>Stand-in only: forgets answers not used yet.</summary>
        public static void ClearAnswers() => answers.Clear();

        /// <summary>Stand-in only: the user answers each dialog on standard input (the host sets it).</summary>
        public static bool AnswerFromInput { get; set; }

        public TaskDialog(string title) { Title = title ?? ""; }

        public string Title { get; set; }
        public bool TitleAutoPrefix { get; set; } = true;
        public bool AllowCancellation { get; set; } = true;
        public string MainInstruction { get; set; } = "";
        public string MainContent { get; set; } = "";
        public string ExpandedContent { get; set; } = "";
        public string FooterText { get; set; } = "";
        public string VerificationText { get; set; } = "";
        public TaskDialogCommonButtons CommonButtons { get; set; } = TaskDialogCommonButtons.None;
        public TaskDialogResult DefaultButton { get; set; } = TaskDialogResult.None;
        bool verified;

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent) => AddCommandLink(id, mainContent, "");
        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent) =>
            links[id] = string.IsNullOrEmpty(supportingContent) ? mainContent : mainContent + " - " + supportingContent;

        public bool WasVerificationChecked() => verified;

        public static TaskDialogResult Show(string title, string mainInstruction) =>
            new TaskDialog(title) { MainInstruction = mainInstruction }.Show();

        public TaskDialogResult Show()
        {
            Console.WriteLine("[TaskDialog] " + (TitleAutoPrefix ? "Revit - " : "") + Title);
            Write("  ", MainInstruction);
            Write("  ", MainContent);
            Write("  (details) ", ExpandedContent);
            foreach (KeyValuePair<TaskDialogCommandLinkId, string> link in links) Write("  [" + link.Key + "] ", link.Value);
            if (CommonButtons != TaskDialogCommonButtons.None) Console.WriteLine("  Buttons: " + CommonButtons);
            Write("  [ ] ", VerificationText);
            Write("  ", FooterText);

            TaskDialogResult answer = answers.Count > 0 ? answers.Dequeue() : ReadAnswer() ?? (DefaultButton != TaskDialogResult.None ? DefaultButton : FirstChoice());
            Console.WriteLine("  -> " + answer);
            return answer;
        }

        /// <summary>The choice the user types; null for an empty line or the end of input.</summary>
        TaskDialogResult? ReadAnswer()
        {
            while (AnswerFromInput)
            {
                Console.Write("  Answer (empty: default): ");
                string line = Console.In.ReadLine()?.Trim();
                if (string.IsNullOrEmpty(line)) return null;
                if (Enum.TryParse(line, true, out TaskDialogResult typed) && Offers(typed)) return typed;
                Console.WriteLine("  Not a choice of this dialog: " + line);
            }
            return null;
        }

        bool Offers(TaskDialogResult choice) => links.ContainsKey((TaskDialogCommandLinkId)(int)choice)
            || (Enum.TryParse(choice.ToString(), out TaskDialogCommonButtons button) && (CommonButtons & button) != 0)
            || choice == FirstChoice();

        TaskDialogResult FirstChoice()
        {
            if (links.Count > 0) return (TaskDialogResult)(int)links.Keys.First();
            foreach (TaskDialogCommonButtons b in new[] { TaskDialogCommonButtons.Ok, TaskDialogCommonButtons.Yes, TaskDialogCommonButtons.Retry,
                TaskDialogCommonButtons.Close, TaskDialogCommonButtons.No, TaskDialogCommonButtons.Cancel })
                if ((CommonButtons & b) != 0) return (TaskDialogResult)Enum.Parse(typeof(TaskDialogResult), b.ToString());
            return TaskDialogResult.Close;
        }

        static void Write(string prefix, string text)
        {
            if (!string.IsNullOrEmpty(text)) Console.WriteLine(prefix + text.Replace("\r", "").Replace("\n", "\n" + new string(' ', prefix.Length)));
        }
    }
}
