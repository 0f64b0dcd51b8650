/*
 * Runs a signed, step-by-step exchange in which two devices first trade RSA certificates and then
 * prove to each other that they hold the matching private keys. init loads the trusted certificate
 * list, the own certificate and the private key from files under the local application data
 * folder, and creates a 2048-bit pair if none is stored. transInit must set the channel, device
 * and listener before any exchange. The initiator calls RequestAuthentication and the responder
 * runs ReceiveResponse. Every received message goes through ProcessResponse, which checks its
 * signature, moves the matching session on and calls ProcessSessions, so steps nest inside the
 * blocking sends and receives. All state is static.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Runtime.Serialization;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Text;
using Util.Log;
using com.galvorio.lynx.adapter.api;
using com.galvorio.lynx.connection;

namespace com.galvorio.lynx.security
{
    public class HwSessionUtil
    {
        /// <summary>
        /// Every stored file sits in this folder, and init creates the folder before anything is
        /// read.
        /// </summary>
        private static string directoryPath =
            Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData).TrimEnd('\\') +
            "\\MateTrans\\Security";

        private static string selfKeyPath = directoryPath + "\\SelfKey.txt";
        private static string selfCertPath = directoryPath + "\\SelfCert.txt";
        private static string trustCertPath = directoryPath + "\\TrustCert.dat";
        private static string logPath = directoryPath + "\\log.txt";

        /// <summary>
        /// Empty means no usable private key. isValidKeys, testKey and clearRSAKey reset it to
        /// empty together with selfCer.
        /// </summary>
        private static string xmlPrivateKey = "";

        /// <summary>
        /// Public key of the current peer. Signature checks and GenerateTransAesKey use it. It is
        /// set from a received certificate or a trusted certificate id, and cleared when this side
        /// starts a request.
        /// </summary>
        private static string receivedXmlPublicKey = "";

        private static HwCertificate selfCer = null;

        /// <summary>
        /// Read from the baseboard and passed as the password argument to AESEncode and AESDecode
        /// for the stored private key.
        /// </summary>
        private static string deviceId = null;

        private const string TAG = "HwSessionUtil";

        /// <summary>
        /// Certificates of peers accepted through authorization, persisted to TrustCert.dat as one
        /// serialized list.
        /// </summary>
        private static List<HwCertificate> certList = new List<HwCertificate>();

        /// <summary>
        /// Sessions still in progress. Steps remove a session when it finishes or fails, so callers
        /// judge success by its absence together with its error code.
        /// </summary>
        private static List<HwSession> sessions = new List<HwSession>();

        private static ICommandChannel mChannel = null;

        private static HwDevice mDevice = null;

        private static IHwSecurityListener mHwSecurityListener = null;

        /// <summary>
        /// The order matters here. The self certificate must be loaded before getPrivateKey, whose
        /// decode step uses its public key. verifyRSAKey then tests the pair.
        /// </summary>
        public static void init()
        {
            Log.i(TAG, "init()");
            if (!Directory.Exists(directoryPath)) Directory.CreateDirectory(directoryPath);
            deviceId = GetDeviceInfo();
            if (string.IsNullOrEmpty(deviceId)) return;
            readTrustCertificate();
            readSelfCertificate();
            getPrivateKey(deviceId);
            verifyRSAKey();
        }

        /// <summary>
        /// Besides answering, this drops both the private key and the certificate from memory when
        /// either one is missing or the certificate reports itself invalid. Later code therefore
        /// sees them as a pair or not at all.
        /// </summary>
        public static bool isValidKeys()
        {
            if (string.IsNullOrEmpty(xmlPrivateKey) || selfCer == null || !selfCer.isValid())
            {
                xmlPrivateKey = "";
                selfCer = null;
                return false;
            }
            return true;
        }

        /// <summary>
        /// After a failed test, getPrivateKey is tried again. It acts only when the in-memory key
        /// is empty: it loads SelfKey.txt or, if that file was removed, creates a new pair and
        /// certificate.
        /// </summary>
        public static bool verifyRSAKey()
        {
            if (testKey())
            {
                Log.d(TAG, "verifyRSAKey() the key is ok !");
            }
            else
            {
                Log.d(TAG, "verifyRSAKey() the key is not match !");
                if (!string.IsNullOrEmpty(deviceId))
                {
                    getPrivateKey(deviceId);
                }
            }
            return isValidKeys();
        }

        /// <summary>
        /// Deletes the stored key file but leaves SelfCert.txt in place. The next getPrivateKey
        /// call then creates a new pair and overwrites the certificate.
        /// </summary>
        public static void clearRSAKey()
        {
            xmlPrivateKey = "";
            selfCer = null;
            if (!string.IsNullOrEmpty(selfKeyPath)) File.Delete(selfKeyPath);
        }

        /// <summary>
        /// Must be called before any request or ReceiveResponse, because the send, receive and
        /// listener calls use these fields with no null checks.
        /// </summary>
        public static void transInit(ICommandChannel channel, HwDevice device, IHwSecurityListener hwSecurityListener)
        {
            mChannel = channel;
            mDevice = device;
            mHwSecurityListener = hwSecurityListener;
        }

        /// <summary>
        /// Round trip: a fresh upper-case GUID string is encrypted with the certificate's public
        /// key and decrypted with the private key, and the result is true only if the same text
        /// comes back. A thrown exception clears the keys and deletes the key file, and a pair
        /// already invalid on entry clears both fields.
        /// </summary>
        private static bool testKey()
        {
            if (isValidKeys())
            {
                try
                {
                    Guid uuid = Guid.NewGuid();
                    string s1 = uuid.ToString().ToUpperInvariant();
                    string encrypt = HwSecurityUtil.RSAEncrypt(selfCer.getPubKey(), s1);
                    string s2 = HwSecurityUtil.RSADecrypt(xmlPrivateKey, encrypt);
                    bool result = s1.Equals(s2);
                    Log.i(TAG, "testKey() result:" + result);
                    return result;
                }
                catch (Exception ex)
                {
                    clearRSAKey();
                    Log.i(TAG, "testKey() Exception ex:" + ex.Message);
                }
            }
            xmlPrivateKey = "";
            selfCer = null;
            return false;
        }

        /// <summary>
        /// Queries WMI for the baseboard. With several rows the last one wins, and with no rows the
        /// fixed fallback string is returned. A result has the form
        /// Manufacturer--Product--SerialNumber.
        /// </summary>
        private static string GetDeviceInfo()
        {
            Log.i(TAG, "GetDeviceInfo() begin:");
            string info = "01234567891234567890";
            ManagementObjectSearcher searcher = new ManagementObjectSearcher("SELECT * FROM Win32_BaseBoard");
            foreach (ManagementObject share in searcher.Get())
            {
                info = share["Manufacturer"] + "--" + share["Product"] + "--" + share["SerialNumber"];
            }
            return info;
        }

        /// <summary>
        /// Does nothing while a private key is already in memory.
        /// </summary>
        private static void getPrivateKey(string id)
        {
            if (string.IsNullOrEmpty(xmlPrivateKey))
            {
                try
                {
                    // read returns null when the file is missing or cannot be deserialized, and
                    // that leads into the generate branch.
                    string s = (string)read(selfKeyPath);
                    if (string.IsNullOrEmpty(s))
                    {
                        Log.i(TAG, "getPrivateKey() There is no key was stored, must to generate it !!");
                        // The private key XML is stored AES-encoded with the device id, the public
                        // key XML and a random salt. The salt is kept in front as Base64, followed
                        // by &&.
                        RSACryptoServiceProvider rsa = new RSACryptoServiceProvider(2048);
                        xmlPrivateKey = rsa.ToXmlString(true);
                        String xmlPublicKey = rsa.ToXmlString(false);
                        byte[] salt = HwSecurityUtil.getSalt();
                        String selfKeyStr = HwSecurityUtil.AESEncode(xmlPrivateKey, id, xmlPublicKey, salt);
                        // For example, if the salt encodes to ab12== and the cipher text is XYZ,
                        // the stored string is ab12==&&XYZ.
                        selfKeyStr = Convert.ToBase64String(salt) + "&&" + selfKeyStr;

                        selfCer = new HwCertificate(xmlPublicKey);
                        saveSelfCertificate(selfCer);
                        saveSelfPrivateKey(selfKeyStr);
                    }
                    else
                    {
                        Log.i(TAG, "getPrivateKey() SelfKey is not null !");
                        String splitStr = "&&";
                        // Base64 contains no &, so the first && separates the salt from the cipher
                        // text. A string without && makes Substring throw. If that happens, or if
                        // selfCer is null, or if the data does not decode, the catch clears the
                        // key and deletes the file.
                        int splitIndex = s.IndexOf(splitStr);
                        String saltStr = s.Substring(0, splitIndex);
                        xmlPrivateKey = HwSecurityUtil.AESDecode(s.Substring(splitIndex + splitStr.Length), id,
                            selfCer.getPubKey(), Convert.FromBase64String(saltStr));
                    }
                }
                catch (Exception e1)
                {
                    clearRSAKey();
                    Log.e(TAG, "getPrivateKey() Exception e1 = " + e1.Message);
                }
            }
            else
            {
                Log.i(TAG, "getPrivateKey() xmlPrivateKey is not null !");
            }
        }

        private static void saveSelfPrivateKey(String key)
        {
            save(selfKeyPath, key);
        }

        private static void saveSelfCertificate(HwCertificate cert)
        {
            save(selfCertPath, cert);
        }

        /// <summary>
        /// Reads from the file only when no valid certificate is in memory, and drops a stored one
        /// that reports itself invalid.
        /// </summary>
        private static void readSelfCertificate()
        {
            if (selfCer == null || !selfCer.isValid())
            {
                selfCer = (HwCertificate)read(selfCertPath);
                if (selfCer != null && !selfCer.isValid())
                {
                    selfCer = null;
                }
            }
        }

        /// <summary>
        /// A missing or unreadable file leaves the list empty. Otherwise the deserialized list
        /// replaces it.
        /// </summary>
        private static void readTrustCertificate()
        {
            certList.Clear();
            List<HwCertificate> list = (List<HwCertificate>)read(trustCertPath);
            if (list != null)
            {
                certList = list;
            }
        }

        /// <summary>
        /// FileMode.Create truncates an existing file. Only IOException is caught here, so
        /// serialization errors reach the caller.
        /// </summary>
        private static void save(String fileName, object content)
        {
            Stream myStream = new FileStream(fileName, FileMode.Create, FileAccess.ReadWrite);
            BinaryFormatter binFormat = new BinaryFormatter();
            try
            {
                binFormat.Serialize(myStream, content);
            }
            catch (IOException e)
            {
                Log.i(TAG, "save() IOException e:" + e.Message);
            }
            finally
            {
                try
                {
                    myStream.Close();
                    myStream.Dispose();
                }
                catch (IOException e)
                {
                    Log.i(TAG, "save() IOException e:" + e.Message);
                }
            }
        }

        /// <summary>
        /// Returns null for a missing file and for IO or serialization errors. Other exception
        /// types propagate to the caller.
        /// </summary>
        private static object read(String path)
        {
            object obj = null;
            Stream myStream = null;
            try
            {
                myStream = new FileStream(path, FileMode.Open, FileAccess.Read);
                BinaryFormatter binFormat = new BinaryFormatter();
                myStream.Position = 0;
                obj = binFormat.Deserialize(myStream);
            }
            catch (FileNotFoundException e)
            {
                Log.i(TAG, "read() FileNotFoundException e = " + e.Message);
            }
            catch (IOException e)
            {
                Log.i(TAG, "read() IOException e = " + e.Message);
            }
            catch (SerializationException e)
            {
                Log.i(TAG, "read() SerializationException e = " + e.Message);
            }
            finally
            {
                if (myStream != null)
                {
                    try
                    {
                        myStream.Close();
                        myStream.Dispose();
                    }
                    catch (IOException e)
                    {
                        Log.i(TAG, "read() IOException e = " + e.Message);
                    }
                }
            }
            return obj;
        }

        /// <summary>
        /// Adds the certificate only if no trusted one has the same id, then rewrites the whole
        /// list file. It returns true in both cases.
        /// </summary>
        private static bool toSaveTrustedCertificate(HwCertificate cer)
        {
            bool findcer = findTrustedCertificate(cer.getId()) != null;
            Log.i(TAG, "toSaveTrustedCertificate() findcer = " + findcer);
            if (!findcer)
            {
                certList.Add(cer);
                save(trustCertPath, certList);
            }
            return true;
        }

        private static HwCertificate findTrustedCertificate(string id)
        {
            List<HwCertificate> ret = certList.Where(c => c.getId().Equals(id)).ToList();
            if (ret != null && ret.Count > 0)
            {
                return ret[0];
            }
            return null;
        }

        /// <summary>
        /// Matches on both the id and the role flag and returns the first hit. This keeps a session
        /// this side opened apart from one a peer opened under the same id.
        /// </summary>
        private static HwSession findSession(string id, bool selfSession)
        {
            List<HwSession> ret = sessions.Where(c => c.getId().Equals(id) && c.isGenerateIdBySelf().Equals(selfSession)).ToList();
            if (ret != null && ret.Count > 0)
            {
                return ret[0];
            }
            return null;
        }

        /// <summary>
        /// Ignores the role and returns the first session with the id. It is used only to fail a
        /// session after a bad or unknown message.
        /// </summary>
        private static HwSession findSession(string id)
        {
            List<HwSession> ret = sessions.Where(c => c.getId().Equals(id)).ToList();
            if (ret != null && ret.Count > 0)
            {
                return ret[0];
            }
            return null;
        }

        /// <summary>
        /// Builds the request that carries this side's certificate. TransMsg2XML is given the
        /// private key, and the peer checks the signature against the key inside the certificate.
        /// Any exception yields an empty string, which the caller turns into CANNOT_GET_SELF_CER.
        /// </summary>
        private static string getSelfCertMsg(string GUID)
        {
            string msgXML = "";
            try
            {
                HwMessage msg = new HwMessage(GUID, HwSession.RECEIVE_REQUEST_AUTHORIZATION, HwFormatUtil.TransCert2XML(selfCer));
                Log.i(TAG, "getSelfCertMsg() has xmlPrivateKey :" + !string.IsNullOrEmpty(xmlPrivateKey));
                Log.i(TAG, "getSelfCertMsg() msg :" + msg);
                msgXML = HwFormatUtil.TransMsg2XML(msg, xmlPrivateKey);
            }
            catch (Exception e)
            {
                Log.i(TAG, "getSelfCertMsg() Exception e :" + e.Message);
            }
            return msgXML;
        }

        /// <summary>
        /// Responder side of authorization. The listener is given 1 when the peer's certificate is
        /// already trusted and 0 otherwise. Its answer decides whether the certificate is stored
        /// and whether the reply carries this side's certificate or ERROR. The session is removed
        /// before sending, and no reply is awaited.
        /// </summary>
        private static void ProcessToResponseAuthorization(HwSession session)
        {
            HwCertificate msgXmlCer = HwFormatUtil.TransXML2Cert(session.getMsg().getData());
            bool hadFind = findTrustedCertificate(msgXmlCer.getId()) != null;
            bool result = mHwSecurityListener.onConnecting(mDevice, hadFind ? 1 : 0, mChannel.getType());
            if (result)
            {
                toSaveTrustedCertificate(msgXmlCer);
            }

            HwMessage msg = new HwMessage(session.getId(), HwSession.RECEIVE_RESPONSE_AUTHORIZATION, "");
            if (result && verifyRSAKey())
            {
                msg.setData(HwFormatUtil.TransCert2XML(selfCer));
            }
            else
            {
                msg.setData("ERROR");
            }
            string xml = HwFormatUtil.TransMsg2XML(msg, xmlPrivateKey);
            sessions.Remove(session);
            sendMessageAndWaitResponse(xml, false);
        }

        /// <summary>
        /// Initiator side: ERROR from the peer fails the session with ERROR_AUTHORIZATION, and any
        /// other data is trusted as the peer's certificate. In the error case ProcessError has
        /// already removed the session.
        /// </summary>
        private static void ProcessGetResponseAuthorization(HwSession session)
        {
            String msgXmlStr = session.getMsg().getData();
            if (msgXmlStr.Equals("ERROR"))
            {
                ProcessError(session, HwSession.ERROR_AUTHORIZATION);
                Log.i(TAG, "ProcessResponseAuthorization() return error");
            }
            else
            {
                toSaveTrustedCertificate(HwFormatUtil.TransXML2Cert(msgXmlStr));
                session.setError(HwSession.ERROR_NONE);
            }
            sessions.Remove(session);
        }

        /// <summary>
        /// Runs the next local step of every listed session and skips WAIT_* sessions until
        /// ProcessResponse moves them on. Steps send and block for replies, and ProcessResponse
        /// calls back into this method, so calls nest and the list can change while it is walked.
        /// </summary>
        private static void ProcessSessions()
        {
            for (int i = 0; i < sessions.Count; i++)
            {
                HwSession session = sessions[i];
                int STEP = session.getStatus();
                Log.i(TAG, "ProcessSessions() begin to do step : " + STEP);
                switch (STEP)
                {
                    case HwSession.WAIT_RESPONSE_AUTHORIZATION:
                        continue;
                    case HwSession.WAIT_RESPONSE_AUTHENTICATION:
                        continue;
                    case HwSession.WAIT_CLIENT_VERIFY_INFO:
                        continue;
                    case HwSession.WAIT_SERVER_VERIFY_RESULT:
                        continue;
                    case HwSession.WAIT_SERVER_VERIFY_INFO:
                        continue;
                    case HwSession.WILL_REQUEST_AUTHORIZATION:
                        ProcessRequestAuthorization(session);
                        continue;
                    case HwSession.TO_RESPONSE_AUTHORIZATION:
                        ProcessToResponseAuthorization(session);
                        continue;
                    case HwSession.GET_RESPONSE_AUTHORIZATION:
                        ProcessGetResponseAuthorization(session);
                        continue;
                    case HwSession.WILL_REQUEST_AUTHENTICATION:
                        ProcessRequestAuthentication(session);
                        continue;
                    case HwSession.TO_RESPONSE_AUTHENTICATION:
                        ProcessToResponseAuthentication(session);
                        continue;
                    case HwSession.GET_SERVER_GENERATE_VERIFY_INFO:
                        ProcessGetServerGenerateVerifyInfo(session);
                        continue;
                    case HwSession.TO_VERIFY_CLIENT_DATA:
                        ProcessToVerityClientData(session);
                        continue;
                    case HwSession.GET_SERVER_VERIFY_RESULT:
                        ProcessGetServerVerifyResult(session);
                        continue;
                    case HwSession.GET_CLIENT_GENERATE_VERIFY_INFO:
                        ProcessGetClientGenerateVerifyInfo(session);
                        continue;
                    case HwSession.TO_VERIFY_SERVER_DATA:
                        ProcessToVerityServerData(session);
                        continue;
                    default:
                        ProcessError(session, HwSession.ERROR_REQUEST_STATUS);
                        continue;
                }
            }
        }

        /// <summary>
        /// Initiator, after the peer accepted this side's proof. The reply data is the peer's
        /// certificate id. This side now challenges the peer with a fresh GUID encrypted under that
        /// certificate's key, keeps the plain value and waits for the answer.
        /// </summary>
        private static void ProcessGetServerVerifyResult(HwSession session)
        {
            String verfiyData = session.getMsg().getData();
            if ("ERROR".Equals(verfiyData))
            {
                ProcessError(session, HwSession.ERROR_VERIFY_SERVER);
                return;
            }
            HwCertificate foundCer = findTrustedCertificate(verfiyData);
            bool hadFind = foundCer != null;
            HwMessage msg = new HwMessage(session.getId(), HwSession.RECEIVE_CLIENT_GENERATE_VERIFY_INFO, "");
            string verfiyCode;
            if (hadFind)
            {
                verfiyCode = getUuid();
                string str1 = HwSecurityUtil.RSAEncrypt(foundCer.getPubKey(), verfiyCode);
                StringBuilder xmlmsg = new StringBuilder();
                xmlmsg.Append("<CerID>").Append(selfCer.getId()).Append("</CerID>");
                xmlmsg.Append("<VerfiyData>").Append(str1).Append("</VerfiyData>");
                msg.setData(xmlmsg.ToString());
                session.setVerfiyData(verfiyCode);
                session.setStatus(HwSession.WAIT_SERVER_VERIFY_INFO);

                sendMessageAndWaitResponse(HwFormatUtil.TransMsg2XML(msg, xmlPrivateKey), true);
            }
            else
            {
                ProcessError(session, HwSession.IS_NOT_TRUSTED_CER);
            }
        }

        /// <summary>
        /// Final initiator step. The peer sent the challenge back re-encrypted with this side's
        /// key. If decrypting it matches the stored value, the error stays at ERROR_NONE, and
        /// together with the removal below that is what RequestAuthentication counts as success.
        /// </summary>
        private static void ProcessToVerityServerData(HwSession session)
        {
            string verfiyData = session.getMsg().getData();
            string s3 = HwSecurityUtil.RSADecrypt(xmlPrivateKey, verfiyData);
            try
            {
                string verfiy = session.getVerfiyData();
                if (verfiy != null && verfiy.Equals(s3))
                {
                    Log.i(TAG, "ProcessToVerityServerData(): verify: true");
                    session.setError(HwSession.ERROR_NONE);
                }
                else
                {
                    Log.i(TAG, "ProcessToVerityServerData(): verify: false");
                    ProcessError(session, HwSession.ERROR_VERIFY_SERVER);
                }
            }
            catch (Exception e)
            {
                Log.i(TAG, "ProcessToVerityServerData() Exception e :" + e.Message);
            }
            sessions.Remove(session);
        }

        /// <summary>
        /// Responder check of the initiator's answer. The session is removed first, so it ends
        /// whatever the outcome. A match sends this side's certificate id and a mismatch sends
        /// ERROR. No reply is awaited, because the reverse check arrives as a new message that
        /// opens a fresh session.
        /// </summary>
        private static void ProcessToVerityClientData(HwSession session)
        {
            string verfiyData = session.getMsg().getData();
            sessions.Remove(session);
            if (!string.IsNullOrEmpty(verfiyData))
            {
                string s3 = HwSecurityUtil.RSADecrypt(xmlPrivateKey, verfiyData);
                try
                {
                    string verfiy = session.getVerfiyData();
                    HwMessage msg = new HwMessage(session.getId(), HwSession.RECEIVE_SERVER_VERIFY_RESULT, "");
                    if (verfiy != null && verfiy.Equals(s3))
                    {
                        Log.i(TAG, "ProcessReceiveData(): verify: true");
                        msg.setData(selfCer.getId());
                    }
                    else
                    {
                        Log.i(TAG, "ProcessReceiveData(): verify: false");
                        msg.setData("ERROR");
                    }
                    sendMessageAndWaitResponse(HwFormatUtil.TransMsg2XML(msg, xmlPrivateKey), false);
                }
                catch (Exception e)
                {
                    Log.i(TAG, "ProcessReceiveData() Exception e :" + e.Message);
                }
            }
        }

        /// <summary>
        /// First authentication message. It carries only this side's certificate id, which the peer
        /// looks up in its own trusted list.
        /// </summary>
        private static void ProcessRequestAuthentication(HwSession session)
        {
            string xml = HwFormatUtil.TransMsg2XML(new HwMessage(session.getId(), HwSession.RECEIVE_REQUEST_AUTHENTICATION, selfCer.getId()), xmlPrivateKey);
            if (string.IsNullOrEmpty(xml))
            {
                ProcessError(session, HwSession.CANNOT_GET_MSG_STR);
                return;
            }
            session.setStatus(HwSession.WAIT_RESPONSE_AUTHENTICATION);
            sendMessageAndWaitResponse(xml, true);
        }

        /// <summary>
        /// Responder side. When the id names a trusted certificate, a fresh GUID is encrypted with
        /// that key and sent along with this side's id, and the session waits for the answer.
        /// Otherwise ERROR is sent and the session is dropped without waiting.
        /// </summary>
        private static void ProcessToResponseAuthentication(HwSession session)
        {
            string strId = session.getMsg().getData();
            bool needResponse = false;
            HwCertificate foundCer = findTrustedCertificate(strId);
            bool hadFind = foundCer != null;
            string deviceVerifyCode;
            HwMessage msg = new HwMessage(session.getId(), HwSession.RECEIVE_RESPONSE_AUTHENTICATION, "");
            if (hadFind)
            {
                deviceVerifyCode = getUuid();
                string encrpt = HwSecurityUtil.RSAEncrypt(foundCer.getPubKey(), deviceVerifyCode);
                StringBuilder xmlmsg = new StringBuilder();
                xmlmsg.Append("<CerID>").Append(selfCer.getId()).Append("</CerID>");
                xmlmsg.Append("<VerfiyData>").Append(encrpt).Append("</VerfiyData>");
                msg.setData(xmlmsg.ToString());
                session.setVerfiyData(deviceVerifyCode);
                session.setStatus(HwSession.WAIT_CLIENT_VERIFY_INFO);
                needResponse = true;
            }
            else
            {
                msg.setData("ERROR");
                sessions.Remove(session);
            }
            sendMessageAndWaitResponse(HwFormatUtil.TransMsg2XML(msg, xmlPrivateKey), needResponse);
        }

        /// <summary>
        /// Responder answer to the reverse challenge. The value decrypted with this side's private
        /// key is re-encrypted with the initiator's key, found by its certificate id. The data
        /// stays ERROR when that id is not trusted. The reply is sent either way, without waiting.
        /// </summary>
        private static void ProcessGetClientGenerateVerifyInfo(HwSession session)
        {
            string xmlInfo = session.getMsg().getData();
            string strId = HwXMLUtil.GetMiddleString(xmlInfo, "<CerID>", "</CerID>");
            string enStr = HwXMLUtil.GetMiddleString(xmlInfo, "<VerfiyData>", "</VerfiyData>");
            string deStr = HwSecurityUtil.RSADecrypt(xmlPrivateKey, enStr);
            HwCertificate foundCer = findTrustedCertificate(strId);
            HwMessage msg = new HwMessage(session.getId(), HwSession.RECEIVE_SERVER_VERIFY_INFO, "ERROR");
            if (foundCer != null)
            {
                string str1 = HwSecurityUtil.RSAEncrypt(foundCer.getPubKey(), deStr);
                msg.setData(str1);
                sessions.Remove(session);
            }
            else
            {
                ProcessError(session, HwSession.IS_NOT_TRUSTED_CER);
            }
            sendMessageAndWaitResponse(HwFormatUtil.TransMsg2XML(msg, xmlPrivateKey), false);
        }

        /// <summary>
        /// Initiator answer to the first challenge: decrypt with the own private key, re-encrypt
        /// with the peer's trusted key, then wait for the verdict. On ERROR or an unknown id the
        /// session fails, but a message with data ERROR is still sent, without waiting.
        /// </summary>
        private static void ProcessGetServerGenerateVerifyInfo(HwSession session)
        {
            string msgStr = session.getMsg().getData();
            HwMessage msg = new HwMessage(session.getId(), HwSession.RECEIVE_CLIENT_VERIFY_INFO, "ERROR");
            bool needResponse = false;
            if (msgStr.Equals("ERROR"))
            {
                ProcessError(session, HwSession.ERROR_AUTHENTICATION);
            }
            else
            {
                string strId = HwXMLUtil.GetMiddleString(msgStr, "<CerID>", "</CerID>");
                string enStr = HwXMLUtil.GetMiddleString(msgStr, "<VerfiyData>", "</VerfiyData>");
                string deStr = HwSecurityUtil.RSADecrypt(xmlPrivateKey, enStr);
                HwCertificate foundCer = findTrustedCertificate(strId);
                if (foundCer != null)
                {
                    string str1 = HwSecurityUtil.RSAEncrypt(foundCer.getPubKey(), deStr);
                    msg.setData(str1);
                    session.setStatus(HwSession.WAIT_SERVER_VERIFY_RESULT);
                    needResponse = true;
                }
                else
                {
                    ProcessError(session, HwSession.IS_NOT_TRUSTED_CER);
                }
            }
            sendMessageAndWaitResponse(HwFormatUtil.TransMsg2XML(msg, xmlPrivateKey), needResponse);
        }

        /// <summary>
        /// Records the code and removes the session. The session object keeps the code, so a caller
        /// that still holds it can read why it ended.
        /// </summary>
        private static void ProcessError(HwSession session, int err)
        {
            session.setError(err);
            Log.i(TAG, "ProcessError() in Step:" + session.getStatus() + ",err:" + err);
            sessions.Remove(session);
        }

        private static void ProcessRequestAuthorization(HwSession session)
        {
            String xml = getSelfCertMsg(session.getId());
            if (string.IsNullOrEmpty(xml))
            {
                ProcessError(session, HwSession.CANNOT_GET_SELF_CER);
                return;
            }
            session.setStatus(HwSession.WAIT_RESPONSE_AUTHORIZATION);
            sendMessageAndWaitResponse(xml, true);
        }

        /// <summary>
        /// Sends one framed message. With needResponse it blocks for a single reply in a 2 KB
        /// buffer and hands it to ProcessResponse. A negative receive result or any exception is
        /// only logged, so the waiting session stays listed.
        /// </summary>
        private static void sendMessageAndWaitResponse(string msg, bool needResponse)
        {
            try
            {
                byte[] bytes = HwFormatUtil.packSecurityMessage(msg);
                mChannel.send(bytes);
                Log.i(TAG, "sendMessageAndWaitResponse() send length = " + msg.Length);
                if (needResponse)
                {
                    byte[] data = new byte[2 * 1024];
                    int result = mChannel.receive(data);
                    Log.i(TAG, "sendMessageAndWaitResponse() receive length = " + result);
                    if (result < 0)
                    {
                        Log.i(TAG, "sendMessageAndWaitResponse() receive failed error code :" + result);
                        return;
                    }
                    ProcessResponse(HwFormatUtil.unpackSecurityMessage(data));
                }
            }
            catch (Exception e)
            {
                Log.i(TAG, "sendMessageAndWaitResponse() Exception e :" + e.Message);
            }
        }

        public static string getUuid()
        {
            return Guid.NewGuid().ToString().ToUpperInvariant();
        }

        public static bool RequestAuthorization()
        {
            Log.i(TAG, "RequestAuthorization() Authorization Begin");
            receivedXmlPublicKey = "";
            // Marked as opened by this side, so the reply lookup with role true finds it.
            HwSession newSession = new HwSession(true, getUuid(), HwSession.WILL_REQUEST_AUTHORIZATION, HwSession.ERROR_NONE);
            sessions.Add(newSession);
            // Returns only after the nested send, reply and follow-up steps have run.
            ProcessSessions();
            Log.i(TAG, "RequestAuthorization() Authorization End");
            // A session still listed got no answer, as when the link is lost while it waits.
            if (newSession.getError() == HwSession.ERROR_NONE && !sessions.Contains(newSession))
                return true;
            return false;
        }

        public static void EndVerify(bool isSelfSession)
        {
            // Uses a fresh id that belongs to no session, so the message does not touch any listed
            // session.
            string xml = HwFormatUtil.TransMsg2XML(new HwMessage(Guid.NewGuid().ToString().ToUpperInvariant(), HwSession.RECEIVE_END_VERIFY, ""), xmlPrivateKey);
            // isSelfSession decides whether to wait for the peer's reply. A side that receives
            // this step sends one back without waiting and stops its ReceiveResponse loop.
            sendMessageAndWaitResponse(xml, isSelfSession);
        }

        public static bool RequestAuthentication()
        {
            Log.i(TAG, "RequestAuthentication() Authentication Begin");
            receivedXmlPublicKey = "";
            // Authentication runs only when the own key pair checks out, and each time after a
            // fresh authorization on the same channel.
            if (!verifyRSAKey())
            {
                Log.d(TAG, "RequestAuthentication() Can not generate RSA key");
                return false;
            }
            if (RequestAuthorization())
            {
                Log.i(TAG, "RequestAuthentication() Ready to Authentication");
                String uuid = getUuid();
                HwSession newSession = new HwSession(true, uuid, HwSession.WILL_REQUEST_AUTHENTICATION, HwSession.ERROR_NONE);
                sessions.Add(newSession);
                ProcessSessions();
                Log.i(TAG, "RequestAuthentication() Authentication End");
                if (newSession.getError() == HwSession.ERROR_NONE && !sessions.Contains(newSession))
                {
                    return true;
                }
            }
            else
            {
                Log.i(TAG, "RequestAuthentication() Deivce must to get authorization first!!");
            }
            return false;
        }

        /// <summary>
        /// Responder loop. Messages are handled in turn until a receive fails, handling throws, or
        /// ProcessResponse returns false for RECEIVE_END_VERIFY. Each further message is handled by
        /// a recursive call.
        /// </summary>
        public static void ReceiveResponse()
        {
            bool conti = true;
            byte[] data = new byte[2 * 1024];
            int result = mChannel.receive(data);
            Log.i(TAG, "ReceiveResponse() receive length:" + result);
            if (result < 0)
            {
                Log.i(TAG, "ReceiveResponse() receive failed error code" + result);
                conti = false;
            }
            else
            {
                try
                {
                    conti = ProcessResponse(HwFormatUtil.unpackSecurityMessage(data));
                }
                catch (Exception e)
                {
                    Log.i(TAG, "ReceiveResponse() Exception e :" + e.Message);
                    conti = false;
                }
            }
            if (conti)
                ReceiveResponse();
        }

        /// <summary>
        /// The text between the Message tags is hashed and checked against the signature, using the
        /// peer key chosen below. A failed check fails the session with that id with
        /// ERROR_RESPONSE_MSG. After a valid check, RECEIVE_REQUEST_* and
        /// RECEIVE_CLIENT_GENERATE_VERIFY_INFO open a responder session, the other replies update
        /// the waiting session found by id and role, and ProcessSessions then runs the next step.
        /// </summary>
        public static bool ProcessResponse(string msg)
        {
            Log.d(TAG, "ProcessResponse() msg:" + msg);
            Log.i(TAG, "ProcessResponse() msg:" + msg);
            bool conti = true;
            HwMessage backMsg = HwFormatUtil.TransXML2Msg(msg);
            string str = HwXMLUtil.GetMiddleString(msg, "<Message>", "</Message>");
            string sigstr = backMsg.getSignature();
            bool verifySign = false;
            string xmlCerStr = HwXMLUtil.GetMiddleString(msg, "<Key>", "</Key>");
            string strId = HwXMLUtil.GetMiddleString(msg, "<CerID>", "</CerID>");
            // Only the certificate that an authorization step carries brings its own key; every
            // other step is checked against a key that is already known.
            if (!string.IsNullOrEmpty(xmlCerStr) && (backMsg.getStep() == HwSession.RECEIVE_REQUEST_AUTHORIZATION
                    || backMsg.getStep() == HwSession.RECEIVE_RESPONSE_AUTHORIZATION))
            {
                receivedXmlPublicKey = xmlCerStr;
            }
            // A trusted certificate named by CerID takes precedence over a key carried in the
            // message.
            if (!string.IsNullOrEmpty(strId))
            {
                HwCertificate foundCer = findTrustedCertificate(strId);
                if (foundCer != null)
                {
                    receivedXmlPublicKey = foundCer.getPubKey();
                }
            }
            // Without a key, verifySign stays false and the message is treated as badly signed.
            if (string.IsNullOrEmpty(receivedXmlPublicKey))
            {
                Log.i(TAG, "ProcessResponse() can not get receivedXmlPublicKey!");
            }
            else
            {
                try
                {
                    string temphash = "";
                    HwSecurityUtil.GetHash(str, ref temphash);
                    verifySign = HwSecurityUtil.SignatureDeformatter(receivedXmlPublicKey, temphash, sigstr);
                    Log.i(TAG, "ProcessResponse() isMatch:" + verifySign);
                }
                catch (Exception e)
                {
                    Log.i(TAG, "ProcessResponse() Exception e :" + e.Message);
                }
            }
            HwSession backSession = null;
            if (verifySign)
            {
                Log.i(TAG, "ProcessResponse() begin to do step :" + backMsg.getStep());
                switch (backMsg.getStep())
                {
                    case HwSession.RECEIVE_REQUEST_AUTHORIZATION:
                        // The sender's session id is reused, with the role flag false.
                        backSession = new HwSession(false, backMsg.getSessionId(), HwSession.TO_RESPONSE_AUTHORIZATION, HwSession.ERROR_NONE);
                        backSession.setMsg(backMsg);
                        sessions.Add(backSession);
                        ProcessSessions();
                        break;
                    case HwSession.RECEIVE_RESPONSE_AUTHORIZATION:
                        backSession = findSession(backMsg.getSessionId(), true);
                        if (backSession != null)
                        {
                            backSession.setMsg(backMsg);
                            backSession.setStatus(HwSession.GET_RESPONSE_AUTHORIZATION);
                            ProcessSessions();
                        }
                        else
                        {
                            Log.i(TAG, "ProcessResponse() can not find session!");
                        }
                        break;
                    case HwSession.RECEIVE_REQUEST_AUTHENTICATION:
                        backSession = new HwSession(false, backMsg.getSessionId(), HwSession.TO_RESPONSE_AUTHENTICATION, HwSession.ERROR_NONE);
                        backSession.setMsg(backMsg);
                        sessions.Add(backSession);
                        ProcessSessions();
                        break;
                    case HwSession.RECEIVE_RESPONSE_AUTHENTICATION:
                        backSession = findSession(backMsg.getSessionId(), true);
                        if (backSession != null)
                        {
                            backSession.setMsg(backMsg);
                            backSession.setStatus(HwSession.GET_SERVER_GENERATE_VERIFY_INFO);
                            ProcessSessions();
                        }
                        else
                        {
                            Log.i(TAG, "ProcessResponse() can not find session!");
                        }
                        break;
                    case HwSession.RECEIVE_CLIENT_VERIFY_INFO:
                        backSession = findSession(backMsg.getSessionId(), false);
                        if (backSession != null)
                        {
                            backSession.setMsg(backMsg);
                            backSession.setStatus(HwSession.TO_VERIFY_CLIENT_DATA);
                            ProcessSessions();
                        }
                        else
                        {
                            Log.i(TAG, "ProcessResponse() can not find session!");
                        }
                        break;
                    case HwSession.RECEIVE_SERVER_VERIFY_RESULT:
                        backSession = findSession(backMsg.getSessionId(), true);
                        if (backSession != null)
                        {
                            backSession.setMsg(backMsg);
                            backSession.setStatus(HwSession.GET_SERVER_VERIFY_RESULT);
                            ProcessSessions();
                        }
                        else
                        {
                            Log.i(TAG, "ProcessResponse() can not find session!");
                        }
                        break;
                    case HwSession.RECEIVE_CLIENT_GENERATE_VERIFY_INFO:
                        backSession = new HwSession(false, backMsg.getSessionId(), HwSession.GET_CLIENT_GENERATE_VERIFY_INFO, HwSession.ERROR_NONE);
                        backSession.setMsg(backMsg);
                        sessions.Add(backSession);
                        ProcessSessions();
                        break;
                    case HwSession.RECEIVE_SERVER_VERIFY_INFO:
                        backSession = findSession(backMsg.getSessionId(), true);
                        if (backSession != null)
                        {
                            backSession.setMsg(backMsg);
                            backSession.setStatus(HwSession.TO_VERIFY_SERVER_DATA);
                            ProcessSessions();
                        }
                        else
                        {
                            Log.i(TAG, "ProcessResponse() can not find session!");
                        }
                        break;
                    case HwSession.RECEIVE_END_VERIFY:
                        // Returning false ends the ReceiveResponse loop once the reply has been
                        // sent.
                        conti = false;
                        EndVerify(false);
                        break;
                    default:
                        // An unknown step fails whichever session has the id, with
                        // ERROR_RESPONSE_STATUS.
                        Log.i(TAG, "ProcessResponse() get message data error!");
                        backSession = findSession(backMsg.getSessionId());
                        if (backSession != null)
                        {
                            ProcessError(backSession, HwSession.ERROR_RESPONSE_STATUS);
                        }
                        break;
                }
            }
            else
            {
                Log.i(TAG, "ProcessResponse() verifySign error!");
                backSession = findSession(backMsg.getSessionId());
                if (backSession != null)
                {
                    ProcessError(backSession, HwSession.ERROR_RESPONSE_MSG);
                }
            }
            return conti;
        }

        /// <summary>
        /// Encrypts the given salt for the peer whose key the last exchange left in
        /// receivedXmlPublicKey. Returns null when no peer key is known.
        /// </summary>
        public static string GenerateTransAesKey(byte[] salt)
        {
            if (string.IsNullOrEmpty(receivedXmlPublicKey))
            {
                return null;
            }
            return HwSecurityUtil.RSAEncrypt(receivedXmlPublicKey, salt);
        }

        /// <summary>
        /// Receiving counterpart: the Base64 text is decoded and then decrypted with the own
        /// private key. Returns null when no key is loaded.
        /// </summary>
        public static byte[] getTransAesKey(string encryptKey)
        {
            if (string.IsNullOrEmpty(xmlPrivateKey))
            {
                return null;
            }
            byte[] salt = Convert.FromBase64String(encryptKey);
            return HwSecurityUtil.RSADecrypt(xmlPrivateKey, salt);
        }
    }
}
