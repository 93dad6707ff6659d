/*
 * Shows the end-of-trial dialog. The caller pushes settings in through write-only properties,
 * shows the form, and reads ActivationKey after it closes. Buy, a click on the title label and the
 * reset link each act on productID and leave the dialog open. Only the OK button carries a
 * DialogResult, and it is also the accept button, so Enter triggers it. The key box is trimmed and
 * checked for letters, digits and dashes when it is validated.
 */
using ZalriDor;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;

namespace A
{
	/// <summary>
	/// Shown when the trial has ended: opens the buy page or takes an activation key.
	/// </summary>
	public partial class TrialEndedForm : Form
	{
		private string appTitle;
		/// <summary>
		/// Zero until ProductID is set. The buy, title and reset handlers all pass it on, so set it
		/// before the form is shown.
		/// </summary>
		private int productID;
		/// <summary>
		/// Null until HelpKey is set. Only the buy handler passes it on.
		/// </summary>
		private string helpKey;
		private System.Windows.Forms.Label captionLabel;
		private System.Windows.Forms.Button buyButton;
		private System.Windows.Forms.TextBox activationKeyTextBox;
		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Label infoLabel;
		private System.Windows.Forms.Label titleLabel;
		private System.Windows.Forms.Label descriptionLabel;
		private System.Windows.Forms.LinkLabel resetLicenseLink;
		private System.Windows.Forms.Label noteLabel;
		private System.Windows.Forms.PictureBox logoPictureBox;
		private System.ComponentModel.Container components;

		public TrialEndedForm()
		{
			//
			// Required for Windows Form Designer support
			//
			InitializeComponent();
		}

		public int ProductID
		{
			set
			{
				productID = value;
			}
		}

		public string HelpKey
		{
			set
			{
				helpKey = value;
			}
		}

		public System.Drawing.Icon DialogIcon
		{
			set
			{
				// A null icon leaves the designer's logo in place.
				if (value != null)
				{
					logoPictureBox.Image = value.ToBitmap();
				}
			}
		}

		public bool UseAlternateDescription
		{
			set
			{
				// Only true changes the text. False leaves the designer's description as it is.
				if (value)
				{
					descriptionLabel.Text = MessageBoxHelper.CheckResString(StringTable.Get(1519));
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TrialEndedForm));
			this.captionLabel = new System.Windows.Forms.Label();
			this.buyButton = new System.Windows.Forms.Button();
			this.activationKeyTextBox = new System.Windows.Forms.TextBox();
			this.okButton = new System.Windows.Forms.Button();
			this.infoLabel = new System.Windows.Forms.Label();
			this.titleLabel = new System.Windows.Forms.Label();
			this.descriptionLabel = new System.Windows.Forms.Label();
			this.resetLicenseLink = new System.Windows.Forms.LinkLabel();
			this.noteLabel = new System.Windows.Forms.Label();
			this.logoPictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
			this.SuspendLayout();

			resources.ApplyResources(this.captionLabel, StringTable.Get(362));
			this.captionLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.captionLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.captionLabel.Name = StringTable.Get(362);

			resources.ApplyResources(this.buyButton, StringTable.Get(17287));
			this.buyButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.buyButton.Name = StringTable.Get(17287);
			this.buyButton.Click += new System.EventHandler(this.BuyButton_Click);

			resources.ApplyResources(this.activationKeyTextBox, StringTable.Get(17268));
			this.activationKeyTextBox.Name = StringTable.Get(17268);
			this.activationKeyTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.ActivationKeyTextBox_Validating);

			resources.ApplyResources(this.okButton, StringTable.Get(17245));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.ForeColor = System.Drawing.SystemColors.ControlText;
			this.okButton.Name = StringTable.Get(17245);

			resources.ApplyResources(this.infoLabel, StringTable.Get(349));
			this.infoLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.infoLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.infoLabel.Name = StringTable.Get(349);

			resources.ApplyResources(this.titleLabel, StringTable.Get(409));
			this.titleLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.titleLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.titleLabel.Name = StringTable.Get(409);
			this.titleLabel.Click += new System.EventHandler(this.TitleLabel_Click);

			resources.ApplyResources(this.descriptionLabel, StringTable.Get(17187));
			this.descriptionLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.descriptionLabel.ForeColor = System.Drawing.Color.Brown;
			this.descriptionLabel.Name = StringTable.Get(17187);

			resources.ApplyResources(this.resetLicenseLink, StringTable.Get(17300));
			this.resetLicenseLink.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
			this.resetLicenseLink.LinkColor = System.Drawing.SystemColors.HotTrack;
			this.resetLicenseLink.Name = StringTable.Get(17300);
			this.resetLicenseLink.TabStop = true;
			this.resetLicenseLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.ResetLicenseLink_LinkClicked);

			resources.ApplyResources(this.noteLabel, StringTable.Get(375));
			this.noteLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.noteLabel.ForeColor = System.Drawing.SystemColors.ControlText;
			this.noteLabel.Name = StringTable.Get(375);

			this.logoPictureBox.Image = AppResources.BeeLogo48_48;
			resources.ApplyResources(this.logoPictureBox, StringTable.Get(17501));
			this.logoPictureBox.Name = StringTable.Get(17501);
			this.logoPictureBox.TabStop = false;

			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, StringTable.Get(284));
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ControlBox = false;
			this.Controls.Add(this.logoPictureBox);
			this.Controls.Add(this.noteLabel);
			this.Controls.Add(this.resetLicenseLink);
			this.Controls.Add(this.captionLabel);
			this.Controls.Add(this.buyButton);
			this.Controls.Add(this.activationKeyTextBox);
			this.Controls.Add(this.okButton);
			this.Controls.Add(this.infoLabel);
			this.Controls.Add(this.titleLabel);
			this.Controls.Add(this.descriptionLabel);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = StringTable.Get(17520);
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.TopMost = true;
			((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
			this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Get the activation key.
        /// </summary>
        public string ActivationKey
		{
			get
			{
				// Returned as typed. It is trimmed only after ActivationKeyTextBox_Validating has
				// run on it.
				return activationKeyTextBox.Text;
			}
		}

		public string AppTitle
		{
			set
			{
				appTitle = value;
			}
		}

		public string Title
		{
			set
			{
				// Set this before showing the form. Otherwise the label keeps its designer text,
				// and that text is what the buy and title handlers pass on.
				this.Text = value;
				// Caption and label get the same text. TitleLabel_Click passes the label text on
				// with productID.
				titleLabel.Text = value;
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
		/// Buy button event handler.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Container with event arguments.</param>
		private void BuyButton_Click(object sender, System.EventArgs e)
		{
			if (this.IsOnLine())
			{
				// The buy page gets the title label's text, productID and helpKey exactly as they
				// were set.
				UrlHelper.ShowBuyPage(this, this.titleLabel.Text, this.productID, this.helpKey);
			}
			else
			{
				// Offline, this only warns and leaves the dialog open.
				MessageBox.Show(this, MessageBoxHelper.CheckResString(StringTable.Get(1938)), MessageBoxHelper.CheckResString(StringTable.Get(1961)), MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Event handler for a click on the title label.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void TitleLabel_Click(object sender, System.EventArgs e)
		{
			// The dialog gets productID together with the title label's text.
			MessageBoxHelper.ShowMachineIdDialog(this.productID, this.titleLabel.Text);
		}

		/// <summary>
		/// Event handler for the reset licence link.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event args.</param>
		private void ResetLicenseLink_LinkClicked(object sender, LinkLabelLinkClickedEventArgs e)
		{
			// The licence is reset only after the user confirms with Yes.
			if (DialogResult.Yes == MessageBox.Show(this, MessageBoxHelper.CheckResString(StringTable.Get(1108)), MessageBoxHelper.CheckResString(StringTable.Get(1133)), MessageBoxButtons.YesNo))
			{
                // The dialog stays open after the reset, so the user can still enter a key or buy.
                MessageBoxHelper.ResetLicense(this.productID);
			}
		}

		/// <summary>
		/// Validating event handler for the activation key text box.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void ActivationKeyTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// trim off extraneous space chars
			this.activationKeyTextBox.Text = this.activationKeyTextBox.Text.Trim();
			//check for junk
			string s = this.activationKeyTextBox.Text;
			foreach (char c in s)
			{
				// A box that is empty after trimming passes. For example, " AB-12 " is trimmed to
				// "AB-12" and passes, while "AB_12" fails at the underscore.
				if (!(Char.IsLetterOrDigit(c) || c == '-'))
				{
					System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(927)), MessageBoxHelper.CheckResString(StringTable.Get(969)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
					e.Cancel = true;
					// Stopping at the first bad character means the user sees a single message,
					// and Cancel keeps the failed validation in force.
					break;
				}
			}
		}
	}
}
