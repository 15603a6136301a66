using System;
namespace Marshal.XmlEditor
{
	partial class FormInspector
	{
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.IContainer components = null;
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing)
		{
			if (disposing && (components != null))
			{
				components.Dispose();
			}
			base.Dispose(disposing);
		}
		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FormInspector));
			this.labelAssemblyFile = new System.Windows.Forms.Label();
			this.comboBoxAssemblies = new System.Windows.Forms.ComboBox();
			this.buttonBrowse = new System.Windows.Forms.Button();
			this.webBrowser = new System.Windows.Forms.WebBrowser();
			this.buttonClose = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// labelAssemblyFile
			// 
			this.labelAssemblyFile.AutoSize = true;
			this.labelAssemblyFile.Location = new System.Drawing.Point(12, 9);
			this.labelAssemblyFile.Name = "labelAssemblyFile";
			this.labelAssemblyFile.Size = new System.Drawing.Size(67, 13);
			this.labelAssemblyFile.TabIndex = 0;
			this.labelAssemblyFile.Text = "Assembly file";
			// 
			// comboBoxAssemblies
			// 
			this.comboBoxAssemblies.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.comboBoxAssemblies.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
			this.comboBoxAssemblies.FormattingEnabled = true;
			this.comboBoxAssemblies.Location = new System.Drawing.Point(85, 6);
			this.comboBoxAssemblies.Name = "comboBoxAssemblies";
			this.comboBoxAssemblies.Size = new System.Drawing.Size(657, 21);
			this.comboBoxAssemblies.TabIndex = 1;
			this.comboBoxAssemblies.SelectedIndexChanged += new System.EventHandler(this.comboBoxAssemblies_SelectedIndexChanged);
			// 
			// buttonBrowse
			// 
			this.buttonBrowse.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonBrowse.Location = new System.Drawing.Point(748, 4);
			this.buttonBrowse.Name = "buttonBrowse";
			this.buttonBrowse.Size = new System.Drawing.Size(75, 23);
			this.buttonBrowse.TabIndex = 2;
			this.buttonBrowse.Text = "Browse ...";
			this.buttonBrowse.UseVisualStyleBackColor = true;
			this.buttonBrowse.Click += new System.EventHandler(this.buttonBrowse_Click);
			// 
			// webBrowser
			// 
			this.webBrowser.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right));
			this.webBrowser.Location = new System.Drawing.Point(15, 47);
			this.webBrowser.MinimumSize = new System.Drawing.Size(20, 20);
			this.webBrowser.Name = "webBrowser";
			this.webBrowser.Size = new System.Drawing.Size(808, 563);
			this.webBrowser.TabIndex = 3;
			// 
			// buttonClose
			// 
			this.buttonClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.buttonClose.Location = new System.Drawing.Point(748, 616);
			this.buttonClose.Name = "buttonClose";
			this.buttonClose.Size = new System.Drawing.Size(75, 23);
			this.buttonClose.TabIndex = 4;
			this.buttonClose.Text = "Ok";
			this.buttonClose.UseVisualStyleBackColor = true;
			this.buttonClose.Click += new System.EventHandler(this.buttonClose_Click);
			// 
			// FormInspector
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(835, 652);
			this.Controls.Add(this.buttonClose);
			this.Controls.Add(this.webBrowser);
			this.Controls.Add(this.buttonBrowse);
			this.Controls.Add(this.comboBoxAssemblies);
			this.Controls.Add(this.labelAssemblyFile);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "FormInspector";
			this.Text = "Plugin inspector";
			this.Load += new System.EventHandler(this.FormInspector_Load);
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
		private System.Windows.Forms.Label labelAssemblyFile;
		private System.Windows.Forms.ComboBox comboBoxAssemblies;
		private System.Windows.Forms.Button buttonBrowse;
		private System.Windows.Forms.WebBrowser webBrowser;
		private System.Windows.Forms.Button buttonClose;
	}
}
