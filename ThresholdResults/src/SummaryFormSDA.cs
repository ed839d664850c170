// The summary dialog of an sDA/ASE analysis
// (sDA, sDAinsight): the LEED points, the whole-building and room-area percentages, advice from the sDA and
// ASE outcome, and the choice of the alternative compliance path (altPointsUse). Windows Forms, laid out in code.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace ThresholdResults
{
    /// <summary>
    /// The Set methods must come before the dialog is shown. OnLoad builds the layout from their
    /// values and from the seven thresholds fixed at construction, and after the dialog closes,
    /// altPointsUse reports the user's choice.
    /// </summary>
    public class SummaryFormSDA : Form
    {
        private readonly int sda2PtThresh;
        private readonly int sda3PtThresh;
        private readonly int aseArPctThresh;
        private readonly int sdaIllumThresh;
        private readonly int sdaPctHrThresh;
        private readonly int aseIllumThresh;
        private readonly int aseNumHrThresh;

        private string title = ThresholdResultsResources.SummaryTitleLEEDv40o1;
        private string pointsText = ThresholdResultsResources.ZeroPoints;
        /// <summary>
        /// Seven percentages in the order of SetSummaryLabels: 0 is building area passing both, 1
        /// and 2 are room areas at the 2- and 3-point sDA levels, 3 is building area failing ASE, 4
        /// is room areas failing ASE, 5 is building area passing sDA, and 6 is building area
        /// failing ASE but passing sDA.
        /// </summary>
        private int[] summary = new int[7];
        private bool warnNoRooms;
        /// <summary>
        /// Created with the form and reused on every load, so its Checked state outlives the dialog
        /// and can be read through altPointsUse after it closes.
        /// </summary>
        private readonly CheckBox altPointsCheckBox = new CheckBox { AutoSize = true };

        public SummaryFormSDA(int sda2PtThresh, int sda3PtThresh, int aseArPctThresh, int sdaIllumThresh, int sdaPctHrThresh, int aseIllumThresh, int aseNumHrThresh)
        {
            this.sda2PtThresh = sda2PtThresh;
            this.sda3PtThresh = sda3PtThresh;
            this.aseArPctThresh = aseArPctThresh;
            this.sdaIllumThresh = sdaIllumThresh;
            this.sdaPctHrThresh = sdaPctHrThresh;
            this.aseIllumThresh = aseIllumThresh;
            this.aseNumHrThresh = aseNumHrThresh;
            Text = ThresholdResultsResources.Title;
        }

        /// <summary>
        /// Whether the user chose the alternative compliance path.
        /// </summary>
        public bool altPointsUse
        {
            get { return altPointsCheckBox.Checked; }
        }

        /// <summary>
        /// The LEED points earned by the % of area passing: 3 from the 3-point threshold, 2 from the 2-point one.
        /// </summary>
        public void SetSDAPointValue(int percentPassing, bool altPath, int extraPoints)
        {
            // Only the 3- and 2-point thresholds are tested, 3 first, so a single point can come
            // only from extraPoints. With thresholds 55 and 75, 60% plus 1 extra point gives 3.
            // 80% plus 1 gives 4, which the Math.Min below caps at the ThreePoints text.
            int points = (percentPassing >= sda3PtThresh ? 3 : percentPassing >= sda2PtThresh ? 2 : 0) + extraPoints;
            string[] texts = { ThresholdResultsResources.ZeroPoints, ThresholdResultsResources.OnePoint, ThresholdResultsResources.TwoPoints, ThresholdResultsResources.ThreePoints };
            pointsText = texts[Math.Min(points, texts.Length - 1)] + (altPath ? " (alt method)" : "");
        }

        public void SetSummaryLabels(int percentBldgAreaPassingBoth, int percentAreaRoomsSdaTwo, int percentAreaRoomsSdaThree, int percentBldgAreaFailingAse,
            int percentRoomAreasFailingAse, int percentBldgAreaPassingSda, int percentBldgAreaFailingAsePassingSda)
        {
            summary = new[] { percentBldgAreaPassingBoth, percentAreaRoomsSdaTwo, percentAreaRoomsSdaThree, percentBldgAreaFailingAse,
                percentRoomAreasFailingAse, percentBldgAreaPassingSda, percentBldgAreaFailingAsePassingSda };
        }

        public void SetFormTitle(AnalysisRunInfoLive runInfo)
        {
            string runName = string.IsNullOrEmpty(runInfo.UserRunName) ? AnalysisUtil.AnalysisTypeDisplayNameMap[runInfo.AnalysisType] : runInfo.UserRunName;
            // sDAinsight gets the Insight title; every other type gets the SummaryTitleLEEDv40o1
            // title.
            title = (runInfo.AnalysisType == AnalysisType.sDAinsight ? ThresholdResultsResources.SummaryTitleInsightSDA : ThresholdResultsResources.SummaryTitleLEEDv40o1) + " - " + runName;
        }

        /// <summary>
        /// Only records the no-rooms flag, which OnLoad reads to swap labels, hide the room rows
        /// and add the warning.
        /// </summary>
        public void SetFormVisibility(bool noRooms)
        {
            warnNoRooms = noRooms;
        }

        protected override void OnLoad(EventArgs e)
        {
            // Both tests use building-wide figures. sDA passing (index 5) counts as high from the
            // 2-point threshold up, while ASE failing (index 3) is high only strictly above its
            // limit: 10% against a limit of 10 is still low.
            bool sdaHigh = summary[5] >= sda2PtThresh;
            bool aseHigh = summary[3] > aseArPctThresh;
            // One of four keys, such as "sHigh_aLow", which picks the tip texts and sets the check
            // box below.
            string outcome = (sdaHigh ? "sHigh" : "sLow") + "_" + (aseHigh ? "aHigh" : "aLow");

            List<Control> rows = new List<Control>();
            rows.Add(SummaryLayout.Text(title, true));
            // The six thresholds fill placeholders {0}–{5} of the resource format in exactly this
            // order.
            rows.Add(SummaryLayout.Text(string.Format(ThresholdResultsResources.SdaAseScheduleSubHeading3, sda2PtThresh, sdaIllumThresh, sdaPctHrThresh, aseIllumThresh, aseNumHrThresh, aseArPctThresh)));
            rows.Add(SummaryLayout.Text(ThresholdResultsResources.ScheduleHeadingPoints + ": " + pointsText, true));
            rows.Add(SummaryLayout.Text((warnNoRooms ? ThresholdResultsResources.PercentBuildingAreaPassingBothNoRooms : ThresholdResultsResources.PercentBuildingAreaPassingBoth) + ": " + summary[0] + ThresholdResultsResources.PercentSymbol));
            rows.Add(SummaryLayout.Text(ThresholdResultsResources.PercentBuildingAreaPassingSDA + ": " + summary[5] + ThresholdResultsResources.PercentSymbol));
            rows.Add(SummaryLayout.Text(ThresholdResultsResources.PercentBuildingAreaFailingASE + ": " + summary[3] + ThresholdResultsResources.PercentSymbol));
            rows.Add(SummaryLayout.Text(ThresholdResultsResources.PercentBuildingAreaFailingASEPassingSDA + ": " + summary[6] + ThresholdResultsResources.PercentSymbol));
            if (!warnNoRooms)
            {
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.PercentRoomAreas2Points + ": " + summary[1] + ThresholdResultsResources.PercentSymbol));
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.PercentRoomAreas3Points + ": " + summary[2] + ThresholdResultsResources.PercentSymbol));
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.PercentRoomAreasFailingASE + ": " + summary[4] + ThresholdResultsResources.PercentSymbol));
            }
            // Each prefix is joined with the outcome into a resource name, so every prefix needs a
            // resource for all four outcomes.
            foreach (string tip in new[] { "tipsFormSumm_Text_", "tipsFormGeom_Text_", "tipsFormGlaz_Text_", "tipsFormShad_Text_" })
            {
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.ResourceManager.GetString(tip + outcome, ThresholdResultsResources.Culture)));
            }

            // the alternative path counts the area passing sDA when ASE stays within its limit
            altPointsCheckBox.Enabled = !aseHigh && sdaHigh;
            // A failing ASE decides the text whatever the sDA result; only when ASE is low does
            // the sDA outcome choose between the other two texts.
            altPointsCheckBox.Text = aseHigh ? ThresholdResultsResources.altPointsPotential_Text_NoAse
                : sdaHigh ? ThresholdResultsResources.altPointsPotential_Text_OkPt : ThresholdResultsResources.altPointsPotential_Text_NoAny;
            rows.Add(altPointsCheckBox);
            if (warnNoRooms)
            {
                rows.Add(SummaryLayout.Text(ThresholdResultsResources.NoRoomsResultsWarning));
            }

            SummaryLayout.Fill(this, rows);
            base.OnLoad(e);
        }
    }
}
