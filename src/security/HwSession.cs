/*
 * Holds the state of one security exchange between this device and a peer, which HwSessionUtil
 * keeps in a list and moves from step to step. The id travels in the messages of the exchange, so
 * both sides can match replies to their own session, and status holds one of the step codes below.
 * The error starts as the value given to the constructor and is set again when a step fails or
 * succeeds. The message and the challenge code are filled in as the exchange goes on.
 */
namespace com.galvorio.lynx.security
{
    public class HwSession
    {
        /// <summary>
        /// Step codes. RECEIVE_* values travel in outgoing messages and name the step the peer must
        /// handle, WAIT_* mark a session that is blocked on a reply, and the rest name the local
        /// action that ProcessSessions runs next.
        /// </summary>
        public const int WILL_REQUEST_AUTHORIZATION = 1;

        public const int RECEIVE_REQUEST_AUTHORIZATION = 2;

        public const int WAIT_RESPONSE_AUTHORIZATION = 3;

        public const int TO_RESPONSE_AUTHORIZATION = 4;

        public const int RECEIVE_RESPONSE_AUTHORIZATION = 5;

        public const int GET_RESPONSE_AUTHORIZATION = 6;

        public const int WILL_REQUEST_AUTHENTICATION = 7;

        public const int RECEIVE_REQUEST_AUTHENTICATION = 8;

        public const int WAIT_RESPONSE_AUTHENTICATION = 9;

        public const int TO_RESPONSE_AUTHENTICATION = 10;

        public const int RECEIVE_RESPONSE_AUTHENTICATION = 11;

        public const int GET_SERVER_GENERATE_VERIFY_INFO = 12;

        public const int WAIT_CLIENT_VERIFY_INFO = 13;

        public const int WAIT_SERVER_VERIFY_RESULT = 14;

        public const int RECEIVE_CLIENT_VERIFY_INFO = 15;

        public const int TO_VERIFY_CLIENT_DATA = 16;

        public const int RECEIVE_SERVER_VERIFY_RESULT = 17;

        public const int GET_SERVER_VERIFY_RESULT = 18;

        public const int RECEIVE_CLIENT_GENERATE_VERIFY_INFO = 19;

        public const int GET_CLIENT_GENERATE_VERIFY_INFO = 20;

        public const int WAIT_SERVER_VERIFY_INFO = 21;

        public const int RECEIVE_SERVER_VERIFY_INFO = 22;

        public const int TO_VERIFY_SERVER_DATA = 23;

        public const int END_VERIFY = 24;

        public const int RECEIVE_END_VERIFY = 25;

        /// <summary>
        /// Error codes reuse the numbers 1 to 10 that the step codes also use, so a status value
        /// and an error value must not be mixed.
        /// </summary>
        public const int ERROR_NONE = 1;

        public const int ERROR_REQUEST_STATUS = 2;

        public const int CANNOT_GET_SELF_CER = 3;

        public const int ERROR_AUTHORIZATION = 4;

        public const int ERROR_RESPONSE_STATUS = 5;

        public const int ERROR_RESPONSE_MSG = 6;

        public const int CANNOT_GET_MSG_STR = 7;

        public const int ERROR_AUTHENTICATION = 8;

        public const int IS_NOT_TRUSTED_CER = 9;

        public const int ERROR_VERIFY_SERVER = 10;

        /// <summary>
        /// True for sessions this side opened. Lookups use it to tell a local session apart from a
        /// peer's session that has the same id.
        /// </summary>
        private bool generateIdBySelf = false;

        private string id;

        private int status;

        private int error = ERROR_NONE;

        private HwMessage msg = null;

        /// <summary>
        /// The plain challenge this side encrypted for the peer. The peer's answer, once decrypted,
        /// is compared against it.
        /// </summary>
        private string verfiyData = null;

        public HwSession(bool generateIdBySelf, string id, int status, int error)
        {
            this.generateIdBySelf = generateIdBySelf;
            this.id = id;
            this.status = status;
            this.error = error;
        }

        public string getId()
        {
            return id;
        }

        public void setId(string id)
        {
            this.id = id;
        }

        public int getStatus()
        {
            return status;
        }

        public void setStatus(int status)
        {
            this.status = status;
        }

        public int getError()
        {
            return error;
        }

        public void setError(int error)
        {
            this.error = error;
        }

        public HwMessage getMsg()
        {
            return msg;
        }

        public void setMsg(HwMessage msg)
        {
            this.msg = msg;
        }

        public string getVerfiyData()
        {
            return verfiyData;
        }

        public void setVerfiyData(string verfiyData)
        {
            this.verfiyData = verfiyData;
        }

        public bool isGenerateIdBySelf()
        {
            return generateIdBySelf;
        }

        public void setGenerateIdBySelf(bool generateIdBySelf)
        {
            this.generateIdBySelf = generateIdBySelf;
        }
    }
}
