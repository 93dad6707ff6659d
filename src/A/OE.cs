// Blank stand-in for the decoder of the hidden string table (the SBS resource), which this tree
// does not hold. It decodes nothing: it hands StringTable a zero-filled table that covers every
// offset the code reads, so each hidden string reads as empty.
using System.IO;

namespace A
{
	internal class OE
	{
		private const int TableLength = 17928 + 4;

		internal static byte[] CA(long seed, Stream stream)
		{
			return new byte[TableLength];
		}
	}
}
