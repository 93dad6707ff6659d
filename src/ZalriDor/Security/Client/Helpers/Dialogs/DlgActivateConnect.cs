#region Imports
using System;
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
using ZalriDor.Security.Client;
using ZalriDor.Security.Client.Helpers;
#endregion

namespace ZalriDor.Security.Client.Helpers.Dialogs
{
	/// <summary>
	/// Dialog for activating the product at connection time
	/// </summary>
	public class DlgActivateConnect : Form
	{
		#region Private variables
		private int m_iProdID;				//the ID of the product
		private bool m_bManualRequest = false;	//true if the activation is made manually
		private System.Windows.Forms.Label lblProductName;
		private System.Windows.Forms.Label lblDaysLeft;
		private System.Windows.Forms.Button btnCancel;
		private System.Windows.Forms.Button btnManual;
		private System.Windows.Forms.TextBox txtErrorTrial;
		private System.Windows.Forms.Button btnSerialNumber;
		private System.Windows.Forms.LinkLabel llReinstallActivation;
		private System.Windows.Forms.LinkLabel llOfflineActivation;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion
		#region Constructor

		/// <summary>
		/// Initializes the connection activation dialog
		/// </summary>
		public DlgActivateConnect()
		{
			InitializeComponents();

			m_bManualRequest = false;
		}

		#endregion
		#region Public properties
		/// <summary>
		/// Sets the product ID for this product
		/// </summary>
		public int ProductID
		{
			// Write-only, and defaults to 0. Set it before showing the dialog, because the
			// machine-info click and the activation removal both use it.
			set { m_iProdID = value; }
		}
		/// <summary>
		/// Sets the application title
		/// </summary>
		public string AppTitle
		{
			// Sets both the window caption and the product name label.
			set
			{
				this.Text = value;
				lblProductName.Text = value;
			}
		}
		/// <summary>
		/// Sets the number of days left in the trial period
		/// </summary>
		public string DaysLeft
		{
			set { lblDaysLeft.Text = value; }
		}
		/// <summary>
		/// Sets whether this product has serial number support
		/// </summary>
		public bool HasSerialNumber
		{
			// Hiding this button removes the only way for the dialog to return Yes.
			set { btnSerialNumber.Visible = value; }
		}
		/// <summary>
		/// Sets the error at trial period
		/// </summary>
		public string ErrorMsg
		{
			set { txtErrorTrial.Text = value; }
		}
		/// <summary>
		/// Returns whether was a manual request (dialog buttons)
		/// </summary>
		public bool ManualRequest
		{
			// Stays false unless the offline activation link was clicked. The buttons never change
			// it.
			get { return m_bManualRequest; }
		}

		#endregion
		#region Disposing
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
		#endregion
		#region Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponents()
		{
			#region Variables declaration
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgActivateConnect));
			this.lblProductName = new System.Windows.Forms.Label();
			this.btnCancel = new System.Windows.Forms.Button();
			this.btnManual = new System.Windows.Forms.Button();
			this.lblDaysLeft = new System.Windows.Forms.Label();
			this.txtErrorTrial = new System.Windows.Forms.TextBox();
			this.btnSerialNumber = new System.Windows.Forms.Button();
			this.llReinstallActivation = new System.Windows.Forms.LinkLabel();
			this.llOfflineActivation = new System.Windows.Forms.LinkLabel();
			this.SuspendLayout();
			#endregion
			#region Name Initializations
			this.lblProductName.Name = "lblProductName";
			this.btnCancel.Name = "btnCancel";
			this.btnManual.Name = "btnManual";
			this.lblDaysLeft.Name = "lblDaysLeft";
			this.txtErrorTrial.Name = "txtErrorTrial";
			this.btnSerialNumber.Name = "btnSerialNumber";
			this.llReinstallActivation.Name = "llReinstallActivation";
			this.llOfflineActivation.Name = "llOfflineActivation";
			this.Name = "DlgActivateConnect";
			#endregion
			#region Resources Initializations
			resources.ApplyResources(this.lblProductName, "lblProductName");
			this.lblProductName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblProductName.ForeColor = System.Drawing.SystemColors.ControlText;
			this.lblProductName.Click += new System.EventHandler(this.lblProductName_Click);
			resources.ApplyResources(this.btnCancel, "btnCancel");
			// Each button closes the modal dialog with its own result: Cancel, Retry for
			// btnManual, and Yes for the serial number. The caller branches on these.
			this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.btnCancel.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this.btnManual, "btnManual");
			this.btnManual.DialogResult = System.Windows.Forms.DialogResult.Retry;
			this.btnManual.ForeColor = System.Drawing.SystemColors.ControlText;
			resources.ApplyResources(this.lblDaysLeft, "lblDaysLeft");
			this.lblDaysLeft.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblDaysLeft.ForeColor = System.Drawing.Color.Brown;
			resources.ApplyResources(this.txtErrorTrial, "txtErrorTrial");
			this.txtErrorTrial.BackColor = System.Drawing.SystemColors.Control;
			this.txtErrorTrial.BorderStyle = System.Windows.Forms.BorderStyle.None;
			this.txtErrorTrial.ForeColor = System.Drawing.Color.Brown;
			// A read-only, borderless box looks like a label but still lets the user select and
			// copy the error text.
			this.txtErrorTrial.ReadOnly = true;
			resources.ApplyResources(this.btnSerialNumber, "btnSerialNumber");
			this.btnSerialNumber.DialogResult = System.Windows.Forms.DialogResult.Yes;
			resources.ApplyResources(this.llReinstallActivation, "llReinstallActivation");
			this.llReinstallActivation.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.llReinstallActivation.LinkColor = System.Drawing.SystemColors.HotTrack;
			this.llReinstallActivation.TabStop = true;
			this.llReinstallActivation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llReinstallActivation_LinkClicked);
			resources.ApplyResources(this.llOfflineActivation, "llOfflineActivation");
			this.llOfflineActivation.LinkColor = System.Drawing.SystemColors.InfoText;
			this.llOfflineActivation.TabStop = true;
			this.llOfflineActivation.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.llOfflineActivation_LinkClicked);
			resources.ApplyResources(this, "$this");
			#endregion
			#region Add controls
			// Enter acts as Retry and Esc as Cancel. There is no caption close box, so the user
			// must pick a button or a link.
			this.AcceptButton = this.btnManual;
			this.BackColor = System.Drawing.SystemColors.Control;
			this.CancelButton = this.btnCancel;
			this.ControlBox = false;
			this.Controls.Add(this.llOfflineActivation);
			this.Controls.Add(this.llReinstallActivation);
			this.Controls.Add(this.btnSerialNumber);
			this.Controls.Add(this.txtErrorTrial);
			this.Controls.Add(this.lblDaysLeft);
			this.Controls.Add(this.btnManual);
			this.Controls.Add(this.btnCancel);
			this.Controls.Add(this.lblProductName);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			// Keeps the dialog above other windows.
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
			#endregion
		}
		#endregion
		#region Private methods
		/// <summary>
		/// Event handler called when user clicks on the product name label
		/// </summary>
		private void lblProductName_Click(object sender, System.EventArgs e)
		{
			// Passes the label text, which AppTitle sets, along with the product ID.
			MessageBoxHelper.ShowMachineIdDialog(m_iProdID, lblProductName.Text);
		}
		/// <summary>
		/// Event handler called when user clicks on remove activation label
		/// </summary>
		private void llReinstallActivation_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The activation file is removed only when the user answers Yes, and the dialog stays
			// open either way.
			if(DialogResult.Yes == MessageBox.Show(this, MessageBoxHelper.CheckResString("MessageRemoveActivation"),
												MessageBoxHelper.CheckResString("MessageQuestion"),MessageBoxButtons.YesNo))
				MessageBoxHelper.ResetLicense(m_iProdID);
		}

		/// <summary>
		/// Event handler called when user clicks on activate offline label
		/// </summary>
		private void llOfflineActivation_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// Closing without a DialogResult makes a modal form return Cancel, so the caller must
			// read ManualRequest to tell offline activation apart from a plain cancel.
			m_bManualRequest = true;
			Close();
		}
		#endregion
	}
}
