/*
 * Checks a hyphenated key string and decodes it into an integer product id. DecodeKey upper-cases
 * the key with a shared en-US culture. It then compares the last two characters against two hex
 * digits of a Crc32 hash of the rest, computed by Hash and GetCRC32. Last, it unmasks the part
 * after the hyphen to recover eight hex digits. Any failure, including any exception, returns
 * false with progId 0.
 */
using System;
using System.Text;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using A;

namespace ZalriDor.Security.Client.Helpers
{
	/// <summary>
	/// Summary description for EncryptionHelper.
	/// </summary>
	public class EncryptionHelper
	{
		/// <summary>
		/// Created on first access by the Culture getter, then reused for every upper-casing in
		/// this class.
		/// </summary>
		static private CultureInfo m_cultureEnUs = null;
		//==================================================================
		static EncryptionHelper()
		{
		}
		//==================================================================
		static private CultureInfo Culture
		{
			get
			{
				if (null == m_cultureEnUs)
				{
	 				m_cultureEnUs = new System.Globalization.CultureInfo("en-US");
					m_cultureEnUs.DateTimeFormat.DateSeparator	= "/";		// Date seperator
					m_cultureEnUs.DateTimeFormat.TimeSeparator	= ":";		// Time seperator
					m_cultureEnUs.DateTimeFormat.PMDesignator	= "PM";		// Post meridiem
					m_cultureEnUs.DateTimeFormat.AMDesignator = "AM";		// Ante meridiem
					m_cultureEnUs.DateTimeFormat.ShortDatePattern = "MM/dd/yyyy";
					m_cultureEnUs.DateTimeFormat.LongTimePattern  = "HH:mm:ss";
					m_cultureEnUs.NumberFormat.NegativeSign		= "-";
					m_cultureEnUs.NumberFormat.NumberDecimalSeparator	= ".";
					m_cultureEnUs.NumberFormat.NumberGroupSeparator		= ",";
					m_cultureEnUs.NumberFormat.NumberNegativePattern	= 1;
					m_cultureEnUs.NumberFormat.PositiveSign		= "+";
					m_cultureEnUs.NumberFormat.NumberDecimalDigits	= 2;
				}
				return m_cultureEnUs;
			}
		}

		//==================================================================
		static public bool DecodeKey(string cipherKey, out int progId)
		{
			bool bValid	= false;
			progId		= 0;	
			try
			{
				string strEven;
				string strCheckCode;

				CultureInfo cultureEnUsUpper = Culture;
				// A null key or one shorter than two characters throws here. The catch turns that
				// into false, with progId still 0.
				strCheckCode = cipherKey.Substring(cipherKey.Length-2).ToUpper(cultureEnUsUpper); 
				strEven = cipherKey.Substring(0,cipherKey.Length-2).ToUpper(cultureEnUsUpper); 

				// GetCRC32 returns four hex digits and only the last two are compared. The check
				// covers everything before the final two characters, including the part before the
				// hyphen.
				if (strCheckCode == GetCRC32(strEven).Substring(2))
				{
					char []seps = {'-'};
					string []strParts = strEven.Split(seps); 
					// Exactly one hyphen is allowed. The part before it matters only for the
					// checksum.
					if (2 == strParts.Length)
					{
						string strCipherText = strParts[1];	
						// The first four characters of the second part are a hex mask. Its 16 bits
						// decide, in order, whether each following character is dropped (bit set)
						// or kept (bit clear). Example: "0000" followed by "0000002A" keeps all
						// eight characters and gives progId 42.
						ushort code = ushort.Parse(strCipherText.Substring(0,4), NumberStyles.HexNumber);
						BitArray bits = new BitArray(BitConverter.GetBytes(code));
						strCipherText = strCipherText.Substring(4);

						int iterBits = 0;
						string strClearText = "";
						// More than 16 characters after the mask index past the end of the
						// BitArray and throw. The catch reports that as an invalid key.
						foreach( char c in strCipherText)
						{
							if (bits[iterBits] == false)
								strClearText += c;
							iterBits++;
						}
						if (8 == strClearText.Length)
						{
							// Eight hex digits fill all 32 bits, so values from 80000000 upward
							// parse as negative ints.
							progId = int.Parse(strClearText, NumberStyles.HexNumber);
							bValid = true;
						}
					}
				}
			}
			catch
			{
				bValid = false;
			}
			return bValid;
		}
		//==================================================================
		 static private string Hash(HashAlgorithm algHash, string normalStr)
		{
			byte[] encodedBytes = Encoding.ASCII.GetBytes(normalStr);
			byte[] hashBytes = algHash.ComputeHash(encodedBytes);
			// Only the first two hash bytes are used, read as a ushort in machine byte order. The
			// value is written as lowercase hex padded to four digits, so 0xA3 becomes "00a3".
			ushort hashWord = BitConverter.ToUInt16(hashBytes, 0);
			string hashStr = Convert.ToString(hashWord, 16).PadLeft(4, '0');
			return hashStr;
		}

		 static private string GetCRC32(string rawData)
		{
			Crc32 crcHash = new Crc32();
			return Hash(crcHash, rawData).ToUpper(Culture);
		}

	}	// class EncryptionHelper
}
