using System;

namespace com.galvorio.lynx.security
{

	/// <summary>
	/// Serializable holder for a certificate's version, id and public key as plain strings. Only
	/// these three fields exist; isValid checks them for content, not for format.
	/// </summary>
	[Serializable]
	public class HwCertificate
	{
		//证书版本信息

		private string version;

		//根CA网站的唯一标识

		private string id;

		//根CA网站的公钥信息

		private string pubKey;

		/// <summary>
		/// 构造函数
		/// </summary>
		public HwCertificate()
		{

		}

		/// <summary>
		/// 构造函数
		/// </summary>
		/// <param name="version">
		/// 证书版本信息。
		/// 建议采用X.X格式.
		/// </param>
		/// <param name="id">
		/// 证书发起方唯一标识。
		/// 例如通过"发起方ID +时间戳"。
		/// </param>
		/// <param name="pubKey">
		/// 公钥信息,X509证书格式.
		/// </param>
		/// <param name="isSelf">
		/// 是否为自签证书
		/// </param>
		public HwCertificate(String version, String id, String pubKey, bool isSelf)
		{
			this.version = version;
			this.id = id;
			this.pubKey = pubKey;
		}

		//构造自签名证书
		public HwCertificate(String pubKey)
		{
			// A self-signed certificate gets a fresh GUID as its id, in uppercase with hyphens (36
			// characters), and the version is fixed at "V1.0".
			Guid newGuid = Guid.NewGuid();
			String str = newGuid.ToString().ToUpperInvariant();
			this.id = str;
			this.pubKey = pubKey;
			this.version = "V1.0";
		}

		/// <summary>
		/// 检查证书内字段是否有效。
		/// 仅是对象检查，不验证签名。
		/// </summary>
		/// <returns>
		/// 有效返回true，无效返回false
		/// </returns>
		public bool isValid()
		{
			// A field that is null or empty makes the certificate invalid. The key text and any
			// signature are not checked.
			if (string.IsNullOrEmpty(version))
				return false;
			if (string.IsNullOrEmpty(id))
				return false;
			if (string.IsNullOrEmpty(pubKey))
				return false;
			return true;
		}

		public String getVersion()
		{
			return version;
		}

		public void setVersion(String version)
		{
			this.version = version;
		}

		public String getId()
		{
			return id;
		}

		public void setId(String id)
		{
			this.id = id;
		}

		public String getPubKey()
		{
			return pubKey;
		}

		public void setPubKey(String pubKey)
		{
			this.pubKey = pubKey;
		}
	}
}
