// The summary dialog of a solar access analysis:
// the % of room area passing, the % without direct sun, the minimum hours and the analysed date and hours.
// Windows Forms, laid out in code.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ThresholdResults
{
    /// <summary>
    /// The setters only store values and OnLoad builds the rows, so they must be called before the
    /// dialog is shown.
    /// </summary>
    public class SummaryFormSingleList : Form
    {
        private double percentPassing;
        private double percentAtZero;
        private int minimumHours;
        private string beginTime = string.Empty;
        private string endTime = string.Empty;
        private bool warnNoRooms;

        public SummaryFormSingleList()
        {
            Text = ThresholdResultsResources.Title;
        }

        public void SetPercents(double passing, double atZero)
        {
            percentPassing = passing;
            percentAtZero = atZero;
        }

        public void SetThreshold(int hours)
        {
            minimumHours = hours;
        }

        /// <summary>
        /// The times (environment times) of the first and the last analysed hour.
        /// </summary>
        public void SetDateAndTimeRange(string begin, string end, bool noRooms)
        {
            beginTime = begin;
            endTime = end;
            // This sets the same no-rooms flag as SetFormVisibility, so whichever of the two is
            // called last decides.
            warnNoRooms = noRooms;
        }

        public void SetFormVisibility(bool noRooms)
        {
            warnNoRooms = noRooms;
        }

        protected override void OnLoad(EventArgs e)
        {
            List<Control> rows = new List<Control>();
            rows.Add(SummaryLayout.Text(ThresholdResultsResources.AnalysisTypeForDisplaySolarAccess, true));
            // With no rooms, this headline label changes, and the closing note below turns into
            // the warning.
            rows.Add(SummaryLayout.Text((warnNoRooms ? ThresholdResultsResources.SolarAccessSummaryLabelNoRooms : ThresholdResultsResources.SolarAccessSummaryLabel)
                + ": " + SummaryLayout.Percent(percentPassing), true));
            rows.Add(SummaryLayout.Text(ThresholdResultsResources.SolarAccessPercentAtZeroLabel + ": " + SummaryLayout.Percent(percentAtZero)));
            // minimumHours stays 0 unless SetThreshold is called.
            rows.Add(SummaryLayout.Text(ThresholdResultsResources.MinHoursDirectSunLabel + ": " + minimumHours + " " + ThresholdResultsResources.Hours));
            // The date row appears only once a begin time is set. The date comes from the begin
            // time alone, and the hour range from the begin and end times.
            if (!string.IsNullOrEmpty(beginTime))
            {
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.DirectSolarDateLabel + ": " + ResultsDataUtil.GetDateStringFormatted(beginTime, false) + ", "
                    + ResultsDataUtil.GetHourStringFormatted(beginTime) + " - " + ResultsDataUtil.GetHourStringFormatted(endTime)));
            }
            rows.Add(SummaryLayout.Text(warnNoRooms ? ThresholdResultsResources.NoRoomsResultsWarning : ThresholdResultsResources.ReferToSchedulesNote));

            SummaryLayout.Fill(this, rows);
            base.OnLoad(e);
        }
    }
}
