/*
 * Compresses a byte array to GZip in memory and decompresses one back to its original bytes.
 */
using System.IO;
using System.IO.Compression;

// GZip, as the log server and the input recordings expect.
public static class CompressUtil
{
	public static byte[] Compress(byte[] data)
	{
		using (var output = new MemoryStream())
		{
			using (var gzip = new GZipStream(output, CompressionLevel.Optimal))
			{
				gzip.Write(data, 0, data.Length);
			}
			// ToArray runs after the GZip stream is disposed, which flushes its last block;
			// ToArray still works on the closed MemoryStream.
			return output.ToArray();
		}
	}

	public static byte[] Decompress(byte[] data)
	{
		using (var gzip = new GZipStream(new MemoryStream(data), CompressionMode.Decompress))
		using (var output = new MemoryStream())
		{
			gzip.CopyTo(output);
			return output.ToArray();
		}
	}
}
