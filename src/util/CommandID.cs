/*
 * Integer constants for the LYNX protocol: a response code, numeric result codes, service
 * identifiers, operation codes and field-type codes. Operation and field-type values restart at 1
 * in each group, so a number only has meaning together with its group.
 */
namespace com.galvorio.lynx.util
{
    /**
	 * Enumerates all command IDs supported by the LYNX protocol.
	 * 
	 */
    public class CommandID
    {
        // Request types
        public const int T_RESPOND_CODE = 0x7F;
        /// <summary>
        /// Result codes run consecutively from 100000 for success to 100008, one per outcome.
        /// </summary>
        public const int SUCESS_CODE_NUMBER_OK = 100000;
        public const int ERROR_CODE_NUMBER_UNKNOW = 100001;
        public const int ERROR_CODE_NUMBER_REQUEST_UNSUPPORT = 100002;
        public const int ERROR_CODE_NUMBER_NO_PERMISSION = 100003;
        public const int ERROR_CODE_NUMBER_SYSTEM_BUSY = 100004;
        public const int ERROR_CODE_NUMBER_REQUEST_FORMAT_ERROR = 100005;
        public const int ERROR_CODE_NUMBER_REQUEST_PARAMETER_ERROR = 100006;
        public const int ERROR_CODE_NUMBER_SYSTEM_MEMORY_INADEQUATE = 100007;
        public const int ERROR_CODE_NUMBER_RESPONSE_TIMEOUT = 100008;
        //族定义
        public const int OPERATION_INVALID = 0x0000;
        // 业务
        private const int SERVICE_LYNX = 100;
        /// <summary>
        /// Service identifiers are consecutive from 100 to 103, and only the first is private.
        /// </summary>
        public const int SERVICE_HOTSPORT = 101;
        public const int SERVICE_FILESHARE = 102;

        /// <summary>
        /// Per the side comments, the phone sends the odd-numbered requests and the PC answers with
        /// the next value, such as 0x0001 with 0x0003.
        /// </summary>
        public const int OPERATION_SET_SERVER_ENABLE = 0x0001;//手机发送
        public const int OPERATION_SET_SERVER_DISABLE = 0x0002;//手机发送
        public const int OPERATION_SET_SERVER_ENABLE_RESPOND = 0x0003;//PC返回
        public const int OPERATION_SET_SERVER_DISABLE_RESPOND = 0x0004;//PC返回
        public const int OPERATION_PING_SERVER = 0x0005;//手机发送
        public const int OPERATION_PING_SERVER_RESPOND = 0x0006;//PC返回
        public const int OPERATION_SERVER_STATE_CHANGED = 0x0007;//手机发送

        // T_SSID wifi热点的SSID
        public const int T_SSID = 0x0001;
        // T_PASSWORD wifi热点的密码
        public const int T_PASSWORD = 0x0002;
        // T_PORT socket连接端口号
        public const int T_PORT = 0x0003;
        // T_IP socket连接IP地址
        public const int T_IP = 0x0004;
        /// <summary>
        /// Field-type codes T_SSID through T_IS_HOTSPOT run contiguously from 0x0001 to 0x000B.
        /// </summary>
        public const int T_FILESHARE_SESSION_ID = 0x0005;

        // T_IS_ENCRYPT 是否加密
        public const int T_IS_ENCRYPT = 0x0006;
        // T_MODILEDATA_STATE 移动数据状态
        public const int T_MODILEDATA_STATE = 0x0007;
        public const int T_HOTSPOT_IP = 0x0008;
        public const int T_KEY = 0x0009;

        public const int T_VERSION = 0x000A;
        public const int T_IS_HOTSPOT = 0x000B;


        /// <summary>
        /// The security service has its own operation and field code, and both reuse the value 1.
        /// </summary>
        public const int SERVICE_SECURITY = 103;
        public const int OPERATION_GET_MESSAGE = 0x0001;
        public const int T_MESSAGE = 0x0001;
    }
}
