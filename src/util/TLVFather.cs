/*
 * Result of TlvUtils.builderTlvList: primitive elements go in tlvs and recursively parsed
 * constructed ones in tlvfathers, so their relative order is lost.
 */
namespace com.galvorio.lynx.util
{
    using System.Collections.Generic;

	public class TLVFather
	{

		public IList<TLV> tlvs;

		public IList<TLVFather> tlvfathers;

		public TLVFather(IList<TLV> tlvs, IList<TLVFather> tlvfathers)
		{
			this.tlvs = tlvs;
			this.tlvfathers = tlvfathers;
		}

		public TLVFather()
		{
			this.tlvs = new List<TLV>();
			this.tlvfathers = new List<TLVFather>();
		}
	}
}
