using System;
using System.Net;
using System.Net.Sockets;

namespace ZalriDor.Security.Client.Helpers
{
	/// <summary>
	/// Simple wrapper to check NIST time clock
	/// </summary>
	public class NTPHandler
	{
		private const byte mcPacketSize = 48;
		private const byte mcReferenceIdIdx = 12;
		private const byte mcReferenceTimestampIdx = 16;
		private const byte mcOriginateTimestampIdx = 24;
		private const byte mcReceiveTimestampIdx = 32;
		private const byte mcTransmitTimestampIdx = 40;

		// The UDP port number assigned to NTP is 123.

		public NTPHandler() {
		}

		/// <summary>
		/// Returns true only for a server-mode reply. On any error, such as a DNS failure or the
		/// 3-second receive timeout, it returns false and curDate stays at the local clock's UTC
		/// time.
		/// </summary>
		public static bool CheckNIST(out DateTime curDate) {
			bool rval = false;
			curDate = DateTime.UtcNow;
			byte []dgPacket = new byte[mcPacketSize];

			// --------------------------
			// prepare packet to send to NIST clock
			// --------------------------
			// No leap warning, version 3, client mode
			dgPacket[0] = 0x1B;
			for (int i=1; i<mcPacketSize; i++) {
				// zero some other locations
				dgPacket[i] = 0;
			}

			// --------------------------
			// first, get the ip host, and create a udp socket, then wait for a reply fromt the clock.
			// --------------------------
			try {
				IPHostEntry ihe = Dns.GetHostEntry("time.nist.gov");
				if (ihe.AddressList.Length > 0) {
					Socket udpSocket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
					udpSocket.EnableBroadcast = true;
					// wait up to 3 seconds...
					udpSocket.ReceiveTimeout = 3000;

					// now, send the lame packet...
					IPEndPoint remoteEP = new IPEndPoint(ihe.AddressList[0], 123);
					int ln = udpSocket.SendTo(dgPacket, remoteEP);

					// receive the dg
					udpSocket.Receive(dgPacket, dgPacket.Length, SocketFlags.None);
					if (CheckPacket(dgPacket)) {
						curDate = ConvertPacket(dgPacket);
						rval = true;
					}
				}
			}
			catch {
			}
			return rval;
		}

		#region internal methods
		private static bool CheckPacket(byte[] packet) {
			// Mode is the low three bits of byte 0. The request's 0x1B sends mode 3 (client), and
			// a reply must carry 4 (server).
			byte mode = (byte)(packet[0] & 0x7);

			// Check for valid packet length (48 bytes) and server mode...
			if (packet.Length < 48 || 4 != mode) {
				return false;
			}							
			return true;
		}

		/// <summary>
		/// Reads the server's receive timestamp, with no correction for round-trip delay.
		/// </summary>
		private static DateTime ConvertPacket(byte[] packet) {
			DateTime dt;
			// Get the timestamp in milliseconds
			ulong milliseconds = HandleTimestamp(mcReceiveTimestampIdx, packet);

			// convert from milliseconds to a date
			dt = ConvertTimestamp(milliseconds);

			return dt;
		}

		private static DateTime ConvertTimestamp(ulong timestamp) {
			TimeSpan span = TimeSpan.FromMilliseconds(timestamp);
			// NTP seconds count from 1900-01-01, and this DateTime has Kind Unspecified.
			DateTime dt = new DateTime(1900, 1, 1);

			// Add the elapsed milliseconds
			dt += span;
			return dt;
		}

		private static ulong HandleTimestamp(byte offset, byte[] packet) {
			ulong high = 0;
			ulong low = 0;
			int i;

			// handle two 32 bit chunks of data...
			for (i = 0 ; i <= 3 ; i++) {
				high = 256 * high + packet[offset + i];
			}
			for (i = 4 ; i <= 7 ; i++) {
				low = 256 * low + packet[offset + i];
			}
			// The high word is whole seconds and the low word a 1/2^32 fraction, so low 0x80000000
			// adds 500 ms and 10 s plus that gives 10500.
			ulong totalMilliseconds = high * 1000 + (low * 1000) / 0x100000000;
			return totalMilliseconds;
		}
		#endregion
	}
}
