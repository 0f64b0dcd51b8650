/*
 * Wraps .NET cryptography for the authentication exchange: RSA encryption and decryption with
 * XML-form keys, SHA-256 hashing with RSA PKCS#1 signing and verification, and AES-256-CBC with a
 * key derived by PBKDF2. Ciphertexts, digests and signatures are passed as Base64 strings. Signing
 * works in two steps: GetHash produces a Base64 digest, and SignatureFormatter or
 * SignatureDeformatter decode it and then sign or check it. AESEncode and AESDecode take a 32-byte
 * value, such as one from getSalt; its first half salts the key derivation and its second half is
 * the IV.
 */
using System.Security.Cryptography;
using System.Text;
using System;

namespace com.galvorio.lynx.security
{
	using Log = global::Util.Log.Log;

	/// <summary>
	/// 安全认证数据加解密工具类
	/// 注意：通常其他的类和业务都不应该调用该类
	/// 该类是使用基本库进行RSA、AES、SHA的实现。
	/// 异常因抛回给调用方。
	/// </summary>
	public class HwSecurityUtil
	{
		/// <summary>
		/// RSA密钥长度变量
		/// </summary>
		private static int RSA_KEY_LEN = 2048;

		public static String RSAEncrypt(String xmlPublicKey, String encryptString)
		{
			try
			{
				// The 2048 sets the provider's initial key size, but FromXmlString replaces that
				// key with the imported one, so the imported key's size governs.
				RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(RSA_KEY_LEN);
				rsaProvider.FromXmlString(xmlPublicKey);

				UTF8Encoding ByteConverter = new UTF8Encoding();
				byte[] buffer1 = ByteConverter.GetBytes(encryptString);
				// fOAEP false selects PKCS#1 v1.5 padding, so with a 2048-bit key one call takes
				// at most 245 bytes (256 minus 11).
				return Convert.ToBase64String(rsaProvider.Encrypt(buffer1, false));
			}
			catch (Exception de)
			{
				throw de;
			}
		}

		//RSA公钥加密2
		public static String RSAEncrypt(String xmlPublicKey, byte[] EncryptString)
		{
			try
			{
				RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(RSA_KEY_LEN);
				rsaProvider.FromXmlString(xmlPublicKey);
				return Convert.ToBase64String(rsaProvider.Encrypt(EncryptString, false));
			}
			catch (Exception de)
			{
				throw de;
			}
		}

		//RSA私钥解密1
		public static string RSADecrypt(string xmlPrivateKey, string decryptString)
		{
			try
			{
				RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(RSA_KEY_LEN);
				rsaProvider.FromXmlString(xmlPrivateKey);

				// The input must be the Base64 ciphertext produced by RSAEncrypt, and the
				// decrypted bytes are read as UTF-8.
				byte[] buffer1 = Convert.FromBase64String(decryptString);
				byte[] buffer2 = rsaProvider.Decrypt(buffer1, false);

				UTF8Encoding ByteConverter = new UTF8Encoding();
				return ByteConverter.GetString(buffer2);
			}
			catch (Exception de)
			{
				throw de;
			}
		}

		//RSA私钥解密2
		public static byte[] RSADecrypt(String xmlPrivateKey, byte[] DecryptString)
		{
			try
			{
				RSACryptoServiceProvider rsaProvider = new RSACryptoServiceProvider(RSA_KEY_LEN);
				rsaProvider.FromXmlString(xmlPrivateKey);
				return rsaProvider.Decrypt(DecryptString, false);
			}
			catch (Exception de)
			{
				throw de;
			}
		}

		/// <summary>
		/// 计算字符串的sha-256哈希值
		/// </summary>
		/// <param name="strSource">原字符串</param>
		/// <param name="strHashData">摘要结果</param>
		/// <returns></returns>
		public static bool GetHash(string strSource, ref string strHashData)
		{

			try
			{
				//--  ALGM, to get a SHA256 hash.
				SHA256 sha256 = SHA256.Create();
				// Both sides must hash exactly the same string, down to whitespace. The Base64
				// form of the 32-byte digest is 44 characters long.
				byte[] bytValue = new UTF8Encoding().GetBytes(strSource);

				byte[] bytHash = sha256.ComputeHash(bytValue);

				//--  Convert bytHash to base64 string
				strHashData = Convert.ToBase64String(bytHash);
				// The method returns true on success and otherwise throws, so it never returns
				// false.
				return true;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/**
	 * 使用私钥对签名数据进行签名。
	 * @param strKeyPrivate 私钥
	 * @param strHashbyteSignature 签名
	 * @param strEncryptedSignatureData RSA签名后的字符串
	 * @return 签名后字符串
	 */
		public static bool SignatureFormatter(string strKeyPrivate, string strHashbyteSignature, ref string strEncryptedSignatureData)
		{

			try
			{
				// strHashbyteSignature is expected to be the Base64 digest from GetHash, not the
				// raw data.
				byte[] HashbyteSignature = Convert.FromBase64String(strHashbyteSignature);

				RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
				RSA.FromXmlString(strKeyPrivate);
				RSAPKCS1SignatureFormatter RSAFormatter = new RSAPKCS1SignatureFormatter(RSA);
				//设置签名的算法为SHA256
				RSAFormatter.SetHashAlgorithm("SHA256");

				// Create a signature for HashValue and return it.
				byte[] EncryptedSignatureData = RSAFormatter.CreateSignature(HashbyteSignature);
				strEncryptedSignatureData = Convert.ToBase64String(EncryptedSignatureData);

				return true;
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		public static bool SignatureDeformatter(string strKeyPublic, string strHashbyteDeformatter, string strDeformatterData)
		{
			try
			{
				byte[] DeformatterData;

				byte[] RgbHash = Convert.FromBase64String(strHashbyteDeformatter);
				RSACryptoServiceProvider RSA = new RSACryptoServiceProvider();
				RSA.FromXmlString(strKeyPublic);
				RSAPKCS1SignatureDeformatter RSADeformatter = new RSAPKCS1SignatureDeformatter(RSA);

				//指定解密的时候HASH算法为SHA256
				RSADeformatter.SetHashAlgorithm("SHA256");

				DeformatterData = Convert.FromBase64String(strDeformatterData);

				// A signature that doesn't match gives false, while malformed Base64 or key XML
				// throws instead.
				if (RSADeformatter.VerifySignature(RgbHash, DeformatterData))       //字符串hash指验证签名是否一致
				{
					return true;
				}
				else
				{
					return false;
				}
			}
			catch (Exception e)
			{
				throw e;
			}
		}

		/// <summary>
		/// key3加密
		/// 加盐方式：32字节密码和16字节IV向量 Using PBKDF2
		/// </summary>
		public static String AESEncode(String content, String key1, String key2, byte[] key3)
		{
			// key3 must hold at least 32 bytes: bytes 0 to 15 salt the PBKDF2 derivation and bytes
			// 16 to 31 become the IV. A shorter array makes Array.Copy throw.
			byte[] head1 = new byte[16];
			byte[] head2 = new byte[16];
			Array.Copy(key3, 0, head1, 0, head1.Length);
			Array.Copy(key3, 16, head2, 0, head2.Length);
			return Convert.ToBase64String(AESEncrypt(new UTF8Encoding().GetBytes(content), GetKey(key1, key2, head1), head2));
		}

		public static String AESDecode(String content, String key1, String key2, byte[] key3)
		{
			byte[] head1 = new byte[16];
			byte[] head2 = new byte[16];
			Array.Copy(key3, 0, head1, 0, head1.Length);
			Array.Copy(key3, 16, head2, 0, head2.Length);
			// content must be the Base64 output of AESEncode made with the same key1, key2 and
			// key3; otherwise decryption usually fails on the PKCS7 padding check.
			byte[] decryptBytes = AESDecrypt(Convert.FromBase64String(content), GetKey(key1, key2, head1), head2);
			return new UTF8Encoding().GetString(decryptBytes);
		}

		/// <summary>
		/// Each key string is hashed with SHA-256 and Base64-encoded. The two 44-character strings
		/// are joined into an 88-character password for PBKDF2 (HMAC-SHA1, 5123 iterations), and
		/// its 32 output bytes form an AES-256 key.
		/// </summary>
		private static byte[] GetKey(String key1, String key2, byte[] salt)
		{
			try
			{
				/**
				 *  PBKDF2采用HMACSHA1进行SHA1哈希算法，进行5123次迭代
				 * */
				int count = 5123;  //5123次迭代
                                   //-- Append two key, ALGM, using SHA256 hash here, bucause the source key strings are uniqued to PC and mobile devices
				SHA256Managed sha256 = new SHA256Managed();
				byte[] byteKey1 = sha256.ComputeHash(new UTF8Encoding().GetBytes(key1));
				byte[] byteKey2 = sha256.ComputeHash(new UTF8Encoding().GetBytes(key2));
				//-- Using basic class directly
				return new Rfc2898DeriveBytes(Convert.ToBase64String(byteKey1) + Convert.ToBase64String
				(byteKey2),
											 salt, count).GetBytes(32);
			}
			catch (Exception e)
			{
				// On failure the exception is only logged and null is returned, which makes the
				// following AES call throw when it assigns the key.
				Log.e("HwSecurityUtil", "GetKey() Exception e = " + e.Message);
			}
			return null;
		}

		/// <summary>
		/// 获取32字节随机数
		/// </summary>
		/// <returns></returns>
		public static byte[] getSalt()
		{
			// 32 bytes exactly fill the 16-byte salt half and the 16-byte IV half that AESEncode
			// and AESDecode split apart.
			byte[] salt = new byte[32];
			RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
			rng.GetBytes(salt);
			return salt;
		}

		public static byte[] AESEncrypt(byte[] encrypt, byte[] keyArray, byte[] ivArray)
		{
			// RijndaelManaged with its default 128-bit block acts as AES; keyArray must be 16, 24
			// or 32 bytes and ivArray 16 bytes.
			RijndaelManaged rDel = new RijndaelManaged
			{
				Key = keyArray,
				Mode = CipherMode.CBC,
				Padding = PaddingMode.PKCS7,
				IV = ivArray
			};
			ICryptoTransform cTransform = rDel.CreateEncryptor();
			// PKCS7 always adds padding, so the output is the input length rounded up to the next
			// multiple of 16: 5 bytes give 16, and 16 bytes give 32.
			return cTransform.TransformFinalBlock(encrypt, 0, encrypt.Length);
		}

		public static byte[] AESDecrypt(byte[] decrypt, byte[] keyArray, byte[] ivArray)
		{
			RijndaelManaged rDel = new RijndaelManaged
			{
				Key = keyArray,
				Mode = CipherMode.CBC,
				Padding = PaddingMode.PKCS7,
				IV = ivArray
			};
			ICryptoTransform cTransform = rDel.CreateDecryptor();
			return cTransform.TransformFinalBlock(decrypt, 0, decrypt.Length);
		}
	}
}
