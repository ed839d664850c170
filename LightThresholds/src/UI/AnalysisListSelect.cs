// The list of the document's analysis runs, with "Run New Analysis"
// on top, built in code as a Windows Forms dialog. OK processes the selected run (or starts a new
// analysis), Yes views the results of the selected run.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using ThresholdResults;
using Document = Autodesk.Revit.DB.Document;

namespace LightThresholds.UI
{
    public class AnalysisListSelect : Form
    {
        private readonly ListBox runList = new ListBox();
        private readonly Button processButton = new Button();
        private readonly Button viewButton = new Button();
        private AnalysisRunInfoLive newAnalysisRun;

        public AnalysisListSelect()
        {
            Text = "Lighting Analysis";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(560, 330);

            Label label = new Label();
            label.Text = "Start a new analysis, or choose an analysis run of this model:";
            label.SetBounds(12, 10, 536, 20);
            Controls.Add(label);

            runList.SetBounds(12, 34, 536, 246);
            runList.HorizontalScrollbar = true;
            runList.SelectedIndexChanged += (sender, e) => UpdateButtons();
            runList.DoubleClick += (sender, e) =>
            {
                if (runList.SelectedItem != null)
                {
                    DialogResult = DialogResult.OK;
                }
            };
            Controls.Add(runList);

            processButton.Text = "OK";
            processButton.DialogResult = DialogResult.OK;
            processButton.SetBounds(228, 292, 100, 26);
            Controls.Add(processButton);

            viewButton.Text = "View Results";
            viewButton.DialogResult = DialogResult.Yes;
            viewButton.SetBounds(338, 292, 100, 26);
            Controls.Add(viewButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(448, 292, 100, 26);
            Controls.Add(cancelButton);

            AcceptButton = processButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// The manager holding the analysis runs
        /// </summary>
        public AnalysisManager AnalysisMgr { get; set; }

        /// <summary>
        /// The document whose runs are listed
        /// </summary>
        public Document RevitDoc { get; set; }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            FillRunList();
        }

        private void FillRunList()
        {
            runList.Items.Clear();

            newAnalysisRun = new AnalysisRunInfoLive(LightThresholdsResources.RunNewAnalysis, RevitDoc.GetHashCode());
            newAnalysisRun.AnalysisJobInfoStringOverride = LightThresholdsResources.RunNewAnalysis;
            runList.Items.Add(newAnalysisRun);

            List<AnalysisRunInfoLive> runs = AnalysisMgr.GetAllAnalysisRunInfosForDoc(RevitDoc.GetHashCode());
            foreach (AnalysisRunInfoLive run in runs)
            {
                // the run's text is padded to line up in the list's font
                run.ListFont = runList.Font;
                runList.Items.Add(run);
            }

            runList.SelectedIndex = 0;
            UpdateButtons();
        }

        private void UpdateButtons()
        {
            processButton.Enabled = runList.SelectedItem != null;
            viewButton.Enabled = runList.SelectedItem != null && runList.SelectedItem != newAnalysisRun;
        }

        /// <summary>
        /// The chosen run; "Run New Analysis" is a run whose DocumentGuid is LightThresholdsResources.RunNewAnalysis
        /// </summary>
        public AnalysisRunInfoLive GetSelectedRun()
        {
            return runList.SelectedItem as AnalysisRunInfoLive;
        }
    }
}
