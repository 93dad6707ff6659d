// Blank stand-in for the decoder of the hidden strings in RollbackCheck. It decodes nothing:
// every hidden string reads as empty.
namespace ZalriDor.Security.Client
{
	internal class Obfuscation
	{
		internal static string OB_87915376(string hidden)
		{
			return string.Empty;
		}

		internal static string OB_64937322(string hidden)
		{
			return string.Empty;
		}
	}
}
