/*
 * Shows the buy page in an embedded WebView and lets the user reload it, continue in the external
 * browser, or leave. The buyInfo supplied by the caller holds both addresses. EmbeddedUrl is used
 * for loading and refreshing. BrowserUrl goes to MessageBoxHelper.ShowUrl when buying or when
 * navigation fails, and both of those paths close the form.
 */
using ZalriDor;
using System;
using System.ComponentModel;
using System.Windows.Forms;
using Microsoft.Toolkit.Forms.UI.Controls;
using System.Net.NetworkInformation;
using ZalriDor.Security.Client.Helpers;

namespace A
{
	/// <summary>
	/// Shows the embedded buy page. setBuyWebInfo must be called before the form loads, because
	/// Load navigates to buyInfo.EmbeddedUrl.
	/// </summary>
	public class BuyForm : System.Windows.Forms.Form
	{
        /// <summary>
        /// The designer makes this button both AcceptButton and CancelButton with a DialogResult of
        /// OK, so Enter, Esc and a click all close the form with OK.
        /// </summary>
        private System.Windows.Forms.Button buttonBack;
        private Microsoft.Toolkit.Forms.UI.Controls.WebView wbcWebUI;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
        private System.Windows.Forms.Button buttonBuy;
        private System.Windows.Forms.Button buttonRefresh;
        /// <summary>
        /// Stays null until setBuyWebInfo is called. The load, refresh and buy handlers all read
        /// it.
        /// </summary>
        private BuyWebInfo buyInfo= null;
        public BuyForm()
        {
            InitializeComponent();
        }
        public void setBuyWebInfo(BuyWebInfo aInfo) 
        {
            buyInfo = aInfo;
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

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BuyForm));
            this.buttonBack = new System.Windows.Forms.Button();
            this.wbcWebUI = new Microsoft.Toolkit.Forms.UI.Controls.WebView();
            this.buttonBuy = new System.Windows.Forms.Button();
            this.buttonRefresh = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.wbcWebUI)).BeginInit();
            this.SuspendLayout();
            // 
            // buttonBack
            // 
            resources.ApplyResources(this.buttonBack, "buttonBack");
            this.buttonBack.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonBack.Name = "buttonBack";
            // 
            // wbcWebUI
            // 
            resources.ApplyResources(this.wbcWebUI, "wbcWebUI");
            this.wbcWebUI.Name = "wbcWebUI";
            // 
            // buttonBuy
            // 
            resources.ApplyResources(this.buttonBuy, "buttonBuy");
            this.buttonBuy.Name = "buttonBuy";
            this.buttonBuy.UseVisualStyleBackColor = true;
            this.buttonBuy.Click += new System.EventHandler(this.buttonBuy_Click);
            // 
            // buttonRefresh
            // 
            resources.ApplyResources(this.buttonRefresh, "buttonRefresh");
            this.buttonRefresh.Name = "buttonRefresh";
            this.buttonRefresh.UseVisualStyleBackColor = true;
            this.buttonRefresh.Click += new System.EventHandler(this.buttonRefresh_Click);
            // 
            // BuyForm
            // 
            this.AcceptButton = this.buttonBack;
            resources.ApplyResources(this, "$this");
            this.CancelButton = this.buttonBack;
            this.ControlBox = false;
            this.Controls.Add(this.buttonBuy);
            this.Controls.Add(this.buttonRefresh);
            this.Controls.Add(this.wbcWebUI);
            this.Controls.Add(this.buttonBack);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.SizableToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BWScreamForm";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.Load += new System.EventHandler(this.BWScreamForm_Load);
            ((System.ComponentModel.ISupportInitialize)(this.wbcWebUI)).EndInit();
            this.ResumeLayout(false);

		}
		#endregion

        private void BWScreamForm_Load(object sender, EventArgs e)
        {
            try 
            {
                // If navigation throws, the buyer is sent to BrowserUrl through MessageBoxHelper.ShowUrl instead, and
                // this window closes.
                this.wbcWebUI.Navigate(this.buyInfo.EmbeddedUrl);
            } 
            catch 
            {
                // Passes Parent as the owner, while buttonBuy_Click passes the form itself.
                MessageBoxHelper.ShowUrl(this.Parent, this.buyInfo.BrowserUrl);
                Close();
            }
        }

        private void buttonRefresh_Click(object sender, EventArgs e)
        {
            // Navigates back to EmbeddedUrl instead of reloading the current page, so any page the
            // user has moved to is replaced.
            this.wbcWebUI.Navigate(this.buyInfo.EmbeddedUrl);
        }

        /// <summary>
        /// Buying continues at BrowserUrl outside this window, so the form closes.
        /// </summary>
        private void buttonBuy_Click(object sender, EventArgs e)
        {
            MessageBoxHelper.ShowUrl(this, this.buyInfo.BrowserUrl);
            Close();
        }
    }
}
