/*
 * Base for service packagers: each frame starts with the service ID and operation ID, followed by
 * TLV fields.
 */
using com.galvorio.lynx.util;

namespace com.galvorio.lynx.service.common
{

	public abstract class AbstractCommandPackager
	{

		protected internal abstract int ServiceType { get; }

		protected internal virtual string buildOperationTitle(int operationType)
		{
			System.Text.StringBuilder stringBuilder_Command = new System.Text.StringBuilder ("");
			stringBuilder_Command.Append(HEXUtils.intToHex(ServiceType));
			stringBuilder_Command.Append(HEXUtils.intToHex(operationType));
			return stringBuilder_Command.ToString ();
		}

		protected internal virtual string getValue(string cmd)
		{
			// Drops the first four hex characters, which are the header written by
			// buildOperationTitle.
			return cmd.Substring (4);
		}

		public virtual int getOperationType(byte[] bytes)
		{
			// Returns 0 when the frame belongs to another service, so callers fall through to
			// their default case.
			if(bytes[0] == ServiceType)
			{ 
				return bytes[1];
			}
			else 
				return 0;
		}
	}
}
