/*
 * A Windows Forms tool window. SetEntries fills the list, choosing an entry shows its Object in
 * the grid, and each grid edit passes that same object to the entry's OnChanged. The list holds
 * the LiveParamEntry items themselves, so each one's ToString gives the text shown.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms;

namespace Shared.LiveParamsEditor
{
    /// <summary>
    /// Lists the registered objects and curves by name and edits the chosen one in a property
    /// grid. The grid edits the registered instance itself; its callback runs after each change.
    /// </summary>
    public class LiveEditorForm : Form
    {
        private IContainer components;
        private ListBox listBoxEntries;
        private PropertyGrid propertyGridEntry;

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
            this.listBoxEntries = new ListBox();
            this.propertyGridEntry = new PropertyGrid();
            this.SuspendLayout();
            // 
            // listBoxEntries
            // 
            this.listBoxEntries.Location = new System.Drawing.Point(12, 12);
            this.listBoxEntries.Name = "listBoxEntries";
            this.listBoxEntries.Size = new System.Drawing.Size(257, 160);
            this.listBoxEntries.TabIndex = 0;
            this.listBoxEntries.SelectedIndexChanged += new System.EventHandler(this.OnEntrySelected);
            // 
            // propertyGridEntry
            // 
            this.propertyGridEntry.Location = new System.Drawing.Point(12, 184);
            this.propertyGridEntry.Name = "propertyGridEntry";
            this.propertyGridEntry.Size = new System.Drawing.Size(257, 488);
            this.propertyGridEntry.TabIndex = 1;
            this.propertyGridEntry.PropertyValueChanged += new PropertyValueChangedEventHandler(this.OnPropertyValueChanged);
            // 
            // LiveEditorForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(281, 684);
            this.Controls.Add(this.listBoxEntries);
            this.Controls.Add(this.propertyGridEntry);
            this.Name = "LiveEditorForm";
            this.Text = "Live Parameters Editor";
            this.ResumeLayout(false);
        }

        public LiveEditorForm()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows these entries, keeping the chosen one when it is still registered.
        /// </summary>
        public void SetEntries(List<LiveParamEntry> entries)
        {
            // Read before Clear, because clearing drops the selection.
            LiveParamEntry selected = listBoxEntries.SelectedItem as LiveParamEntry;
            listBoxEntries.Items.Clear();
            listBoxEntries.Items.AddRange(entries.ToArray());
            // Selecting the entry again raises SelectedIndexChanged, which puts its object back in
            // the grid. Otherwise the grid is emptied so it stops editing an object that is no
            // longer listed.
            if (entries.Contains(selected))
            {
                listBoxEntries.SelectedItem = selected;
            }
            else
            {
                propertyGridEntry.SelectedObject = null;
            }
        }

        private void OnEntrySelected(object sender, System.EventArgs e)
        {
            LiveParamEntry entry = listBoxEntries.SelectedItem as LiveParamEntry;
            // When nothing is selected, the grid is emptied.
            propertyGridEntry.SelectedObject = entry != null ? entry.Object : null;
        }

        private void OnPropertyValueChanged(object sender, PropertyValueChangedEventArgs e)
        {
            LiveParamEntry entry = listBoxEntries.SelectedItem as LiveParamEntry;
            // OnChanged is optional; entries without it are edited with no callback.
            if (entry != null && entry.OnChanged != null)
            {
                entry.OnChanged(entry.Object);
            }
        }
    }
}
