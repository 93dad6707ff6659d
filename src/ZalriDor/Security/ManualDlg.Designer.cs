using System;
using System.ComponentModel;
using System.Text;
using System.Windows.Forms;

namespace ZalriDor.Security {
	/// <summary>
	/// Summary description for ManualDlg.
	/// </summary>
	public class ManualDlg : System.Windows.Forms.Form {
		private System.Windows.Forms.Button cancelBtn;
		private System.Windows.Forms.Label instructionLabel;
		private System.Windows.Forms.Label step1Label;
		private System.Windows.Forms.TextBox step3OutTextBox;
		private System.Windows.Forms.Label step3OutLabel;
		private System.Windows.Forms.Label step2OutLabel;
		private System.Windows.Forms.TextBox step2OutTextBox;
		private System.Windows.Forms.Label step4InLabel;
		private System.Windows.Forms.GroupBox step2OutGrpBox;
		private System.Windows.Forms.GroupBox step3OutGrpBox;
		private System.Windows.Forms.GroupBox step4InGrpBox;
		private System.Windows.Forms.TextBox step4InTextBox;
		private System.Windows.Forms.Button step4ClipBtn;
		private System.Windows.Forms.Button step2ClipBtn;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public ManualDlg() {
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public string Code {
			set {
				step2OutTextBox.Text = GetBlockStr(value);
			}
		}

		public string ActivateCode {
			get {
				return step4InTextBox.Text;
			}
			set {
				step4InTextBox.Text = GetBlockStr(value);
			}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ManualDlg));
			this.cancelBtn = new System.Windows.Forms.Button();
			this.instructionLabel = new System.Windows.Forms.Label();
			this.step1Label = new System.Windows.Forms.Label();
			this.step3OutTextBox = new System.Windows.Forms.TextBox();
			this.step3OutLabel = new System.Windows.Forms.Label();
			this.step2OutLabel = new System.Windows.Forms.Label();
			this.step4InLabel = new System.Windows.Forms.Label();
			this.step2OutTextBox = new System.Windows.Forms.TextBox();
			this.step4InGrpBox = new System.Windows.Forms.GroupBox();
			this.step4ClipBtn = new System.Windows.Forms.Button();
			this.step4InTextBox = new System.Windows.Forms.TextBox();
			this.step2OutGrpBox = new System.Windows.Forms.GroupBox();
			this.step2ClipBtn = new System.Windows.Forms.Button();
			this.step3OutGrpBox = new System.Windows.Forms.GroupBox();
			this.step4InGrpBox.SuspendLayout();
			this.step2OutGrpBox.SuspendLayout();
			this.step3OutGrpBox.SuspendLayout();
			this.SuspendLayout();
			// 
			// cancelBtn
			// 
			resources.ApplyResources(this.cancelBtn, "cancelBtn");
			this.cancelBtn.Name = "cancelBtn";
			this.cancelBtn.Click += new System.EventHandler(this.cancelBtn_Click);
			// 
			// instructionLabel
			// 
			resources.ApplyResources(this.instructionLabel, "instructionLabel");
			this.instructionLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.instructionLabel.Name = "instructionLabel";
			// 
			// step1Label
			// 
			resources.ApplyResources(this.step1Label, "step1Label");
			this.step1Label.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.step1Label.Name = "step1Label";
			// 
			// step3OutTextBox
			// 
			resources.ApplyResources(this.step3OutTextBox, "step3OutTextBox");
			this.step3OutTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.step3OutTextBox.Name = "step3OutTextBox";
			this.step3OutTextBox.ReadOnly = true;
			// 
			// step3OutLabel
			// 
			resources.ApplyResources(this.step3OutLabel, "step3OutLabel");
			this.step3OutLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.step3OutLabel.Name = "step3OutLabel";
			// 
			// step2OutLabel
			// 
			resources.ApplyResources(this.step2OutLabel, "step2OutLabel");
			this.step2OutLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.step2OutLabel.Name = "step2OutLabel";
			// 
			// step4InLabel
			// 
			resources.ApplyResources(this.step4InLabel, "step4InLabel");
			this.step4InLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.step4InLabel.Name = "step4InLabel";
			// 
			// step2OutTextBox
			// 
			resources.ApplyResources(this.step2OutTextBox, "step2OutTextBox");
			this.step2OutTextBox.Name = "step2OutTextBox";
			this.step2OutTextBox.ReadOnly = true;
			// 
			// step4InGrpBox
			// 
			resources.ApplyResources(this.step4InGrpBox, "step4InGrpBox");
			this.step4InGrpBox.Controls.Add(this.step4ClipBtn);
			this.step4InGrpBox.Controls.Add(this.step4InTextBox);
			this.step4InGrpBox.Controls.Add(this.step4InLabel);
			this.step4InGrpBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.step4InGrpBox.Name = "step4InGrpBox";
			this.step4InGrpBox.TabStop = false;
			// 
			// step4ClipBtn
			// 
			resources.ApplyResources(this.step4ClipBtn, "step4ClipBtn");
			this.step4ClipBtn.Name = "step4ClipBtn";
			this.step4ClipBtn.UseVisualStyleBackColor = true;
			this.step4ClipBtn.Click += new System.EventHandler(this.step4ClipBtn_Click);
			// 
			// step4InTextBox
			// 
			resources.ApplyResources(this.step4InTextBox, "step4InTextBox");
			this.step4InTextBox.Name = "step4InTextBox";
			// 
			// step2OutGrpBox
			// 
			resources.ApplyResources(this.step2OutGrpBox, "step2OutGrpBox");
			this.step2OutGrpBox.Controls.Add(this.step2ClipBtn);
			this.step2OutGrpBox.Controls.Add(this.step2OutTextBox);
			this.step2OutGrpBox.Controls.Add(this.step2OutLabel);
			this.step2OutGrpBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.step2OutGrpBox.Name = "step2OutGrpBox";
			this.step2OutGrpBox.TabStop = false;
			// 
			// step2ClipBtn
			// 
			resources.ApplyResources(this.step2ClipBtn, "step2ClipBtn");
			this.step2ClipBtn.Name = "step2ClipBtn";
			this.step2ClipBtn.UseVisualStyleBackColor = true;
			this.step2ClipBtn.Click += new System.EventHandler(this.step2ClipBtn_Click);
			// 
			// step3OutGrpBox
			// 
			resources.ApplyResources(this.step3OutGrpBox, "step3OutGrpBox");
			this.step3OutGrpBox.Controls.Add(this.step3OutLabel);
			this.step3OutGrpBox.Controls.Add(this.step1Label);
			this.step3OutGrpBox.Controls.Add(this.step3OutTextBox);
			this.step3OutGrpBox.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.step3OutGrpBox.Name = "step3OutGrpBox";
			this.step3OutGrpBox.TabStop = false;
			// 
			// ManualDlg
			// 
			this.AcceptButton = this.cancelBtn;
			resources.ApplyResources(this, "$this");
			this.ControlBox = false;
			this.Controls.Add(this.step3OutGrpBox);
			this.Controls.Add(this.step2OutGrpBox);
			this.Controls.Add(this.step4InGrpBox);
			this.Controls.Add(this.instructionLabel);
			this.Controls.Add(this.cancelBtn);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "ManualDlg";
			this.step4InGrpBox.ResumeLayout(false);
			this.step4InGrpBox.PerformLayout();
			this.step2OutGrpBox.ResumeLayout(false);
			this.step2OutGrpBox.PerformLayout();
			this.step3OutGrpBox.ResumeLayout(false);
			this.step3OutGrpBox.PerformLayout();
			this.ResumeLayout(false);
		}
		#endregion

		private string GetBlockStr(string inStr) {
			// eliminate embedded cr/lf chars
			inStr = StripWhiteSpace(inStr);

			StringBuilder sb = new StringBuilder();
			int tickCounter = 0;
			foreach (char s in inStr) {
				if (++tickCounter > 40){
					sb.Append(Environment.NewLine);
					tickCounter = 0;
				}
				sb.Append(s);
			}
			return sb.ToString();
		}

		private string StripWhiteSpace(string inStr) {
			// eliminate embedded cr/lf chars
			StringBuilder sb = new StringBuilder();
			foreach (char s in inStr) {
				if (!Char.IsWhiteSpace(s)) {
					sb.Append(s);
				}
			}

			return sb.ToString();
		}

		private void cancelBtn_Click(object sender, System.EventArgs e) {
			if (step4InTextBox.Text.Length == 0) {
				if (DialogResult.No == MessageBox.Show(MessageBoxHelper.CheckResString("BACKOUTQUESTION"), MessageBoxHelper.CheckResString("BACKOUTTITLE"), MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button1)) {
					this.Close();
				}
			}
			else {
				if (DialogResult.Yes == MessageBox.Show(MessageBoxHelper.CheckResString("BACKOUTQUESTION2"), MessageBoxHelper.CheckResString("BACKOUTTITLE2"), MessageBoxButtons.YesNo, MessageBoxIcon.Information, MessageBoxDefaultButton.Button2)) {
					this.Close();
				}
			}
		}
		private void step2ClipBtn_Click(object sender, System.EventArgs e) {
			// copies the contents of the Step2 textbox to the clipboard...
			Clipboard.Clear();
			Clipboard.SetText(step2OutTextBox.Text);
		}
		private void step4ClipBtn_Click(object sender, System.EventArgs e) {
			ActivateCode = Clipboard.GetText();
		}

	}
}
