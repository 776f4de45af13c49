// Stand-in of CLZF2 (LZF compression): a lossless round trip handed on to System.IO.Compression.
using System.IO;
using System.IO.Compression;

public static class CLZF2
{
    /// <summary>
    /// Gives Deflate data, not the LZF format the real CLZF2 writes.
    /// </summary>
    public static byte[] Compress(byte[] inputBytes)
    {
        var output = new MemoryStream();
        using (var deflate = new DeflateStream(output, CompressionLevel.Fastest))
        {
            deflate.Write(inputBytes);
        }
        return output.ToArray();
    }

    public static byte[] Decompress(byte[] inputBytes)
    {
        var output = new MemoryStream();
        using (var deflate = new DeflateStream(new MemoryStream(inputBytes), CompressionMode.Decompress))
        {
            deflate.CopyTo(output);
        }
        return output.ToArray();
    }
}
