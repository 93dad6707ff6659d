/*
 * Runs one library call chosen by the first argument and prints what it returns. The second
 * argument is the product ID, parsed as an int, and an optional third argument feeds the commands
 * that take text. The exit code is 2 for too few arguments or an unknown command, 1 when the
 * chosen call throws, and 0 otherwise.
 */
using System;
using System.Drawing;
using System.Text;
using ZalriDor;

// Plays the host program: calls one public job of the library and prints what it returns.
// Usage: Example.exe COMMAND PRODUCTID [ARGUMENT]
internal static class Program
{
	private const string PackageName = "1.0";
	private const string ProductName = "Example";
	private const string LicenseName = "Example Licence";

	/// <summary>
	/// The main thread runs in a single-threaded apartment, which the Windows Forms dialogs opened
	/// by several commands expect.
	/// </summary>
	[STAThread]
	private static int Main(string[] args)
	{
		if (args.Length < 2)
		{
			Console.WriteLine("usage: Example.exe check|machineid|validate KEY|reset|encrypt TEXT|nag|update|install|url URL|log TEXT PRODUCTID");
			return 2;
		}
		string command = args[0];
		int productId = int.Parse(args[1]);
		// A missing third argument becomes an empty string, so "validate" with no key passes "" to
		// ValidateKeyCode.
		string argument = args.Length > 2 ? args[2] : string.Empty;
		try
		{
			switch (command)
			{
				case "check":
					Console.WriteLine("check: " + MessageBoxHelper.DoTrialandRegisterCheck(productId, PackageName, ProductName, LicenseName, true, SystemIcons.Application));
					break;
				case "machineid":
					MessageBoxHelper.ShowMachineIdDialog(productId, ProductName);
					Console.WriteLine("machineid: closed");
					break;
				case "validate":
					Console.WriteLine("validate: " + MessageBoxHelper.ValidateKeyCode(productId, argument));
					break;
				case "reset":
					MessageBoxHelper.CheckForResetFile(productId);
					MessageBoxHelper.ResetLicense(productId);
					Console.WriteLine("reset: done");
					break;
				case "encrypt":
					byte[] encrypted = MessageBoxHelper.EncryptData(Encoding.UTF8.GetBytes(argument));
					Console.WriteLine("encrypt: " + Convert.ToBase64String(encrypted));
					// The bytes from EncryptData go straight back into DecryptData and are printed
					// as UTF-8, so both output lines can be compared with the input.
					Console.WriteLine("decrypt: " + Encoding.UTF8.GetString(MessageBoxHelper.DecryptData(encrypted)));
					break;
				case "nag":
					Console.WriteLine("nag: '" + MessageBoxHelper.GetNagText(productId, PackageName, 0, string.Empty) + "'");
					break;
				case "update":
					string url, version, info;
					bool found = MessageBoxHelper.CheckForUpdate(productId, PackageName, out url, out version, out info);
					Console.WriteLine("update: " + found + " url='" + url + "' version='" + version + "' info='" + info + "'");
					break;
				case "install":
					MessageBoxHelper.StartUpSubscriptionManager(productId, 1);
					Console.WriteLine("install: done");
					break;
				case "url":
					MessageBoxHelper.ShowUrl(null, argument);
					Console.WriteLine("url: done");
					break;
				case "log":
					MessageBoxHelper.InfoLog(ProductName, argument, productId);
					Console.WriteLine("log: done");
					break;
				default:
					Console.WriteLine("unknown command: " + command);
					return 2;
			}
		}
		catch (Exception e)
		{
			// Concatenating the exception prints its ToString, which includes the type, message
			// and stack trace.
			Console.WriteLine(command + " failed: " + e);
			return 1;
		}
		return 0;
	}
}
