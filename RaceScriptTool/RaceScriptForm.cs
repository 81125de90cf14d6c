/*
 * Shows one RaceScriptInfo in a property grid for in-place editing; the grid writes changes
 * straight to the object the caller passed in.
 */
using System.ComponentModel;
using System.Windows.Forms;

namespace RaceScriptTool
{
    public class RaceScriptForm : Form
    {
        private IContainer components;
        private PropertyGrid propertyGridRaceScript;

        RaceScriptInfo info;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.propertyGridRaceScript = new PropertyGrid();
            this.SuspendLayout();
            // 
            // propertyGridRaceScript
            // 
            this.propertyGridRaceScript.HelpVisible = false;
            this.propertyGridRaceScript.Location = new System.Drawing.Point(12, 12);
            this.propertyGridRaceScript.Name = "propertyGridRaceScript";
            this.propertyGridRaceScript.Size = new System.Drawing.Size(257, 354);
            this.propertyGridRaceScript.TabIndex = 0;
            // 
            // RaceScriptForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(281, 684);
            this.Controls.Add(this.propertyGridRaceScript);
            this.Name = "RaceScriptForm";
            this.Text = "Race Script Tool";
            this.ResumeLayout(false);

        }

        public RaceScriptForm(RaceScriptInfo info)
        {
            this.info = info;
            InitializeComponent();
            // Must follow InitializeComponent, which creates the grid.
            propertyGridRaceScript.SelectedObject = info;
        }
    }
}
