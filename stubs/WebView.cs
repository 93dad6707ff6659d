// Stand-in for the WebView control of the Windows Community Toolkit
// (Microsoft.Toolkit.Forms.UI.Controls), which the package registry does not serve. It renders
// no page: it shows the address it was asked to navigate to.
using System.ComponentModel;
using System.Windows.Forms;

namespace Microsoft.Toolkit.Forms.UI.Controls
{
	public class WebView : Control, ISupportInitialize
	{
		public void BeginInit()
		{
		}

		public void EndInit()
		{
		}

		public void Navigate(string source)
		{
			this.Text = new System.Uri(source, System.UriKind.Absolute).AbsoluteUri;
			this.Invalidate();
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			TextRenderer.DrawText(e.Graphics, this.Text, this.Font, this.ClientRectangle, this.ForeColor);
		}
	}
}
