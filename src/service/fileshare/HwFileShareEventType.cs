/*
 * Event codes that a holder reports to HwFileShareService.notify, which uses them to choose the
 * reply frame it sends.
 */
namespace com.galvorio.lynx.service.fileshare
{

	public class HwFileShareEventType
	{
		public const int EVENT_TYPE_FILESHARE_ENABLE_SUCCESSFULL = 1;
		public const int EVENT_TYPE_FILESHARE_ENABLE_FAILED = 2;
		public const int EVENT_TYPE_FILESHARE_DISABLE_SUCCESSFULL = 3;
		public const int EVENT_TYPE_FILESHARE_DISABLE_FAILED = 4;
		public const int EVENT_TYPE_PING_SUCCESSFUL = 5;

		public const int EVENT_TYPE_PING__FAILED = 6;
	}
}
