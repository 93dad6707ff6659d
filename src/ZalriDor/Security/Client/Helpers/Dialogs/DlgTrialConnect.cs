/*
 * Top-most tool window that shows an application title and an error message and offers Retry and
 * Cancel. The buttons carry those DialogResult values, so the caller reads the user's choice from
 * the dialog result. Clicking the title label opens the machine id dialog for the product id set
 * through ProductID.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;

namespace ZalriDor.Security.Client.Helpers.Dialogs
{
	/// <summary>
	/// Summary description for DlgTrialConnect.
	/// </summary>
	public class DlgTrialConnect : System.Windows.Forms.Form
	{
		private System.Windows.Forms.Label m_lblAppTitle;
		private System.Windows.Forms.Button m_btnRetry;
		private System.Windows.Forms.Button m_btnCancel;
		private System.Windows.Forms.Label m_lblOneTime;
		private System.Windows.Forms.TextBox m_txtErrMsg;
		/// <summary>
		/// Stays 0 unless ProductID is set before the title label is clicked.
		/// </summary>
		private int m_nProdID					= 0;
		private System.ComponentModel.Container components = null;

		public DlgTrialConnect()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		//==============================================
		public string AppTitle
		{
			set	
			{
				this.Text = value; 
				this.m_lblAppTitle.Text = value;
			}
		}

		public string ErrorMsg
		{
			set	
			{
				// The message appears in a read-only, borderless text box, so the user can still
				// select its text.
				this.m_txtErrMsg.Text = value;
			}
		}

		public int ProductID
		{
			set	
			{
				this.m_nProdID = value;
			}
		}
		//==============================================

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgTrialConnect));
			this.m_lblAppTitle = new System.Windows.Forms.Label();
			this.m_btnRetry = new System.Windows.Forms.Button();
			this.m_btnCancel = new System.Windows.Forms.Button();
			this.m_lblOneTime = new System.Windows.Forms.Label();
			this.m_txtErrMsg = new System.Windows.Forms.TextBox();
			this.SuspendLayout();
			// 
			// m_lblAppTitle
			// 
			resources.ApplyResources(this.m_lblAppTitle, "m_lblAppTitle");
			this.m_lblAppTitle.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lblAppTitle.ForeColor = System.Drawing.SystemColors.ControlText;
			this.m_lblAppTitle.Name = "m_lblAppTitle";
			this.m_lblAppTitle.Click += new System.EventHandler(this.OnAppTitleClick);
			// 
			// m_btnRetry
			// 
			resources.ApplyResources(this.m_btnRetry, "m_btnRetry");
			this.m_btnRetry.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.m_btnRetry.ForeColor = System.Drawing.SystemColors.ControlText;
			this.m_btnRetry.Name = "m_btnRetry";
			// 
			// m_btnCancel
			// 
			resources.ApplyResources(this.m_btnCancel, "m_btnCancel");
			this.m_btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.m_btnCancel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.m_btnCancel.Name = "m_btnCancel";
			// 
			// m_lblOneTime
			// 
			resources.ApplyResources(this.m_lblOneTime, "m_lblOneTime");
			this.m_lblOneTime.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lblOneTime.ForeColor = System.Drawing.SystemColors.ControlText;
			this.m_lblOneTime.Name = "m_lblOneTime";
			// 
			// m_txtErrMsg
			// 
			resources.ApplyResources(this.m_txtErrMsg, "m_txtErrMsg");
			this.m_txtErrMsg.BackColor = System.Drawing.SystemColors.Control;
			this.m_txtErrMsg.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.m_txtErrMsg.ForeColor = System.Drawing.Color.Brown;
			this.m_txtErrMsg.Name = "m_txtErrMsg";
			this.m_txtErrMsg.ReadOnly = true;
			// 
			// DlgTrialConnect
			// 
			this.AcceptButton = this.m_btnRetry;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.m_btnCancel;
			this.ControlBox = false;
			this.Controls.Add(this.m_txtErrMsg);
			this.Controls.Add(this.m_lblOneTime);
			this.Controls.Add(this.m_btnRetry);
			this.Controls.Add(this.m_btnCancel);
			this.Controls.Add(this.m_lblAppTitle);
			this.ForeColor = System.Drawing.Color.Black;
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DlgTrialConnect";
			this.ShowInTaskbar = false;
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		#region Event Handlers
		//=====================================
		private void OnAppTitleClick(object sender, System.EventArgs e)
		{
			// Passes the title as it appears on the label, which AppTitle sets.
			MessageBoxHelper.ShowMachineIdDialog(m_nProdID, m_lblAppTitle.Text);
		}
		//=====================================
		#endregion
	}
}
