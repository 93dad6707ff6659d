/*
 * Dialog for a product in its trial: it shows a title, trial text and status, takes an activation
 * key, and offers buying, a machine ID view and a licence reset. Callers set ProductID, HelpKey,
 * Title and the other write-only properties before showing it, because the event handlers read the
 * stored fields and label texts rather than asking for them. OK is both the accept button and a
 * DialogResult.OK button, so after the dialog closes the caller reads ActivationKey. The Buy,
 * title and link handlers pass myProductID and the title text on to UrlHelper and
 * MessageBoxHelper.
 */
using ZalriDor;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalriDor.Security.Client.Helpers;

namespace A
{
	public partial class TrialForm : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label myLabel;
        private System.Windows.Forms.Label myTitle;
        private System.Windows.Forms.Button buttonOK;
        /// <summary>
        /// Holds the key the user types. ActivationKey returns its text and textBoxPWD_Validating
        /// trims and checks it.
        /// </summary>
        private System.Windows.Forms.TextBox textBoxPWD;
        private System.Windows.Forms.Button buttonBuy;
        private System.Windows.Forms.Label labelAuth;
        /// <summary>
        /// A click on this link asks to reset the licence; see linkLabelHelp_LinkClicked.
        /// </summary>
        private System.Windows.Forms.LinkLabel linkLabelHelp;
        private string myDownloadURL;
        private string myHelpKey;
        /// <summary>
        /// Stays 0 unless ProductID is set, and that value then reaches ShowBuyPage,
        /// ShowMachineIdDialog and ResetLicense.
        /// </summary>
        private int myProductID;
        private Label myDetails;
        private Label myDetailsURL;
        private System.Windows.Forms.Label myStatus;
        private PictureBox pictureBox1;
        /// <summary>
        /// Stays null here, which is why Dispose checks it before disposing.
        /// </summary>
        private System.ComponentModel.Container components = null;
        public TrialForm()
        {
            // Must run before any property setter, since the setters write to controls that this
            // call creates.
            InitializeComponent();
        }

        /// <summary>
        /// ProductID and HelpKey should be set before showing the dialog. The Buy, title and help
        /// handlers pass them on, and they default to 0 and null.
        /// </summary>
        public int ProductID
        {
            set
            {
                this.myProductID = value;
            }
        }

        public string HelpKey
        {
            set
            {
                this.myHelpKey = value;
            }
        }

        /// <summary>
        /// A null icon is ignored, which keeps the designer's logo and the default window icon.
        /// </summary>
        public Icon TitleIcon 
        {
            set 
            {
                if (value != null) 
                {
                    this.pictureBox1.Image = value.ToBitmap();
                    // Unlike the picture, the window icon has no designer value in this code and
                    // changes only here.
                    this.Icon = value;
                }
            }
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrialForm));
            this.myLabel = new System.Windows.Forms.Label();
            this.myTitle = new System.Windows.Forms.Label();
            this.myStatus = new System.Windows.Forms.Label();
            this.buttonOK = new System.Windows.Forms.Button();
            this.textBoxPWD = new System.Windows.Forms.TextBox();
            this.buttonBuy = new System.Windows.Forms.Button();
            this.labelAuth = new System.Windows.Forms.Label();
            this.linkLabelHelp = new System.Windows.Forms.LinkLabel();
            this.myDetails = new System.Windows.Forms.Label();
            this.myDetailsURL = new System.Windows.Forms.Label();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // myLabel
            // 
            resources.ApplyResources(this.myLabel, "myLabel");
            this.myLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.myLabel.ForeColor = System.Drawing.Color.Brown;
            this.myLabel.Name = "myLabel";
            // 
            // myTitle
            // 
            resources.ApplyResources(this.myTitle, "myTitle");
            this.myTitle.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.myTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.myTitle.Name = "myTitle";
            this.myTitle.Click += new System.EventHandler(this.myTitle_Click);
            // 
            // myStatus
            // 
            resources.ApplyResources(this.myStatus, "myStatus");
            this.myStatus.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.myStatus.ForeColor = System.Drawing.SystemColors.ControlText;
            this.myStatus.Name = "myStatus";
            // 
            // buttonOK
            // 
            resources.ApplyResources(this.buttonOK, "buttonOK");
            this.buttonOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.buttonOK.ForeColor = System.Drawing.SystemColors.ControlText;
            this.buttonOK.Name = "buttonOK";
            // 
            // textBoxPWD
            // 
            resources.ApplyResources(this.textBoxPWD, "textBoxPWD");
            this.textBoxPWD.Name = "textBoxPWD";
            this.textBoxPWD.Validating += new System.ComponentModel.CancelEventHandler(this.textBoxPWD_Validating);
            // 
            // buttonBuy
            // 
            resources.ApplyResources(this.buttonBuy, "buttonBuy");
            this.buttonBuy.ForeColor = System.Drawing.SystemColors.ControlText;
            this.buttonBuy.Name = "buttonBuy";
            this.buttonBuy.Click += new System.EventHandler(this.buttonBuy_Click);
            // 
            // labelAuth
            // 
            resources.ApplyResources(this.labelAuth, "labelAuth");
            this.labelAuth.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.labelAuth.ForeColor = System.Drawing.SystemColors.ControlText;
            this.labelAuth.Name = "labelAuth";
            // 
            // linkLabelHelp
            // 
            resources.ApplyResources(this.linkLabelHelp, "linkLabelHelp");
            this.linkLabelHelp.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabelHelp.LinkColor = System.Drawing.SystemColors.HotTrack;
            this.linkLabelHelp.Name = "linkLabelHelp";
            this.linkLabelHelp.TabStop = true;
            this.linkLabelHelp.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabelHelp_LinkClicked);
            // 
            // myDetails
            // 
            resources.ApplyResources(this.myDetails, "myDetails");
            this.myDetails.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.myDetails.ForeColor = System.Drawing.SystemColors.ControlText;
            this.myDetails.Name = "myDetails";
            // 
            // myDetailsURL
            // 
            resources.ApplyResources(this.myDetailsURL, "myDetailsURL");
            this.myDetailsURL.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.myDetailsURL.Name = "myDetailsURL";
            // 
            // pictureBox1
            // 
            resources.ApplyResources(this.pictureBox1, "pictureBox1");
            this.pictureBox1.Image = AppResources.BeeLogo48_48;
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.TabStop = false;
            // 
            // TrialForm
            // 
            this.AcceptButton = this.buttonOK;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Control;
            this.ControlBox = false;
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.myDetailsURL);
            this.Controls.Add(this.myDetails);
            this.Controls.Add(this.linkLabelHelp);
            this.Controls.Add(this.labelAuth);
            this.Controls.Add(this.buttonBuy);
            this.Controls.Add(this.textBoxPWD);
            this.Controls.Add(this.buttonOK);
            this.Controls.Add(this.myStatus);
            this.Controls.Add(this.myTitle);
            this.Controls.Add(this.myLabel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "UpdateWindow";
            this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
            this.TopMost = true;
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        /// <summary>
        /// The text is trimmed and checked only by the Validating handler, so it is the raw text if
        /// validation never ran.
        /// </summary>
        public string ActivationKey 
        {
            get 
            {
                return this.textBoxPWD.Text;
            }
        }

        public string DownloadURL 
        {
            set 
            {
                this.myDownloadURL = value;
            }
        }

        public string Title 
        {
            set 
            {
                this.Text = value;
                // The label copy matters because the Buy and title-click handlers read the product
                // name from myTitle.Text, not from the caption.
                this.myTitle.Text = value;
            }
        }

        public string TrialText 
        {
            set 
            {
                this.myLabel.Text = value;
            }
        }

        /// <summary>
        /// Only true has an effect. false leaves the status text and the details label as they are.
        /// </summary>
        public bool HideDetails
        {
            set
            {
                if (value)
                {
                    this.myStatus.Text = MessageBoxHelper.CheckResString(StringTable.Get(1884));
                    // Hiding the details label goes with the new status text, so both change
                    // together or not at all.
                    this.myDetails.Visible = false;
                }
            }
        }

        /// <summary>
        /// Asks MessageBoxHelper.IsOnLine whether the machine is connected.
        /// </summary>
        private bool IsOnLine()
        {
            return MessageBoxHelper.IsOnLine();
        }

        /// <summary>
        /// On success this opens UrlHelper.ShowBuyPage and leaves the dialog open. On failure it only shows a
        /// warning.
        /// </summary>
        private void buttonBuy_Click(object sender, System.EventArgs e)
        {
            if (IsOnLine()) 
            {
                UrlHelper.ShowBuyPage(this, this.myTitle.Text, this.myProductID, this.myHelpKey);
                // Returning here keeps the offline warning below from also showing once the buy
                // page has opened.
                return;
            }
            MessageBox.Show(this, MessageBoxHelper.CheckResString(StringTable.Get(1938)), MessageBoxHelper.CheckResString(StringTable.Get(1961)), MessageBoxButtons.OK, MessageBoxIcon.Warning);
        }

        private void myTitle_Click(object sender, System.EventArgs e)
        {
            // Passes the title label text, so an unset Title sends the designer's text.
            MessageBoxHelper.ShowMachineIdDialog(this.myProductID, this.myTitle.Text);
        }

        /// <summary>
        /// Trims the text, then allows only letters, digits and '-'. Any other character cancels
        /// validation and keeps focus in the box. For example, " AB12-CD34 " passes, but "AB12
        /// CD34" is rejected. Char.IsLetterOrDigit also accepts non-ASCII letters.
        /// </summary>
        private void textBoxPWD_Validating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Writing the trimmed text back means ActivationKey later returns the trimmed form
            // rather than what was typed.
            this.textBoxPWD.Text = this.textBoxPWD.Text.Trim();
            string txtString = this.textBoxPWD.Text;
            for (int charAt =0; charAt < txtString.Length; charAt++) 
            {
                char valueChar = txtString[charAt];
                if (!Char.IsLetterOrDigit(valueChar) && '-' != valueChar) 
                {
                    MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(927)), MessageBoxHelper.CheckResString(StringTable.Get(969)), MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    e.Cancel = true;
                    // Returning at the first bad character shows a single warning however many bad
                    // characters follow.
                    return;
                }
            }
        }

        /// <summary>
        /// MessageBoxHelper.ResetLicense runs only after the user answers Yes.
        /// </summary>
        private void linkLabelHelp_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            if (DialogResult.Yes == MessageBox.Show(this, MessageBoxHelper.CheckResString(StringTable.Get(1108)), MessageBoxHelper.CheckResString(StringTable.Get(1133)), MessageBoxButtons.YesNo)) 
            {
                MessageBoxHelper.ResetLicense(this.myProductID);
            }
        }
    }
}
