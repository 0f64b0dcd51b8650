/*
 * One parsed TLV element: tag and value kept as hex strings, length as a byte count, plus an
 * optional child list.
 */
namespace com.galvorio.lynx.util
{
    using System.Collections.Generic;

	public class TLV
	{

		private string tag; // tag域的值

		/// <summary>
		/// When built by TlvUtils.builderTlvList, this equals the value's hex length divided by
		/// two.
		/// </summary>
		private int length; // length域的值

		private string value; // value域的值

		/// <summary>
		/// Stays null unless set through the four-argument constructor or Child; builderTlvList
		/// stores nested elements in TLVFather instead.
		/// </summary>
		private IList<TLV> child; // 子列表

		public TLV(string tag, int length, string value, IList<TLV> child)
		{
			this.tag = tag;
			this.length = length;
			this.value = value;
			this.child = child;
		}

		public TLV(string tag, int length, string value)
		{
			this.tag = tag;
			this.length = length;
			this.value = value;
		}

		public TLV()
		{
		}


		public virtual string Tag
		{
			set
			{
				this.tag = value;
			}
			get
			{
				return tag;
			}
		}
		

		public virtual int Length
		{
			set
			{
				this.length = value;
			}
			get
			{
				return length;
			}
		}

		

		public virtual string Value
		{
			set
			{
				this.value = value;
			}
			get
			{
				return value;
			}
		}

		

		public virtual IList<TLV> Child
		{
			set
			{
				this.child = value;
			}
			get
			{
				return child;
			}
		}
	}
}
