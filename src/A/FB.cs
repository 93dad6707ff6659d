using ZalriDor;
using System;
using System.Drawing;
using System.ComponentModel;
using System.Windows.Forms;
using System.Web;

namespace A
{
	/// <summary>
	/// Dialog for entering the details of a new user account.
	/// </summary>
	public class FB : Form
	{
		/// <summary>
		/// The Uri used to view the terms.
		/// </summary>
		private string termsUrl;

		/// <summary>
		/// Set true if the alternate link is selected.
		/// </summary>
		private bool alternateChosen;

		private System.Windows.Forms.Button okButton;
		private System.Windows.Forms.Label emailLabel;
		private System.Windows.Forms.TextBox emailTextBox;
		private System.Windows.Forms.Label noteLabel;
		private System.Windows.Forms.TextBox firstNameTextBox;
		private System.Windows.Forms.TextBox lastNameTextBox;
		private System.Windows.Forms.Label firstNameLabel;
		private System.Windows.Forms.Label lastNameLabel;
		private System.Windows.Forms.Label helpLabel;
		private System.Windows.Forms.Label birthYearLabel;
		private System.Windows.Forms.TextBox birthYearTextBox;
		private System.Windows.Forms.LinkLabel termsLink;
		private System.Windows.Forms.LinkLabel alternateLink;
		private System.Windows.Forms.TextBox classIdTextBox;
		private System.Windows.Forms.GroupBox separatorGroupBox;
		private System.Windows.Forms.Label accountHelpLabel;
		private System.Windows.Forms.CheckBox classIdCheckBox;
		private System.Windows.Forms.Label classIdLabel;
		private System.Windows.Forms.PictureBox logoPictureBox;

		private System.ComponentModel.Container components;

		public FB()
		{
			termsUrl = StringTable.Get(17927);
			// Controls exist only after this call. CheckedChanged does not fire for the designer's
			// initial value, so the class code fields are synced by hand below.
			InitializeComponent();
			classIdLabel.Enabled = classIdCheckBox.Checked;
			classIdTextBox.Enabled = classIdCheckBox.Checked;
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

		public string FirstName
		{
			get
			{
				return this.firstNameTextBox.Text;
			}
			set
			{
				this.firstNameTextBox.Text = value;
			}
		}

		public string LastName
		{
			get
			{
				return this.lastNameTextBox.Text;
			}
			set
			{
				this.lastNameTextBox.Text = value;
			}
		}

		public string ClassId
		{
			get
			{
				// With the box unchecked the code is reported empty even if text remains in the
				// field.
				if (this.classIdCheckBox.Checked)
				{
					return this.classIdTextBox.Text;
				}
				else
				{
					return string.Empty;
				}
			}
			set
			{
				this.classIdTextBox.Text = value;
				// Any non-empty code ticks the box. Enabled is also set directly, because
				// CheckedChanged fires only when Checked actually changes.
				this.classIdCheckBox.Checked = this.classIdTextBox.Text.Length > 0;
				this.classIdLabel.Enabled = this.classIdCheckBox.Checked;
				this.classIdTextBox.Enabled = this.classIdCheckBox.Checked;
			}
		}

		public int BirthYear
		{
			get
			{
				int year = 0;
				// Empty text, a non-number or an out-of-range value all give 0. For example,
				// "1985" gives 1985, while "99999999999" overflows int and gives 0. Unicode digits
				// that pass the Validating check but that int.Parse rejects also give 0.
				if (this.birthYearTextBox.Text.Length > 0)
				{
					try
					{
						year = int.Parse(this.birthYearTextBox.Text);
					}
					catch
					{
						year = 0;
					}
				}
				return year;
			}
			set
			{
				// 0 clears the box, matching the getter's 0 for an empty field.
				if (value != 0)
				{
					this.birthYearTextBox.Text = value.ToString();
				}
				else
				{
					this.birthYearTextBox.Text = string.Empty;
				}
			}
		}

		public bool AllowAlternate
		{
			set
			{
				// This only hides the link. Passing true does not show it again.
				if (!value)
				{
					this.alternateLink.Visible = false;
				}
			}
		}

		public bool AlternateChosen
		{
			get
			{
				return this.alternateChosen;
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(FB));
			this.okButton = new System.Windows.Forms.Button();
			this.emailLabel = new System.Windows.Forms.Label();
			this.emailTextBox = new System.Windows.Forms.TextBox();
			this.noteLabel = new System.Windows.Forms.Label();
			this.firstNameTextBox = new System.Windows.Forms.TextBox();
			this.lastNameTextBox = new System.Windows.Forms.TextBox();
			this.firstNameLabel = new System.Windows.Forms.Label();
			this.lastNameLabel = new System.Windows.Forms.Label();
			this.helpLabel = new System.Windows.Forms.Label();
			this.birthYearTextBox = new System.Windows.Forms.TextBox();
			this.birthYearLabel = new System.Windows.Forms.Label();
			this.termsLink = new System.Windows.Forms.LinkLabel();
			this.alternateLink = new System.Windows.Forms.LinkLabel();
			this.classIdTextBox = new System.Windows.Forms.TextBox();
			this.classIdLabel = new System.Windows.Forms.Label();
			this.separatorGroupBox = new System.Windows.Forms.GroupBox();
			this.accountHelpLabel = new System.Windows.Forms.Label();
			this.classIdCheckBox = new System.Windows.Forms.CheckBox();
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

			resources.ApplyResources(this.firstNameTextBox, StringTable.Get(17589));
			this.firstNameTextBox.Name = StringTable.Get(17589);
			this.firstNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.FirstNameTextBox_Validating);

			resources.ApplyResources(this.lastNameTextBox, StringTable.Get(17606));
			this.lastNameTextBox.Name = StringTable.Get(17606);
			this.lastNameTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.LastNameTextBox_Validating);

			resources.ApplyResources(this.firstNameLabel, StringTable.Get(17621));
			this.firstNameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.firstNameLabel.Name = StringTable.Get(17621);

			resources.ApplyResources(this.lastNameLabel, StringTable.Get(17634));
			this.lastNameLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lastNameLabel.Name = StringTable.Get(17634);

			resources.ApplyResources(this.helpLabel, StringTable.Get(17647));
			this.helpLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.helpLabel.Name = StringTable.Get(17647);

			resources.ApplyResources(this.birthYearTextBox, StringTable.Get(17660));
			this.birthYearTextBox.Name = StringTable.Get(17660);
			this.birthYearTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.BirthYearTextBox_Validating);

			resources.ApplyResources(this.birthYearLabel, StringTable.Get(17673));
			this.birthYearLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.birthYearLabel.Name = StringTable.Get(17673);

			resources.ApplyResources(this.termsLink, StringTable.Get(17686));
			this.termsLink.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.termsLink.LinkColor = System.Drawing.SystemColors.InfoText;
			this.termsLink.Name = StringTable.Get(17686);
			this.termsLink.TabStop = true;
			this.termsLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.TermsLink_LinkClicked);

			resources.ApplyResources(this.alternateLink, StringTable.Get(17443));
			this.alternateLink.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.alternateLink.LinkColor = System.Drawing.SystemColors.InfoText;
			this.alternateLink.Name = StringTable.Get(17443);
			this.alternateLink.TabStop = true;
			this.alternateLink.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.AlternateLink_LinkClicked);

			resources.ApplyResources(this.classIdTextBox, StringTable.Get(17709));
			this.classIdTextBox.Name = StringTable.Get(17709);
			this.classIdTextBox.Validating += new System.ComponentModel.CancelEventHandler(this.ClassIdTextBox_Validating);

			resources.ApplyResources(this.classIdLabel, StringTable.Get(17742));
			this.classIdLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.classIdLabel.Name = StringTable.Get(17742);

			resources.ApplyResources(this.separatorGroupBox, StringTable.Get(590));
			this.separatorGroupBox.Name = StringTable.Get(590);
			this.separatorGroupBox.TabStop = false;

			resources.ApplyResources(this.accountHelpLabel, StringTable.Get(375));
			this.accountHelpLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.accountHelpLabel.Name = StringTable.Get(375);

			resources.ApplyResources(this.classIdCheckBox, StringTable.Get(17755));
			this.classIdCheckBox.Name = StringTable.Get(17755);
			this.classIdCheckBox.CheckedChanged += new System.EventHandler(this.ClassIdCheckBox_CheckedChanged);

			resources.ApplyResources(this.logoPictureBox, StringTable.Get(17501));
			this.logoPictureBox.Image = AppResources.BeeLogo48_48;
			this.logoPictureBox.Name = StringTable.Get(17501);
			this.logoPictureBox.TabStop = false;

			this.AcceptButton = this.okButton;
			resources.ApplyResources(this, StringTable.Get(284));
			this.BackColor = System.Drawing.SystemColors.Control;
			this.ControlBox = false;
			this.Controls.Add(this.logoPictureBox);
			this.Controls.Add(this.classIdCheckBox);
			this.Controls.Add(this.accountHelpLabel);
			this.Controls.Add(this.separatorGroupBox);
			this.Controls.Add(this.classIdLabel);
			this.Controls.Add(this.classIdTextBox);
			this.Controls.Add(this.birthYearTextBox);
			this.Controls.Add(this.lastNameTextBox);
			this.Controls.Add(this.firstNameTextBox);
			this.Controls.Add(this.emailTextBox);
			this.Controls.Add(this.alternateLink);
			this.Controls.Add(this.termsLink);
			this.Controls.Add(this.birthYearLabel);
			this.Controls.Add(this.helpLabel);
			this.Controls.Add(this.lastNameLabel);
			this.Controls.Add(this.firstNameLabel);
			this.Controls.Add(this.noteLabel);
			this.Controls.Add(this.emailLabel);
			this.Controls.Add(this.okButton);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.Name = StringTable.Get(17774);
			this.TopMost = true;
			this.Closing += new System.ComponentModel.CancelEventHandler(this.FB_Closing);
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
				System.Windows.Forms.DialogResult res = System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(1308)), MessageBoxHelper.CheckResString(StringTable.Get(1337)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Event handler for first name textbox to make sure entered
		/// value is reasonably formatted.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		private void FirstNameTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = !this.IsAlphanumeric(this.firstNameTextBox.Text);
			if (e.Cancel)
			{
				System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(1378)), MessageBoxHelper.CheckResString(StringTable.Get(1401)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Event handler for last name textbox to make sure entered
		/// value is reasonably formatted.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		private void LastNameTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			e.Cancel = !this.IsAlphanumeric(this.lastNameTextBox.Text);
			if (e.Cancel)
			{
				System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(1461)), MessageBoxHelper.CheckResString(StringTable.Get(1484)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Event handler for the year textbox to make sure entered
		/// value consists of digits only.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Arguments.</param>
		private void BirthYearTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			if (this.birthYearTextBox.Text.Length > 0)
			{
				string year = this.birthYearTextBox.Text;
				// Only digits are allowed. An empty box passes and reads as 0 through BirthYear.
				for (int i = 0; i < year.Length; ++i)
				{
					if (!char.IsDigit(year[i]))
					{
						e.Cancel = true;
					}
				}
			}
			if (e.Cancel)
			{
				System.Windows.Forms.DialogResult res = System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(1246)), MessageBoxHelper.CheckResString(StringTable.Get(1271)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
			}
		}

		/// <summary>
		/// Checks whether str consists only of letters and digits.
		/// Used for first and last name form elements.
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

		private void FB_Closing(object sender, System.ComponentModel.CancelEventArgs e)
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
		/// Enables the class ID fields when the checkbox is checked.
		/// </summary>
		private void ClassIdCheckBox_CheckedChanged(object sender, System.EventArgs e)
		{
			this.classIdLabel.Enabled = this.classIdCheckBox.Checked;
			this.classIdTextBox.Enabled = this.classIdCheckBox.Checked;
		}

		/// <summary>
		/// Stores that the alternate link was chosen and closes
		/// the form with an OK result.
		/// </summary>
		private void AlternateLink_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
		{
			// The flag is set before the result, so a caller seeing OK can tell this path from the
			// OK button. The OK button's click checks are not run here.
			this.alternateChosen = true;
			this.DialogResult = System.Windows.Forms.DialogResult.OK;
			this.Close();
		}

		/// <summary>
		/// Validating event handler for class id code text box.
		/// </summary>
		/// <param name="sender">Sender.</param>
		/// <param name="e">Event arguments.</param>
		private void ClassIdTextBox_Validating(object sender, System.ComponentModel.CancelEventArgs e)
		{
			// trim off extraneous space chars
			this.classIdTextBox.Text = this.classIdTextBox.Text.Trim();
			//check for junk
			string s = this.classIdTextBox.Text;
			// Same rule as the class code dialog: trim first, then allow only letters, digits and
			// dashes.
			foreach (char c in s)
			{
				if (!(Char.IsLetterOrDigit(c) || c == '-'))
				{
					System.Windows.Forms.DialogResult res = System.Windows.Forms.MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(927)), MessageBoxHelper.CheckResString(StringTable.Get(969)), System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Exclamation);
					e.Cancel = true;
					break;
				}
			}
		}

		/// <summary>
		/// OK button event handler.
		/// Keeps the form open when the class code has a certain prefix
		/// and the email is too short.
		/// </summary>
		private void OkButton_Click(object sender, System.EventArgs e)
		{
			if (this.ClassId.Length > 0)
			{
				// The email length rule applies only to codes with this prefix. It also applies
				// only while the class code box is checked, since ClassId is empty otherwise.
				if (this.ClassId.StartsWith(StringTable.Get(8409)))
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
