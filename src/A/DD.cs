/*
 * Defines a fixed dialog that shows one block of text for the user to copy and takes a pasted code
 * back, plus a class that reads localized resources. DD strips whitespace from any text set
 * through MachineInfoText or OncfText and rewraps it at 40 characters before showing it. The copy
 * and paste buttons move text between those boxes and the clipboard. Closing asks a yes/no
 * question whose wording and deciding answer depend on whether the code box is empty. AppResources
 * creates one shared ResourceManager on first use and exposes each string or image as a static
 * property; the base name and every key come from StringTable by offset.
 */
using ZalriDor;
using A;
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Resources;
using System.Drawing;
using System.Diagnostics;

namespace A
{
	public class DD : Form
	{
		private Button closeButton;
		private Label titleLabel;
		private Label label2;
		private TextBox totalDaysTextBox;
		private Label label4;
		private Label label5;
		private TextBox machineInfoTextBox;
		private Label label1;
		private GroupBox groupBox1;
		private GroupBox groupBox2;
		private GroupBox groupBox3;
		private TextBox oNCFTextBox;
		private Button copyMachInfoButton;
		private Button button1;
		/// <summary>
		/// This field is never assigned, so the null check in Dispose skips it. Child controls are
		/// disposed through the form's Controls collection by base.Dispose.
		/// </summary>
		private Container components;

		public DD()
		{
			this.InitializeComponent();
		}
		protected override void Dispose(bool disposing)
		{
			if (disposing && this.components != null)
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}
		/// <summary>
		/// Creates every control and suspends layout on the form and its three group boxes. It then
		/// applies sizes, text and positions from the DD resources by control name and wires the
		/// three click handlers before resuming layout, so layout does not run after each property
		/// change. AcceptButton is closeButton, so Enter runs onCloseClick. ControlBox is false, so
		/// the form has no title-bar close box. The form's Name comes from StringTable entry 643.
		/// </summary>
		private void InitializeComponent()
		{
			ComponentResourceManager resources = new ComponentResourceManager(typeof(DD));
			this.closeButton = new Button();
			this.titleLabel = new Label();
			this.label2 = new Label();
			this.totalDaysTextBox = new TextBox();
			this.label4 = new Label();
			this.label5 = new Label();
			this.label1 = new Label();
			this.machineInfoTextBox = new TextBox();
			this.groupBox1 = new GroupBox();
			this.button1 = new Button();
			this.oNCFTextBox = new TextBox();
			this.groupBox2 = new GroupBox();
			this.copyMachInfoButton = new Button();
			this.groupBox3 = new GroupBox();
			this.groupBox1.SuspendLayout();
			this.groupBox2.SuspendLayout();
			this.groupBox3.SuspendLayout();
			base.SuspendLayout();
			resources.ApplyResources(this.closeButton, "closeButton");
			this.closeButton.Name = "closeButton";
			this.closeButton.Click += new EventHandler(this.onCloseClick);
			resources.ApplyResources(this.titleLabel, "titleLabel");
			this.titleLabel.FlatStyle = FlatStyle.System;
			this.titleLabel.Name = "titleLabel";
			resources.ApplyResources(this.label2, "label2");
			this.label2.FlatStyle = FlatStyle.System;
			this.label2.Name = "label2";
			resources.ApplyResources(this.totalDaysTextBox, "totalDaysTextBox");
			this.totalDaysTextBox.BorderStyle = BorderStyle.None;
			this.totalDaysTextBox.Name = "totalDaysTextBox";
			this.totalDaysTextBox.ReadOnly = true;
			resources.ApplyResources(this.label4, "label4");
			this.label4.FlatStyle = FlatStyle.System;
			this.label4.Name = "label4";
			resources.ApplyResources(this.label5, "label5");
			this.label5.FlatStyle = FlatStyle.System;
			this.label5.Name = "label5";
			resources.ApplyResources(this.label1, "label1");
			this.label1.FlatStyle = FlatStyle.System;
			this.label1.Name = "label1";
			resources.ApplyResources(this.machineInfoTextBox, "machineInfoTextBox");
			this.machineInfoTextBox.Name = "machineInfoTextBox";
			this.machineInfoTextBox.ReadOnly = true;
			resources.ApplyResources(this.groupBox1, "groupBox1");
			this.groupBox1.Controls.Add(this.button1);
			this.groupBox1.Controls.Add(this.oNCFTextBox);
			this.groupBox1.Controls.Add(this.label5);
			this.groupBox1.FlatStyle = FlatStyle.System;
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.TabStop = false;
			resources.ApplyResources(this.button1, "button1");
			this.button1.Name = "button1";
			this.button1.UseVisualStyleBackColor = true;
			this.button1.Click += new EventHandler(this.onPasteClick);
			resources.ApplyResources(this.oNCFTextBox, "oNCFTextBox");
			this.oNCFTextBox.Name = "oNCFTextBox";
			resources.ApplyResources(this.groupBox2, "groupBox2");
			this.groupBox2.Controls.Add(this.copyMachInfoButton);
			this.groupBox2.Controls.Add(this.machineInfoTextBox);
			this.groupBox2.Controls.Add(this.label4);
			this.groupBox2.FlatStyle = FlatStyle.System;
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.TabStop = false;
			resources.ApplyResources(this.copyMachInfoButton, "copyMachInfoButton");
			this.copyMachInfoButton.Name = "copyMachInfoButton";
			this.copyMachInfoButton.UseVisualStyleBackColor = true;
			this.copyMachInfoButton.Click += new EventHandler(this.onCopyClick);
			resources.ApplyResources(this.groupBox3, "groupBox3");
			this.groupBox3.Controls.Add(this.label1);
			this.groupBox3.Controls.Add(this.label2);
			this.groupBox3.Controls.Add(this.totalDaysTextBox);
			this.groupBox3.FlatStyle = FlatStyle.System;
			this.groupBox3.Name = "groupBox3";
			this.groupBox3.TabStop = false;
			base.AcceptButton = this.closeButton;
			resources.ApplyResources(this, "$this");
			base.ControlBox = false;
			base.Controls.Add(this.groupBox3);
			base.Controls.Add(this.groupBox2);
			base.Controls.Add(this.groupBox1);
			base.Controls.Add(this.titleLabel);
			base.Controls.Add(this.closeButton);
			base.FormBorderStyle = FormBorderStyle.FixedDialog;
			base.MaximizeBox = false;
			base.MinimizeBox = false;
			base.Name = StringTable.Get(643);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			this.groupBox2.PerformLayout();
			this.groupBox3.ResumeLayout(false);
			this.groupBox3.PerformLayout();
			base.ResumeLayout(false);
		}
		/// <summary>
		/// Strips all whitespace first, so text that already holds line breaks (such as the
		/// getter's own output fed back in) is not wrapped twice. It then inserts
		/// Environment.NewLine as it copies. For example, a 45-character input becomes 40
		/// characters, a line break, then 5 characters. Empty input returns empty, and null throws
		/// at text.Length.
		/// </summary>
		private string addLineFeeds(string inStr)
		{
			inStr = this.removeWhiteSpace(inStr);
			StringBuilder outStr = new StringBuilder();
			int col = 0;
			string text = inStr;
			for (int i = 0; i < text.Length; i++)
			{
				char gl = text[i];
				// The pre-increment puts the first break before the 41st character, after which
				// col is reset.
				if (++col > 40)
				{
					outStr.Append(Environment.NewLine);
					col = 0;
				}
				outStr.Append(gl);
			}
			return outStr.ToString();
		}
		/// <summary>
		/// Copies every character for which char.IsWhiteSpace is false, so spaces, tabs, CR and LF
		/// are all dropped. An all-whitespace input yields an empty string.
		/// </summary>
		private string removeWhiteSpace(string inStr)
		{
			StringBuilder outStr = new StringBuilder();
			string text = inStr;
			for (int i = 0; i < text.Length; i++)
			{
				char gl = text[i];
				if (!char.IsWhiteSpace(gl))
				{
					outStr.Append(gl);
				}
			}
			return outStr.ToString();
		}
		/// <summary>
		/// With an empty code box, the prompt defaults to Yes and only No closes the form. With a
		/// code present, the prompt defaults to No (Button2) and only Yes closes it. Any other
		/// answer leaves the dialog open. The text and caption use the same StringTable entries
		/// that AppResources reads for S_MANUALACTIVATELATER and S_MANUALSTEPS_TITLE, and for
		/// S_MANUALSTEPS and S_MANUALNOFILE_TITLE.
		/// </summary>
		private void onCloseClick(object sender, EventArgs e)
		{
			if (this.oNCFTextBox.Text.Length == 0)
			{
				DialogResult result = MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(662)), MessageBoxHelper.CheckResString(StringTable.Get(705)), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button1);
				if (result == DialogResult.No)
				{
					base.Close();
					return;
				}
			}
			else
			{
				DialogResult result = MessageBox.Show(MessageBoxHelper.CheckResString(StringTable.Get(744)), MessageBoxHelper.CheckResString(StringTable.Get(771)), MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk, MessageBoxDefaultButton.Button2);
				if (result == DialogResult.Yes)
				{
					base.Close();
				}
			}
		}
		/// <summary>
		/// Clipboard.SetText throws on an empty string, so this expects MachineInfoText to have
		/// been set with some non-whitespace text. Clear runs first, so other clipboard formats are
		/// dropped too.
		/// </summary>
		private void onCopyClick(object sender, EventArgs e)
		{
			Clipboard.Clear();
			Clipboard.SetText(this.machineInfoTextBox.Text);
		}
		/// <summary>
		/// Routes the clipboard text through OncfText, so it gets the same whitespace stripping and
		/// 40-character wrapping. When the clipboard holds no text, GetText returns an empty string
		/// and the box is cleared.
		/// </summary>
		private void onPasteClick(object sender, EventArgs e)
		{
			this.OncfText = Clipboard.GetText();
		}
		/// <summary>
		/// Write-only. The box holds the wrapped form, so onCopyClick copies text that includes the
		/// inserted line breaks.
		/// </summary>
		public string MachineInfoText
		{
			set
			{
				this.machineInfoTextBox.Text = this.addLineFeeds(value);
			}
		}
		/// <summary>
		/// The getter returns the text as displayed, including line breaks added by the setter or
		/// typed by the user. onCloseClick tests only its length.
		/// </summary>
		public string OncfText
		{
			get
			{
				return this.oNCFTextBox.Text;
			}
			set
			{
				this.oNCFTextBox.Text = this.addLineFeeds(value);
			}
		}
	}
	/// <summary>
	/// Every resource key and the base name are read from StringTable by offset, so renaming a
	/// property does not change which resource it loads.
	/// </summary>
	[DebuggerNonUserCode, GeneratedCode("System.Resources.Tools.StronglyTypedResourceBuilder", "15.0.0.0")]
	internal class AppResources
	{
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static ResourceManager ResourceManager
		{
			get
			{
				// The first read creates the manager from the base name at StringTable entry 812
				// in this assembly and caches it in resourceMan. Later reads reuse the cached
				// manager.
				if (object.ReferenceEquals(AppResources.resourceMan, null))
				{
					ResourceManager temp = new ResourceManager(StringTable.Get(812), typeof(AppResources).Assembly);
					AppResources.resourceMan = temp;
				}
				return AppResources.resourceMan;
			}
		}
		/// <summary>
		/// This is null unless set, and a null culture makes ResourceManager use the current UI
		/// culture. Setting it affects every property below.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Advanced)]
		internal static CultureInfo Culture
		{
			get
			{
				return AppResources.resourceCulture;
			}
			set
			{
				AppResources.resourceCulture = value;
			}
		}
		/// <summary>
		/// Casts whatever object the lookup returns: a missing resource gives null, and an object
		/// that is not a Bitmap throws InvalidCastException.
		/// </summary>
		internal static Bitmap BeeLogo48_48
		{
			get
			{
				object obj = AppResources.ResourceManager.GetObject(StringTable.Get(879), AppResources.resourceCulture);
				return (Bitmap)obj;
			}
		}
		/// <summary>
		/// Each string property makes a single GetString call with its own StringTable key and
		/// resourceCulture. GetString returns null for a key that no culture's resources contain.
		/// </summary>
		internal static string S_APPTITLE1
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(904), AppResources.resourceCulture);
			}
		}
		internal static string S_BADSN
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(927), AppResources.resourceCulture);
			}
		}
		internal static string S_BADSN_THROW
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(942), AppResources.resourceCulture);
			}
		}
		internal static string S_BADSN_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(969), AppResources.resourceCulture);
			}
		}
		internal static string S_BADUSERINFO
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(996), AppResources.resourceCulture);
			}
		}
		internal static string S_BLOCKING
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1023), AppResources.resourceCulture);
			}
		}
		internal static string S_BLOCKING_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1044), AppResources.resourceCulture);
			}
		}
		internal static string S_DAYSREMAINING
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1077), AppResources.resourceCulture);
			}
		}
		internal static string S_DELLICENSE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1108), AppResources.resourceCulture);
			}
		}
		internal static string S_DELLICENSE_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1133), AppResources.resourceCulture);
			}
		}
		internal static string S_DEMOEXPIRED_TEXT
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1170), AppResources.resourceCulture);
			}
		}
		internal static string S_DEMOEXPIRED_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1207), AppResources.resourceCulture);
			}
		}
		internal static string S_INVALIDAGE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1246), AppResources.resourceCulture);
			}
		}
		internal static string S_INVALIDAGE_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1271), AppResources.resourceCulture);
			}
		}
		internal static string S_INVALIDEMAIL
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1308), AppResources.resourceCulture);
			}
		}
		internal static string S_INVALIDEMAIL_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1337), AppResources.resourceCulture);
			}
		}
		internal static string S_INVALIDFN
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1378), AppResources.resourceCulture);
			}
		}
		internal static string S_INVALIDFN_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1401), AppResources.resourceCulture);
			}
		}
		internal static string S_INVALIDKEY
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1436), AppResources.resourceCulture);
			}
		}
		internal static string S_INVALIDKEY_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(108), AppResources.resourceCulture);
			}
		}
		internal static string S_INVALIDLN
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1461), AppResources.resourceCulture);
			}
		}
		internal static string S_INVALIDLN_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1484), AppResources.resourceCulture);
			}
		}
		internal static string S_KEYREQUIRED_TEXT
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1519), AppResources.resourceCulture);
			}
		}
		internal static string S_MACHINE_INFO_TEXT
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1556), AppResources.resourceCulture);
			}
		}
		internal static string S_MAILHOME_EMAIL
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1595), AppResources.resourceCulture);
			}
		}
		internal static string S_MAILHOME_MSG1
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1628), AppResources.resourceCulture);
			}
		}
		internal static string S_MAILHOME_NAME
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1659), AppResources.resourceCulture);
			}
		}
		internal static string S_MAILHOME_SUBJECT
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1690), AppResources.resourceCulture);
			}
		}
		internal static string S_MAILHOME_TEXT
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1727), AppResources.resourceCulture);
			}
		}
		internal static string S_MAILHOME_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1758), AppResources.resourceCulture);
			}
		}
		internal static string S_MANDLG_ACTIVATED
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1791), AppResources.resourceCulture);
			}
		}
		internal static string S_MANDLG_FAIL
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1828), AppResources.resourceCulture);
			}
		}
		internal static string S_MANUALACT_NOCODE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1), AppResources.resourceCulture);
			}
		}
		internal static string S_MANUALACT_NOKEY
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(73), AppResources.resourceCulture);
			}
		}
		internal static string S_MANUALACTIVATELATER
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(662), AppResources.resourceCulture);
			}
		}
		internal static string S_MANUALNOFILE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1855), AppResources.resourceCulture);
			}
		}
		internal static string S_MANUALNOFILE_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(771), AppResources.resourceCulture);
			}
		}
		internal static string S_MANUALSTEPS
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(744), AppResources.resourceCulture);
			}
		}
		internal static string S_MANUALSTEPS_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(705), AppResources.resourceCulture);
			}
		}
		internal static string S_NAG_DLG_NE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1884), AppResources.resourceCulture);
			}
		}
		internal static string S_NOCERTCREATE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1909), AppResources.resourceCulture);
			}
		}
		internal static string S_NOCONNECT
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1938), AppResources.resourceCulture);
			}
		}
		internal static string S_NOCONNECT_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1961), AppResources.resourceCulture);
			}
		}
		internal static string S_NOKEY
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(1996), AppResources.resourceCulture);
			}
		}
		internal static string S_NOSERVER
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(2011), AppResources.resourceCulture);
			}
		}
		internal static string S_NOSIG
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(2032), AppResources.resourceCulture);
			}
		}
		internal static string S_NOTFROMSERVER
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(2047), AppResources.resourceCulture);
			}
		}
		internal static string S_PROMPT_ERRTEXT
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(2078), AppResources.resourceCulture);
			}
		}
		internal static string S_PROMPT_ERRTITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(38), AppResources.resourceCulture);
			}
		}
		internal static string S_REMAINING_TIME
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(2111), AppResources.resourceCulture);
			}
		}
		internal static string S_TRIALREQFAIL
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(2144), AppResources.resourceCulture);
			}
		}
		internal static string S_TRIALREQFAIL_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(2173), AppResources.resourceCulture);
			}
		}
		internal static string S_UNLOCKED
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(2214), AppResources.resourceCulture);
			}
		}
		internal static string S_UNLOCKED_TITLE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(2235), AppResources.resourceCulture);
			}
		}
		internal static string S_WRONGSTATE
		{
			get
			{
				return AppResources.ResourceManager.GetString(StringTable.Get(2268), AppResources.resourceCulture);
			}
		}
		/// <summary>
		/// Instances carry no state, since every member is static.
		/// </summary>
		internal AppResources()
		{
		}
		/// <summary>
		/// Backing cache for ResourceManager, written only by its getter.
		/// </summary>
		private static ResourceManager resourceMan;
		private static CultureInfo resourceCulture;
	}
}
