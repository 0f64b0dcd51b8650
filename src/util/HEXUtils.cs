/*
 * Static helpers that convert between ints, strings, byte arrays and hex text for the packet
 * encoders. Output casing differs: intToHex yields lowercase digits, byteToHex and stringToHex
 * uppercase. hexToString accepts only uppercase, which matches what byteToHex produces.
 */
namespace com.galvorio.lynx.util
{
	using System;
	using System.Text;

	public class HEXUtils
	{
		/// <summary>
		/// Non-negative values get at least two digits, e.g. 5 gives 05 and 255 gives ff, but 300
		/// gives 12c. Negatives keep the last two digits of the two's-complement form, so -1 gives
		/// ff.
		/// </summary>
		public static string intToHex(int num)
		{
			string strHex = "";
			if (num >= 0)
			{
				if (16 <= num)
				{
					strHex = num.ToString("x");
				}
				else
				{
					strHex = "0" + num.ToString("x");
				}
			}
			else
			{
				strHex = num.ToString("x");
				strHex = strHex.Substring(strHex.Length - 2);
			}
			return strHex;
		}

		/// <summary>
		/// Emits four big-endian bytes, each as two digits via intToHex, so the result is always 8
		/// digits: 258 gives 00000102 and -1 gives ffffffff.
		/// </summary>
		public static string int2Uint32Hex(long num)
		{
			// 取出高8位
			long num4 = (long)((ulong)num >> 24 & 0xFF);
			// 取出次8位
			long num3 = (long)((ulong)num >> 16 & 0xFF);
			// 取出次低8位
			long num2 = (long)((ulong)(num >> 8) & 0xFF);
			// 取出低8位
			long num1 = num & 0xFF;

			return intToHex((int)num4) + intToHex((int)num3) + intToHex((int)num2) + intToHex((int)num1);
		}

		/// <summary>
		/// Same scheme with two bytes: 0x1234 gives 1234.
		/// </summary>
		public static string int2Uint16Hex(int num)
		{
			// 取出高8位
			int num2 = (int)((uint)num >> 8 & 0xFF);
			// 取出低8位
			int num1 = num & 0xFF;

			return intToHex(num2) + intToHex(num1);
		}

		/// <summary>
		/// Each character comes out as four hex digits, as unicodeToString reads them back.
		/// </summary>
		public static string stringToUnicode(string @string)
		{
			if (@string == null)
			{
				return null;
			}
			else
			{
				StringBuilder unicode = new StringBuilder("");
				// 转换汉字到Unicode
				for (int i = 0; i < @string.Length; i++)
				{
					int c = @string[i];
					string temp = c.ToString("x");
					// 大于128则为汉字
					if (c > 128)
					{
						unicode.Append(temp.PadLeft(4, '0'));
					}
					else
					{
						// 否则为其他字符
						unicode.Append("00" + temp.PadLeft(2, '0'));
					}
				}
				return unicode.ToString();
			}
		}

		public static string unicodeToString(string unicode)
		{
			if (unicode == null)
			{
				return null;
			}
			else
			{
				StringBuilder @string = new StringBuilder();
				// Characters past the last complete group of four are dropped. Each group is its
				// high byte times 256 plus its low byte, e.g. 0041 gives 'A'.
				int number = unicode.Length / 4;
				string temp2 = "";
				for (int i = 0; i < number; i++)
				{
					string temp1 = unicode.Substring(i * 4, 4);
					// 截取后两个字符
					temp2 = temp1.Substring(2);
					char c = Convert.ToChar((Convert.ToInt32(temp1.Substring(0, 2) + "00", 16) + Convert.ToInt32(temp2, 16)));
					@string.Append(c + "");
				}
				return @string.ToString();
			}
		}
		//先去除空格
		public static byte[] hexToBytes(string @string)
		{
			if (@string == null)
			{
				return null;
			}
			// Spaces are stripped first and an odd trailing digit is ignored, e.g. "0A 1b" gives
			// {0x0A, 0x1B}.
			@string = @string.Replace(" ", "");
			int len = @string.Length / 2;
			byte[] bytes = new byte[len];
			int j = 0;
			int k = 0;
			string temp1 = "";
			string temp2 = "";
			for (int i = 0; i < len; i++)
			{
				j = i * 2 + 1;
				k = j + 1;
				temp1 = @string.Substring(i * 2, j - (i * 2));
				temp2 = @string.Substring(j, k - j);
				try
				{
					// A pair that is not valid hex is swallowed and leaves 0 in that slot.
					bytes[i] = (byte)Convert.ToInt16(temp1 + temp2, 16);
				}
				catch (Exception e)
				{
				}
			}
			return bytes;
		}

		public static string byteToHex(byte[] bytes)
		{
			if (bytes == null)
			{
				return null;
			}
			string temp = "";
			StringBuilder @string = new StringBuilder("");
			for (int i = 0; i < bytes.Length; i++)
			{
				temp = (bytes[i] & 0xFF).ToString("x");
				if (temp.Length == 1)
				{
					@string.Append("0" + temp);
				}
				else
				{
					@string.Append(temp);
				}
			}
			// Two uppercase digits per byte, e.g. {0x0A, 0xFF} gives 0AFF; null gives null.
			return @string.ToString().ToUpper().Trim();
		}

		public static string hexToString(string hex)
		{
			if (hex == null)
			{
				return null;
			}
			char[] hexChars = hex.ToCharArray();
			byte[] bytes = new byte[hex.Length / 2]; // 每2个16进制位转换为1个字节
			string str = "0123456789ABCDEF";
			for (int i = 0; i < bytes.Length; i++)
			{
				// IndexOf returns -1 for lowercase or non-hex digits, so those produce wrong bytes
				// rather than an error. The bytes are then decoded as UTF-8.
				int n = str.IndexOf(hexChars[2 * i]) * 16;
				n += str.IndexOf(hexChars[2 * i + 1]);
				bytes[i] = (byte)(n & 0xff);
			}
			return Encoding.UTF8.GetString(bytes);
		}

		public static string stringToHex(string @string)
		{
			char[] hexChars = "0123456789ABCDEF".ToCharArray();
			StringBuilder hex = new StringBuilder("");
			int n;
			// There is no null check here, so null input throws. For example, "é" encodes as the
			// UTF-8 bytes C3A9.
			byte[] bytes = Encoding.UTF8.GetBytes(@string);
			for (int i = 0; i < bytes.Length; i++)
			{
				n = (bytes[i] & 0xF0) >> 4;
				hex.Append(hexChars[n]);
				n = bytes[i] & 0x0F;
				hex.Append(hexChars[n]);
			}
			return hex.ToString().Trim();
		}

		/// <summary>
		/// Maps a signed byte to 0–255, e.g. -1 gives 127 + 128 = 255.
		/// </summary>
		public static int byteToInt(sbyte data)
		{
			int rt = -1;
			int temp = (data & 0x80);
			rt = data;
			if (temp > 0)
			{
				rt = (data & 0x7F) + 128;
				if (rt < 0)
				{
					rt += (0xff + 1);
				}
			}
			return rt;
		}

		public static int hexToInt(string data)
		{
			// Accepts either case without a 0x prefix; eight digits with the top bit set come back
			// negative.
			return int.Parse(data, System.Globalization.NumberStyles.HexNumber);
		}
	}
}
