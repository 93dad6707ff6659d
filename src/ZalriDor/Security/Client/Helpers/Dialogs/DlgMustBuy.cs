/*
 * Form that asks the user for a license key for one product. The caller sets ProductID, AppTitle,
 * BuyNowURL and, if wanted, DlgIcon and NoDemo, then reads KeyValue. OnValidating trims the typed
 * key and allows only letters, digits and hyphens. The buy button opens the purchase URL only when
 * wininet reports a connection. The title label opens the machine id dialog, and the link asks
 * before resetting the license. The title label and the link both use the stored product id.
 */
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Runtime.InteropServices;

namespace ZalriDor.Security.Client.Helpers.Dialogs
{
	/// <summary>
	/// Summary description for DlgMustBuy.
	/// </summary>
	public class DlgMustBuy : System.Windows.Forms.Form
	{
		#region Networking Code
		/// <summary>
		/// Returns true when Windows reports an internet connection. IsInternetConnected receives
		/// the flags that describe the connection kind but ignores them.
		/// </summary>
		[DllImport("wininet.dll")]
		private extern static bool InternetGetConnectedState(out int Description, int ReservedValue);

		private bool IsInternetConnected()
		{
			int Desc;
			return InternetGetConnectedState(out Desc, 0);
		}
		#endregion
		//================================================================
		#region Events
		private void m_btnBuy_Click(object sender, System.EventArgs e)
		{
			// Without a connection the purchase URL is not opened at all. The user gets a warning
			// instead, with texts looked up by key through MessageBoxHelper.CheckResString.
			if (true == IsInternetConnected())
				MessageBoxHelper.ShowUrl(this, m_strBuyNowURL);
			else
			{
				MessageBox.Show(this, MessageBoxHelper.CheckResString("STR_MSG_BUYNOW_NONET") ,
					MessageBoxHelper.CheckResString("STR_MSG_BUYNOW_CAPTION"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
			}
		}

		private void m_lblAppName_Click(object sender, System.EventArgs e)
		{
			// Passes the product id from ProductID, or 0 if it was never set, and the title shown
			// on the label, which AppTitle sets.
			MessageBoxHelper.ShowMachineIdDialog(m_nProdID, m_lblAppName.Text);
		}

		/// <summary>
		/// Wired to the LinkClicked event of m_linkMachine.
		/// </summary>
		private void m_linkResetActivation_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			string strWarning = MessageBoxHelper.CheckResString("STR_RESET_KEY");
			DialogResult dResult = MessageBox.Show(this, strWarning ,
				MessageBoxHelper.CheckResString("STR_RESET_KEY_CAPTION") , MessageBoxButtons.YesNo);
			// Only an explicit Yes resets the license for the stored product id. No leaves
			// everything unchanged.
			if (DialogResult.Yes == dResult)
				MessageBoxHelper.ResetLicense(m_nProdID);
		}
		#endregion
		//================================================================

		#region Designer Generated Code
		private string		m_strBuyNowURL;
		/// <summary>
		/// Stays 0 unless ProductID is set before the user clicks the title label or the reset
		/// link.
		/// </summary>
		private int			m_nProdID						= 0;
		private System.Windows.Forms.Label m_lblContactStore;
		private System.Windows.Forms.Button m_btnBuy;
		private System.Windows.Forms.TextBox m_txtKey;
		private System.Windows.Forms.Button m_btnOK;
		private System.Windows.Forms.Label m_lblWarnings;
		private System.Windows.Forms.Label m_lblDevice;
		private System.Windows.Forms.Label m_lblAppName;
		private System.Windows.Forms.LinkLabel m_linkMachine;
		private System.Windows.Forms.Label m_lblMachineInfo;
		private System.Windows.Forms.PictureBox m_picBee;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public DlgMustBuy()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}
		public int ProductID
		{
			set	{ this.m_nProdID = value;	}
		}

		public System.Drawing.Icon DlgIcon
		{
			set	
			{	
				// A null icon is ignored, so the default image from InitializeComponent stays in
				// the picture box.
				if (value != null)
					m_picBee.Image = value.ToBitmap();	
			}
		}
		
		public bool NoDemo
		{
			set	
			{	
				// Only true replaces the warning text. False keeps the text the designer resources
				// applied.
				if (value == true)
					this.m_lblWarnings.Text= MessageBoxHelper.CheckResString("STR_TRIAL_EXPIRED");
			}
		}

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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgMustBuy));
			this.m_lblContactStore = new System.Windows.Forms.Label();
			this.m_btnBuy = new System.Windows.Forms.Button();
			this.m_txtKey = new System.Windows.Forms.TextBox();
			this.m_btnOK = new System.Windows.Forms.Button();
			this.m_lblDevice = new System.Windows.Forms.Label();
			this.m_lblAppName = new System.Windows.Forms.Label();
			this.m_lblWarnings = new System.Windows.Forms.Label();
			this.m_linkMachine = new System.Windows.Forms.LinkLabel();
			this.m_lblMachineInfo = new System.Windows.Forms.Label();
			this.m_picBee = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.m_picBee)).BeginInit();
			this.SuspendLayout();
			// 
			// m_lblContactStore
			// 
			resources.ApplyResources(this.m_lblContactStore, "m_lblContactStore");
			this.m_lblContactStore.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lblContactStore.ForeColor = System.Drawing.SystemColors.ControlText;
			this.m_lblContactStore.Name = "m_lblContactStore";
			// 
			// m_btnBuy
			// 
			resources.ApplyResources(this.m_btnBuy, "m_btnBuy");
			this.m_btnBuy.ForeColor = System.Drawing.SystemColors.ControlText;
			this.m_btnBuy.Name = "m_btnBuy";
			this.m_btnBuy.Click += new System.EventHandler(this.m_btnBuy_Click);
			// 
			// m_txtKey
			// 
			resources.ApplyResources(this.m_txtKey, "m_txtKey");
			this.m_txtKey.Name = "m_txtKey";
			this.m_txtKey.Validating += new System.ComponentModel.CancelEventHandler(this.OnValidating);
			// 
			// m_btnOK
			// 
			resources.ApplyResources(this.m_btnOK, "m_btnOK");
			this.m_btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.m_btnOK.ForeColor = System.Drawing.SystemColors.ControlText;
			this.m_btnOK.Name = "m_btnOK";
			// 
			// m_lblDevice
			// 
			resources.ApplyResources(this.m_lblDevice, "m_lblDevice");
			this.m_lblDevice.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lblDevice.ForeColor = System.Drawing.SystemColors.ControlText;
			this.m_lblDevice.Name = "m_lblDevice";
			// 
			// m_lblAppName
			// 
			resources.ApplyResources(this.m_lblAppName, "m_lblAppName");
			this.m_lblAppName.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lblAppName.ForeColor = System.Drawing.SystemColors.ControlText;
			this.m_lblAppName.Name = "m_lblAppName";
			this.m_lblAppName.Click += new System.EventHandler(this.m_lblAppName_Click);
			// 
			// m_lblWarnings
			// 
			resources.ApplyResources(this.m_lblWarnings, "m_lblWarnings");
			this.m_lblWarnings.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lblWarnings.ForeColor = System.Drawing.Color.Brown;
			this.m_lblWarnings.Name = "m_lblWarnings";
			// 
			// m_linkMachine
			// 
			resources.ApplyResources(this.m_linkMachine, "m_linkMachine");
			this.m_linkMachine.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.m_linkMachine.LinkColor = System.Drawing.SystemColors.HotTrack;
			this.m_linkMachine.Name = "m_linkMachine";
			this.m_linkMachine.TabStop = true;
			this.m_linkMachine.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.m_linkResetActivation_LinkClicked);
			// 
			// m_lblMachineInfo
			// 
			resources.ApplyResources(this.m_lblMachineInfo, "m_lblMachineInfo");
			this.m_lblMachineInfo.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.m_lblMachineInfo.ForeColor = System.Drawing.SystemColors.ControlText;
			this.m_lblMachineInfo.Name = "m_lblMachineInfo";
			// 
			// m_picBee
			// 
			resources.ApplyResources(this.m_picBee, "m_picBee");
			this.m_picBee.Image = global::A.AppResources.BeeLogo48_48;
			this.m_picBee.Name = "m_picBee";
			this.m_picBee.TabStop = false;
			// 
			// DlgMustBuy
			// 
			this.AcceptButton = this.m_btnOK;
			resources.ApplyResources(this, "$this");
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ControlBox = false;
			this.Controls.Add(this.m_picBee);
			this.Controls.Add(this.m_lblMachineInfo);
			this.Controls.Add(this.m_linkMachine);
			this.Controls.Add(this.m_lblContactStore);
			this.Controls.Add(this.m_btnBuy);
			this.Controls.Add(this.m_txtKey);
			this.Controls.Add(this.m_btnOK);
			this.Controls.Add(this.m_lblDevice);
			this.Controls.Add(this.m_lblAppName);
			this.Controls.Add(this.m_lblWarnings);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "DlgMustBuy";
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.m_picBee)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();

		}
		#endregion

		public string KeyValue
		{
			// Returns the box text as it stands. Trimming and the character check happen only in
			// OnValidating.
			get{ return m_txtKey.Text; }
		}

		public string BuyNowURL
		{
			set	{m_strBuyNowURL = value; }
		}
		
		public string AppTitle
		{
			set	
			{	
				this.Text = value; 
				this.m_lblAppName.Text = value;
			}
		}
		#endregion

		private void OnValidating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// The trimmed text is written back into the box, so KeyValue then returns the trimmed
			// key. Example: " ABCD-12 " becomes "ABCD-12" and passes, while "AB CD" fails on the
			// inner space.
			m_txtKey.Text = m_txtKey.Text.Trim();
			foreach (char c in m_txtKey.Text)
			{
				// Char.IsLetterOrDigit accepts any Unicode letter or digit, not only ASCII ones.
				// An empty key passes because the loop never runs.
				if (Char.IsLetterOrDigit(c) == false)
					if ('-'!= c)
					{
						MessageBox.Show(MessageBoxHelper.CheckResString("STR_INVALID_KEY_FORMAT"), 
							MessageBoxHelper.CheckResString("STR_INVALID_KEY_CAPTION"), MessageBoxButtons.OK, MessageBoxIcon.Warning);
						// Cancelling the Validating event keeps focus in the key box until the
						// text passes. The method returns at the first bad character, so only one
						// warning is shown.
						e.Cancel = true;
						return;
					}
			}
		}
	}
}
