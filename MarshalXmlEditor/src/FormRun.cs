/*
 * Shows a progress window while a Traverse edits the files under one directory. The caller must
 * set configuration and directoryFullName before the form is shown, because the run starts in the
 * Shown handler and reads them there. Close stays disabled from Load until the run ends or fails.
 */
using Marshal.XmlEditor.Engine;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace Marshal.XmlEditor {
  public partial class FormRun : Form {

    public Configuration configuration;
    public string directoryFullName;

    private IContainer components;
    private Button buttonClose;
    private Label labelState;
    private Label labelFSI;
    private Label labelFolders;
    private Label labelFiles;


    public FormRun() {
      InitializeComponent();
    }

    private void buttonClose_Click(object sender, EventArgs e) {

      this.DialogResult = DialogResult.OK;

    }

    private void FormRun_Load(object sender, EventArgs e) {
      buttonClose.Enabled = false;
    }

    private void FormRun_Shown(object sender, EventArgs e) {
      try {
        // The run blocks the UI thread. An exception ends it and is reported in a message box, not
        // passed on to the caller.
        new Traverse(configuration).Run(new System.IO.DirectoryInfo(directoryFullName), UpdateStatus);
      }
      catch (Exception ex) {
        MessageBox.Show(ex.Message, "Error running batch editor", MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
      buttonClose.Enabled = true;
    }

    protected override void Dispose(bool disposing) {
      if (disposing && components != null) {
        components.Dispose();
      }
      base.Dispose(disposing);
    }

    private void InitializeComponent() {
      ComponentResourceManager resources = new ComponentResourceManager(typeof(FormRun));
      this.buttonClose = new Button();
      this.labelState = new Label();
      this.labelFSI = new Label();
      this.labelFolders = new Label();
      this.labelFiles = new Label();
      this.SuspendLayout();
      // 
      // buttonClose
      // 
      this.buttonClose.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
      this.buttonClose.Location = new Point(494, 38);
      this.buttonClose.Name = "buttonClose";
      this.buttonClose.Size = new Size(75, 23);
      this.buttonClose.TabIndex = 0;
      this.buttonClose.Text = "Close";
      this.buttonClose.UseVisualStyleBackColor = true;
      this.buttonClose.Click += new EventHandler(this.buttonClose_Click);
      // 
      // labelState
      // 
      this.labelState.AutoSize = true;
      this.labelState.Location = new Point(13, 13);
      this.labelState.Name = "labelState";
      this.labelState.Size = new Size(30, 13);
      this.labelState.TabIndex = 1;
      this.labelState.Text = "state";
      // 
      // labelFSI
      // 
      this.labelFSI.AutoSize = true;
      this.labelFSI.Location = new Point(96, 13);
      this.labelFSI.Name = "labelFSI";
      this.labelFSI.Size = new Size(47, 13);
      this.labelFSI.TabIndex = 2;
      this.labelFSI.Text = "fs object";
      // 
      // labelFolders
      // 
      this.labelFolders.AutoSize = true;
      this.labelFolders.Location = new Point(13, 43);
      this.labelFolders.Name = "labelFolders";
      this.labelFolders.Size = new Size(91, 13);
      this.labelFolders.TabIndex = 3;
      this.labelFolders.Text = "0 folders scanned";
      // 
      // labelFiles
      // 
      this.labelFiles.AutoSize = true;
      this.labelFiles.Location = new Point(162, 43);
      this.labelFiles.Name = "labelFiles";
      this.labelFiles.Size = new Size(86, 13);
      this.labelFiles.TabIndex = 4;
      this.labelFiles.Text = "0 files processed";
      // 
      // FormRun
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(581, 71);
      this.Controls.Add(this.labelFiles);
      this.Controls.Add(this.labelFolders);
      this.Controls.Add(this.labelFSI);
      this.Controls.Add(this.labelState);
      this.Controls.Add(this.buttonClose);
      this.Icon = (Icon)resources.GetObject("$this.Icon");
      this.Name = "FormRun";
      this.Text = "Running batch editor";
      this.Load += new EventHandler(this.FormRun_Load);
      this.Shown += new EventHandler(this.FormRun_Shown);
      this.ResumeLayout(false);
      this.PerformLayout();
    }

    private void UpdateStatus(Traverse.Cursor cursor) {
      labelState.Text = cursor.State.ToString();
      labelFSI.Text = cursor.Current.FullName;
      labelFolders.Text = string.Format("{0} folders scanned", cursor.Folders);
      labelFiles.Text = string.Format("{0} files processed", cursor.Files);
      // DoEvents lets the window repaint between callbacks while the blocking run is still going.
      Application.DoEvents();
    }
  }
}
