/*
 * Converts certificates and messages to and from a flat tag-delimited text form, and wraps that
 * text in a TLV command frame. TransMsg2XML builds the message text and appends an RSA signature
 * computed over its inner elements. TransXML2Msg and TransXML2Cert pull each field back out by its
 * start and end tags. packSecurityMessage and unpackSecurityMessage carry the text over the
 * command channel as the value of a T_MESSAGE TLV that follows a service and operation header.
 */
using System.Text;
using System;

namespace com.galvorio.lynx.security
{

	using HEXUtils = com.galvorio.lynx.util.HEXUtils;
	using TlvUtils = com.galvorio.lynx.util.TlvUtils;
	using TLV = com.galvorio.lynx.util.TLV;
	using TLVFather = com.galvorio.lynx.util.TLVFather;
	using CommandID = com.galvorio.lynx.util.CommandID;

	/// <summary>
	/// 脱离XML工具类
	/// 不再需要XML文件格式交互。
	///  </summary>
	public class HwFormatUtil
	{
		/// <summary>
		/// Values are appended as raw text with no escaping, in the order Version, ID, Key.
		/// </summary>
		public static String TransCert2XML(HwCertificate cer)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<Certificate>");
			sb.Append("<Version>").Append(cer.getVersion()).Append("</Version>");
			sb.Append("<ID>").Append(cer.getId()).Append("</ID>");
			sb.Append("<Key>").Append(cer.getPubKey()).Append("</Key>");
			sb.Append("</Certificate>");
			return sb.ToString();
		}

		public static HwCertificate TransXML2Cert(String xml)
		{
			HwCertificate cer = new HwCertificate();
			// Line breaks are removed first, so fields that arrived wrapped across lines still sit
			// directly between their tags.
			xml = xml.Replace("\r", "").Replace("\n", "");
			cer.setVersion(HwXMLUtil.GetMiddleString(xml, "<Version>", "</Version>"));
			cer.setId(HwXMLUtil.GetMiddleString(xml, "<ID>", "</ID>"));
			cer.setPubKey(HwXMLUtil.GetMiddleString(xml, "<Key>", "</Key>"));
			return cer;
		}

		/// <returns>
		/// 签名过的xml,可直接发送
		/// </returns>
		public static String TransMsg2XML(HwMessage msg, String xmlPrivateKey)
		{
			StringBuilder sb = new StringBuilder();
			sb.Append("<Message>");
			sb.Append("<Version>").Append(msg.getVersion()).Append("</Version>");
			sb.Append("<SessionId>").Append(msg.getSessionId()).Append("</SessionId>");
			sb.Append("<Step>").Append(msg.getStep()).Append("</Step>");
			sb.Append("<Data>").Append(msg.getData()).Append("</Data>");
			sb.Append("</Message>");
			String hashdata = "";
			String signdata = "";
			try {
				/**
				 *  签名时,只对<Message></Message>中的部分做SHA256签名(hash),
				 *      不包含标签本身,与otheros接口文档一致;
				 *否则,接收方验证签名失败;
				 *完整性为验证失败;
				 **/
				String msgData = HwXMLUtil.GetMiddleString(sb.ToString(), "<Message>", "</Message>");
				// The hash is the Base64 of SHA-256 over the UTF-8 bytes of the inner text, and
				// SignatureFormatter decodes it and signs it with PKCS#1 under the private key.
				HwSecurityUtil.GetHash(msgData, ref hashdata);
				HwSecurityUtil.SignatureFormatter(xmlPrivateKey, hashdata, ref signdata);
			}
			catch (Exception e) {
				throw e;
			}
			// The Signature element is placed after </Message>, so it is not part of the signed
			// text.
			sb.Append("<Signature>").Append(signdata).Append("</Signature>");
			return sb.ToString();
		}

		public static HwMessage TransXML2Msg(String xml)
		{
			HwMessage msg = new HwMessage();
			xml = xml.Replace("\r", "").Replace("\n", "");
			msg.setVersion(HwXMLUtil.GetMiddleString(xml, "<Version>", "</Version>"));
			msg.setSessionId(HwXMLUtil.GetMiddleString(xml, "<SessionId>", "</SessionId>"));
			// Int32.Parse throws when the Step text is not a valid integer, so a malformed step
			// aborts the whole parse.
			msg.setStep(Int32.Parse(HwXMLUtil.GetMiddleString(xml, "<Step>", "</Step>")));
			msg.setData(HwXMLUtil.GetMiddleString(xml, "<Data>", "</Data>"));
			// The signature is only stored here and is not verified in this method.
			msg.setSignature(HwXMLUtil.GetMiddleString(xml, "<Signature>", "</Signature>"));
			return msg;
		}

		public static byte[] packSecurityMessage(String msg)
		{
			StringBuilder commandBuilder = new StringBuilder("");
			commandBuilder.Append(HEXUtils.intToHex(CommandID.SERVICE_SECURITY));
			commandBuilder.Append(HEXUtils.intToHex(CommandID.OPERATION_GET_MESSAGE));
			String msgHex = HEXUtils.stringToHex(msg);
			// The length is the byte count of the hex value, which is half the hex string's
			// character count.
			commandBuilder.Append(HEXUtils.intToHex(CommandID.T_MESSAGE) + TlvUtils.getTLVFormatLenght(msgHex.Length / 2) + msgHex);
			return HEXUtils.hexToBytes(commandBuilder.ToString());
		}

		public static String unpackSecurityMessage(byte[] buffer)
		{
			TlvUtils tlvUtil = new TlvUtils();
			//去除操作头4字节
			String tempStr = HEXUtils.byteToHex(buffer).Substring(4);
			// If no T_MESSAGE TLV is present the empty string is returned; if there are several,
			// the last one wins.
			String msg = "";
			// tempStr starts after the first four hex characters, which is past the service and
			// operation header that packSecurityMessage writes.
			TLVFather tlvValue = tlvUtil.builderTlvList(tempStr);
			foreach (TLV itemTLV in tlvValue.tlvs)
			{
				int tempTag = Convert.ToInt32(itemTLV.Tag, 16);
				switch (tempTag)
				{
				case CommandID.T_MESSAGE:	//加密认证消息
					msg = HEXUtils.hexToString(itemTLV.Value);
					break;
				default:
					break;
				}
			}
			return msg;
		}
	}
}
