using System.Security.Cryptography;
using System.Text;

public static class MD5Hash
{
	// Lower-case hex MD5 of the UTF-8 text.
	public static string GetMD5Sum(string text)
	{
		var hash = MD5.HashData(Encoding.UTF8.GetBytes(text));
		var result = new StringBuilder(hash.Length * 2);
		foreach (var b in hash)
		{
			result.Append(b.ToString("x2"));
		}
		return result.ToString();
	}
}
