/*
 * Parses hex strings of TLV data into TLVFather trees and formats length fields. builderTlvList
 * reads a one-byte tag and calls getLengthAndPosition to decode the length and the index after it.
 * It then slices that many bytes of value and recurses into values whose tag has the high bit set.
 * getTLVFormatLenght writes lengths in the form getLengthAndPosition reads back.
 */
namespace com.galvorio.lynx.util
{
	using System;
	using System.Text;

	public class TlvUtils
	{
        /// <summary>
        /// length域最大LENGTH_HIGH_MAX（高级length域）
        /// </summary>
        public static int LENGTH_HIGH_MAX = 2097151;    // 0x1FFFFF  
		/// <summary>
		/// length域最小LENGTH_HIGH_MIN（高级length域）
		/// </summary>
		public static int LENGTH_HIGH_MIN = 16384;    // 0x4000  
		/// <summary>
		/// length域最大LENGTH_MIDDLE_MAX（中级length域）
		/// </summary>
		public static int LENGTH_MIDDLE_MAX = 16383;    // 0x3FFF  
		/// <summary>
		/// length域最小LENGTH_MIDDLE_MIN（中级length域）
		/// </summary>
		public static int LENGTH_MIDDLE_MIN = 128;   // 0x80  
		/// <summary>
		/// length域最大LENGTH_LOW_MAX（低级length域）
		/// </summary>
		public static int LENGTH_LOW_MAX = 127;   // 0x7F  
		/// <summary>
		/// length域最小LENGTH_LOW_MIN（低级length域）
		/// </summary>
		public static int LENGTH_LOW_MIN = 0;   // 0x00  

		/// <summary>
		/// Pairs a decoded length with the hex-string index just past the length field.
		/// </summary>
		internal class LPositon
		{
			internal int _vL;
			internal int _position;
			public LPositon(int _vL, int position)
			{
				this._vL = _vL;
				this._position = position;
			}
			public virtual int get_vL()
			{
				return _vL;
			}
			public virtual void set_vL(int _vL)
			{
				this._vL = _vL;
			}
			public virtual int get_position()
			{
				return _position;
			}
			public virtual void set_position(int _position)
			{
				this._position = _position;
			}
		}

		public virtual TLVFather builderTlvList(string hexString)
		{
			int hexStringIndex = 0;
			TLVFather father = new TLVFather();
			// The loop needs an even-length string: an odd leftover makes Substring throw, and a
			// final tag with nothing after it is read and then dropped.
			while (hexStringIndex != hexString.Length)
			{
				string tag = hexString.Substring(hexStringIndex, 2);
				hexStringIndex += tag.Length;// hexStringIndex +(1*2) = 2  
				if (hexStringIndex < hexString.Length)
				{
					// 其中0x82 5641为length域，它有3个字节，其中第一个为82，第二个为56，第三个为41
					LPositon lPositon = getLengthAndPosition(hexString, hexStringIndex);
					// 获取L域值的十进制值
					int vL = lPositon.get_vL();
					// 重新定义16进制字符串下标
					hexStringIndex = lPositon.get_position();
					string value = "";
					// Zero length skips the slice and always adds a primitive TLV with an empty
					// value, even for a constructed tag.
					if (vL != 0)
					{
						// A length longer than the remaining hex is rejected with a bare
						// Exception, which the hotspot receive handlers catch and log.
						if (hexStringIndex + (vL * 2) > hexString.Length)
						{
							throw new Exception();
						}
						// 截取指定长度的值域的值
						value = hexString.Substring(hexStringIndex, vL * 2);
						// 重新定义16进制字符串下标
						hexStringIndex += value.Length;
                        // 判断tag是否父TLV
                        if ((Convert.ToInt32(tag, 16) >> 7) == 1)
                        {
                            // Tags 0x80–0xFF mark constructed elements, whose value is parsed
                            // recursively into tlvfathers.
                            father.tlvfathers.Add(builderTlvList(value));
                        }
                        else
                        {
                            father.tlvs.Add(new TLV(tag, vL, value));
                        }
					}
					else
					{
                        // length域为0时，如<89000>情况
                        // 添加至list
						father.tlvs.Add(new TLV(tag, vL, value));
					}
				}
			}
			return father;
		}

		/// <summary>
		/// 返回length域的值和下一次指针位置
		/// </summary>
		/// <param name="hexString">链表</param>
		/// <param name="position">当前链表指针位置</param>
		/// <returns> 返回length域的值和下一次指针位置(LPositon实体)</returns>
		private LPositon getLengthAndPosition(string hexString, int position)
		{
			// 取出length值,多字节
			int moreLength = Convert.ToInt32(hexString.Substring(position, 2), 16);
			// 0x82 5641
			int length = 0;

			int higher = 0;

			int middle = 0;

			int index = 0;
			// 判断是多字节值，十进制转换成二进制之后，最高一位为1，则判断为多字节
			// (moreLength >>> 7)&1 ,将moreLength移动7位，与上1进行与运算，取第8位（最高位）。因为&1前全为0，结果要为1，必须第8位为1.
			while (((moreLength >> 7) & 1) == 1)
			{       // 多字节

				// Each length byte with bit 7 set adds its low seven bits and moves to the next
				// byte; more than four such bytes throw.
				if (index < 4)
				{
					position += 2;
					// 0x80->0x7F  
					// 重置高位
					moreLength = moreLength & 0x7F;
					switch (index)
					{
						case 0:
							higher = moreLength;
							break;
						case 1:
							middle = moreLength;
							break;
						default:
							break;
					}
					// 取得后一字节length域值
					moreLength = Convert.ToInt32(hexString.Substring(position, 2), 16);
					index++;
				}
				else
				{
					throw new Exception();
				}
			}
			// 获取length域的值
			if (2 == index)
			{
				// Three-byte form, e.g. 81 80 05: higher 1, middle 0, last 5, so 16384 + 0 + 5 =
				// 16389.
				length = higher * LENGTH_HIGH_MIN + middle * LENGTH_MIDDLE_MIN + moreLength;
			}
			else if (1 == index)
			{
				// Two-byte form, e.g. 82 56: higher 2, last 0x56, so 2 × 128 + 86 = 342.
				length = higher * LENGTH_MIDDLE_MIN + moreLength;
			}
			else
			{
				length += moreLength;
			}
			// 指向下一个位置
			position += 2;
			// The returned index skips the final length byte, so it points at the value's first
			// digit.
			return new LPositon(length, position);
		}

		/// <summary>
		/// 获取TLV编队中的length
		/// </summary>
		/// <param name="len">长度</param>
		/// <returns>获取TLV编队中的length的16进制字符串</returns>
		public static string getTLVFormatLenght(int len)
		{
			// Only one- and two-byte lengths are produced; values outside 0–16383 throw.
			if (len < 0 || len > LENGTH_MIDDLE_MAX)
			{
				throw new Exception();
			}
			if (len <= LENGTH_LOW_MAX)
			{        // len<=127
				return HEXUtils.intToHex(len);
			}
			else if (len <= LENGTH_MIDDLE_MAX)
			{ // len<=16383
				StringBuilder lenS = new StringBuilder("");
				// The first byte is 0x80 plus len / 128 and the second is len % 128, e.g. 300
				// gives 82 2c, which getLengthAndPosition decodes back to 2 × 128 + 44 = 300.
				int Higher = LENGTH_MIDDLE_MIN + (len / LENGTH_MIDDLE_MIN);
				int middle = len % LENGTH_MIDDLE_MIN;
				lenS.Append(HEXUtils.intToHex(Higher)).Append(HEXUtils.intToHex(middle));
				return lenS.ToString();
			}
			return "";
		}


	}
}
