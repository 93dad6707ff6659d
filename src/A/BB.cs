/*
 * A fixed, always-on-top tool-window dialog that callers fill through write-only properties
 * (title, label, info text, Yes-button visibility) and then read back through DialogResult and
 * IsPermanentPassword. The three buttons close it with Cancel, Retry or Yes, and Enter and Escape
 * map to Retry and Cancel. Clicking the title, or the help link, passes the stored product ID to
 * MessageBoxHelper. The second link sets a flag and closes the form. ProductID should be set
 * before the dialog is shown, because both handlers read it as it stands.
 */
using ZalriDor;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ZalriDor.Security.Client.Helpers;

namespace A
{
	public class BB : System.Windows.Forms.Form
	{
        private System.Windows.Forms.Label myTitle;
        private System.Windows.Forms.Label myLabel;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button button2;
        private System.Windows.Forms.TextBox textBoxInfo;
        private System.Windows.Forms.Button button5;
        private System.Windows.Forms.LinkLabel linkLabel1;
        private System.Windows.Forms.LinkLabel linkLabel2;
        /// <summary>
        /// Stays 0 unless ProductID is set. Only the title-click and help-link handlers read it.
        /// </summary>
        private int myProductID;
        /// <summary>
        /// Only the second link sets this to true. Closing through any button leaves it false.
        /// </summary>
        private bool myisPermanentPassword = false;

		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;

		public BB()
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
			// InitializeComponent never creates components, so it stays null and the null check
			// skips its disposal.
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(BB));
            this.myTitle = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.button2 = new System.Windows.Forms.Button();
            this.myLabel = new System.Windows.Forms.Label();
            this.textBoxInfo = new System.Windows.Forms.TextBox();
            this.button5 = new System.Windows.Forms.Button();
            this.linkLabel1 = new System.Windows.Forms.LinkLabel();
            this.linkLabel2 = new System.Windows.Forms.LinkLabel();
            this.SuspendLayout();
            // 
            // myTitle
            // 
            resources.ApplyResources(this.myTitle, "myTitle");
            this.myTitle.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.myTitle.ForeColor = System.Drawing.SystemColors.ControlText;
            this.myTitle.Name = "myTitle";
            this.myTitle.Click += new System.EventHandler(this.myTitle_Click);
            // 
            // button1
            // 
            resources.ApplyResources(this.button1, "buttonBack");
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.ForeColor = System.Drawing.SystemColors.ControlText;
            this.button1.Name = "buttonBack";
            // 
            // button2
            // 
            resources.ApplyResources(this.button2, "button2");
            this.button2.DialogResult = System.Windows.Forms.DialogResult.Retry;
            this.button2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.button2.Name = "button2";
            // 
            // myLabel
            // 
            resources.ApplyResources(this.myLabel, "myLabel");
            this.myLabel.FlatStyle = System.Windows.Forms.FlatStyle.System;
            this.myLabel.ForeColor = System.Drawing.Color.Brown;
            this.myLabel.Name = "myLabel";
            // 
            // textBoxInfo
            // 
            resources.ApplyResources(this.textBoxInfo, "UC4");
            this.textBoxInfo.BackColor = System.Drawing.SystemColors.Control;
            this.textBoxInfo.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.textBoxInfo.ForeColor = System.Drawing.Color.Brown;
            this.textBoxInfo.Name = "UC4";
            this.textBoxInfo.ReadOnly = true;
            // 
            // button5
            // 
            resources.ApplyResources(this.button5, "button5");
            this.button5.DialogResult = System.Windows.Forms.DialogResult.Yes;
            this.button5.Name = "button5";
            // 
            // linkLabel1
            // 
            resources.ApplyResources(this.linkLabel1, "linkLabelHelp");
            this.linkLabel1.LinkBehavior = System.Windows.Forms.LinkBehavior.HoverUnderline;
            this.linkLabel1.LinkColor = System.Drawing.SystemColors.HotTrack;
            this.linkLabel1.Name = "linkLabelHelp";
            this.linkLabel1.TabStop = true;
            this.linkLabel1.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel1_LinkClicked);
            // 
            // linkLabel2
            // 
            this.linkLabel2.LinkColor = System.Drawing.SystemColors.InfoText;
            resources.ApplyResources(this.linkLabel2, "linkLabel2");
            this.linkLabel2.Name = "linkLabel2";
            this.linkLabel2.TabStop = true;
            this.linkLabel2.LinkClicked += new System.Windows.Forms.LinkLabelLinkClickedEventHandler(this.linkLabel2_LinkClicked);
            // 
            // BB
            // 
            this.AcceptButton = this.button2;
            resources.ApplyResources(this, "$this");
            this.BackColor = System.Drawing.SystemColors.Control;
            this.CancelButton = this.button1;
            this.ControlBox = false;
            this.Controls.Add(this.linkLabel2);
            this.Controls.Add(this.linkLabel1);
            this.Controls.Add(this.button5);
            this.Controls.Add(this.textBoxInfo);
            this.Controls.Add(this.myLabel);
            this.Controls.Add(this.button2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.myTitle);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "BB";
            this.ShowInTaskbar = false;
            this.TopMost = true;
            this.ResumeLayout(false);
            this.PerformLayout();

		}
		#endregion

        public int ProductID
        {
            set 
            {
                this.myProductID = value;
            }
        }
        public string Title
        {
            set 
            {
                // Writes the caption and the title label together, so myTitle_Click passes the
                // same text that the window shows.
                this.Text = value;
                this.myTitle.Text = value;
            }
        }

        public string Label
        {
            set 
            {
                this.myLabel.Text = value;
            }
        }

        public bool YesButtonVisible
        {
            set 
            {
                // A hidden Yes button can't be clicked, so the dialog can then only end with
                // Cancel, Retry or the second link.
                this.button5.Visible = value;
            }
        }

        public string InfoText
        {
            set
            {
                this.textBoxInfo.Text = value;
            }
        }

        public bool IsPermanentPassword
        {
            get 
            {
                return this.myisPermanentPassword;
            }
        }


        private void myTitle_Click(object sender, System.EventArgs e)
        {
            MessageBoxHelper.ShowMachineIdDialog(this.myProductID, this.myTitle.Text);
        }

        /// <summary>
        /// MessageBoxHelper.ResetLicense runs only after the user answers Yes.
        /// </summary>
        private void linkLabel1_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The prompt and caption texts are looked up by id in StringTable and passed through
            // CheckResString before the modal Yes/No box is shown over this form.
            if (DialogResult.Yes == MessageBox.Show(this, MessageBoxHelper.CheckResString(StringTable.Get(1108)), MessageBoxHelper.CheckResString(StringTable.Get(1133)), MessageBoxButtons.YesNo)) 
            {
                MessageBoxHelper.ResetLicense(this.myProductID);
            }
        }

        private void linkLabel2_LinkClicked(object sender, System.Windows.Forms.LinkLabelLinkClickedEventArgs e)
        {
            // The flag is set before Close so that a caller can read it after ShowDialog returns.
            this.myisPermanentPassword = true;
            Close();
        }
    }
}
