/*
 * xUnit tests that drive MessageBoxHelper's public jobs and check them through return values, the
 * dialogs that DialogCloser records, and files left in the user's folders. A test that shows
 * dialogs runs its job inside DialogCloser.Run, which cancels each modal form, so the expected
 * type names list the dialogs in the order they appeared. The file tests build their paths from
 * ProductId under special folders and delete them in finally blocks, so a failed assertion leaves
 * no file behind.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Windows.Forms;
using A;
using Xunit;
using ZalriDor;

/// <summary>
/// One test for each job of MessageBoxHelper, called as the host calls it. The hidden strings
/// read as empty and this machine has no licence server, so each job ends as it does offline.
/// </summary>
[Collection("dialogs")]
public class JobTests
{
	/// <summary>
	/// Serves both as the product id passed to each job and as the file name of the licence and log
	/// files used below.
	/// </summary>
	private const int ProductId = 7340021;

	[Fact]
	public void CheckWithNoLicenceAsksForAKeyThenReportsTheErrorAndFails()
	{
		// Starts as true so the assertion fails if the job never assigns a result.
		bool result = true;
		List<string> shown = DialogCloser.Run(() =>
			result = MessageBoxHelper.DoTrialandRegisterCheck(ProductId, "1.0", "Example", "Example Licence", true, null));
		Assert.False(result);
		Assert.Equal(new[] { "EnterActivationKeyForm", "DlgTrialConnect" }, shown);
	}

	[Fact]
	public void MachineIdDialogShowsAndCloses()
	{
		List<string> shown = DialogCloser.Run(() => MessageBoxHelper.ShowMachineIdDialog(ProductId, "Example"));
		Assert.Equal(new[] { "MachineInfo" }, shown);
	}

	[Fact]
	public void ValidateRejectsEmptyAndMalformedKeys()
	{
		Assert.False(MessageBoxHelper.ValidateKeyCode(ProductId, string.Empty));
		Assert.False(MessageBoxHelper.ValidateKeyCode(ProductId, "ABCD-0000000000000000"));
		Assert.False(MessageBoxHelper.ValidateKeyCode(ProductId, "not a key"));
	}

	[Fact]
	public void ResetDeletesTheStoredLicence()
	{
		string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), ProductId.ToString());
		// The stored licence is a file in the Personal folder named by the product id, and Load
		// reports a licence present for this minimal content.
		File.WriteAllText(path, "<licence/>");
		try
		{
			string name, code, first, second, third;
			Assert.True(LicenseStore.Load(ProductId, 0, out name, out code, out first, out second, out third));
			MessageBoxHelper.ResetLicense(ProductId);
			Assert.False(File.Exists(path));
			// After the reset, Load must also fail, not just find the file gone.
			Assert.False(LicenseStore.Load(ProductId, 0, out name, out code, out first, out second, out third));
		}
		finally
		{
			File.Delete(path);
		}
	}

	[Fact]
	public void EncryptFailsWithTheBlankHiddenKey()
	{
		Assert.ThrowsAny<Exception>(() => MessageBoxHelper.EncryptData(Encoding.UTF8.GetBytes("data")));
	}

	[Fact]
	public void NagTextIsEmptyOffline()
	{
		Assert.Equal(string.Empty, MessageBoxHelper.GetNagText(ProductId, "1.0", 3, "text"));
	}

	[Fact]
	public void UpdateFindsNothingOffline()
	{
		string url, version, info;
		Assert.False(MessageBoxHelper.CheckForUpdate(ProductId, "1.0", out url, out version, out info));
		// String concatenation treats null as empty, so this passes whether the three outs are
		// empty or null.
		Assert.Equal(string.Empty, url + version + info);
	}

	[Fact]
	public void InstallRunsToItsEnd()
	{
		// This test passes as long as the call returns without throwing.
		MessageBoxHelper.StartUpSubscriptionManager(ProductId, 1);
	}

	[Fact]
	public void ShowUrlReportsAFailedStartOnlyToAnOwner()
	{
		using (Form owner = new Form())
		{
			// An address made of a null character fails to start, which drives the failure path.
			// With an owner the test expects one MessageBoxForm, and with a null owner it expects
			// no dialog at all.
			Assert.Equal(new[] { "MessageBoxForm" }, DialogCloser.Run(() => MessageBoxHelper.ShowUrl(owner, "\0")));
		}
		Assert.Empty(DialogCloser.Run(() => MessageBoxHelper.ShowUrl(null, "\0")));
	}

	[Fact]
	public void InfoLogAppendsTheEventDetail()
	{
		string path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), ProductId.ToString());
		try
		{
			MessageBoxHelper.InfoLog("event", "first detail", ProductId);
			MessageBoxHelper.InfoLog("event", "second detail", ProductId);
			string log = File.ReadAllText(path);
			// Comparing positions checks that the second call appended after the first and did not
			// overwrite the file.
			Assert.True(log.IndexOf("first detail") < log.IndexOf("second detail"));
		}
		finally
		{
			File.Delete(path);
		}
	}
}
