/*
 * Converts strings to and from ASCII bytes, and byte arrays to and from space-separated hex text
 * such as "0A 1F".
 */
namespace Trg0314.Converters {
	using System;
	using System.Text;

	public static class ByteToStringConverters {
		public static byte[] GetBytes(string str) {
			return Encoding.ASCII.GetBytes(str);
		}

		public static string GetString(byte[] bytes) {
			return Encoding.ASCII.GetString(bytes);
		}
	}

	public static class StringByteConverter {
		public static string ByteArrayToHexString(byte[] ba) {
			return BitConverter.ToString(ba).Replace("-", " ");
		}

		public static byte[] HexStringToByteArray(String hex) {
			hex = hex.Replace(" ", String.Empty); // as ByteArrayToHexString separates the bytes
			int NumberChars = hex.Length;
			byte[] bytes = new byte[NumberChars / 2];
			// Each two-digit pair, e.g. "1F", parses in base 16 to 31 and lands at index i / 2.
			for (int i = 0; i < NumberChars; i += 2)
				bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
			return bytes;
		}
	}

}
