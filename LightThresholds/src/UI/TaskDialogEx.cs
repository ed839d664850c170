// The add-in's task dialog. In UI mode it is Revit's TaskDialog;
// when the add-in runs for a calling program (not in UI mode) it shows nothing, writes the dialog
// to the console and answers with its default button (or else its first button).
using System;
using System.Collections.Generic;
using Autodesk.Revit.UI;

namespace LightThresholds.UI
{
    /// <summary>
    /// Collects the settings of a task dialog so that one Show call can either replay them onto a
    /// Revit TaskDialog or answer without showing anything. Command links are kept in their own
    /// list because they are added by method calls rather than set as properties.
    /// </summary>
    public class TaskDialogEx
    {
        /// <summary>
        /// One AddCommandLink call as recorded; a null SupportingContent marks a link added without
        /// supporting text.
        /// </summary>
        private class CommandLink
        {
            public TaskDialogCommandLinkId Id;
            public string MainContent;
            public string SupportingContent;
        }

        private readonly string title;
        private readonly bool isUIMode;
        /// <summary>
        /// Kept in the order of the AddCommandLink calls. That order is used when adding them to
        /// the Revit dialog and when printing them, and it makes the first one the non-UI answer.
        /// </summary>
        private readonly List<CommandLink> commandLinks = new List<CommandLink>();
        /// <summary>
        /// Only Show writes this, so it reads false until Show has run and stays false after a
        /// non-UI Show.
        /// </summary>
        private bool verificationChecked;

        public TaskDialogEx(string title, bool isUIMode)
        {
            this.title = title;
            this.isUIMode = isUIMode;
            // Empty strings rather than null, so the IsNullOrEmpty checks in WriteToConsole skip
            // the parts never set and the Revit dialog never receives null text.
            MainInstruction = string.Empty;
            MainContent = string.Empty;
            FooterText = string.Empty;
            VerificationText = string.Empty;
            TitleAutoPrefix = true;
            AllowCancellation = true;
            CommonButtons = TaskDialogCommonButtons.None;
            // None means no default button, which lets GetNonUIAnswer fall through to the command
            // links and then the common buttons.
            DefaultButton = TaskDialogResult.None;
        }

        public string MainInstruction { get; set; }

        public string MainContent { get; set; }

        public string FooterText { get; set; }

        public string VerificationText { get; set; }

        public bool TitleAutoPrefix { get; set; }

        public bool AllowCancellation { get; set; }

        public TaskDialogCommonButtons CommonButtons { get; set; }

        public TaskDialogResult DefaultButton { get; set; }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent)
        {
            // Passing null makes Show pick the two-argument Revit overload for this link.
            AddCommandLink(id, mainContent, null);
        }

        public void AddCommandLink(TaskDialogCommandLinkId id, string mainContent, string supportingContent)
        {
            commandLinks.Add(new CommandLink { Id = id, MainContent = mainContent, SupportingContent = supportingContent });
        }

        /// <summary>
        /// Meaningful only after Show; before it, and after a non-UI Show, it returns false.
        /// </summary>
        public bool WasVerificationChecked()
        {
            return verificationChecked;
        }

        public TaskDialogResult Show()
        {
            if (isUIMode)
            {
                TaskDialog dialog = new TaskDialog(title);
                dialog.TitleAutoPrefix = TitleAutoPrefix;
                dialog.AllowCancellation = AllowCancellation;
                dialog.CommonButtons = CommonButtons;
                dialog.MainInstruction = MainInstruction;
                dialog.MainContent = MainContent;
                dialog.FooterText = FooterText;
                dialog.VerificationText = VerificationText;
                foreach (CommandLink link in commandLinks)
                {
                    // Only null selects the overload without supporting content; an empty string
                    // still goes to the three-argument overload.
                    if (link.SupportingContent == null)
                    {
                        dialog.AddCommandLink(link.Id, link.MainContent);
                    }
                    else
                    {
                        dialog.AddCommandLink(link.Id, link.MainContent, link.SupportingContent);
                    }
                }
                dialog.DefaultButton = DefaultButton;

                TaskDialogResult result = dialog.Show();
                // Read back from the Revit dialog after it closes, since the user's tick exists
                // only there.
                verificationChecked = dialog.WasVerificationChecked();
                return result;
            }

            TaskDialogResult answer = GetNonUIAnswer();
            // No one could tick the box, so a value left from an earlier UI Show is not carried
            // over.
            verificationChecked = false;
            WriteToConsole(answer);
            return answer;
        }

        /// <summary>
        /// The answer given when no one can be asked: the default button if one is set,
        /// otherwise the first command link, otherwise the first common button in Revit's order.
        /// </summary>
        private TaskDialogResult GetNonUIAnswer()
        {
            if (DefaultButton != TaskDialogResult.None)
            {
                return DefaultButton;
            }
            if (commandLinks.Count > 0)
            {
                // Example: links added as CommandLink2 and then CommandLink1 answer CommandLink2,
                // since the list keeps the order of the AddCommandLink calls.
                return ToResult(commandLinks[0].Id);
            }
            // With CommonButtons set to Yes and No, the Ok test fails and Yes is returned; No is
            // reached only when Ok, Yes and Close are all absent.
            if ((CommonButtons & TaskDialogCommonButtons.Ok) != 0) return TaskDialogResult.Ok;
            if ((CommonButtons & TaskDialogCommonButtons.Yes) != 0) return TaskDialogResult.Yes;
            if ((CommonButtons & TaskDialogCommonButtons.Close) != 0) return TaskDialogResult.Close;
            if ((CommonButtons & TaskDialogCommonButtons.No) != 0) return TaskDialogResult.No;
            if ((CommonButtons & TaskDialogCommonButtons.Cancel) != 0) return TaskDialogResult.Cancel;
            // Reached when there is no default, no link and no common button, so the answer is as
            // if the dialog were closed.
            return TaskDialogResult.Close;
        }

        private static TaskDialogResult ToResult(TaskDialogCommandLinkId id)
        {
            // Any id other than CommandLink1 or CommandLink2 maps to CommandLink3.
            if (id == TaskDialogCommandLinkId.CommandLink1) return TaskDialogResult.CommandLink1;
            if (id == TaskDialogCommandLinkId.CommandLink2) return TaskDialogResult.CommandLink2;
            return TaskDialogResult.CommandLink3;
        }

        private void WriteToConsole(TaskDialogResult answer)
        {
            Console.WriteLine("[TaskDialog, not shown (no UI)] " + title);
            if (!string.IsNullOrEmpty(MainInstruction))
            {
                // TrimEnd drops trailing spaces and line breaks, so each part ends on its own line
                // with no blank lines after it.
                Console.WriteLine("  " + MainInstruction.TrimEnd());
            }
            if (!string.IsNullOrEmpty(MainContent))
            {
                Console.WriteLine("  " + MainContent.TrimEnd());
            }
            foreach (CommandLink link in commandLinks)
            {
                Console.WriteLine("  [" + link.Id + "] " + link.MainContent);
            }
            if (!string.IsNullOrEmpty(FooterText))
            {
                Console.WriteLine("  " + FooterText.TrimEnd());
            }
            // The chosen answer is printed last, as its enum name, so the console shows what the
            // calling program received.
            Console.WriteLine("  -> " + answer);
        }
    }
}
