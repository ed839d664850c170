// The settings dialog of a new analysis (analysis type, quality,
// levels, location, sky conditions and cloud credits), built in code as a Windows Forms dialog.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CCManager;
using ThresholdResults;
using ElementId = Autodesk.Revit.DB.ElementId;

namespace LightThresholds.UI
{
    public class LeedAnalysisForm : Form
    {
        private static readonly ElementId allLevelsId = new ElementId(0L);

        private readonly ComboBox typeCombo = new ComboBox();
        private readonly ComboBox qualityCombo = new ComboBox();
        private readonly CheckBox specialSdaCheckBox = new CheckBox();
        private readonly CheckedListBox levelsList = new CheckedListBox();
        private readonly Label locationLabel = new Label();
        private readonly Label roomsLabel = new Label();
        private readonly Label skyLabel = new Label();
        private readonly Label creditLabel = new Label();

        private readonly List<DisplayLevel> levels = new List<DisplayLevel>();
        private readonly HashSet<DisplayLevel> selectedLevels = new HashSet<DisplayLevel>();
        private DisplayLevel allLevels;
        private List<AnalysisQuality> qualities = new List<AnalysisQuality>();
        private AnalysisType analysisType = AnalysisType.None;
        private AnalysisQuality quality;
        private LightAnalysis lightAnalysis;
        private bool freeForSmallModel;
        private bool isForStudy;
        private bool updating;
        private bool shown;

        public LeedAnalysisForm()
        {
            Text = "Lighting Analysis";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(520, 520);

            AddLabel("Location:", 12, 15);
            locationLabel.SetBounds(120, 15, 390, 20);
            Controls.Add(locationLabel);

            AddLabel("Analysis type:", 12, 45);
            typeCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            typeCombo.SetBounds(120, 42, 390, 24);
            Controls.Add(typeCombo);

            AddLabel("Quality:", 12, 77);
            qualityCombo.DropDownStyle = ComboBoxStyle.DropDownList;
            qualityCombo.SetBounds(120, 74, 390, 24);
            Controls.Add(qualityCombo);

            specialSdaCheckBox.Text = "Use the special sDA sky values";
            specialSdaCheckBox.SetBounds(120, 104, 390, 22);
            Controls.Add(specialSdaCheckBox);

            AddLabel("Levels:", 12, 135);
            levelsList.CheckOnClick = true;
            levelsList.SetBounds(120, 132, 390, 130);
            Controls.Add(levelsList);

            roomsLabel.Text = "No rooms are placed in the model: there will be no results per room.";
            roomsLabel.SetBounds(120, 266, 390, 34);
            roomsLabel.Visible = false;
            Controls.Add(roomsLabel);

            GroupBox skyGroup = new GroupBox();
            skyGroup.Text = "Sky conditions";
            skyGroup.SetBounds(12, 304, 498, 70);
            skyLabel.SetBounds(10, 20, 478, 44);
            skyGroup.Controls.Add(skyLabel);
            Controls.Add(skyGroup);

            GroupBox creditGroup = new GroupBox();
            creditGroup.Text = "Cloud credits";
            creditGroup.SetBounds(12, 380, 498, 90);
            creditLabel.SetBounds(10, 20, 478, 64);
            creditGroup.Controls.Add(creditLabel);
            Controls.Add(creditGroup);

            Button startButton = new Button();
            startButton.Text = "Start";
            startButton.DialogResult = DialogResult.OK;
            startButton.SetBounds(330, 482, 85, 26);
            Controls.Add(startButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(425, 482, 85, 26);
            Controls.Add(cancelButton);

            AcceptButton = startButton;
            CancelButton = cancelButton;

            // Analysis types offered are those a run can be stored and shown as
            foreach (string typeName in AnalysisUtil.GetAnalysisTypeStringsForDisplay())
            {
                typeCombo.Items.Add(typeName);
            }
            typeCombo.SelectedIndexChanged += OnTypeChanged;
            qualityCombo.SelectedIndexChanged += OnQualityChanged;
            levelsList.ItemCheck += OnLevelChecked;

            AnalysisType defaultType = LightAnalysis.AnalysisSettings != null ? LightAnalysis.AnalysisSettings.AnalysisType : AnalysisType.None;
            int typeIndex = AnalysisUtil.AnalysisTypeDisplayNameMap.ContainsKey(defaultType)
                ? typeCombo.Items.IndexOf(AnalysisUtil.AnalysisTypeDisplayNameMap[defaultType])
                : 0;
            if (typeCombo.Items.Count > 0)
            {
                typeCombo.SelectedIndex = Math.Max(typeIndex, 0);
            }
        }

        private void AddLabel(string text, int x, int y)
        {
            Label label = new Label();
            label.Text = text;
            label.SetBounds(x, y, 105, 20);
            Controls.Add(label);
        }

        /// <summary>
        /// True when the sDA environments use the special sky values
        /// </summary>
        public bool useSpecialSdaValues
        {
            get { return specialSdaCheckBox.Checked; }
        }

        public void SetRoomsDefined(bool roomsDefined)
        {
            roomsLabel.Visible = !roomsDefined;
        }

        public void SetLightAnalysis(LightAnalysis analysis)
        {
            lightAnalysis = analysis;
        }

        public void SetLocation(string placeName)
        {
            locationLabel.Text = placeName;
        }

        /// <summary>
        /// Fill the level list: the "All" entry (id 0) first, then the levels; all are selected.
        /// </summary>
        public void SetLevels(SortedList<string, DisplayLevel> sortedLevels)
        {
            updating = true;
            levels.Clear();
            selectedLevels.Clear();
            levelsList.Items.Clear();
            allLevels = sortedLevels.Values.FirstOrDefault(l => l.ID == allLevelsId);
            if (allLevels != null)
            {
                levelsList.Items.Add(allLevels, true);
            }
            foreach (DisplayLevel level in sortedLevels.Values)
            {
                if (level != allLevels)
                {
                    levels.Add(level);
                    selectedLevels.Add(level);
                    levelsList.Items.Add(level, true);
                }
            }
            updating = false;
        }

        public void SetClimateData(ClimateData.ClimateServerUtil climateData, InsightRaaS.Environment environment1, InsightRaaS.Environment environment2)
        {
            skyLabel.Text = DescribeSky(environment1) + "\n" + DescribeSky(environment2);
        }

        private static string DescribeSky(InsightRaaS.Environment environment)
        {
            InsightRaaS.SkyModel sky = environment.SkyModel;
            if (sky == null)
            {
                return environment.Time;
            }
            return string.Format("{0}: GHI {1:F0}, DNI {2:F0}, DHI {3:F0} W/m² ({4})", environment.Time, sky.GHI, sky.DNI, sky.DHI, sky.Type);
        }

        public void SetCreditData(int cost, int available, int totalAvailable, bool hasService, bool freeForSmallModel = false, bool isForStudy = false)
        {
            this.freeForSmallModel = freeForSmallModel;
            this.isForStudy = isForStudy;

            if (isForStudy)
            {
                creditLabel.Text = "The recorded results of this model are used: no cloud credits are charged.";
                return;
            }

            List<string> lines = new List<string>();
            lines.Add(string.Format("Estimated cost: {0} cloud credits", cost));
            if (available >= 0)
            {
                lines.Add(string.Format("Available: {0} of {1} cloud credits", available, totalAvailable));
            }
            else if (available == -2)
            {
                lines.Add("Available: education credits");
            }
            else if (available == -3)
            {
                lines.Add("Available: unlimited credits");
            }
            else
            {
                lines.Add("Available: no cloud credit service");
            }
            if (!hasService)
            {
                lines.Add("Your account does not include the cloud service for this quality.");
            }
            if (freeForSmallModel)
            {
                lines.Add("Small models are analysed free of charge.");
            }
            creditLabel.Text = string.Join("\n", lines);
        }

        public AnalysisType GetAnalysisType()
        {
            return analysisType;
        }

        public AnalysisQuality GetQuality()
        {
            return quality;
        }

        /// <summary>
        /// The levels to analyse (the "All" entry is not a level)
        /// </summary>
        public List<DisplayLevel> GetSelectedLevels()
        {
            return levels.Where(l => selectedLevels.Contains(l)).ToList();
        }

        /// <summary>
        /// Qualities a run of the analysis type can be priced and rendered with
        /// </summary>
        private static List<AnalysisQuality> GetQualitiesForType(AnalysisType type)
        {
            switch (type)
            {
                case AnalysisType.SolarAccess:
                    return new List<AnalysisQuality> { AnalysisQuality.SolarAccess };
                case AnalysisType.sDA:
                    return new List<AnalysisQuality> { AnalysisQuality.SDA, AnalysisQuality.SDA_HighRes };
                case AnalysisType.sDAinsight:
                    return new List<AnalysisQuality> { AnalysisQuality.SDA_Insight, AnalysisQuality.SDA_Insight_HighRes };
                default:
                    return new List<AnalysisQuality> { AnalysisQuality.Low, AnalysisQuality.High };
            }
        }

        private static string GetQualityDisplayName(AnalysisQuality analysisQuality)
        {
            string name = null;
            switch (analysisQuality)
            {
                case AnalysisQuality.Low: name = ThresholdResultsResources.AnalysisQualitylow; break;
                case AnalysisQuality.High: name = ThresholdResultsResources.AnalysisQualityhigh; break;
                case AnalysisQuality.SDA: name = ThresholdResultsResources.AnalysisQualitysDA; break;
                case AnalysisQuality.SDA_HighRes: name = ThresholdResultsResources.AnalysisQualitysDAhighres; break;
                case AnalysisQuality.SDA_Insight: name = ThresholdResultsResources.AnalysisQualitysDAinsight; break;
                case AnalysisQuality.SDA_Insight_HighRes: name = ThresholdResultsResources.AnalysisQualitysDAinsighthighres; break;
                case AnalysisQuality.SolarAccess: name = ThresholdResultsResources.AnalysisQualitySolarAccess; break;
            }
            return string.IsNullOrEmpty(name) ? analysisQuality.ToString() : name;
        }

        private void OnTypeChanged(object sender, EventArgs e)
        {
            analysisType = AnalysisUtil.GetAnalysisTypeForString((string)typeCombo.SelectedItem);
            specialSdaCheckBox.Enabled = analysisType == AnalysisType.sDA || analysisType == AnalysisType.sDAinsight;
            if (!specialSdaCheckBox.Enabled)
            {
                specialSdaCheckBox.Checked = false;
            }

            qualities = GetQualitiesForType(analysisType);
            AnalysisQuality defaultQuality = LightAnalysis.AnalysisSettings != null ? LightAnalysis.AnalysisSettings.AnalysisQuality : qualities[0];
            int qualityIndex = Math.Max(qualities.IndexOf(defaultQuality), 0);

            updating = true;
            qualityCombo.Items.Clear();
            foreach (AnalysisQuality q in qualities)
            {
                qualityCombo.Items.Add(GetQualityDisplayName(q));
            }
            updating = false;
            qualityCombo.SelectedIndex = qualityIndex;
        }

        private void OnQualityChanged(object sender, EventArgs e)
        {
            if (updating || qualityCombo.SelectedIndex < 0)
            {
                return;
            }
            quality = qualities[qualityCombo.SelectedIndex];
            UpdateCost();
        }

        private void OnLevelChecked(object sender, ItemCheckEventArgs e)
        {
            if (updating)
            {
                return;
            }
            bool isChecked = e.NewValue == CheckState.Checked;
            DisplayLevel level = (DisplayLevel)levelsList.Items[e.Index];

            updating = true;
            if (level == allLevels)
            {
                // "All" selects or clears every level
                for (int i = 0; i < levelsList.Items.Count; i++)
                {
                    if (i != e.Index)
                    {
                        levelsList.SetItemChecked(i, isChecked);
                    }
                }
                if (isChecked)
                {
                    selectedLevels.UnionWith(levels);
                }
                else
                {
                    selectedLevels.Clear();
                }
            }
            else
            {
                if (isChecked)
                {
                    selectedLevels.Add(level);
                }
                else
                {
                    selectedLevels.Remove(level);
                }
                if (allLevels != null)
                {
                    levelsList.SetItemChecked(levelsList.Items.IndexOf(allLevels), selectedLevels.Count == levels.Count);
                }
            }
            updating = false;
            UpdateCost();
        }

        protected override void OnShown(EventArgs e)
        {
            base.OnShown(e);
            shown = true;
        }

        /// <summary>
        /// Price the analysis again for the chosen quality and levels
        /// </summary>
        private void UpdateCost()
        {
            if (!shown || lightAnalysis == null || isForStudy)
            {
                return;
            }
            int cost;
            int available;
            int totalAvailable;
            bool hasService;
            if (lightAnalysis.GetCost(GetSelectedLevels(), quality, out cost, out available, out totalAvailable, out hasService))
            {
                SetCreditData(cost, available, totalAvailable, hasService, freeForSmallModel);
            }
        }
    }
}
