/*
 * Validates a license key and extracts a 32-bit value carried inside it. A key is a body followed
 * by a two-character checksum taken from a CRC-based short hash of the body. The body must split
 * on dashes into exactly two groups. The second group starts with a four-digit hex mask, and only
 * the characters at clear mask bits form the eight hex digits of the value. Any exception, such as
 * from a null or too-short key, makes TryParse return false.
 */
using System;
using System.Collections;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;

namespace A
{
	public class LicenseKeyParser
	{
		public static bool TryParse(string key, out int value)
		{
			bool result = false;
			value = 0;
			try
			{
				CultureInfo culture = LicenseKeyParser.GetCulture();
				string checksum = key.Substring(key.Length - 2).ToUpper(culture);
				string body = key.Substring(0, key.Length - 2).ToUpper(culture);
				// ComputeChecksum yields four hex digits and only the last two are compared: for
				// "0A3F" the key must end in "3F", with either case accepted.
				if (checksum == LicenseKeyParser.ComputeChecksum(body).Substring(2))
				{
					string[] array = body.Split(new char[]
					{
						'-'
					});
					if (2 == array.Length)
					{
						string group = array[1];
						// The mask bytes are taken little-endian, so mask "00FF" sets bits 0 to 7.
						// The next eight characters are skipped and the eight after them are kept.
						BitArray bitArray = new BitArray(BitConverter.GetBytes(ushort.Parse(group.Substring(0, 4), NumberStyles.HexNumber)));
						string text = group.Substring(4);
						int num = 0;
						string digits = "";
						// More than 16 characters after the mask run the bit index out of range;
						// that exception is caught below and the key is rejected.
						foreach (char c in text)
						{
							if (!bitArray[num])
							{
								digits += c.ToString();
							}
							num++;
						}
						if (8 == digits.Length)
						{
							// Values from 80000000 upward parse to negative ints.
							value = int.Parse(digits, NumberStyles.HexNumber);
							result = true;
						}
					}
				}
			}
			catch
			{
				result = false;
			}
			return result;
		}

		private static string ShortHash(HashAlgorithm algorithm, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			byte[] array = algorithm.ComputeHash(bytes);
			// The first two hash bytes are read as a little-endian number. For Crc32 these are its
			// two most significant bytes, because HashFinal writes the most significant byte
			// first.
			int value = (int)BitConverter.ToUInt16(array, 0);
			return Convert.ToString(value, 16).PadLeft(4, '0');
		}

		private static string ComputeChecksum(string text)
		{
			return LicenseKeyParser.ShortHash(new Crc32(), text).ToUpper(LicenseKeyParser.GetCulture());
		}

		private static CultureInfo GetCulture()
		{
			// The culture is built once on first use, without locking.
			if (LicenseKeyParser.culture == null)
			{
				LicenseKeyParser.culture = new CultureInfo(StringTable.Get(5482));
				LicenseKeyParser.culture.DateTimeFormat.DateSeparator = StringTable.Get(2444);
				LicenseKeyParser.culture.DateTimeFormat.TimeSeparator = StringTable.Get(5493);
				LicenseKeyParser.culture.DateTimeFormat.PMDesignator = StringTable.Get(5496);
				LicenseKeyParser.culture.DateTimeFormat.AMDesignator = StringTable.Get(5501);
				LicenseKeyParser.culture.DateTimeFormat.ShortDatePattern = StringTable.Get(5506);
				LicenseKeyParser.culture.DateTimeFormat.LongTimePattern = StringTable.Get(5523);
				LicenseKeyParser.culture.NumberFormat.NegativeSign = StringTable.Get(6954);
				LicenseKeyParser.culture.NumberFormat.NumberDecimalSeparator = StringTable.Get(6957);
				LicenseKeyParser.culture.NumberFormat.NumberGroupSeparator = StringTable.Get(6960);
				LicenseKeyParser.culture.NumberFormat.NumberNegativePattern = 1;
				LicenseKeyParser.culture.NumberFormat.PositiveSign = StringTable.Get(6963);
				LicenseKeyParser.culture.NumberFormat.NumberDecimalDigits = 2;
			}
			return LicenseKeyParser.culture;
		}

		private static CultureInfo culture = null;
	}
}
