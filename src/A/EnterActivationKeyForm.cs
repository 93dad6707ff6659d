using ZalriDor;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;

namespace A
{
	/// <summary>
	/// Dialog for entering the user's details and an activation key.
	/// </summary>
	public class EnterActivationKeyForm : Form
	{
		/// <summary>
		/// The Uri used to view the terms.
		/// </summary>
		private string termsUrl;

		/// <summary>
		/// Set true if the offline activation link is selected.
		/// </summary>
		private bool offlineActivationChosen;

		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Label emailLabel;
		private System.Windows.Forms.TextBox emailTextBox;
		private System.Windows.Forms.Label noteLabel;
		private System.Windows.Forms.TextBox userNameTextBox;
		private System.Windows.Forms.TextBox companyTextBox;
		private System.Windows.Forms.Label userNameLabel;
		private System.Windows.Forms.Label companyLabel;
		private System.Windows.Forms.Label helpLabel;
		private System.Windows.Forms.Label authorizationsLabel;
		private System.Windows.Forms.TextBox authorizationsTextBox;
		private System.Windows.Forms.LinkLabel termsLink;
		private System.Windows.Forms.LinkLabel offlineActivationLink;
		private System.Windows.Forms.TextBox activationKeyTextBox;
		private System.Windows.Forms.GroupBox separatorGroupBox;
		private System.Windows.Forms.Label accountHelpLabel;
		private System.Windows.Forms.CheckBox activationKeyCheckBox;
		private System.Windows.Forms.Label activationKeyLabel;
		private System.Windows.Forms.PictureBox logoPictureBox;

		private System.ComponentModel.Container components;

		public EnterActivationKeyForm()
		{
			termsUrl = StringTable.Get(17927);
			// Controls exist only after this call. CheckedChanged does not fire for the designer's
			// initial value, so the activation key fields are synced by hand below.
			InitializeComponent();
			activationKeyLabel.Enabled = activationKeyCheckBox.Checked;
			activationKeyTextBox.Enabled = activationKeyCheckBox.Checked;
		}

		/// <summary>
		/// Used to specify an icon different from the default.
		/// </summary>
		public System.Drawing.Icon DialogIcon
		{
			set
			{
				if (value != null)
				{
					logoPictureBox.Image = value.ToBitmap();
				}
			}
		}

		public string Email
		{
			get
			{
				return this.emailTextBox.Text;
			}
			set
			{
				this.emailTextBox.Text = value;
			}
		}

		public string UserName
		{
			get
			{
				return this.userNameTextBox.Text;
			}
			set
			{
				this.userNameTextBox.Text = value;
			}
		}

		public string Company
		{
			get
			{
				return this.companyTextBox.Text;
			}
			set
			{
				this.companyTextBox.Text = value;
			}
		}

		public string ActivationKey
		{
			get
			{
				// With the box unchecked the code is reported empty even if text remains in the
				// field.
				if (this.activationKeyCheckBox.Checked)
				{
					return this.activationKeyTextBox.Text;
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				this.activationKeyTextBox.Text = value;
				// Any non-empty code ticks the box. Enabled is also set directly, because
				// CheckedChanged fires only when Checked actually changes.
				this.activationKeyCheckBox.Checked = this.activationKeyTextBox.Text.Length > 0;
				this.activationKeyLabel.Enabled = this.activationKeyCheckBox.Checked;
				this.activationKeyTextBox.Enabled = this.activationKeyCheckBox.Checked;
			}
		}

		public int Authorizations
		{
			get
			{
				int authorizations = 0;
				// Empty text, a non-number or an out-of-range value all give 0. For example,
				// "25" gives 25, while "99999999999" overflows int and gives 0. Unicode digits
				// that pass the Validating check but that int.Parse rejects also give 0.
				if (this.authorizationsTextBox.Text.Length > 0)
				{
					try
					{
						authorizations = int.Parse(this.authorizationsTextBox.Text);
					}
					catch
					{
						authorizations = 0;
					}
				}
				return authorizations;
			}
			set
			{
				// 0 clears the box, matching the getter's 0 for an empty field.
				if (value != 0)
				{
					this.authorizationsTextBox.Text = value.ToString();
				}
				else
				{
					this.authorizationsTextBox.Text = string.Empty;
				}
			}
		}

		public bool AllowOfflineActivation
		{
			set
			{
				// This only hides the link. Passing true does not show it again.
				if (!value)
				{
					this.offlineActivationLink.Visible = false;
				}
			}
		}

		public bool OfflineActivationChosen
		{
			get
			{
				return this.offlineActivationChosen;
			}
		}

		/// <summary>
		/// Standard Dispose function.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(EnterActivationKeyForm));
			this.okButton = new System.Windows.Forms.Button();
			this.emailLabel = new System.Windows.Forms.Label();
			this.emailTextBox = new System.Windows.Forms.TextBox();
			this.noteLabel = new System.Windows.Forms.Label();
			this.userNameTextBox = new System.Windows.Forms.TextBox();
			this.companyTextBox = new System.Windows.Forms.TextBox();
			this.userNameLabel = new System.Windows.Forms.Label();
			this.companyLabel = new System.Windows.Forms.Label();
			this.helpLabel = new System.Windows.Forms.Label();
			this.authorizationsTextBox = new System.Windows.Forms.TextBox();
			this.authorizationsLabel = new System.Windows.Forms.Label();
			this.termsLink = new System.Windows.Forms.LinkLabel();
			this.offlineActivationLink = new System.Windows.Forms.LinkLabel();
			this.activationKeyTextBox = new System.Windows.Forms.TextBox();
			this.activationKeyLabel = new System.Windows.Forms.Label();
			this.separatorGroupBox = new System.Windows.Forms.GroupBox();
			this.accountHelpLabel = new System.Windows.Forms.Label();
			this.activationKeyCheckBox = new System.Windows.Forms.CheckBox();
			this.logoPictureBox = new System.Windows.Forms.PictureBox();
			((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
			this.SuspendLayout();

			resources.ApplyResources(this.okButton, StringTable.Get(145));
			this.okButton.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.okButton.Name = StringTable.Get(145);
			this.okButton.Click += new System.EventHandler(this.OkButton_Click);

			resources.ApplyResources(this.emailLabel, StringTable.Get(349));
			this.emailLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.emailLabel.Name = StringTable.Get(349);

			resources.ApplyResources(this.emailTextBox, StringTable.Get(17572));
			this.emailTextBox.Name = StringTable.Get(17572);
			this.emailTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.EmailTextBox_Validating);

			resources.ApplyResources(this.noteLabel, StringTable.Get(489));
			this.noteLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.noteLabel.Name = StringTable.Get(489);

			resources.ApplyResources(this.userNameTextBox, StringTable.Get(17589));
			this.userNameTextBox.Name = StringTable.Get(17589);
			this.userNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.UserNameTextBox_Validating);

			resources.ApplyResources(this.companyTextBox, StringTable.Get(17606));
			this.companyTextBox.Name = StringTable.Get(17606);
			this.companyTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.CompanyTextBox_Validating);

			resources.ApplyResources(this.userNameLabel, StringTable.Get(17621));
			this.userNameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.userNameLabel.Name = StringTable.Get(17621);

			resources.ApplyResources(this.companyLabel, StringTable.Get(17634));
			this.companyLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.companyLabel.Name = StringTable.Get(17634);

			resources.ApplyResources(this.helpLabel, StringTable.Get(17647));
			this.helpLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.helpLabel.Name = StringTable.Get(17647);

			resources.ApplyResources(this.authorizationsTextBox, StringTable.Get(17660));
			this.authorizationsTextBox.Name = StringTable.Get(17660);
			this.authorizationsTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.AuthorizationsTextBox_Validating);

			resources.ApplyResources(this.authorizationsLabel, StringTable.Get(17673));
			this.authorizationsLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.authorizationsLabel.Name = StringTable.Get(17673);

			resources.ApplyResources(this.termsLink, StringTable.Get(17686));
			this.termsLink.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.termsLink.LinkColor = System.Drawing.SystemColors.InfoText;
			this.termsLink.Name = StringTable.Get(17686);
			this.termsLink.TabStop = true;
			this.termsLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.TermsLink_LinkClicked);

			resources.ApplyResources(this.offlineActivationLink, StringTable.Get(17443));
			this.offlineActivationLink.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.offlineActivationLink.LinkColor = System.Drawing.SystemColors.InfoText;
			this.offlineActivationLink.Name = StringTable.Get(17443);
			this.offlineActivationLink.TabStop = true;
			this.offlineActivationLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.OfflineActivationLink_LinkClicked);

			resources.ApplyResources(this.activationKeyTextBox, StringTable.Get(17709));
			this.activationKeyTextBox.Name = StringTable.Get(17709);
			this.activationKeyTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.ActivationKeyTextBox_Validating);

			resources.ApplyResources(this.activationKeyLabel, StringTable.Get(17742));
			this.activationKeyLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.activationKeyLabel.Name = StringTable.Get(17742);

			resources.ApplyResources(this.separatorGroupBox, StringTable.Get(590));
			this.separatorGroupBox.Name = StringTable.Get(590);
			this.separatorGroupBox.TabStop = false;

			resources.ApplyResources(this.accountHelpLabel, StringTable.Get(375));
			this.accountHelpLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.accountHelpLabel.Name = StringTable.Get(375);

			resources.ApplyResources(this.activationKeyCheckBox, StringTable.Get(17755));
			this.activationKeyCheckBox.Name = StringTable.Get(17755);
			this.activationKeyCheckBox.CheckedChanged += new System.EventHandler(this.ActivationKeyCheckBox_CheckedChanged);

			resources.ApplyResources(this.logoPictureBox, StringTable.Get(17501));
			this.logoPictureBox.Image = AppResources.BeeLogo48_48;
			this.logoPictureBox.Name = StringTable.Get(17501);
			this.logoPictureBox.TabStop = false;

			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, StringTable.Get(284));
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ControlBox = false;
			this.Controls.Add(this.logoPictureBox);
			this.Controls.Add(this.activationKeyCheckBox);
			this.Controls.Add(this.accountHelpLabel);
			this.Controls.Add(this.separatorGroupBox);
			this.Controls.Add(this.activationKeyLabel);
			this.Controls.Add(this.activationKeyTextBox);
			this.Controls.Add(this.authorizationsTextBox);
			this.Controls.Add(this.companyTextBox);
			this.Controls.Add(this.userNameTextBox);
			this.Controls.Add(this.emailTextBox);
			this.Controls.Add(this.offlineActivationLink);
			this.Controls.Add(this.termsLink);
			this.Controls.Add(this.authorizationsLabel);
			this.Controls.Add(this.helpLabel);
			this.Controls.Add(this.companyLabel);
			this.Controls.Add(this.userNameLabel);
			this.Controls.Add(this.noteLabel);
			this.Controls.Add(this.emailLabel);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = StringTable.Get(17774);
			this.TopMost = true;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.EnterActivationKeyForm_Closing);
			((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}
		#endregion

		/// <summary>
		/// Event handler for the email textbox to make sure entered
		/// email is reasonably formatted.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		private void EmailTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// Text of two characters or fewer, empty included, is not checked. Longer text needs
			// an @ that is neither first nor last: "a@b" passes, while "@ab" and "ab@" fail.
			if (this.emailTextBox.Text.Length > 2)
			{
				int atIndex = this.emailTextBox.Text.IndexOf('@');
				if (-1 == atIndex || 0 == atIndex || 1 == (this.emailTextBox.Text.Length - atIndex))
				{
					e.Cancel = true;
				}
				else
				{
					string email = this.emailTextBox.Text;
					// Every character is tested without stopping. The warning is shown once,
					// below.
					foreach (char c in email)
					{
						if (!(char.IsLetterOrDigit(c) || '-' == c || '_' == c || '.' == c
						    || '+' == c || '@' == c
						))
						{
							e.Cancel = true;
						}
					}
				}
			}
			if (e.Cancel)
			{
				System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(1308)), MessageBoxHelper.CheckResString(StringTable.Get(1337)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Event handler for user name textbox to make sure entered
		/// value is reasonably formatted.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		private void UserNameTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = !this.IsAlphanumeric(this.userNameTextBox.Text);
			if (e.Cancel)
			{
				System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(1378)), MessageBoxHelper.CheckResString(StringTable.Get(1401)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Event handler for company textbox to make sure entered
		/// value is reasonably formatted.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		private void CompanyTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = !this.IsAlphanumeric(this.companyTextBox.Text);
			if (e.Cancel)
			{
				System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(1461)), MessageBoxHelper.CheckResString(StringTable.Get(1484)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Event handler for the authorizations textbox to make sure entered
		/// value consists of digits only.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		private void AuthorizationsTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.authorizationsTextBox.Text.Length > 0)
			{
				string text = this.authorizationsTextBox.Text;
				// Only digits are allowed. An empty box passes and reads as 0 through Authorizations.
				for (int i = 0; i < text.Length; ++i)
				{
					if (!char.IsDigit(text[i]))
					{
						e.Cancel = true;
					}
				}
			}
			if (e.Cancel)
			{
				System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(1246)), MessageBoxHelper.CheckResString(StringTable.Get(1271)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Checks whether str consists only of letters and digits.
		/// Used for the user name and company form elements.
		/// </summary>
		/// <param name="str">The string to check.</param>
		/// <returns>True if it passes the test.</returns>
		private bool IsAlphanumeric(string str)
		{
			string checkMe = str;
			// An empty string passes, so blank names are accepted.
			for (int i = 0; i < checkMe.Length; ++i)
			{
				if (!char.IsLetterOrDigit(checkMe[i]))
				{
					return false;
				}
			}
			return true;
		}

		private void EnterActivationKeyForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
		}

		/// <summary>
		/// See current terms online.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		private void TermsLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			MessageBoxHelper.ShowUrl(this, this.termsUrl);
		}

		/// <summary>
		/// Enables the activation key fields when the checkbox is checked.
		/// </summary>
		private void ActivationKeyCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.activationKeyLabel.Enabled = this.activationKeyCheckBox.Checked;
			this.activationKeyTextBox.Enabled = this.activationKeyCheckBox.Checked;
		}

		/// <summary>
		/// Stores that the offline activation link was chosen and closes
		/// the form with an OK result.
		/// </summary>
		private void OfflineActivationLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The flag is set before the result, so a caller seeing OK can tell this path from the
			// OK button. The OK button's click checks are not run here.
			this.offlineActivationChosen = true;
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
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
			// Same rule as the trial dialogs' key boxes: trim first, then allow only letters,
			// digits and dashes.
			foreach (char c in s)
			{
				if (!(Char.IsLetterOrDigit(c) || c == '-'))
				{
					System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(927)), MessageBoxHelper.CheckResString(StringTable.Get(969)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
					e.Cancel = true;
					break;
				}
			}
		}

		/// <summary>
		/// OK button event handler.
		/// Keeps the form open when the activation key has a certain prefix
		/// and the email is too short.
		/// </summary>
		private void OkButton_Click(object sender, System.EventArgs e)
		{
			if (this.ActivationKey.Length > 0)
			{
				// The email length rule applies only to keys with this prefix. It also applies
				// only while the activation key box is checked, since ActivationKey is empty
				// otherwise.
				if (this.ActivationKey.StartsWith(StringTable.Get(8409)))
				{
					if (this.Email.Length < 4)
					{
						System.Windows.Forms.MessageBox.Show(StringTable.Get(17799), StringTable.Get(17898), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
						// The OK button's DialogResult would close the form after this click.
						// Resetting it to None keeps the form open.
						this.DialogResult = DialogResult.None;
					}
				}
			}
		}
	}
}
