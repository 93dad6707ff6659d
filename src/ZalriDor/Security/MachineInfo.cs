/*
 * Shows a topmost, fixed tool window with a read-only text box and a title label, both filled by
 * the caller through write-only properties. Its one button is both accept and cancel button and
 * returns DialogResult.Cancel, so Enter, Escape or a click all close it the same way.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace ZalriDor.Security {
	/// <summary>
	/// Summary description for MachineInfo.
	/// </summary>
	public class MachineInfo : System.Windows.Forms.Form {
		private System.Windows.Forms.Button okBtn;
		private System.Windows.Forms.Label appTitleLabel;
		private System.Windows.Forms.Label copyrightLabel;
		private System.Windows.Forms.Label b64MachineInfoLabel;
		private System.Windows.Forms.TextBox machineInfoTextBox;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public MachineInfo() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

 		public string MachineInfoText {
			set {
				// The box is read-only, so the user can select and copy this text but not edit it.
				machineInfoTextBox.Text = value;
			}
		}

		public string ApplicationTitle {
			set {
				// Overrides whatever title text the resources applied in InitializeComponent.
				appTitleLabel.Text = value;
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			// Owned components are released only on an explicit Dispose, not from the finalizer.
			if (disposing) {
				if (components != null) {
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(MachineInfo));
			this.okBtn = new System.Windows.Forms.Button();
			this.appTitleLabel = new System.Windows.Forms.Label();
			this.copyrightLabel = new System.Windows.Forms.Label();
			this.b64MachineInfoLabel = new System.Windows.Forms.Label();
			this.machineInfoTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// okBtn
			// 
			resources.ApplyResources(this.okBtn, "okBtn");
			this.okBtn.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.okBtn.ForeColor = System.Drawing.SystemColors.ControlText;
			this.okBtn.Name = "okBtn";
			// 
			// appTitleLabel
			// 
			resources.ApplyResources(this.appTitleLabel, "appTitleLabel");
			this.appTitleLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.appTitleLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.appTitleLabel.Name = "appTitleLabel";
			// 
			// copyrightLabel
			// 
			resources.ApplyResources(this.copyrightLabel, "copyrightLabel");
			this.copyrightLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.copyrightLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.copyrightLabel.Name = "copyrightLabel";
			// 
			// b64MachineInfoLabel
			// 
			resources.ApplyResources(this.b64MachineInfoLabel, "b64MachineInfoLabel");
			this.b64MachineInfoLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.b64MachineInfoLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.b64MachineInfoLabel.Name = "b64MachineInfoLabel";
			// 
			// machineInfoTextBox
			// 
			resources.ApplyResources(this.machineInfoTextBox, "machineInfoTextBox");
			this.machineInfoTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.machineInfoTextBox.ForeColor = System.Drawing.SystemColors.ControlText;
			this.machineInfoTextBox.Name = "machineInfoTextBox";
			this.machineInfoTextBox.ReadOnly = true;
			// 
			// MachineInfo
			// 
			this.AcceptButton = this.okBtn;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.okBtn;
			this.ControlBox = false;
			this.Controls.Add(this.machineInfoTextBox);
			this.Controls.Add(this.b64MachineInfoLabel);
			this.Controls.Add(this.copyrightLabel);
			this.Controls.Add(this.appTitleLabel);
			this.Controls.Add(this.okBtn);
			this.ForeColor = System.Drawing.Color.Black;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "MachineInfo";
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion
	}
}
