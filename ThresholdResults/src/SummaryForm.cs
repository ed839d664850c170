// The summary dialog of an illuminance analysis
// (Custom, DaylightFactor, LEED2009, LEEDv40): the whole-building % of area below, within and above the
// thresholds at each analysis time, the sky values, and for a daylight factor its single result and average.
// Windows Forms, laid out in code.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace ThresholdResults
{
    /// <summary>
    /// The setters only store values and OnLoad builds the dialog from them, so every Set call must
    /// come before the dialog is shown; anything left unset shows its default (0.0% for percentages
    /// and sky values).
    /// </summary>
    public class SummaryForm : Form
    {
        private AnalysisType analysisType = AnalysisType.Custom;
        private string runName = string.Empty;
        private string time1 = string.Empty;
        private string time2 = string.Empty;
        /// <summary>
        /// Nine percentages in groups of three (below, within, above): indices 0–2 are the first
        /// time, 3–5 the second time, and 6–8 both times together.
        /// </summary>
        private double[] percents = new double[9];
        private bool userDefinedTimes;
        /// <summary>
        /// Three sky values per time: indices 0–2 belong to the first time and 3–5 to the second,
        /// in the order SetSolarValues takes them.
        /// </summary>
        private double[] solarValues = new double[6];
        private string dfNote;
        /// <summary>
        /// Null until SetDFValues is called. Once it is set, OnLoad shows the single
        /// daylight-factor layout instead of the two-time table, whatever the analysis type.
        /// Indices 0–2 hold below, within and above, and index 3 holds the average.
        /// </summary>
        private double[] dfValues;
        private bool warnNoRooms;

        public SummaryForm()
        {
            Text = ThresholdResultsResources.Title;
        }

        public void SetAnalysisType(AnalysisRunInfoLive runInfo)
        {
            analysisType = runInfo.AnalysisType;
            // A null or empty user run name falls back to the display name of the analysis type.
            runName = string.IsNullOrEmpty(runInfo.UserRunName) ? AnalysisUtil.AnalysisTypeDisplayNameMap[runInfo.AnalysisType] : runInfo.UserRunName;
        }

        /// <summary>
        /// The times (environment times) of the first and the second result.
        /// </summary>
        public void SetAnalysisTimes(string firstTime, string secondTime)
        {
            time1 = firstTime;
            time2 = secondTime;
        }

        public void SetResults(double percentBelow1, double percentWithin1, double percentAbove1, double percentBelow2, double percentWithin2, double percentAbove2,
            double percentBelows, double percentWithins, double percentAboves, bool userDefined)
        {
            // The whole array is replaced, so the order of the arguments decides which table cell
            // each value lands in.
            percents = new[] { percentBelow1, percentWithin1, percentAbove1, percentBelow2, percentWithin2, percentAbove2, percentBelows, percentWithins, percentAboves };
            userDefinedTimes = userDefined;
        }

        public void SetSolarValues(double ghi1, double dni1, double dhi1, double ghi2, double dni2, double dhi2)
        {
            solarValues = new[] { ghi1, dni1, dhi1, ghi2, dni2, dhi2 };
        }

        /// <summary>
        /// A daylight factor has one result: the % below, within and above the thresholds, and the average.
        /// </summary>
        public void SetDFValues(string note, double percentBelow, double percentWithin, double percentAbove, double average)
        {
            dfNote = note;
            dfValues = new[] { percentBelow, percentWithin, percentAbove, average };
        }

        public void SetRoomNote(bool noRooms)
        {
            warnNoRooms = noRooms;
        }

        protected override void OnLoad(EventArgs e)
        {
            string summaryTitle;
            // Custom and any type not listed here fall to the default title.
            switch (analysisType)
            {
                case AnalysisType.DaylightFactor:
                    summaryTitle = ThresholdResultsResources.AnalysisSummaryDF;
                    break;
                case AnalysisType.LEED2009:
                    summaryTitle = ThresholdResultsResources.AnalysisSummaryLEED2009;
                    break;
                case AnalysisType.LEEDv40:
                    summaryTitle = ThresholdResultsResources.AnalysisSummaryLEEDv40;
                    break;
                default:
                    summaryTitle = ThresholdResultsResources.CustomSummaryTitle;
                    break;
            }

            List<Control> rows = new List<Control>();
            rows.Add(SummaryLayout.Text(summaryTitle + " - " + runName, true));

            string[] header = { "", ThresholdResultsResources.BelowThreshold, ThresholdResultsResources.WithinThreshold, ThresholdResultsResources.AboveThreshold };
            if (dfValues != null)
            {
                // The headline is the within-thresholds percentage: the single daylight-factor
                // result here, and the both-times total (percents[7]) in the other branch.
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.SummaryLabel + ": " + SummaryLayout.Percent(dfValues[1])));
                rows.Add(SummaryLayout.Table(header, new[] { new[] { dfNote, SummaryLayout.Percent(dfValues[0]), SummaryLayout.Percent(dfValues[1]), SummaryLayout.Percent(dfValues[2]) } }));
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.BuildingADF + ": " + SummaryLayout.Percent(dfValues[3])));
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.WeatherDataTitleDF));
            }
            else
            {
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.SummaryLabel + ": " + SummaryLayout.Percent(percents[7])));
                rows.Add(SummaryLayout.Table(header, new[]
                {
                    new[] { TimeLabel(time1), SummaryLayout.Percent(percents[0]), SummaryLayout.Percent(percents[1]), SummaryLayout.Percent(percents[2]) },
                    new[] { TimeLabel(time2), SummaryLayout.Percent(percents[3]), SummaryLayout.Percent(percents[4]), SummaryLayout.Percent(percents[5]) },
                    new[] { ThresholdResultsResources.BothTotal, SummaryLayout.Percent(percents[6]), SummaryLayout.Percent(percents[7]), SummaryLayout.Percent(percents[8]) }
                }));
                // A single label holds the heading and then one line per time, with its three sky
                // values filling {0}–{2} of the resource format.
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.WeatherDataTitle + Environment.NewLine
                    + TimeLabel(time1) + " " + string.Format(ThresholdResultsResources.WeatherDataFormat, solarValues[0], solarValues[1], solarValues[2]) + Environment.NewLine
                    + TimeLabel(time2) + " " + string.Format(ThresholdResultsResources.WeatherDataFormat, solarValues[3], solarValues[4], solarValues[5])));
            }
            if (analysisType == AnalysisType.Custom)
            {
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.CustomSummaryNote));
            }
            rows.Add(SummaryLayout.Text(warnNoRooms ? ThresholdResultsResources.NoRoomsResultsWarning : ThresholdResultsResources.ReferToSchedulesNote));

            // The controls are built before base.OnLoad, so handlers of the Load event already see
            // the finished layout.
            SummaryLayout.Fill(this, rows);
            base.OnLoad(e);
        }

        private string TimeLabel(string time)
        {
            // The second argument is the inverse of the userDefined flag from SetResults. If
            // formatting gives null or empty text, the raw time string is shown as it came.
            string label = ResultsDataUtil.GetDateTimeStringFormatted(time, !userDefinedTimes);
            return string.IsNullOrEmpty(label) ? time : label;
        }
    }

    /// <summary>
    /// The layout shared by the summary dialogs: rows from top to bottom, then an OK button.
    /// </summary>
    internal static class SummaryLayout
    {
        internal static void Fill(Form form, IEnumerable<Control> rows)
        {
            form.FormBorderStyle = FormBorderStyle.FixedDialog;
            form.MaximizeBox = false;
            form.MinimizeBox = false;
            form.ShowInTaskbar = false;
            form.StartPosition = FormStartPosition.CenterParent;
            form.AutoSize = true;
            form.AutoSizeMode = AutoSizeMode.GrowAndShrink;

            FlowLayoutPanel panel = new FlowLayoutPanel { FlowDirection = FlowDirection.TopDown, WrapContents = false, AutoSize = true, Padding = new Padding(10) };
            // The flow panel stacks the rows top to bottom in list order without wrapping, so the
            // OK button added below ends up last.
            panel.Controls.AddRange(rows.ToArray());
            // Without this, a repeated call would add a second copy of the panel.
            form.Controls.Clear(); // Mono raises Load a second time
            Button ok = new Button { Text = "OK", DialogResult = DialogResult.OK };
            panel.Controls.Add(ok);
            // The same button is both the accept and the cancel button, so Enter, Escape and a
            // click all close the dialog with DialogResult.OK.
            form.AcceptButton = ok;
            form.CancelButton = ok;
            form.Controls.Add(panel);
        }

        internal static Label Text(string text, bool bold = false)
        {
            // With AutoSize on, a maximum width of 520 and a height of 0 make long text wrap at
            // 520 pixels while the height grows as needed.
            Label label = new Label { Text = text, AutoSize = true, MaximumSize = new Size(520, 0), Margin = new Padding(3, 3, 3, 6) };
            if (bold)
            {
                label.Font = new Font(label.Font, FontStyle.Bold);
            }
            return label;
        }

        internal static TableLayoutPanel Table(string[] header, IEnumerable<string[]> rows)
        {
            // Labels flow left to right into header.Length columns, header row first. Each row
            // must therefore have exactly as many cells as the header, or the cells after it shift
            // into the wrong columns.
            TableLayoutPanel table = new TableLayoutPanel { ColumnCount = header.Length, AutoSize = true, CellBorderStyle = TableLayoutPanelCellBorderStyle.Single };
            foreach (string[] row in new[] { header }.Concat(rows))
            {
                foreach (string cell in row)
                {
                    table.Controls.Add(new Label { Text = cell, AutoSize = true });
                }
            }
            return table;
        }

        internal static string Percent(double value)
        {
            // One decimal place in the current culture, then the percent symbol: 42.37 gives
            // "42.4" followed by the resource symbol.
            return value.ToString("F1") + ThresholdResultsResources.PercentSymbol;
        }
    }
}
