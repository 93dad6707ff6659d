/*
 * Runs a desktop product's licence and trial check. DoTrialandRegisterCheck reads a
 * SubscriptionStatusInfo from NB.CA and, by its Status, shows the trial, buy, activation or
 * renewal dialogs; each of these can loop back through ShowRegisteredMessageBox or
 * RegisterProduct. Keys typed into those dialogs pass ValidateKeyCode, and then either an online
 * path or an offline path. The online path builds XML, signs it with GetSigningKey, encrypts it
 * with GetProductKey and sends both to a service client using LongTimeout and default proxy
 * credentials. The offline path opens a URL in the browser and accepts a pasted code. Shared
 * static state covers the cached ResourceManager, strings loaded from StringTable, and a
 * per-product log file written by InfoLog and read back by SendErrorReport.
 */
using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Net;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using System.Xml;
using Microsoft.Win32;
using ZalriDor.Security;
using ZalriDor.Security.Client.Helpers;
using ZalriDor.Security.Client.Helpers.Dialogs;
using A;

namespace ZalriDor
{
	/// <summary>
	/// Holds only static members; callers use the class name directly, and every dialog it shows is
	/// modal and blocks the calling thread until closed.
	/// </summary>
	public class MessageBoxHelper
	{
		/// <summary>
		/// Win32 connected-state query. It returns true when the system reports any connection. The
		/// out value receives connection flags, and the second argument must be zero.
		/// </summary>
		[DllImport("wininet.dll")]
		private extern static bool InternetGetConnectedState( out int Description, int ReservedValue );
		/// <summary>
		/// Protected so the class cannot be created from outside; everything else is static, so an
		/// instance would carry no state.
		/// </summary>
		protected MessageBoxHelper()
		{
		}

		/// <summary>
		/// Assigned as Timeout on every service client before a call, so each certificate,
		/// user-info, install, nag-text and update request uses this same limit.
		/// </summary>
		private const int LongTimeout = 10000;

		#region Resource string names
		private const string IDS_TRIAL1 = "S_REMAINING_TIME";
		private const string IDS_TRIAL2 = "S_DAYSREMAINING";
		private const string IDS_TRIAL_ENDED = "S_DEMOEXPIRED_TITLE";
		private const string IDS_TRIAL_ENDED1 = "S_DEMOEXPIRED_TEXT";
		private const string IDS_UNLOCK_TITLE = "S_UNLOCKED";
		private const string IDS_UNLOCK_TITLE1 = "S_UNLOCKED_TITLE";
		private const string IDS_INVALID_TITLE = "S_INVALIDKEY";
		private const string IDS_INVALID_TITLE1 = "S_INVALIDKEY_TITLE";
		private const string IDS_MACHINE_INFO = "S_MACHINE_INFO_TEXT";
		private const string IDS_CANNTCONNECT_TITLE = "S_MAILHOME_TEXT";
		private const string IDS_CANNTCONNECT_TITLE1 = "S_MAILHOME_TITLE";
		private const string IDS_CANNTCONNECT_BODY = "S_MAILHOME_MSG1";
		private const string IDS_MAILHOME_NAME = "S_MAILHOME_NAME";
		private const string IDS_MAILHOME_EMAIL = "S_MAILHOME_EMAIL";
		private const string IDS_MAILHOME_SUBJECT = "S_MAILHOME_SUBJECT";
		private const string IDS_PROMPT_ERROR_TITLE = "S_PROMPT_ERRTITLE";
		private const string IDS_PROMPT_ERROR = "S_PROMPT_ERRTEXT";
		#endregion Resource string names
		private const string CertFileName = "1.0";
		private const string TrialUrlHash = "/RBnb2kBan6ArTdREB4pfEyUrTdHEFoNZm7Srg99RlFVfBCOk3F8ZEEifBjKhnIMfHIdeX3WrSFBGFAvS2zX+Btab08SSnu0hgZjHHYhJXG4mRN3GBQQVgOrmCN9VEsAQ2PRp3VmfXtXIHGtjA1QFhs+ekap8TtQX0w3eWyyiBNMFnEIIVuo7ht2S3MDI2WPu3RHb3srQhmMoyZtXmYHYlCGhBF1ZEU0RW+j9XJWaHgOXxCZ9SYETBQNJkW5+HcFXR9YPGWOpTdYW1FaL22ZsS1aS0wQLWmwgAAIAWccY0ePpCxAEB5LQXugiidNeEMIZk3f";
		private const string BuyUrlHash1 = "jRBnb6kBanWA3TdREN4pfEeU3TdHEJoNZmXS3g99RpFVfBuO43F8ZIEifBPK9nIMfLIdeXbW3SFBGJAvS2fXiBtab48SSnC09gZjHLYhJXq46RN3GNQQVgir6CN9VIsAQ2jR13VmfbtXIHqt/A1QFts+ek2pgTtQX4w3eWey+BNMFrEIIVConht2S7MDI26Py3RHb7srQhKM0yZtXqYHYluG9BF1ZIU0RWSjhXJWaLgOXxuZhSYETNQNJk65iHcFXd9YPG6O1TdYW5FaL2aZwS1aS4wQLWKw8AAIAaccY0yP1CxAEN40LQjWyW1+G9AwanaG/BVYWIoeSnet5CRBQqQuQAyu3A9EeoUzR0iV5HAGRdoAWlnW3hBxd5ITIXqi52lxW6gmI1eo6y0BepIAfUGpwgxabYEAfBqE1iFlE99YPHPfjRMKV7sGVlOk4iBCX4QhIUjR5gxnR4wAXhev0zVlT5EBS263xHZsb4scalGGwBNsaq0Pdnuz0HBBSKAgYRqNhylde9oWZxqX5xRuH5oLUEfW5SFCZZYVelTcjH4bf9xYV3Pf/gwAVLBWYWaM4A5FXNEWI3OQhBFybI0VURu0gylRe7UeYnm7gxFwYoQsQ2bS9wgAW80Ra1C4mhsFS5YWZ0St5xdwYtVQR2rVyyRCT4AOI1nUngBAY7NZLh/O9RIKEqY1LXOw3zdDdpIRREfW2DpBf7UyKgiq0AxNZ7M2fXer8w5Tf9ATIhLY2DtZHYoOY3CM6QhuXrEHfRql1gYAa44JXGmI0g0EZ6MFcGK45QRkXqESRlTSxhhlE99YPGewj359QJQBYVCE4HwEfbMUQEuzxjVCYtVXdWSs9HphAYgjehHX1XNYGK8teXGDxAt1TbcxJ2aVwTVYe4wMS3q5gABdFopUQBGXgBMGAdI+IHaswnpYGNpWQUyu1TJfatEpdB7cjW19QJQBYVCE4HwIatwLKgythBZnWYEzVkeXyCF2XqwCQHmT3RV1QJAAeWmAgzRZQJJRdk+Y1CdOW9tVcke313VdaKcWe0fR1RVEYKVLZXSP2iBFYaU1QVqU+xZRHIYgPBvUyyoHR6oda3fW+Cl3a4MPSQiS5i5wZdYSVWKX9BR7HIgudEXO1g8DTaZWIkWZ+Bt5aa8WdW6I4AhxWaRUJkyCwyRuWaksK3PYySFwTIgROGqE9zN6V6dZLwylj34bfLElWEaY5yNYW4da";
		private const string BuyUrlHash3 = "nWBnb6kxa2WgzUdREN4ZfVe0zUdHEJsZSF+RzGZ8GKQGVXXq4GB1f9c+eEGokGhRaqwHSleg5wRuVNcjI3mWlgFZG4cASASy7GUBXK8iSlqH+AZ2VLVtWwax6F9EZqNmaEW38lV7HopgWlqm93x6eJQbXGGw4lBwRqgNZWuXwl5BbIslQXSy2VBiZq1hRnuT+GVTb7U+egWKkGdRfaAcdkui2AQbHNMcfVWRl0EMeM0HIFKl0WtgZaQTcQuZkkdue99oPX6uxUdYW5FqLna50V1aS4wgLHKQ4HAIAacsYlyvxFxAEN4ELAWm2WBZdrsQSximkmFYdtYgZ1uKzUJmXNQzZXK76AB+T4A4Y3bu91FubNpnRnS2xkZSXM0GfQOs7wp+Y9Y6IwKU6F5bGdtneHiFinkMTNATIFeXy2tlE99oPWP/nWMKHNcnYlqxlmBiR4ABX0D41FNbX5E+QFik6ApQGbpmXVa12EF5VKMCdV3q41kNHqUcdF/5+UpeS4NsKnmQ2H9iaI8MVgG55wVtY7MZe0GM+UJ6aatmZmL8nA4bf9xoVmP/9wB3SMk9IUXz42VNVpMYQ3G05AJ4GqQ2anuY9EdfQqN/Z3iImUFdf7gfQUa79gYEVKAiSkXq1llgHdUEfwGM439wFq85Rlv3x31hHqhkfAqt9FdDZ7NpLw/u5WIKEqYFLGGb40J9aIUxaguO93BzYIV7YwSkl1R6bdobWXvzy1dXeJg4aACE2wFMX9JmRl24w1pMfI0DJl2T0gtjRtoMdn6F7FFgG6YXWnS7mAV2ac0ZJwWM9AZlE99oPXeQnw59QJQxYECk8AwCbYwdUUqA6gVHZdFhXAOH80N3TIMjdhiZzEpnG7UEXGSZkWBnSpUHfwK380pBRrInXUL56kEGX6FmcXiV73diGbIEOXeK035bHpoyZ1e470QDVocRZQ78nR19QJQxYECk8AwIatwzcUHylVxfabohQwOHjmdGZbIfeGT2kBlOV4syYGmG2UZgG7IXQESs1gMMQpMeXlij40hxTIk5UXqwyn1/QJc1SkKomEV+RLBhSAeFmVZjHI4sV3KzlUhAH9JtIgOK4EJYQ5URfHDq715GR6Q6dVWO8WoNQtsceF+2yRlnQK0ZZFj4+0VkXJZgaAOlxEENdooyUECI0VcHaIYiSxyilFZmd4cCW3i11lF9Z6dpLhyFnw4bfLEVWVa491NYW4dq";
		private const string HelpUrlHash = "zdBnb3kBan6DnfdREA4pfEyXnfdHEAJXeFHSxOYAYGoleW+Rn9UCR2Yoem+3uuwCQXknY12SwrJAQ3cXJWCTttVGVGYmOAfaqfNWF3srZ26JvcdwRHkMUnq7nvBYHEs9SmaXmOxAQR0valrUuudXbHETRny2s/JdZ2NSQ12lkMpsZgYudEvUvtdlY1AgSWOkkLt9RUdUI0KLueN+RmMFV1Kpp7FOSVlVal6LgrBuS3YmZ3GSg9Z8SWhVVFuzksgNaw9YPGWNlfdYW0FaL22age1aS1wQLWmzsMAIAXccY0eMlOxAEA5LQXujuudNeFMIZk3c";

		/// <summary>
		/// XOR pattern that UnmaskKey applies, cycling over the decoded bytes of one StringTable
		/// entry. Each of the four masks pairs with exactly one key getter below.
		/// </summary>
		private static readonly byte[] DataEncryptMask = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // placeholder
		private static readonly byte[] DataDecryptMask = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // placeholder
		private static readonly byte[] ProductKeyMask = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // placeholder
		private static readonly byte[] SigningKeyMask = new byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 }; // placeholder

		/// <summary>
		/// Name prefix of the per-product log file; InfoLog appends to it and SendErrorReport reads
		/// it back, so both must build the path the same way.
		/// </summary>
		private static string pcPackageLoc = StringTable.Get( 16313 );
		/// <summary>
		/// Composite format whose {0} slot receives the URL-encoded offline request in
		/// ActivateOffline; its length counts toward the 2048-character cap applied there.
		/// </summary>
		private static string BuyUrlFormat = StringTable.Get( 16344 );
		/// <summary>
		/// Address that RenewSubscription posts its three form fields to.
		/// </summary>
		private static string SubscriptionUrl = StringTable.Get( 16459 );
		/// <summary>
		/// Element names shared by the XML requests built in UploadUserInfo, UploadInstallStatus,
		/// GetNagText and CheckForUpdate; changing one changes every request that uses it.
		/// </summary>
		private static string ElementProductId = StringTable.Get( 4758 );
		private static string ElementMachineId = StringTable.Get( 6013 );
		private static string ElementDays = StringTable.Get( 16570 );
		private static string ElementText = StringTable.Get( 16579 );
		private static string ElementVersion = StringTable.Get( 5984 );
		private static string ElementFlag = StringTable.Get( 16592 );
		private static string ElementActivationKey = StringTable.Get( 5305 );
		private static string ElementCulture = StringTable.Get( 16599 );

		/// <summary>
		/// Created on first use by GetResManager and reused afterwards; every CheckResString call
		/// goes through it.
		/// </summary>
		private static System.Resources.ResourceManager resources = null;

		public static string DefaultLanguage = string.Empty;

		public static string GO = string.Empty;

		/// <summary>
		/// Appends one entry: a header line built from the event name and the current UTC time,
		/// then the detail text. Any I/O error is swallowed, so a logging failure never reaches the
		/// many callers that log from inside their own error handlers.
		/// </summary>
		public static void InfoLog( string sEventName, string sEventDetail, int iProductId )
		{
			StreamWriter sw = null;
			try
			{
				string path = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), StringTable.Get( 3736 ) );
				// File.AppendText does not create missing folders, so the application-data
				// subfolder must exist before the writer is opened.
				if( !Directory.Exists( path ) )
				{
					Directory.CreateDirectory( path );
				}
				// One file per product id, for example products 3 and 4 log to different files.
				// SendErrorReport rebuilds this exact path to attach the log.
				sw = File.AppendText( Path.Combine( path, pcPackageLoc + StringTable.Get( 6954 ) + iProductId ) );
				// The StringTable format receives the event name as its first argument and the UTC
				// timestamp string as its second.
				sw.WriteLine( StringTable.Get( 8187 ), sEventName, DateTime.UtcNow.ToString() );
				sw.WriteLine( sEventDetail );
				sw.Flush();

			}
			catch
			{
			}
			finally
			{
				// Runs even when writing failed, so the file handle is released on every path.
				if( sw != null )
				{
					sw.Close();
				}
			}
		}

		/// <summary>
		/// Reports only what the local connected-state query says; no server is contacted, so true
		/// does not guarantee the service URLs are reachable. The flags are discarded.
		/// </summary>
		public static bool IsOnLine()
		{
			int iDescription;
			return InternetGetConnectedState( out iDescription, 0 );
		}

		/// <summary>
		/// Lazily builds the manager for the executing assembly from a base name in StringTable,
		/// then returns the same instance on every later call.
		/// </summary>
		public static ResourceManager GetResManager()
		{
			if( resources == null )
				resources = new ResourceManager( StringTable.Get( 812 ), Assembly.GetExecutingAssembly() );
			return resources;
		}

		/// <summary>
		/// Starts from a fallback made of a fixed prefix plus the key, so a missing resource shows
		/// its key instead of a blank. A found string has a marker token replaced by
		/// Environment.NewLine. Lookup exceptions leave the fallback in place.
		/// </summary>
		public static string CheckResString( string str )
		{
			string rs = StringTable.Get( 8276 ) + str;
			try
			{
				string res = GetResManager().GetString( str );
				if( res != null )
				{
					rs = res.Replace( StringTable.Get( 8309 ), Environment.NewLine );
				}
			}
			catch
			{
			}
			return rs;
		}
		// Check for Trial status, process it if it is in Trial mode.
		// Do complete Registration check.
		// Returns true if product in trial mode and there are remaining days
		//         true if unlocked
		//         false all other cases
		public static bool DoTrialandRegisterCheck( int iProductId, string sPackageName,
			string sProductName, string sLicenseName, bool bShowUnlockMessage, Icon WinIcon )
		{
			// Convenience overload that never forces the trial to be prolonged.
			return DoTrialandRegisterCheck( iProductId, sPackageName, sProductName, sLicenseName,
				bShowUnlockMessage, false, WinIcon );
		}

		public static bool DoTrialandRegisterCheck( int iProductId, string sPackageName,
			string sProductName, string sLicenseName, bool bShowUnlockMessage, bool bForceProlong,
			Icon WinIcon )
		{
			// Overload that turns off both the forced buy-dialog check and the forced connection.
			return DoTrialandRegisterCheck( iProductId, sPackageName, sProductName, sLicenseName,
				bShowUnlockMessage, bForceProlong, false, false, WinIcon
				);
		}

		/// <summary>
		/// Returns true when the product may run: unlocked, trial with time left or forced, a key
		/// accepted, or a renewal that succeeded. Any exception is shown in a message box and
		/// yields false.
		/// </summary>
		public static bool DoTrialandRegisterCheck( int iProductId, string sPackageName,
			string sProductName, string sLicenseName, bool bShowUnlockMessage, bool bForceProlong,
			bool bForceCBCheck, bool bForceConnection, Icon WinIcon )
		{
			bool bResult = false;
			// Runs before the status is read, so a reset file beside the executable clears the
			// stored licence and the switch below sees the resulting status.
			CheckForResetFile( iProductId );
			try
			{
				SubscriptionStatusInfo psSubscriptionResult = NB.CA( iProductId );
				// Forcing prolongation relabels an expired trial as a running trial, so the trial
				// dialog is shown even at zero minutes left.
				if( ( bForceProlong ) && ( SubscriptionStatus.IDS_TRIAL_EXPIRED == psSubscriptionResult.Status ) )
				{
					psSubscriptionResult.Status = SubscriptionStatus.IDS_TRIAL;
				}
				switch( psSubscriptionResult.Status )
				{
					// Unlocked needs no interaction and shows no dialog.
					case SubscriptionStatus.IDS_UNLOCKED:
						bResult = true;
						break;
					// Expired trials and upgrades both go to the buy dialog, whose result is
					// returned as is.
					case SubscriptionStatus.IDS_TRIAL_EXPIRED:
					case SubscriptionStatus.IDS_UPGRADE_NEEDED:
						{
							bResult = ShowBuyMessageBox( iProductId, sPackageName, sProductName, sLicenseName, bForceCBCheck, WinIcon );
							break;
						}
					case SubscriptionStatus.IDS_TRIAL:
						// With 0 minutes left and no forcing, the else branch offers the buy
						// dialog instead of the trial dialog.
						if( ( psSubscriptionResult.MinutesLeft > 0 ) || ( bForceProlong ) )
						{
							ShowTrialMessageBox( iProductId, sPackageName, sProductName, psSubscriptionResult.MinutesLeft, sLicenseName, bForceProlong, WinIcon );
							// Both branches return true once the trial dialog closes; only with
							// bShowUnlockMessage is the extra NB.CA call made, and its result is
							// ignored.
							if( bShowUnlockMessage )
							{
								NB.CA( iProductId, sPackageName, false );
								bResult = true;
							}
							else
							{
								bResult = true;
							}
						}
						else
						{
							// A key accepted from the buy dialog still needs the following NB.CA
							// call to return true before the check passes.
							bResult = ShowBuyMessageBox( iProductId, sPackageName, sProductName, sLicenseName, false, WinIcon );
							if( bResult )
							{
								bResult = NB.CA( iProductId, sPackageName,
									true );
							}
						}
						break;
					case SubscriptionStatus.IDS_REGISTERED:
						{
							bResult = ShowRegisteredMessageBox( sProductName, iProductId, sPackageName, psSubscriptionResult.MinutesLeft, sLicenseName );
							break;
						}
					// A pending certificate goes to the buy dialog when the forced check is set,
					// and otherwise to the full registration flow.
					case SubscriptionStatus.IDS_REQUEST_CERTIFICATE:
						{
							if( bForceCBCheck )
							{
								bResult = ShowBuyMessageBox( iProductId, sPackageName, sProductName, sLicenseName, bForceCBCheck, WinIcon );
							}
							else
							{
								bool bOfflineActivated;
								bResult = RegisterProduct( sProductName, iProductId, sPackageName, sLicenseName, bForceProlong, bForceConnection, out bOfflineActivated, WinIcon );
								if( bResult )
								{
									// The flag passed is the inverse of bOfflineActivated, so the
									// call differs between online and offline activation.
									bResult = NB.CA( iProductId, sPackageName,
										!bOfflineActivated );
									// An offline activation already applied its certificate in
									// ValidateKeyV2, so a false result from this call does not
									// undo its success.
									if( !bResult && bOfflineActivated )
									{
										bResult = true;
									}
								}
							}
						}
						break;
					// Renewal is attempted with the stored activation key; statuses not listed in
					// the switch leave the result false.
					case SubscriptionStatus.IDS_SUBSCRIPTION_EXPIRED:
						if( RenewSubscription( sProductName, iProductId, sPackageName, psSubscriptionResult.ActivationKey, WinIcon ) )
						{
							bResult = true;
						}
						break;
				}
			}
			catch( Exception e )
			{
				// The StringTable format receives the exception message; the user sees it, and
				// false is returned.
				DialogResult result =
					MessageBox.Show( string.Format( MessageBoxHelper.CheckResString(
					StringTable.Get( 2078 ) ), e.Message ), MessageBoxHelper.CheckResString
					( StringTable.Get( 38 ) ), MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
			}
			return bResult;
		}

		/// <summary>
		/// Posts a signed request to the subscription address and installs the returned certificate
		/// when the server reports it is not expired. Otherwise it opens the buy form. All
		/// exceptions are swallowed and give false.
		/// </summary>
		private static bool RenewSubscription( string sTitle, int iProductId, string sPackageName,
			string sActivationKey, Icon WinIcon )
		{
			bool suc = false;
			string sEmbeddedUrl = "";
			string sBrowserUrl = "";
			try
			{
				string sRequest = BuildSubscriptionRequest( iProductId, sPackageName, sActivationKey );
				if ( sRequest.Length > 0 )
				{
					// The signed request is sent both in plain form and encrypted with the product
					// key, as two separate form fields next to the product id.
					string sNagText = HybridCipher.EncryptString( sRequest, GetProductKey( iProductId ) );
					using ( WebClient wc = new WebClient() )
					{
						NameValueCollection nvc = new NameValueCollection();
						nvc.Add( StringTable.Get( 8314 ), iProductId.ToString() );
						nvc.Add( StringTable.Get( 8329 ), sRequest );
						nvc.Add( StringTable.Get( 8336 ), sNagText );
						// UploadValues sends the fields form-encoded using the HTTP method taken
						// from StringTable, and returns the raw response body, which is decoded as
						// UTF-8.
						byte[] responseArray = wc.UploadValues( SubscriptionUrl, StringTable.Get( 8343 ), nvc );
						string response = Encoding.UTF8.GetString( responseArray );
						if ( response != null )
						{
							SubscriptionStatusResponse ssresp = ObjectSerializer<SubscriptionStatusResponse>.DeserializeObjectFromString( response );
							if ( ssresp != null )
							{
								if ( !ssresp.Expired )
								{
									string errMsg;
									// The certificate is accepted only if NB.CA returns true;
									// errMsg is not shown to the user.
									if ( NB.CA( iProductId, ssresp.Certificate,
										true, out errMsg ) )
									{
										suc = true;
									}
								}
							}
						}
					}
				}

				// Reached when the request was empty, the response was unusable, the subscription
				// is still expired, or the certificate was refused.
				if ( !suc )
				{
					BuyWebInfo pk = new BuyWebInfo();
					// Embedded display is chosen only when an embedded URL is non-empty; otherwise
					// the form uses the browser URL.
					pk.UseEmbedded = sEmbeddedUrl.Length > 0;
					pk.EmbeddedUrl = sEmbeddedUrl;
					pk.BrowserUrl = sBrowserUrl;
					try
					{
						BuyForm br = new BuyForm();
						br.Text = sTitle;
						br.setBuyWebInfo( pk );
						br.ShowDialog();
					}
					catch
					{
						// If the buy form cannot be created or shown, the browser URL is opened
						// instead; with a null owner, ShowUrl shows no error if that also fails.
						ShowUrl( null, pk.BrowserUrl );
					}
				}
			}
			catch
			{
			}
			return suc;
		}

		/// <summary>
		/// Serialises the status request with a UTC send time, the package name as ProductVersion
		/// and the key from XB.GenerateKey, then signs the XML with the signing key.
		/// RenewSubscription encrypts the signed result.
		/// </summary>
		private static string BuildSubscriptionRequest( int iProductId, string sPackageName, string sActivationKey )
		{
			string sRequest = ObjectSerializer<SubscriptionStatusReq>.SerializeObjectToString( new SubscriptionStatusReq()
			{
				Version = StringTable.Get( 8352 ),
				ReqSent = DateTime.UtcNow,
				ProductID = iProductId,
				ProductVersion = sPackageName,
				ActivationKey = sActivationKey,
				MachineID = XB.GenerateKey( iProductId )
			} );
			return HybridCipher.SignXml( sRequest, GetSigningKey() );
		}

		/// <summary>
		/// Shows the trial dialog until the user enters a key that validates, or closes it with an
		/// empty or sentinel result. An invalid key shows an error and displays the dialog again.
		/// </summary>
		private static void ShowTrialMessageBox( int iProductId,
			string sPackageName, string sProductName, int iTrialMinutes,
			string sLicenseName, bool bForceProlong, Icon WinIcon )
		{
			TrialForm ts = new TrialForm();
			ts.TitleIcon = WinIcon;
			string sTitle = sLicenseName;
			// Splits minutes into days, hours and minutes; for example 1500 gives 1 day
			// (1500/1440), 1 hour ((1500-1440)/60) and 0 minutes.
			int days = (int)( iTrialMinutes / 60d / 24d );
			int hours = (int)( ( iTrialMinutes - days * 24 * 60 ) / 60d );
			int minutes = iTrialMinutes - days * 24 * 60 - hours * 60;
			// When the licence name contains the marker, a day count is appended; 0 days shows as
			// 1, so the last partial day is not displayed as zero.
			if ( -1 != sTitle.IndexOf( StringTable.Get( 8359 ) ) )
			{
				sTitle = sTitle + StringTable.Get( 8392 ) + ( days > 0 ? days : days + 1 );
			}
			string msg = string.Format( MessageBoxHelper.CheckResString( StringTable.Get( 2111 ) ),
				days, hours, minutes );
			ts.Title = sTitle;
			ts.TrialText = msg;
			ts.ProductID = iProductId;
			ts.HelpKey = sPackageName;
			ts.HideDetails = bForceProlong;
			bool bShowAgain = true;
			while ( bShowAgain )
			{
				ts.ShowDialog();
				string sRes = ts.ActivationKey;
				// A result that starts with this prefix opens the key-entry form pre-filled with
				// it; if that form is cancelled, the prefixed value is used as it stands.
				if ( sRes.StartsWith( StringTable.Get( 8409 ) ) )
				{
					EnterActivationKeyForm f = new EnterActivationKeyForm();
					f.DialogIcon = WinIcon;
					f.UserName = string.Empty;
					f.Company = string.Empty;
					f.Email = string.Empty;
					f.Authorizations = 0;
					f.ActivationKey = sRes;
					f.AllowOfflineActivation = false;
					f.Text = f.Text + StringTable.Get( 8418 ) + sProductName;
					if ( DialogResult.OK == f.ShowDialog() )
					{
						sRes = f.ActivationKey;
					}
				}
				// An empty result or the sentinel value ends the loop without validating anything.
				if ( sRes.Length > 0 && sRes != StringTable.Get( 8425 ) )
				{
					if ( ValidateKeyCode( iProductId, sRes ) )
					{
						string msgLeft = string.Format( CheckResString( StringTable.Get( 2214 ) ), sProductName );
						string msg1 = CheckResString( StringTable.Get( 2235 ) );
						// The key is stored before ShowRegisteredMessageBox, so the certificate
						// request made there can use it.
						NB.CA( iProductId, sRes );
						if ( ShowRegisteredMessageBox( sProductName, iProductId, sPackageName, days, sLicenseName ) )
						{
							SubscriptionStatusInfo psSubscriptionResult = NB.CA( iProductId );
							// The confirmation appears only when the status after registration is
							// unlocked, not when it is still trial.
							if ( SubscriptionStatus.IDS_UNLOCKED == psSubscriptionResult.Status )
							{
								MessageBox.Show( msgLeft, msg1, MessageBoxButtons.OK, MessageBoxIcon.Asterisk );
							}
						}
						bShowAgain = false;
					}
					else
					{
						string msg1 = MessageBoxHelper.CheckResString( StringTable.Get( 1436 ) );
						string msgError = MessageBoxHelper.CheckResString( StringTable.Get( 108 ) );
						MessageBox.Show( msg1, msgError, MessageBoxButtons.OK, MessageBoxIcon.Hand );
					}
				}
				else
				{
					bShowAgain = false;
				}
			}
		}

		/// <summary>
		/// Single pass, with no retry loop. Returns true only when a key of this product is entered
		/// and ShowRegisteredMessageBox succeeds. Since that call gets 0 trial minutes, its true
		/// depends on activation alone. Any failure ends in an information message.
		/// </summary>
		private static bool ShowBuyMessageBox( int iProductId, string sPackageName, string sProductName,
			string sLicenseName, bool bForceCBCheck, Icon WinIcon )
		{
			bool bResult = false;
			TrialEndedForm f = new TrialEndedForm();
			f.DialogIcon = WinIcon;
			f.Title = sLicenseName;
			f.AppTitle = sProductName;
			f.ProductID = iProductId;
			f.HelpKey = sPackageName;
			f.UseAlternateDescription = bForceCBCheck;
			f.ShowDialog();
			string sRes = f.ActivationKey;
			// Same prefix handling as in the trial dialog: the key form opens pre-filled, and
			// cancelling keeps the original value.
			if ( sRes.StartsWith( StringTable.Get( 8409 ) ) )
			{
				EnterActivationKeyForm f2 = new EnterActivationKeyForm();
				f2.DialogIcon = WinIcon;
				f2.UserName = string.Empty;
				f2.Company = string.Empty;
				f2.Email = string.Empty;
				f2.Authorizations = 0;
				f2.ActivationKey = sRes;
				f2.AllowOfflineActivation = false;
				f2.Text = f2.Text + StringTable.Get( 8418 ) + sProductName;
				if ( DialogResult.OK == f2.ShowDialog() )
				{
					sRes = f2.ActivationKey;
				}
			}
			// An empty result skips validation, so bResult stays false and the failure message
			// below is shown.
			if ( sRes.Length > 0 )
			{
				if ( ValidateKeyCode( iProductId, sRes ) )
				{
					NB.CA( iProductId, sRes );
					bResult = ShowRegisteredMessageBox( sProductName, iProductId, sPackageName, 0, sLicenseName );
				}
			}
			if ( !bResult )
			{
				string leftTextTitle = MessageBoxHelper.CheckResString( StringTable.Get( 1207 ) );
				string msg = string.Empty;
				// The forced check selects a different failure text, matching the alternate
				// description shown on the form.
				if ( bForceCBCheck )
				{
					msg = MessageBoxHelper.CheckResString( StringTable.Get( 1519 ) );
				}
				else
				{
					msg = MessageBoxHelper.CheckResString( StringTable.Get( 1170 ) );
				}
				MessageBox.Show( msg, leftTextTitle,
					MessageBoxButtons.OK,
					MessageBoxIcon.Asterisk );
			}
			return bResult;
		}

		/// <summary>
		/// Shows the product id and the value from XB.GenerateKey in a dialog. If building that
		/// text throws, the dialog shows a prefix followed by the exception message.
		/// </summary>
		public static void ShowMachineIdDialog( int iProductId, string sProductName )
		{
			MachineInfo uf2 = new MachineInfo();
			uf2.ApplicationTitle = sProductName;
			try {
				uf2.MachineInfoText = string.Format( CheckResString( StringTable.Get( 1556 ) ),
					iProductId, XB.GenerateKey( iProductId ) );
			} catch ( Exception ee ) {
				uf2.MachineInfoText = StringTable.Get( 8434 ) + ee.Message;
			}
			uf2.ShowDialog();
		}

		/// <summary>
		/// Sends install status only when a connection is reported, and swallows every error, so
		/// startup never fails because of this call.
		/// </summary>
		public static void StartUpSubscriptionManager( int iProductId, int iAuthorizations )
		{
			if( IsOnLine() )
			{
				try
				{
					UploadInstallStatus( iProductId, iAuthorizations );
				}
				catch
				{
				}
			}
		}

		/// <summary>
		/// Looks up the default browser executable in the registry: first the per-user choice on NT
		/// 6 or later, otherwise machine and class keys. Returns an empty string when no existing
		/// file is found. Throws when the class key is missing.
		/// </summary>
		private static string GetDefaultBrowserPath()
		{
			string sPath = string.Empty;
			RegistryKey key = null;
			try
			{
				OperatingSystem os = Environment.OSVersion;
				if ( os.Platform == PlatformID.Win32NT )
				{
					// The per-user choice is read only on NT major version 6 or higher; older
					// systems go straight to the class-root lookup below.
					if ( os.Version.Major >= 6 )
					{
						key = Registry.CurrentUser.OpenSubKey( StringTable.Get( 8531 ), false );
						if ( key != null )
						{
							string sProgId = key.GetValue( StringTable.Get( 8687 ) ).ToString();
							if ( sProgId.Length != 0 )
							{
								RegistryKey commandKey = Registry.LocalMachine.OpenSubKey( StringTable.Get( 8700 ) + sProgId + StringTable.Get( 8735 ), false );
								if ( commandKey != null )
								{
									sPath = commandKey.GetValue( null ).ToString();
								}
							}
						}
						else
						{
							key = Registry.LocalMachine.OpenSubKey( StringTable.Get( 8774 ), false );
							sPath = key.GetValue( "" ).ToString();
						}
					}
				}
				// Fallback when the first lookup gave nothing. The value is lowercased and a token
				// is stripped; if the marker is missing, a machine-wide key is read instead.
				if ( sPath.Length == 0 )
				{
					key = Registry.ClassesRoot.OpenSubKey( StringTable.Get( 8861 ), false );
					if ( key != null )
					{
						sPath = key.GetValue( null ).ToString().ToLower().Replace( StringTable.Get( 8908 ), "" );
						if ( -1 == sPath.IndexOf( StringTable.Get( 8911 ) ) )
						{
							key = Registry.LocalMachine.OpenSubKey( StringTable.Get( 8920 ), false );
							sPath = key.GetValue( null ).ToString();
						}
						if ( sPath.IndexOf( StringTable.Get( 8911 ) ) >= 0 )
						{
							if ( !sPath.EndsWith( StringTable.Get( 9001 ) ) )
							{
								// Keeps the text up to four characters past the last marker
								// occurrence and drops the rest; for a marker at index 20, the
								// first 24 characters remain.
								sPath = sPath.Substring( 0, sPath.LastIndexOf( StringTable.Get( 8911 ) ) + 4 );
							}
							if ( !File.Exists( sPath ) )
							{
								sPath = string.Empty;
							}
						}
						else
						{
							sPath = string.Empty;
						}
					}
					else
					{
						// Propagates to ShowUrl, whose outer catch turns it into an optional
						// message box.
						throw new Exception( StringTable.Get( 9008 ) );
					}
				}
				// Normalises whatever path was found, including one from the per-user branch, with
				// the same lowercasing, marker and file-existence checks.
				if ( sPath.Length != 0 )
				{
					sPath = sPath.ToLower().Replace( StringTable.Get( 8908 ), "" );
					if ( -1 == sPath.IndexOf( StringTable.Get( 8911 ) ) )
					{
						key = Registry.LocalMachine.OpenSubKey( StringTable.Get( 8920 ), false );
						sPath = key.GetValue( null ).ToString().ToLower().Replace( StringTable.Get( 8908 ), "" );
					}
					if ( sPath.IndexOf( StringTable.Get( 8911 ) ) >= 0 )
					{
						if ( !sPath.EndsWith( StringTable.Get( 9001 ) ) )
						{
							sPath = sPath.Substring( 0, sPath.LastIndexOf( StringTable.Get( 8911 ) ) + 4 );
						}
						if ( !File.Exists( sPath ) )
						{
							sPath = string.Empty;
						}
					}
					else
					{
						sPath = string.Empty;
					}
				}
			}
			finally
			{
				// Only the key held in the variable at the end is closed here.
				if ( key != null )
				{
					key.Close();
				}
			}
			return sPath;
		}

		/// <summary>
		/// Opens a URL, first through the shell, then through the browser found in the registry,
		/// then through the shell again. A failure is reported in a message box only when an owner
		/// window is given.
		/// </summary>
		public static void ShowUrl( IWin32Window owner, string sUrl )
		{
			try
			{
				string sLanguage = UrlHelper.Language.ToLower();
				if ( sLanguage.Length > 0 )
				{
					string sDefaultLanguage = StringTable.Get( 9029 );
					// When the UI language differs from the default code, the whole URL is
					// lowercased and every occurrence of the default code is replaced by the
					// current language.
					if ( !sLanguage.ToLower().Equals( sDefaultLanguage ) )
					{
						sUrl = sUrl.ToLower().Replace( sDefaultLanguage, sLanguage );
					}
				}
				bool bStarted = false;
				try
				{
					ProcessStartInfo psi = new ProcessStartInfo( sUrl );
					// A ProcessStartInfo built from a URL relies on the shell to pick the handler;
					// if Start throws, bStarted stays false and the browser path is tried.
					new Process() { StartInfo = psi }.Start();
					bStarted = true;
				}
				catch
				{
				}
				if ( !bStarted )
				{
					Process p = new Process();
					p.StartInfo.RedirectStandardOutput = false;
					string sBrowser = GetDefaultBrowserPath();
					if ( sBrowser.Length > 0 )
					{
						p.StartInfo.FileName = sBrowser;
						p.StartInfo.Arguments = sUrl;
						p.StartInfo.UseShellExecute = false;
						try
						{
							p.Start();
						}
						catch
						{
							// If launching the browser executable with the URL as its argument
							// fails, the URL is handed back to the shell.
							p.StartInfo.FileName = sUrl;
							p.StartInfo.Arguments = string.Empty;
							p.StartInfo.UseShellExecute = true;
							p.Start();
						}
					}
					else
					{
						p.StartInfo.FileName = sUrl;
						p.StartInfo.Arguments = string.Empty;
						p.StartInfo.UseShellExecute = true;
						p.Start();
					}
				}
			}
			catch
			{
				if ( owner != null )
				{
					MessageBox.Show( owner, CheckResString( StringTable.Get( 1023 ) ), CheckResString( StringTable.Get( 1044 ) ),
						MessageBoxButtons.OK, MessageBoxIcon.Exclamation );
				}
			}
		}

		/// <summary>
		/// Offline activation. A pasted unlock code is validated directly. Otherwise a request is
		/// built, opened as a buy URL, and a code typed into the manual dialog is validated.
		/// sMessage always ends as a success text or an error text.
		/// </summary>
		private static bool ActivateOffline( int iProductId, string sPackageName, string sName, string sCompany,
			string sEmail, string sActivationKey, out string sMessage )
		{
			bool bResult = false;
			sMessage = string.Empty;
			PromptForUnlock p = new PromptForUnlock();
			if ( sActivationKey.Length != 0 )
			{
				p.bIsBuyKey = true;
				p.sActivationKey = sActivationKey;
			}
			p.ShowDialog();
			// A code the user already has skips the whole request step and returns right after
			// validation.
			if ( p.bHasUnlockCode )
			{
				if ( ValidateKeyV2( p.sUnlockCode, iProductId, out sMessage ) )
				{
					sMessage = CheckResString( StringTable.Get( 1791 ) );
					bResult = true;
				}
				else
				{
					sMessage = CheckResString( StringTable.Get( 1828 ) ) + Environment.NewLine + sMessage;
				}
				return bResult;
			}
			// The prompt may have changed the key, so its value replaces the one passed in.
			if ( p.bIsBuyKey )
			{
				sActivationKey = p.sActivationKey;
			}
			string sSignature;
			string NagText = NB.OA( iProductId, sPackageName, sActivationKey,
				sCompany, sEmail, sName, true, true, out sSignature );
			if ( NagText.Length > 0 )
			{
				string sFree = string.Empty;
				try
				{
					sFree = HttpUtility.UrlEncode( NagText );
					// For example, a 100-character format plus 1990 encoded characters gives 2090,
					// over 2048, so the request is dropped from the URL and the manual dialog gets
					// an empty code.
					if ( BuyUrlFormat.Length + sFree.Length > 2048 )
					{ // allow only reasonable Urls
						sFree = string.Empty;
					}

					string akUrl = string.Format( BuyUrlFormat, sFree );
					ShowUrl( null, akUrl );
				}
				catch
				{
				}

				// The stored licence is deleted before the manual code is entered, so a later
				// cancel leaves the product without its previous licence.
				ResetLicense( iProductId );

				ManualDlg uf = new ManualDlg();
				uf.Code = sFree;
				uf.ShowDialog();
				// Codes of 10 characters or fewer are treated as not entered and leave bResult
				// false.
				if ( uf.ActivateCode.Length > 10 )
				{
					if ( ValidateKeyV2( uf.ActivateCode, iProductId, out sMessage ) )
					{
						bResult = true;
						sMessage = CheckResString( StringTable.Get( 1791 ) );
					}
					else
					{
						sMessage = CheckResString( StringTable.Get( 1828 ) ) + Environment.NewLine + sMessage;
					}
				}
			}
			else
			{
				sMessage = CheckResString( StringTable.Get( 1828 ) );
			}
			return bResult;
		}

		/// <summary>
		/// Removes every whitespace character, so "AB C\r\nD" becomes "ABCD"; this lets keys pasted
		/// with line breaks be decoded.
		/// </summary>
		private static string FilterEncoding( string input )
		{
			StringBuilder sb = new StringBuilder();
			string result = input;
			foreach( char c in result )
			{
				if( !Char.IsWhiteSpace( c ) )
				{
					sb.Append( c );
				}
			}
			return sb.ToString();
		}

		/// <summary>
		/// Decodes a pasted code by removing whitespace, URL-decoding, base64-decoding and
		/// inflating, then reads it as UTF-16 text and passes it to NB.CA. Any exception in these
		/// steps gives false, with sMsg left empty.
		/// </summary>
		private static bool ValidateKeyV2( string ActivationKey, int iProductId, out string sMsg )
		{
			bool bresult = false;
			sMsg = string.Empty;
			try
			{
				MemoryStream msBase64Decoded = new StreamInflater( new MemoryStream(
					Convert.FromBase64String( HttpUtility.UrlDecode( FilterEncoding( ActivationKey ) ) ) ) ).Inflate( StringTable.Get( 7025 ) );
				if ( msBase64Decoded != null )
				{
					UnicodeEncoding encoding = new UnicodeEncoding();
					string certificate = encoding.GetString( msBase64Decoded.ToArray() );
					bresult = NB.CA( iProductId, certificate, false, out sMsg );
				}
			}
			catch
			{
			}
			return bresult;
		}

		/// <summary>
		/// Runs one activation attempt. The ref values prefill the key form and receive what the
		/// user typed, so RegisterProduct's retry loop shows them again. Errors become sMessage
		/// plus a log entry rather than exceptions, and the connect dialog is always closed.
		/// </summary>
		private static bool ProcessUnlock( int iProductId, string sPackageName, bool bForceConnection, out string sMessage,
			ref string sName, ref string sCompany, ref string sEmail, ref int iAuthorizations, ref string sActivationKey,
			out bool bOfflineActivated, Icon WinIcon, string sProductName )
		{
			bool retval = false;
			sMessage = string.Empty;
			bOfflineActivated = false;
			DlgConnect cf = new DlgConnect();
			try
			{
				EnterActivationKeyForm pp = new EnterActivationKeyForm();
				pp.DialogIcon = WinIcon;
				pp.UserName = sName;
				pp.Company = sCompany;
				pp.Email = sEmail;
				pp.Authorizations = iAuthorizations;
				pp.ActivationKey = sActivationKey;
				pp.Text = pp.Text + StringTable.Get( 8418 ) + sProductName;
				if ( DialogResult.OK == pp.ShowDialog() )
				{
					if ( pp.ActivationKey.Length > 0 )
					{
						sActivationKey = pp.ActivationKey;
						// A key for another product throws here; the outer catch turns the message
						// into sMessage.
						if ( !ValidateKeyCode( iProductId, pp.ActivationKey ) )
						{
							throw new Exception( CheckResString( StringTable.Get( 1436 ) ) );
						}
					}
					sName = pp.UserName;
					sCompany = pp.Company;
					sEmail = pp.Email;
					iAuthorizations = pp.Authorizations;
					// Without a connection and without an offline choice, only a message is set
					// and the result stays false.
					if ( pp.OfflineActivationChosen || !IsOnLine() )
					{
						if ( pp.OfflineActivationChosen )
						{
							bOfflineActivated = ActivateOffline( iProductId, sPackageName, sName, sCompany, sEmail, pp.ActivationKey, out sMessage );
						}
						else
						{
							sMessage = CheckResString( StringTable.Get( 1961 ) );
						}
					}
					else
					{ // take it on line
						cf.Show();
						cf.Update();
						string sSignature;
						string sRequest;
						try
						{
							// A failed user-info upload is only logged; certificate activation
							// still goes ahead.
							UploadUserInfo( iProductId, pp.UserName, pp.Company, pp.Email, pp.Authorizations );
						}
						catch ( Exception e )
						{
							InfoLog( StringTable.Get( 3322 ), StringTable.Get( 9078 ) + Environment.NewLine + e.Message, iProductId );
						}
						// With no key, one builder creates the request; with a key, NB.OA builds
						// it without the user fields. Either builder's failure is logged and
						// rethrown to the outer catch.
						if ( pp.ActivationKey.Length == 0 )
						{
							try
							{
								sRequest = NB.jx( iProductId, sPackageName, bForceConnection, out sSignature );
							}
							catch
							{
								InfoLog( StringTable.Get( 3322 ), StringTable.Get( 9119 ), iProductId );
								throw;
							}
						}
						else
						{
							try
							{
								sRequest = NB.OA( iProductId, sPackageName, pp.ActivationKey,
									string.Empty, string.Empty, string.Empty, false, false, out sSignature );
							}
							catch
							{
								InfoLog( StringTable.Get( 3322 ), StringTable.Get( 9174 ), iProductId );
								throw;
							}
						}
						if ( sRequest.Length > 0 )
						{
							ZalriDor.Security.com.zalridor.certrequest.CertRequest certrequest_ = new ZalriDor.Security.com.zalridor.certrequest.CertRequest( UrlHelper.GetServiceUrl( iProductId ) );
							string sCertificate;
							try
							{
								// Reading Proxy can throw; that is logged, and the request is
								// still sent without default credentials.
								if ( certrequest_.Proxy != null )
								{
									certrequest_.Proxy.Credentials = CredentialCache.DefaultCredentials;
								}
							}
							catch ( Exception e )
							{
								InfoLog( StringTable.Get( 3322 ), StringTable.Get( 9219 ) + Environment.NewLine
									+ e.Message, iProductId );
							}
							certrequest_.Timeout = LongTimeout;
							try
							{
								sCertificate = certrequest_.RequestCertificateSHA( sRequest, sSignature );
							}
							catch ( Exception e )
							{
								InfoLog( StringTable.Get( 3322 ), e.Message + Environment.NewLine + sRequest, iProductId );
								throw;
							}
							try
							{
								// Succeeds only if the certificate is accepted and the resulting
								// status is trial or unlocked; any other status is logged with its
								// name.
								if ( NB.CA( iProductId, sCertificate, true, out sMessage ) )
								{
									SubscriptionStatusInfo psSubscriptionResult = NB.CA( iProductId );
									retval = SubscriptionStatus.IDS_TRIAL == psSubscriptionResult.Status || SubscriptionStatus.IDS_UNLOCKED == psSubscriptionResult.Status;
									if ( !retval )
									{
										sMessage = CheckResString( StringTable.Get( 2268 ) ) + StringTable.Get( 6969 ) + psSubscriptionResult.Status.ToString();
										InfoLog( StringTable.Get( 3322 ), sMessage, iProductId );
									}
								}
							}
							catch
							{
								InfoLog( StringTable.Get( 3322 ), StringTable.Get( 9246 ), iProductId );
								throw;
							}
						}
						else
						{
							sMessage = CheckResString( StringTable.Get( 1909 ) );
							InfoLog( StringTable.Get( 3322 ), sMessage, iProductId );
						}
					}
				}
				else
				{
					sMessage = CheckResString( StringTable.Get( 996 ) );
					InfoLog( StringTable.Get( 3322 ), sMessage, iProductId );
				}
			}
			catch ( Exception e )
			{
				sMessage = e.Message;
				InfoLog( StringTable.Get( 3322 ), sMessage, iProductId );
			}
			finally
			{
				cf.Close();
			}
			return retval;
		}

		/// <summary>
		/// Sends user details as XML. Name, company and email are base64 of UTF-16 bytes, for
		/// example "Al" becomes "QQBsAA==". The signed XML and its encryption are both sent. After
		/// one failure it switches the package location and retries once.
		/// </summary>
		private static void UploadUserInfo( int iProductId, string sName, string sCompany, string sEmail, int iAuthorizations )
		{
			string machineId = XB.GenerateKey( iProductId );
			UnicodeEncoding ue = new UnicodeEncoding();
			XmlDocument xd = new XmlDocument();
			xd.LoadXml( StringTable.Get( 9289 ) );
			XmlElement xe = xd.DocumentElement;
			XmlNode xn;
			xn = xd.CreateNode( XmlNodeType.Element, ElementProductId, "" );
			xn.InnerText = iProductId.ToString();
			xe.AppendChild( xn );
			xn = xd.CreateNode( XmlNodeType.Element, ElementMachineId, "" );
			xn.InnerText = machineId;
			xe.AppendChild( xn );
			xn = xd.CreateNode( XmlNodeType.Element, StringTable.Get( 5350 ), "" );
			xn.InnerText = Convert.ToBase64String( ue.GetBytes( sName ) );
			xe.AppendChild( xn );
			xn = xd.CreateNode( XmlNodeType.Element, StringTable.Get( 5310 ), "" );
			xn.InnerText = Convert.ToBase64String( ue.GetBytes( sCompany ) );
			xe.AppendChild( xn );
			xn = xd.CreateNode( XmlNodeType.Element, StringTable.Get( 5331 ), "" );
			xn.InnerText = Convert.ToBase64String( ue.GetBytes( sEmail ) );
			xe.AppendChild( xn );
			xn = xd.CreateNode( XmlNodeType.Element, StringTable.Get( 9376 ), "" );
			xn.InnerText = iAuthorizations.ToString();
			xe.AppendChild( xn );
			string sData = HybridCipher.SignXml( xd.OuterXml, GetSigningKey() );
			string ekey = HybridCipher.EncryptString( sData, GetProductKey( iProductId ) );
			string sUrl = UrlHelper.GetServiceUrl( iProductId );
			ZalriDor.Security.com.zalridor.userinfo.UserInformation av = new ZalriDor.Security.com.zalridor.userinfo.UserInformation( sUrl );
			try
			{
				if ( av.Proxy != null )
				{
					av.Proxy.Credentials = CredentialCache.DefaultCredentials;
				}
			}
			catch
			{
			}
			av.Timeout = LongTimeout;
			try
			{
				av.UserAuthorizedInfoSHA( sData, ekey );
			}
			catch
			{
				// Switches between two fixed locations; SetPackageLocation changes what
				// GetServiceUrl returns for all later calls as well, not only for this retry.
				if ( !sUrl.ToLower().Equals( StringTable.Get( 2397 ) ) )
				{
					UrlHelper.SetPackageLocation( StringTable.Get( 2397 ) );
				}
				else
				{
					UrlHelper.SetPackageLocation( StringTable.Get( 3763 ) );
				}
				sUrl = UrlHelper.GetServiceUrl( iProductId );
				av = new ZalriDor.Security.com.zalridor.userinfo.UserInformation( sUrl );
				try
				{
					av.Timeout = LongTimeout;
					av.UserAuthorizedInfoSHA( sData, ekey );
				}
				catch ( Exception e )
				{
					// A second failure is logged with the signed data and rethrown to
					// ProcessUnlock, which logs it again and continues.
					InfoLog( StringTable.Get( 9480 ), e.Message + Environment.NewLine + sData, iProductId );
					throw;
				}
			}
		}

		/// <summary>
		/// Sends product id, key and authorisation count, signed and encrypted. There is no retry
		/// and no catch here, so errors reach StartUpSubscriptionManager, which ignores them.
		/// </summary>
		private static void UploadInstallStatus( int iProductId, int iAuthorizations )
		{
			string sMachineId = XB.GenerateKey( iProductId );
			XmlDocument xd = new XmlDocument();
			xd.LoadXml( StringTable.Get( 9505 ) );
			XmlElement xe = xd.DocumentElement;
			XmlNode xn;
			xn = xd.CreateNode( XmlNodeType.Element, ElementProductId, "" );
			xn.InnerText = iProductId.ToString();
			xe.AppendChild( xn );
			xn = xd.CreateNode( XmlNodeType.Element, ElementMachineId, "" );
			xn.InnerText = sMachineId;
			xe.AppendChild( xn );
			xn = xd.CreateNode( XmlNodeType.Element, StringTable.Get( 9588 ), "" );
			xn.InnerText = iAuthorizations.ToString();
			xe.AppendChild( xn );
			string input = HybridCipher.SignXml( xd.OuterXml, GetSigningKey() );
			string ekey = HybridCipher.EncryptString( input, GetProductKey( iProductId ) );
			ZalriDor.Security.com.zalridor.InstallStatus.InstallStatus thr = new ZalriDor.Security.com.zalridor.InstallStatus.InstallStatus( UrlHelper.GetServiceUrl( iProductId ) );
			if ( thr.Proxy != null )
			{
				thr.Proxy.Credentials = CredentialCache.DefaultCredentials;
			}
			thr.Timeout = LongTimeout;
			thr.InstallCurrentStateSHA( input, ekey );
		}

		/// <summary>
		/// Returns false without showing any dialog when offline. Otherwise it requests a
		/// certificate, and succeeds only if the resulting status is unlocked; a trial status
		/// counts as failure here, unlike in ProcessUnlock.
		/// </summary>
		private static bool RequestCertFromServer( int iProductId, string sPackageName, out string sMessage )
		{
			bool retval = false;
			sMessage = "";
			if ( !IsOnLine() )
			{
				sMessage = StringTable.Get( 9599 );
				return false;
			}
			DlgConnect uf = new DlgConnect();
			try
			{
				string sSignature;
				string sRequest = NB.AA( iProductId, sPackageName, out sSignature );
				if ( sRequest.Length > 0 )
				{
					ZalriDor.Security.com.zalridor.certrequest.CertRequest certrequest_ = new ZalriDor.Security.com.zalridor.certrequest.CertRequest( UrlHelper.GetServiceUrl( iProductId ) );
					uf.Show();
					uf.Update();
					if ( certrequest_.Proxy != null )
					{
						certrequest_.Proxy.Credentials = CredentialCache.DefaultCredentials;
					}
					certrequest_.Timeout = LongTimeout;
					string sCertificate = certrequest_.RequestCertificateSHA( sRequest, sSignature );
					if ( NB.CA( iProductId, sCertificate, true, out sMessage ) )
					{
						SubscriptionStatusInfo psSubscriptionResult = NB.CA( iProductId );
						retval = SubscriptionStatus.IDS_UNLOCKED == psSubscriptionResult.Status;
					}
				}
			}
			catch ( Exception e )
			{
				sMessage = e.Message;
			}
			finally
			{
				uf.Close();
			}
			return retval;
		}

		/// <summary>
		/// Tries to obtain a certificate, then lets the user retry, activate manually or return to
		/// the trial dialog. Returns true when activation worked or any trial minutes remain, so a
		/// caller passing 0 gets only the activation result.
		/// </summary>
		private static bool ShowRegisteredMessageBox( string sProductName, int iProductId, string sPackageName,
			int iTrialMinutes, string sLicenseName )
		{
			string sMessage = "";
			bool suc = RequestCertFromServer( iProductId, sPackageName, out sMessage );
			if ( !suc )
			{
				DlgActivateConnect mbf = new DlgActivateConnect();
				mbf.AppTitle = sProductName;
				mbf.ErrorMsg = sMessage;
				mbf.ProductID = iProductId;
				// Same split as in ShowTrialMessageBox; for example 60 minutes gives 0 days, 1
				// hour and 0 minutes in the time-left text.
				int idays = (int)( iTrialMinutes / 60d / 24d );
				int ihours = (int)( ( iTrialMinutes - idays * 24 * 60 ) / 60d );
				int iminutes = iTrialMinutes - idays * 24 * 60 - ihours * 60;
				string timeleft = string.Format( MessageBoxHelper.CheckResString( StringTable.Get( 2111 ) ), idays, ihours, iminutes );
				mbf.DaysLeft = timeleft;
				SubscriptionStatusInfo psSubscriptionResult = NB.CA( iProductId );
				mbf.HasSerialNumber = psSubscriptionResult.ActivationKey.Length > 0;
				DialogResult result = mbf.ShowDialog();

				// Manual request uses the stored activation key for offline activation and accepts
				// trial or unlocked afterwards.
				if ( mbf.ManualRequest )
				{
					if ( ActivateOffline( iProductId, sPackageName, string.Empty, string.Empty, string.Empty, psSubscriptionResult.ActivationKey, out sMessage ) )
					{
						psSubscriptionResult = NB.CA( iProductId );
						suc = SubscriptionStatus.IDS_UNLOCKED == psSubscriptionResult.Status || SubscriptionStatus.IDS_TRIAL == psSubscriptionResult.Status;
					}
				}
				else
				{
					// Keeps asking the server while the dialog is not cancelled. A first result of
					// Cancel skips the loop entirely.
					while ( !suc && DialogResult.Cancel != result )
					{
						suc = RequestCertFromServer( iProductId, sPackageName, out sMessage );
						if ( !suc )
						{
							// Yes leads back to the trial dialog once and then ends the loop by
							// setting Cancel; success then requires an unlocked status.
							if ( DialogResult.Yes == result )
							{
								ShowTrialMessageBox( iProductId, sPackageName, sProductName, idays, sLicenseName, false, null );
								psSubscriptionResult = NB.CA( iProductId );
								suc = SubscriptionStatus.IDS_UNLOCKED == psSubscriptionResult.Status;
								result = DialogResult.Cancel;
							}
							else
							{
								mbf.ErrorMsg = sMessage;
								result = mbf.ShowDialog();
							}
						}
					}
				}
			}
			return suc || iTrialMinutes > 0;
		}

		/// <summary>
		/// Runs ProcessUnlock, and on failure chooses by status: an expired trial goes to the buy
		/// dialog unless prolongation is forced, an offline activation is judged by its status, and
		/// anything else offers retries.
		/// </summary>
		private static bool RegisterProduct( string sProductName, int iProductId, string sPackageName, string sLicenseName,
			bool bForceProlong, bool bForceConnection, out bool bOfflineActivated, Icon WinIcon )
		{
			string sMessage;
			string sName = string.Empty;
			string sCompany = string.Empty;
			string sEmail = string.Empty;
			string sActivationKey = string.Empty;
			int iAuthorizations = 0;
			bool bResult = ProcessUnlock( iProductId, sPackageName, bForceConnection, out sMessage, ref sName, ref sCompany,
				ref sEmail, ref iAuthorizations, ref sActivationKey, out bOfflineActivated, WinIcon, sProductName );
			if ( !bResult )
			{
				SubscriptionStatusInfo psSubscriptionResult = NB.CA( iProductId );
				if ( SubscriptionStatus.IDS_TRIAL_EXPIRED == psSubscriptionResult.Status )
				{
					if ( !bForceProlong )
					{
						bResult = ShowBuyMessageBox( iProductId, sPackageName, sProductName, sLicenseName, false, WinIcon );
					}
					else
					{
						bResult = true;
					}
				}
				else if ( bOfflineActivated )
				{
					bResult = SubscriptionStatus.IDS_TRIAL == psSubscriptionResult.Status || SubscriptionStatus.IDS_UNLOCKED == psSubscriptionResult.Status;
				}
				else
				{
					DlgTrialConnect ef = new DlgTrialConnect();
					ef.ProductID = iProductId;
					ef.AppTitle = sProductName;
					ef.ErrorMsg = sMessage;
					bool bFirstTime = true;
					// On the first Retry no report is offered; from the second Retry on,
					// SendErrorReport asks about the previous failure before trying again.
					while ( !bResult && DialogResult.Retry == ef.ShowDialog() )
					{
						if ( !bFirstTime )
						{
							SendErrorReport( iProductId, sMessage );
						}
						bFirstTime = false;
						bResult = ProcessUnlock( iProductId, sPackageName, bForceConnection, out sMessage, ref sName, ref sCompany,
							ref sEmail, ref iAuthorizations, ref sActivationKey, out bOfflineActivated, WinIcon, sProductName );
						// An offline activation ends the loop even if it failed, since retrying
						// would show the offline flow again.
						if ( bOfflineActivated )
						{
							break;
						}
						ef.ErrorMsg = sMessage;
					}
				}
			}
			return bResult;
		}

		/// <summary>
		/// Asks the user first. On Yes it mails a report containing the error, application name and
		/// version, OS, runtime, install location, online state, product id and key value, followed
		/// by the product's log file.
		/// </summary>
		private static void SendErrorReport( int iProductId, string sMessage )
		{
			if ( DialogResult.Yes == MessageBox.Show( CheckResString( StringTable.Get( 1727 ) ), CheckResString( StringTable.Get( 1758 ) ),
				MessageBoxButtons.YesNo, MessageBoxIcon.Asterisk ) )
			{
				string nl = Environment.NewLine;
				StringBuilder sb = new StringBuilder();
				sb.Append( CheckResString( StringTable.Get( 1628 ) ) + nl );
				sb.Append( nl );
				sb.Append( StringTable.Get( 5707 ) + sMessage + nl );
				sb.Append( nl );
				sb.Append( Application.ProductName );
				sb.Append( StringTable.Get( 6969 ) + Application.ProductVersion );
				sb.Append( nl );
				sb.Append( StringTable.Get( 9771 ) + Environment.OSVersion.ToString() + nl );
				sb.Append( StringTable.Get( 9780 ) + Environment.Version.ToString() + nl );
				// CodeBase is a URI, so a prefix is stripped to leave a readable folder path.
				string sLocation = Path.GetDirectoryName( Assembly.GetExecutingAssembly().CodeBase ).Replace( StringTable.Get( 7012 ), "" );
				sb.Append( StringTable.Get( 9803 ) + sLocation + nl );
				sb.Append( StringTable.Get( 9830 ) + IsOnLine().ToString() + nl );
				sb.Append( nl );
				sb.Append( iProductId.ToString() + nl );
				sb.Append( XB.GenerateKey( iProductId ) );
				sb.Append( nl );
				sb.Append( nl );
				// Errors while reading the log are ignored, and the report is sent without it.
				try
				{
					string path = Path.Combine( Environment.GetFolderPath( Environment.SpecialFolder.ApplicationData ), StringTable.Get( 3736 ) );
					path = Path.Combine( path, pcPackageLoc + StringTable.Get( 6954 ) + iProductId );
					if ( File.Exists( path ) )
					{
						using ( StreamReader sr = new StreamReader( path ) )
						{
							string line;
							while ( ( line = sr.ReadLine() ) != null )
							{
								sb.Append( line );
								sb.Append( nl );
							}
						}
					}
				}
				catch
				{
				}
				MapiMailer mailer = new MapiMailer();
				mailer.addTo( CheckResString( StringTable.Get( 1595 ) ), CheckResString( StringTable.Get( 1595 ) ), false );
				mailer.SendMail( CheckResString( StringTable.Get( 1690 ) ), sb.ToString() );
			}
		}

		/// <summary>
		/// Checks only that the key parses and names this product; for example a key that parses to
		/// 12 passes only when iProductId is 12. Unparseable keys give false.
		/// </summary>
		public static bool ValidateKeyCode( int iProductId, string sKeyCode )
		{
			bool bResult = false;
			int iKeyProductId;
			if ( LicenseKeyParser.TryParse( sKeyCode, out iKeyProductId ) )
			{
				bResult = iKeyProductId == iProductId;
			}
			return bResult;
		}

		/// <summary>
		/// A marker file beside the executable triggers a licence reset. The file is deleted first,
		/// so the reset happens once; if the delete throws, ResetLicense is skipped.
		/// </summary>
		public static void CheckForResetFile( int iProductId )
		{
			string path = Path.Combine( Path.GetDirectoryName( Process.GetCurrentProcess().MainModule.FileName ), StringTable.Get( 9865 ) );
			if ( File.Exists( path ) )
			{
				try
				{
					File.Delete( path );
					ResetLicense( iProductId );
				}
				catch
				{
				}
			}
		}

		public static void ResetLicense( int iProductId )
		{
			LicenseStore.Delete( iProductId );
		}

		/// <summary>
		/// Encryption and decryption use keys from two different StringTable entries, each unmasked
		/// with its own pattern.
		/// </summary>
		public static byte[] EncryptData( byte[] data )
		{
			return HybridCipher.EncryptBytes( data, GetDataEncryptKey() );
		}

		public static byte[] DecryptData( byte[] data )
		{
			return HybridCipher.DecryptBytes( data, GetDataDecryptKey() );
		}

		/// <summary>
		/// Base64-decodes the text and XORs each byte with the mask, whose index wraps after the
		/// last entry; with the nine-byte masks above, byte 9 uses mask[0]. Each result byte
		/// becomes one char.
		/// </summary>
		private static string UnmaskKey( string sEncoded, byte[] mask )
		{
			string sKey = "";
			byte[] data = Convert.FromBase64String( sEncoded );
			int index = 0;
			foreach ( byte b in data )
			{
				sKey += ( (char)( b ^ mask[ index ] ) ).ToString();
				if ( ++index >= mask.Length )
				{
					index = 0;
				}
			}
			return sKey;
		}

		private static string GetDataEncryptKey()
		{
			return UnmaskKey( StringTable.Get( 9888 ), DataEncryptMask );
		}

		private static string GetDataDecryptKey()
		{
			return UnmaskKey( StringTable.Get( 10538 ), DataDecryptMask );
		}

		public static string GetProductKey( int iProductId )
		{
			return UnmaskKey( StringTable.Get( 12980 ), ProductKeyMask );
		}

		public static string GetSigningKey()
		{
			return UnmaskKey( StringTable.Get( 15422 ), SigningKeyMask );
		}

		/// <summary>
		/// Online only. Sends product, key, day count, text, version and a true flag, signed and
		/// encrypted. Returns the first matching response element decoded from base64 UTF-16.
		/// Returns empty when offline or on any error.
		/// </summary>
		public static string GetNagText( int iProductId, string sVersion, int iDays, string sText )
		{
			string sNagText = string.Empty;
			try
			{
				if ( IsOnLine() )
				{
					ZalriDor.Security.com.zalridor.ServerTime.ServerTime st = new ZalriDor.Security.com.zalridor.ServerTime.ServerTime( UrlHelper.GetServiceUrl( iProductId ) );
					if ( st.Proxy != null )
					{
						st.Proxy.Credentials = CredentialCache.DefaultCredentials;
					}
					st.Timeout = LongTimeout;
					XmlDocument xd = new XmlDocument();
					xd.LoadXml( StringTable.Get( 16072 ) );
					XmlElement xe = xd.DocumentElement;
					XmlNode xn = xd.CreateNode( XmlNodeType.Element, ElementProductId, "" );
					xn.InnerText = iProductId.ToString();
					xe.AppendChild( xn );
					xn = xd.CreateNode( XmlNodeType.Element, ElementMachineId, "" );
					xn.InnerText = XB.GenerateKey( iProductId );
					xe.AppendChild( xn );
					xn = xd.CreateNode( XmlNodeType.Element, ElementDays, "" );
					xn.InnerText = iDays.ToString();
					xe.AppendChild( xn );
					xn = xd.CreateNode( XmlNodeType.Element, ElementText, "" );
					xn.InnerText = sText;
					xe.AppendChild( xn );
					xn = xd.CreateNode( XmlNodeType.Element, ElementVersion, "" );
					xn.InnerText = sVersion;
					xe.AppendChild( xn );
					xn = xd.CreateNode( XmlNodeType.Element, ElementFlag, "" );
					xn.InnerText = bool.TrueString;
					xe.AppendChild( xn );
					string sData = HybridCipher.SignXml( xd.OuterXml, GetSigningKey() );
					string ekey = HybridCipher.EncryptString( sData, GetProductKey( iProductId ) );
					XmlNode response = st.GetNagTextSHA( sData, ekey );
					XmlDocument rd = new XmlDocument();
					// The returned node is imported into a fresh document so it can be searched by
					// tag name.
					rd.AppendChild( rd.ImportNode( response, true ) );
					XmlNodeList nodes = rd.GetElementsByTagName( StringTable.Get( 16139 ) );
					if ( nodes.Count > 0 )
					{
						sNagText = nodes[ 0 ].InnerText;
						if ( sNagText.Length > 0 )
						{
							UnicodeEncoding ue = new UnicodeEncoding();
							byte[] bytes = Convert.FromBase64String( sNagText );
							sNagText = ue.GetString( bytes );
						}
					}
				}
			}
			catch
			{
				sNagText = string.Empty;
			}
			return sNagText;
		}

		/// <summary>
		/// Online, and skipped for an expired trial. The request carries version, the stored key
		/// when present and the UI culture. A marker element in the response resets the licence.
		/// The outputs stay empty on any error.
		/// </summary>
		public static bool CheckForUpdate( int iProductId, string sVersion, out string sUpdateUrl,
			out string sUpdateVersion, out string sUpdateInfo )
		{
			sUpdateUrl = string.Empty;
			sUpdateVersion = string.Empty;
			sUpdateInfo = string.Empty;
			try
			{
				if ( IsOnLine() )
				{
					SubscriptionStatusInfo psSubscriptionResult = NB.CA( iProductId );
					if ( SubscriptionStatus.IDS_TRIAL_EXPIRED != psSubscriptionResult.Status )
					{
						ZalriDor.Security.com.zalridor.ServerTime.ServerTime st = new ZalriDor.Security.com.zalridor.ServerTime.ServerTime( UrlHelper.GetServiceUrl( iProductId ) );
						if ( st.Proxy != null )
						{
							st.Proxy.Credentials = CredentialCache.DefaultCredentials;
						}
						st.Timeout = LongTimeout;
						XmlDocument xd = new XmlDocument();
						xd.LoadXml( StringTable.Get( 16154 ) );
						XmlElement xe = xd.DocumentElement;
						XmlNode xn = xd.CreateNode( XmlNodeType.Element, ElementProductId, string.Empty );
						xn.InnerText = iProductId.ToString();
						xe.AppendChild( xn );
						xn = xd.CreateNode( XmlNodeType.Element, ElementVersion, string.Empty );
						xn.InnerText = sVersion;
						xe.AppendChild( xn );
						if ( psSubscriptionResult.ActivationKey.Length > 0 )
						{
							xn = xd.CreateNode( XmlNodeType.Element, ElementActivationKey, string.Empty );
							xn.InnerText = psSubscriptionResult.ActivationKey;
							xe.AppendChild( xn );
						}
						try
						{
							// Adding the culture is optional; a failure here only leaves that
							// element out of the request.
							if ( Thread.CurrentThread.CurrentUICulture != null )
							{
								xn = xd.CreateNode( XmlNodeType.Element, ElementCulture, string.Empty );
								xn.InnerText = Thread.CurrentThread.CurrentUICulture.Name;
								xe.AppendChild( xn );
							}
						}
						catch
						{
						}
						string sData = HybridCipher.SignXml( xd.OuterXml, GetSigningKey() );
						string ekey = HybridCipher.EncryptString( sData, GetProductKey( iProductId ) );
						XmlNode response = st.CheckForUpdateSHA( sData, ekey );
						XmlDocument rd = new XmlDocument();
						rd.AppendChild( rd.ImportNode( response, true ) );
						XmlNodeList nodes = rd.GetElementsByTagName( StringTable.Get( 16249 ) );
						// The presence of this element alone deletes the stored licence, before
						// the update fields are read.
						if ( nodes.Count > 0 )
						{
							ResetLicense( iProductId );
						}
						nodes = rd.GetElementsByTagName( StringTable.Get( 16254 ) );
						if ( nodes.Count > 0 )
						{
							sUpdateUrl = nodes[ 0 ].InnerText;
						}
						nodes = rd.GetElementsByTagName( StringTable.Get( 16275 ) );
						if ( nodes.Count > 0 )
						{
							sUpdateVersion = nodes[ 0 ].InnerText;
						}
						nodes = rd.GetElementsByTagName( StringTable.Get( 16296 ) );
						if ( nodes.Count > 0 )
						{
							sUpdateInfo = nodes[ 0 ].InnerText;
						}
					}
				}
			}
			catch
			{
			}
			// Returns true when a URL was found; without a URL, a non-empty version alone still
			// gives true, and neither gives false.
			if ( sUpdateUrl.Length <= 0 )
			{
				return sUpdateVersion.Length > 0;
			}
			return true;
		}
	}
}
