/*
 * xUnit tests that call the helpers directly, with no server and, except for ManualDlg, no
 * dialogs. Most tests pair an accepted input with an altered one that must be rejected, such as a
 * flipped byte, an edited text, a wrong digest flag or an unknown entry name. One RSA key pair,
 * made once for the class, serves all the cipher and signature tests.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using A;
using Xunit;
using ZalriDor;
using ZalriDor.Security;

/// <summary>
/// The rules that the jobs rest on: the cipher and signatures, the activation blob, the status
/// scan and the key format. One of them builds a dialog, so they share the dialog tests' collection:
/// Mono's Windows Forms and its drawing library are not safe to use from two threads at once.
/// </summary>
[Collection("dialogs")]
public class RuleTests
{
	/// <summary>
	/// ToXmlString(true) also exports the private parameters, so this one string is enough for
	/// encrypting, decrypting, signing and verifying. Because it is static readonly, the 1024-bit
	/// key is generated only once.
	/// </summary>
	private static readonly string KeyXml = new RSACryptoServiceProvider(1024).ToXmlString(true);

	[Fact]
	public void CipherRoundTripsAndRejectsTamperedOrShortData()
	{
		byte[] data = Encoding.UTF8.GetBytes("licence data");
		byte[] encrypted = HybridCipher.EncryptBytes(data, KeyXml);
		byte[] decrypted = HybridCipher.DecryptBytes(encrypted, KeyXml);
		Assert.Equal(data, decrypted);
		Assert.Equal("text", HybridCipher.DecryptString(HybridCipher.EncryptString("text", KeyXml), KeyXml));

		// Flipping the low bit of the last byte tampers with the ciphertext, and DecryptBytes must
		// then throw. It must also throw for an all-zero buffer of 128 bytes, the length of one
		// 1024-bit RSA block.
		encrypted[encrypted.Length - 1] ^= 1;
		Assert.ThrowsAny<Exception>(() => HybridCipher.DecryptBytes(encrypted, KeyXml));
		Assert.ThrowsAny<Exception>(() => HybridCipher.DecryptBytes(new byte[128], KeyXml));
	}

	[Fact]
	public void SignaturesVerifyOnlyForTheSignedTextAndDigest()
	{
		string signature = HybridCipher.SignStringSha1("request", KeyXml);
		Assert.True(HybridCipher.VerifyString(true, "request", signature, KeyXml));
		// A single appended character must break verification, so the signature covers the exact
		// text.
		Assert.False(HybridCipher.VerifyString(true, "request!", signature, KeyXml));
		// With the first argument false, the same text and signature must not verify, so the flag
		// changes how the signature is checked.
		Assert.False(HybridCipher.VerifyString(false, "request", signature, KeyXml));
	}

	[Fact]
	public void SignedXmlCarriesAValidEnvelopedSignature()
	{
		// PreserveWhitespace keeps the text nodes as they were signed. Dropping whitespace would
		// change the canonical form and break the digest.
		XmlDocument document = new XmlDocument { PreserveWhitespace = true };
		document.LoadXml(HybridCipher.SignXml("<req><id>7</id></req>", KeyXml));
		SignedXml signed = new SignedXml(document);
		signed.LoadXml((XmlElement)document.GetElementsByTagName("Signature")[0]);
		RSACryptoServiceProvider rsa = new RSACryptoServiceProvider();
		rsa.FromXmlString(KeyXml);
		Assert.True(signed.CheckSignature(rsa));

		// Changing the id text after loading must make CheckSignature fail, so the signature's
		// reference covers that element.
		document.GetElementsByTagName("id")[0].InnerText = "8";
		Assert.False(signed.CheckSignature(rsa));
	}

	[Fact]
	public void Crc32StartsAfreshOnEachCompute()
	{
		byte[] data = Encoding.ASCII.GetBytes("machine");
		Crc32 crc = new Crc32();
		byte[] first = crc.Compute(data);
		// The same bytes computed twice on one instance must give the same result, so each Compute
		// starts from a fresh value. The stream overload must also agree with the array overload.
		Assert.Equal(first, crc.Compute(data));
		Assert.Equal(first, crc.Compute(new MemoryStream(data)));
	}

	[Fact]
	public void ErrorReportMailMarshalsItsListsAndReachesTheMailCall()
	{
		// This machine has no MAPI32.DLL, so a mail that gets as far as the native call ends there.
		MapiMailer mailer = new MapiMailer();
		// Adding a recipient and an attachment must not throw, so these calls only record entries.
		// The native call happens in SendMail.
		mailer.addTo("support", "support@localhost", false);
		mailer.addAttachment("report.txt", "report.txt");
		Assert.Throws<DllNotFoundException>(() => mailer.SendMail("subject", "text"));
	}

	[Fact]
	public void ActivationBlobUnpacksByEntryName()
	{
		HE packer = new HE();
		packer.CA("cert", Encoding.Unicode.GetBytes("<cert/>"));
		// Here the two-argument CA adds a named entry and the parameterless CA yields the packed
		// stream. ToArray lets each StreamInflater read from its own MemoryStream, starting at
		// position 0.
		byte[] blob = packer.CA().ToArray();
		Assert.Equal("<cert/>", Encoding.Unicode.GetString(new StreamInflater(new MemoryStream(blob)).Inflate("cert").ToArray()));
		// Asking for a name that was never packed returns null instead of throwing.
		Assert.Null(new StreamInflater(new MemoryStream(blob)).Inflate("other"));
	}

	[Fact]
	public void EmptyStoreScansToRequestCertificateWithTheSetKey()
	{
		// This id differs from JobTests.ProductId, so a licence file written by those tests cannot
		// affect this scan of an empty store.
		SubscriptionStatusInfo status = NB.CA(7340023);
		Assert.Equal(SubscriptionStatus.IDS_REQUEST_CERTIFICATE, status.Status);
		Assert.Equal(MessageBoxHelper.GO, status.ActivationKey);
		Assert.Equal(0, status.MinutesLeft);
	}

	[Fact]
	public void KeyParserRejectsAKeyWhoseChecksumDoesNotMatch()
	{
		int productId;
		Assert.False(LicenseKeyParser.TryParse("AB", out productId));
		// A key this short must fail, and so must a key of the right shape whose checksum does not
		// match.
		Assert.False(LicenseKeyParser.TryParse("ABCD-000F0000000100", out productId));
		// A failed parse must leave the out value at 0.
		Assert.Equal(0, productId);
	}

	[Fact]
	public void ManualActivationCodeIsStrippedAndWrappedAtFortyOneCharacters()
	{
		using (ManualDlg dialog = new ManualDlg())
		{
			// The setter removes the space and the line break, leaving 4 letters plus 60 x
			// characters, 64 in all. These wrap into lines of 40 and 24.
			dialog.ActivateCode = "ab cd\r\n" + new string('x', 60);
			// Splitting on Environment.NewLine means the getter is expected to join the wrapped
			// lines with the platform's line separator.
			string[] lines = dialog.ActivateCode.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
			Assert.Equal(new[] { 40, 24 }, Array.ConvertAll(lines, l => l.Length));
			Assert.StartsWith("abcdxx", lines[0]);
		}
	}
}
