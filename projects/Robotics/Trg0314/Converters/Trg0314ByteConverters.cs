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

	public static class StringByteConveretr {
		public static string ByteArrayToHexString(byte[] ba) {
			string hex = BitConverter.ToString(ba).Replace("-", " ");
			return hex;
		}

		public static byte[] HexStringToByteArray(String hex) {
			hex = hex.Replace(" ", String.Empty); // as ByteArrayToHexString separates the bytes
			int NumberChars = hex.Length;
			byte[] bytes = new byte[NumberChars / 2];
			for (int i = 0; i < NumberChars; i += 2)
				bytes[i / 2] = Convert.ToByte(hex.Substring(i, 2), 16);
			return bytes;
		}
	}

}
