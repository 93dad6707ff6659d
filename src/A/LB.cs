/*
 * Gets the current time from a remote address and decodes timestamps from a 48-byte time-protocol
 * packet. GetNetworkTime uses the UI culture name to decide which of two configured addresses to
 * try first, then calls GetNTPTime on each in turn. GetNTPTime sends a web request and parses one
 * response header as a UTC date. CheckResponse, GetMilliseconds and ReceiveTimestamp form a
 * separate path: check a packet, read an 8-byte timestamp at an offset, and add it to 1 January
 * 1900.
 */
using System;
using System.IO;
using System.Threading; 
using System.Net;
using System.Globalization;
using System.Resources;
using System.Security.Cryptography;
using System.Net.NetworkInformation;

namespace A
{
	public class LB
	{
        private const byte NtpDataLength = 0x30;

        private const byte ReferenceIdentifierOffset = 12;

        private const byte ReferenceTimestampOffset = 16;

        private const byte OriginateTimestampOffset = 24;

        private const byte ReceiveTimestampOffset = 32;

        private const byte TransmitTimestampOffset = 40;
        public LB()
		{
			
		}


		/// <summary>
		/// Returns false when both requests fail. In that case time holds UtcNow from the last
		/// GetNTPTime call, not the local Now set below.
		/// </summary>
		public static bool GetNetworkTime(out System.DateTime time)
		{
			bool success = false;
			time = System.DateTime.Now;
			

			string _url1 = StringTable.Get(8016);
			string _url2 = StringTable.Get(8067);

			// If the lowercased UI culture name starts with the configured prefix, the two
			// addresses swap places.
			if (Thread.CurrentThread.CurrentUICulture != null)
				if (Thread.CurrentThread.CurrentUICulture.Name.ToLower().StartsWith(StringTable.Get(8110)))
				{
					string url_temp = _url1;
					_url1 = _url2;
					_url2 = url_temp;
				}


			success = GetNTPTime(_url1, out time);
			if (!success)
				success = GetNTPTime(_url2, out time);

			return success;
		}

        private static bool GetNTPTime(string url, out System.DateTime time)
		{
			bool success = false;
			time = System.DateTime.UtcNow;

			try
			{
				WebRequest wrGET = WebRequest.Create(url);

				using (WebResponse response = wrGET.GetResponse())
				{
					// The header must match the configured exact format. A missing header, a parse
					// failure or a request error goes to the empty catch and returns false.
					time = DateTime.ParseExact( response.Headers[StringTable.Get(8115)], StringTable.Get(8124), CultureInfo.InvariantCulture.DateTimeFormat, DateTimeStyles.AssumeUniversal).ToUniversalTime();
					success = true;
				}
			}
			catch
			{ }

			return success;
		}

		private static bool CheckResponse(byte[] data)
		{
			byte mode = (byte)(data[0] & 0x07); // Mode is bits 0 to 2 of first byte 

			// A packet passes only if it has at least 48 bytes and its mode field equals 4.
			if (data.Length < 48 || mode != 4)
				return false;
			else
				return true;
		}

        private static System.DateTime GetReceiveTime(byte[] data)
        {
            return ReceiveTimestamp(GetMilliseconds(32, data));
        }

        private  static DateTime ReceiveTimestamp(ulong milliseconds)
		{
			TimeSpan span = TimeSpan.FromMilliseconds((double)(milliseconds));
			

			// The result has DateTimeKind.Unspecified.
			return (new DateTime(1900, 1, 1) + span);
		}

        /// <summary>
        /// Reads eight big-endian bytes starting at offset: four bytes of whole seconds, then four
        /// bytes of binary fraction. Returns seconds*1000 + fraction*1000/2^32. Example: seconds 2
        /// and fraction 0x80000000 give 2000 + 500 = 2500 ms. The array needs at least offset+8
        /// bytes.
        /// </summary>
        private static ulong GetMilliseconds(byte offset, byte[] data)
        {
            ulong intpart = 0;
            ulong fractpart = 0;

            for (int i = 0; i <= 3; i++)
            {
                intpart = 256 * intpart + data[offset + i];
            }

            for (int i = 4; i <= 7; i++)
            {
                fractpart = 256 * fractpart + data[offset + i];
            }

            return ((intpart) * 1000 + (fractpart * 1000) / 0x100000000L);
        }
        
    }

}
