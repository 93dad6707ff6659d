using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

/// <summary>
/// Runs a job that shows modal dialogs and answers each dialog it sees with Cancel, recording
/// the type names of the dialogs in the order they were shown.
/// </summary>
internal static class DialogCloser
{
	public static List<string> Run(Action job)
	{
		List<string> seen = new List<string>();
		HashSet<Form> answered = new HashSet<Form>();
		Timer timer = new Timer { Interval = 300 };
		timer.Tick += (s, e) =>
		{
			foreach (Form form in Application.OpenForms.Cast<Form>().Where(f => f.Modal && answered.Add(f)).ToList())
			{
				seen.Add(form.GetType().Name);
				form.DialogResult = DialogResult.Cancel;
			}
		};
		timer.Start();
		try
		{
			job();
		}
		finally
		{
			timer.Stop();
			timer.Dispose();
		}
		return seen;
	}
}
