/*
 * Decodes length-prefixed UTF-16 strings by byte offset from a byte array that is loaded once from
 * an embedded resource.
 */
using System;
using System.Text;

namespace A
{
	internal class StringTable
	{
		/// <summary>
		/// Runs once, before the first Get. It opens the named manifest stream and stores the
		/// result of OE.CA in array.
		/// </summary>
		static StringTable()
		{
			if (array == null)
			{
				string str = "U0JTJA==";
				byte[] bytes = System.Convert.FromBase64String(str);
				str = System.Text.Encoding.UTF8.GetString(bytes, 0, bytes.Length);
				System.IO.Stream manifestResourceStream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream(str);
				array = OE.CA(97L, manifestResourceStream);
			}
		}

		public StringTable()
		{
		}

		/// <summary>
		/// The top bits of the first byte pick the prefix: 0 means a one-byte length, 10 means 14
		/// bits over two bytes, 11 means 30 bits over four. For example, 0x81 0x02 gives 258 bytes,
		/// which is 129 characters. A zero length gives Empty, and the results are interned.
		/// </summary>
		internal static string Get(int off)
		{
			int len = 0;
			if ((array[off] & 128) == 0)
			{
				len = (int)array[off];
				off++;
			}
			else if ((array[off] & 64) == 0)
			{
				len = (int)(array[off] & 127) << 8;
				len |= (int)array[off + 1];
				off += 2;
			}
			else
			{
				len = (int)(array[off] & 63) << 24;
				len |= (int)array[off + 1] << 16;
				len |= (int)array[off + 2] << 8;
				len |= (int)array[off + 3];
				off += 4;
			}
			if (len < 1)
			{
				return string.Empty;
			}
			string text = System.Text.Encoding.Unicode.GetString(array, off, len);
			return string.Intern(text);
		}

		internal static readonly byte[] array;
	}
}
