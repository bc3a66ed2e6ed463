// Stand-in for the CLZF2 LZF compressor: a real compress and decompress round trip, as raw DEFLATE through System.IO.Compression.
using System.IO;
using System.IO.Compression;

public static class CLZF2
{
	public static byte[] Compress(byte[] inputBytes)
	{
		using (MemoryStream output = new MemoryStream())
		{
			using (DeflateStream deflate = new DeflateStream(output, CompressionLevel.Optimal))
			{
				deflate.Write(inputBytes, 0, inputBytes.Length);
			}
			return output.ToArray();
		}
	}

	public static byte[] Decompress(byte[] inputBytes)
	{
		using (MemoryStream input = new MemoryStream(inputBytes))
		using (DeflateStream inflate = new DeflateStream(input, CompressionMode.Decompress))
		using (MemoryStream output = new MemoryStream())
		{
			inflate.CopyTo(output);
			return output.ToArray();
		}
	}
}
