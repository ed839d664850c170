// The best-practices notes shown before an analysis, built in code
// as a Windows Forms dialog. OK continues, Cancel stops; the check box says whether to show it again.
using System.Drawing;
using System.Windows.Forms;

namespace LightThresholds.UI
{
    public class BestPracticesForm : Form
    {
        private readonly CheckBox showNextTimeCheckBox = new CheckBox();

        public BestPracticesForm()
        {
            Text = "Lighting Analysis - Best Practices";
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            ClientSize = new Size(500, 200);

            Label notes = new Label();
            notes.Text =
                "Before you start a lighting analysis:\n\n" +
                "- Save the model: the analysis runs are stored in it.\n" +
                "- Model floors on every level to analyse and make sure they are visible in the analysis 3D view; " +
                "the sensor grids are laid over the floors.\n" +
                "- Place rooms in the phase of the analysis view to get results per room.\n" +
                "- Set the project location and its weather station: the sky conditions come from it.";
            notes.SetBounds(12, 12, 476, 120);
            Controls.Add(notes);

            showNextTimeCheckBox.Text = "Show this next time";
            showNextTimeCheckBox.Checked = true;
            showNextTimeCheckBox.SetBounds(12, 140, 250, 22);
            Controls.Add(showNextTimeCheckBox);

            Button okButton = new Button();
            okButton.Text = "OK";
            okButton.DialogResult = DialogResult.OK;
            okButton.SetBounds(308, 164, 85, 26);
            Controls.Add(okButton);

            Button cancelButton = new Button();
            cancelButton.Text = "Cancel";
            cancelButton.DialogResult = DialogResult.Cancel;
            cancelButton.SetBounds(403, 164, 85, 26);
            Controls.Add(cancelButton);

            AcceptButton = okButton;
            CancelButton = cancelButton;
        }

        /// <summary>
        /// True when the form is to be shown before the next analysis
        /// </summary>
        public bool GetShowNextTime()
        {
            return showNextTimeCheckBox.Checked;
        }
    }
}
