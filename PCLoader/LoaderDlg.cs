/*
 * A fixed-size Windows Forms dialog whose controls are all built in code. After the dialog closes,
 * the caller reads GraphicsConfig, UserName and LogTTYToFile, and each of these reads its value
 * straight from its control.
 */
using System.Windows.Forms;
using MiniRaceSetupInfo;

namespace PCLoader
{
    /// <summary>
    /// The start-up dialog: picks a graphics preset, the user name and whether the log goes to a file.
    /// </summary>
    public class LoaderDlg : Form
    {
        private static readonly string[] presetNames =
            { "Very Low", "Low", "Medium", "High", "Very High", "Xbox (fullscreen)" };
        /// <summary>
        /// Must stay parallel to presetNames, index for index, because GraphicsConfig looks up this
        /// array by the combo box's SelectedIndex.
        /// </summary>
        private static readonly GraphicsSetUp[] presets =
        {
            GraphicsSetUp.VeryLowQualitySetUp, GraphicsSetUp.LowQualitySetUp, GraphicsSetUp.MediumQualitySetUp,
            GraphicsSetUp.HighQualitySetUp, GraphicsSetUp.VeryHighQualitySetUp, GraphicsSetUp.XboxQualitySetUp
        };

        private ComboBox comboBoxGraphics;
        private TextBox textBoxUserName;
        private CheckBox checkBoxLogToFile;
        private Button buttonOK;
        private Button buttonCancel;

        /// <summary>
        /// The combo box starts at index 4 and is a DropDownList that accepts no typed text, so its
        /// index points into presets.
        /// </summary>
        public GraphicsSetUp GraphicsConfig { get { return presets[comboBoxGraphics.SelectedIndex]; } }
        public string UserName { get { return textBoxUserName.Text; } }
        public bool LogTTYToFile { get { return checkBoxLogToFile.Checked; } }

        public LoaderDlg()
        {
            InitializeComponent();
        }

        private void InitializeComponent()
        {
            Label labelGraphics = new Label();
            Label labelUserName = new Label();
            this.comboBoxGraphics = new ComboBox();
            this.textBoxUserName = new TextBox();
            this.checkBoxLogToFile = new CheckBox();
            this.buttonOK = new Button();
            this.buttonCancel = new Button();
            this.SuspendLayout();

            labelGraphics.Text = "Graphics:";
            labelGraphics.Location = new System.Drawing.Point(12, 15);
            labelGraphics.Size = new System.Drawing.Size(80, 20);
            this.comboBoxGraphics.DropDownStyle = ComboBoxStyle.DropDownList;
            this.comboBoxGraphics.Items.AddRange(presetNames);
            this.comboBoxGraphics.SelectedIndex = 4;
            this.comboBoxGraphics.Location = new System.Drawing.Point(100, 12);
            this.comboBoxGraphics.Size = new System.Drawing.Size(170, 21);

            labelUserName.Text = "User name:";
            labelUserName.Location = new System.Drawing.Point(12, 45);
            labelUserName.Size = new System.Drawing.Size(80, 20);
            this.textBoxUserName.Text = "User";
            this.textBoxUserName.Location = new System.Drawing.Point(100, 42);
            this.textBoxUserName.Size = new System.Drawing.Size(170, 20);

            this.checkBoxLogToFile.Text = "Log to file";
            this.checkBoxLogToFile.Location = new System.Drawing.Point(100, 72);
            this.checkBoxLogToFile.Size = new System.Drawing.Size(170, 20);

            this.buttonOK.Text = "OK";
            this.buttonOK.DialogResult = DialogResult.OK;
            this.buttonOK.Location = new System.Drawing.Point(114, 104);
            this.buttonCancel.Text = "Cancel";
            this.buttonCancel.DialogResult = DialogResult.Cancel;
            this.buttonCancel.Location = new System.Drawing.Point(195, 104);

            this.AcceptButton = this.buttonOK;
            this.CancelButton = this.buttonCancel;
            this.ClientSize = new System.Drawing.Size(284, 140);
            this.Controls.AddRange(new Control[] { labelGraphics, this.comboBoxGraphics, labelUserName,
                this.textBoxUserName, this.checkBoxLogToFile, this.buttonOK, this.buttonCancel });
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Name = "LoaderDlg";
            this.Text = "MiniRace";
            this.ResumeLayout(false);
        }
    }
}
