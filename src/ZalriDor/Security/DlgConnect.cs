/*
 * Shows a small topmost tool window with three labels, whose text and layout are loaded from the
 * form's resources. It has no buttons, control box or event handlers, so the code that shows it is
 * the one that must close it. Its only work is building the controls in the constructor and
 * releasing the designer container on dispose.
 */
#region Imports
using System.Windows.Forms;
using System.Drawing;
using System.ComponentModel;
#endregion

namespace ZalriDor.Security
{
	/// <summary>
	/// Dialog for connecting to activate server
	/// </summary>
	public class DlgConnect : Form
	{
		#region Private variables
		private System.Windows.Forms.Label lblInformation;
		private System.Windows.Forms.Label lblServerComment;
		private System.Windows.Forms.Label lblWaitMsg;
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private System.ComponentModel.Container components = null;
		#endregion
		#region Constructor
		/// <summary>
		/// Initializes the connection dialog
		/// </summary>
		public DlgConnect()
		{
			// The label fields stay null until this runs, so nothing may touch them before the
			// constructor finishes.
			InitializeComponents();
		}
		#endregion
		#region Disposing
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// Managed components are released only on an explicit Dispose; on the finalizer path
			// only the base cleanup runs.
			if( disposing )
			{
				// Nothing in this class assigns components, so the null check keeps Dispose from
				// throwing.
				if (components != null) 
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
			// Looks up each control's text, size and position in the resources tied to the
			// DlgConnect type.
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DlgConnect));
			this.lblInformation = new System.Windows.Forms.Label();
			this.lblServerComment = new System.Windows.Forms.Label();
			this.lblWaitMsg = new System.Windows.Forms.Label();
			// Layout stays suspended until ResumeLayout and PerformLayout at the end, so it is
			// computed once after every control is set up.
			this.SuspendLayout();
			#endregion
			#region Name Initializations
			this.lblInformation.Name = "lblInformation";
			this.lblServerComment.Name = "lblServerComment";
			this.lblWaitMsg.Name = "lblWaitMsg";
			this.Name = "DlgConnect";
			#endregion
			#region Resources Initializations
			// Resources are applied first, so the properties set after each call override any
			// matching resource value.
			resources.ApplyResources(this.lblInformation, "lblInformation");
			this.lblInformation.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.lblServerComment, "lblServerComment");
			this.lblServerComment.FlatStyle = System.Windows.Forms.FlatStyle.System;
			resources.ApplyResources(this.lblWaitMsg, "lblWaitMsg");
			this.lblWaitMsg.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.lblWaitMsg.ForeColor = System.Drawing.SystemColors.ControlDark;
			// The "$this" key applies the form's own resource entries, such as its size and title.
			resources.ApplyResources(this, "$this");
			#endregion
			#region Add controls
			this.BackColor = System.Drawing.SystemColors.Control;
			// With the control box hidden and no buttons added, the window has no close control of
			// its own.
			this.ControlBox = false;
			this.Controls.Add(this.lblWaitMsg);
			this.Controls.Add(this.lblServerComment);
			this.Controls.Add(this.lblInformation);
			this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.ShowInTaskbar = false;
			this.SizeGripStyle = System.Windows.Forms.SizeGripStyle.Hide;
			this.TopMost = true;
			this.ResumeLayout(false);
			this.PerformLayout();
			#endregion

		}
		#endregion
	}
}
