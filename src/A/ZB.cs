/*
 * Shows an error in a dialog with retry and cancel buttons. The caller sets Title, ErrorText and
 * ProductID before showing it, then reads DialogResult. Retry is the accept button and Cancel is
 * the cancel button, so Enter returns Retry and Escape returns Cancel.
 */
using ZalriDor;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace A
{
	/// <summary>
	/// Dialog showing an error text with retry and cancel buttons.
	/// </summary>
	public class ZB : Form
	{
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Button retryButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Label infoLabel;
		private System.Windows.Forms.TextBox errorTextBox;
		/// <summary>
		/// Zero unless ProductID is set. Only TitleLabel_Click reads it.
		/// </summary>
		private int productID;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components;

		public ZB()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		public string Title
		{
			set
			{
				// Caption and label get the same text. TitleLabel_Click passes the label text on
				// with productID.
				this.Text = value;
				this.titleLabel.Text = value;
			}
		}

		public string ErrorText
		{
			set
			{
				// The box is read-only, so the user can select the text but not edit it.
				this.errorTextBox.Text = value;
			}
		}

		public int ProductID
		{
			set
			{
				this.productID = value;
			}
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ZB));
			this.titleLabel = new System.Windows.Forms.Label();
			this.retryButton = new System.Windows.Forms.Button();
			this.cancelButton = new System.Windows.Forms.Button();
			this.infoLabel = new System.Windows.Forms.Label();
			this.errorTextBox = new System.Windows.Forms.TextBox();
			this.SuspendLayout();

			resources.ApplyResources(this.titleLabel, StringTable.Get(409));
			this.titleLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.titleLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.titleLabel.Name = StringTable.Get(409);
			this.titleLabel.Click += new System.EventHandler(this.TitleLabel_Click);

			resources.ApplyResources(this.retryButton, StringTable.Get(17388));
			this.retryButton.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.retryButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.retryButton.Name = StringTable.Get(17388);

			resources.ApplyResources(this.cancelButton, StringTable.Get(17098));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.cancelButton.Name = StringTable.Get(17098);

			resources.ApplyResources(this.infoLabel, StringTable.Get(362));
			this.infoLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.infoLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.infoLabel.Name = StringTable.Get(362);

			resources.ApplyResources(this.errorTextBox, StringTable.Get(17405));
			this.errorTextBox.BackColor = System.Drawing.SystemColors.Control;
			this.errorTextBox.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.errorTextBox.ForeColor = System.Drawing.Color.Brown;
			this.errorTextBox.Name = StringTable.Get(17405);
			this.errorTextBox.ReadOnly = true;

			this.AcceptButton = this.retryButton;
			resources.ApplyResources(this, StringTable.Get(284));
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.cancelButton;
			this.ControlBox = false;
			this.Controls.Add(this.errorTextBox);
			this.Controls.Add(this.infoLabel);
			this.Controls.Add(this.retryButton);
			this.Controls.Add(this.cancelButton);
			this.Controls.Add(this.titleLabel);
			this.ForeColor = System.Drawing.Color.Black;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = StringTable.Get(17541);
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        private void TitleLabel_Click(object sender, System.EventArgs e)
        {
			// The same call is made from the trial-ended dialog's title label.
			MessageBoxHelper.ShowMachineIdDialog(this.productID, this.titleLabel.Text);
        }
    }
}
