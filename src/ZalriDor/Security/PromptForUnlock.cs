/*
 * A fixed-size modal dialog built wholly in code, with a key box, a multiline code box and OK and
 * Cancel buttons. The caller sets bIsBuyKey and sActivationKey before showing it. After it closes,
 * the caller reads bHasUnlockCode and sUnlockCode. The properties read and write the controls
 * directly, so the text boxes hold all the state.
 */
using System.Drawing;
using System.Windows.Forms;

namespace ZalriDor.Security
{
	/// <summary>
	/// Asks for an unlock code that the user already has. With a buy key, the key is shown and
	/// can be corrected; it is read back when no unlock code is given.
	/// </summary>
	public class PromptForUnlock : Form
	{
		private Label keyLabel;
		private TextBox keyTextBox;
		private Label unlockLabel;
		private TextBox unlockTextBox;
		private Button okButton;
		private Button cancelButton;

		public PromptForUnlock()
		{
			keyLabel = new Label { Text = "Activation key:", Location = new Point(12, 15), AutoSize = true };
			// The key box starts disabled, so the key is shown but cannot be edited until
			// bIsBuyKey is set to true.
			keyTextBox = new TextBox { Location = new Point(120, 12), Width = 300, Enabled = false };
			unlockLabel = new Label { Text = "Unlock code:", Location = new Point(12, 45), AutoSize = true };
			unlockTextBox = new TextBox { Location = new Point(120, 42), Width = 300, Height = 80, Multiline = true };
			// Giving each button a DialogResult closes the modal dialog with that result, with no
			// click handlers needed.
			okButton = new Button { Text = "OK", Location = new Point(264, 132), DialogResult = DialogResult.OK };
			cancelButton = new Button { Text = "Cancel", Location = new Point(345, 132), DialogResult = DialogResult.Cancel };
			Controls.AddRange(new Control[] { keyLabel, keyTextBox, unlockLabel, unlockTextBox, okButton, cancelButton });
			AcceptButton = okButton;
			CancelButton = cancelButton;
			ClientSize = new Size(432, 167);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			MaximizeBox = false;
			MinimizeBox = false;
			StartPosition = FormStartPosition.CenterScreen;
			Text = "Unlock";
		}

		/// <summary>
		/// The flag is stored as the key box's Enabled state and not in a field, so reading it
		/// always reflects the box as it is now.
		/// </summary>
		public bool bIsBuyKey
		{
			get { return keyTextBox.Enabled; }
			set { keyTextBox.Enabled = value; }
		}

		public string sActivationKey
		{
			get { return keyTextBox.Text.Trim(); }
			set { keyTextBox.Text = value; }
		}

		public bool bHasUnlockCode
		{
			// False on Cancel or when the window is closed. Also false on OK when only whitespace
			// was typed, because sUnlockCode trims.
			get { return DialogResult == DialogResult.OK && sUnlockCode.Length > 0; }
		}

		public string sUnlockCode
		{
			get { return unlockTextBox.Text.Trim(); }
		}
	}
}
