/*
 * Holds one step of the authentication exchange: version, session ID, step number, payload and
 * signature. HwFormatUtil serializes it into signed text and parses it back field by field.
 */
using System;

namespace com.galvorio.lynx.security
{


	/// <summary>
	/// 存储解析进行时的信息的报文结构。
	/// </summary>
	public class HwMessage
	{
		//证书版本信息

		private string version;

		//本次会话唯一随机uuid。

		private string sessionId;

		//交互双方的签名证书交互、秘钥交互、认证流程次序。

		private int step;

		//消息体。

		private string data;

		//签名字。

		private string signature;

		/// <summary>
		/// TransXML2Msg uses this constructor and then fills every field through the setters.
		/// </summary>
		public HwMessage()
		{

		}

		/// <summary>
		/// 构造函数
		/// 注意：签名目前为空字符串。
		/// </summary>
		/// <param name="sessionId">
		/// 本次会话唯一随机uuid，相加关系需操作。
		/// </param>
		/// <param name="step">
		/// 交互双方的签名证书交互、秘钥交互、认证流程次序。
		/// 此参数用于记录交互进行到哪一步。
		/// </param>
		/// <param name="data"> 消息体。 </param>
		public HwMessage(String sessionId, int step, String data)
		{
			// The short constructor fixes the version at "V1.0" and leaves the signature empty.
			// TransMsg2XML does not read that field; it computes its own signature into the text.
			this.version = "V1.0";
			this.sessionId = sessionId;
			this.step = step;
			this.data = data;
			this.signature = "";
		}

		public HwMessage(String version, String sessionId, int step, String data, String signature)
		{
			this.version = version;
			this.sessionId = sessionId;
			this.step = step;
			this.data = data;
			this.signature = signature;
		}

		//get and set.

		public String getVersion()
		{
			return version;
		}

		public void setVersion(String version)
		{
			this.version = version;
		}

		public string getSessionId()
		{
			return sessionId;
		}

		public void setSessionId(string sessionId)
		{
			this.sessionId = sessionId;
		}

		public int getStep()
		{
			return step;
		}

		public void setStep(int step)
		{
			this.step = step;
		}

		public String getData()
		{
			return data;
		}

		public void setData(String data)
		{
			this.data = data;
		}

		public String getSignature()
		{
			return signature;
		}

		public void setSignature(String signature)
		{
			this.signature = signature;
		}
	}
}
