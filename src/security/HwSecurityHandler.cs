/*
 * Runs a channel authentication through HwSessionUtil and maps the outcome to 0 for pass and 1 for
 * fail. The listener must be set through the HwSecurityListener property before verifyChannel is
 * called, because transInit receives the field's value at call time. The initiator requests
 * authentication while a side thread sleeps for the timeout. The responder only runs
 * ReceiveResponse.
 */
using com.galvorio.lynx.adapter.api;
using com.galvorio.lynx.connection;
using System;
using System.Threading;

namespace com.galvorio.lynx.security
{
	using Log = global::Util.Log.Log;

	/// <summary>
	/// 安全认证器
	/// </summary>
	public class HwSecurityHandler
	{
		private IHwSecurityListener mHwSecurityListener;

		public HwSecurityHandler()
		{
			HwSessionUtil.init();
		}

		private Boolean isCanceled = false;
		/// <summary>
		/// Sleep time in milliseconds for the side thread.
		/// </summary>
		private int timeout = 3000;

		/// <summary>
		/// 安全认证
		/// SecurityHandler需要对通道Channel做两件事:
		/// 1) 获取SecurityHandler中的输出，并通过Channel发送出去；
		/// 2) 对Channel收到的信息，通过SecurityHandler验证其真伪。
		/// </summary>
		/// <param name="channel"> 不能为null </param>
		/// <param name="isInitiator">
		///            true: 主动验证方
		///            false: 被动接受验证
		/// </param>
		/// <returns>
		///          0： 验证通过
		///          1： 验证失败
		/// </returns>
		public virtual int verifyChannel(ICommandChannel channel, HwDevice device, bool isInitiator)
		{
			Log.i("HwSecurityHandler", "ProcessResponse() verifyChannel begin!");
			// Once the result is set to 1 it is never reset to 0, so a null channel always yields
			// 1, even though the steps below still run.
			int verifyResult = 0;
			if (channel == null)
				verifyResult = 1;
			try
			{
				//收发管理
				HwSessionUtil.transInit(channel, device, mHwSecurityListener);
				if (isInitiator)
				{
					Thread thread = new Thread (new ThreadStart (TimeoutThread));
					thread.Start ();
					Log.i("HwSecurityHandler", "ProcessResponse() RequestAuthentication");
					if (!HwSessionUtil.RequestAuthentication())
						verifyResult = 1;
					Log.i("HwSecurityHandler", "ProcessResponse() EndVerify");
					// EndVerify(true) runs whether or not RequestAuthentication succeeded.
					HwSessionUtil.EndVerify(true);
					thread.Abort ();
					isCanceled = true;
				}
				else
				{
					Log.i("HwSecurityHandler", "ProcessResponse() ReceiveResponse");
					// The responder's outcome is not inspected, so this path reports 0 unless
					// ReceiveResponse throws.
					HwSessionUtil.ReceiveResponse();
				}
			}
			catch (Exception)
			{
				// Any exception from either path, including one from transInit, becomes a failure
				// result.
				verifyResult = 1;
			}
			Log.i("HwSecurityHandler", "ProcessResponse() verifyChannel end!");
			return verifyResult;
		}

		/// <summary>
		/// A timeout in order to prevent SecurityObject lock.
		/// </summary>
		private void TimeoutThread()
		{
			try
			{
				Thread.Sleep (timeout);
				if(!isCanceled)
					throw new Exception ();
			}
			catch(Exception)
			{
			}
		}

		public virtual IHwSecurityListener HwSecurityListener
		{
			set
			{
				this.mHwSecurityListener = value;
			}
		}
	}
}
