/*
 * Integer event ids shared by HwHotsportClient notifications and HwHotsportService.notify: 1 and 2
 * are enable outcomes, 3 and 4 disable outcomes, 5 a state change.
 */
namespace com.galvorio.lynx.service.hotsport
{
	public class HwHotsportEventType
	{
		public const int EVENT_TYPE_HOTSPORT_ENABLE_SUCCESSFULL = 1;
		public const int EVENT_TYPE_HOTSPORT_ENABLE_FAILED = 2;
		public const int EVENT_TYPE_HOTSPORT_DISABLE_SUCCESSFULL = 3;
		public const int EVENT_TYPE_HOTSPORT_DISABLE_FAILED = 4;
        public const int EVENT_TYPE_HOTSPORT_STATE_CHANGED = 5;
	}
}
