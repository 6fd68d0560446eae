/*
 * Builds a log prefix from the local time, to milliseconds, and the current managed thread id,
 * rebuilt on every read.
 */
using System;
using System.Text;
using System.Threading;

namespace Solution.ServiceCore.Helpers
{
	public class LogHelper
	{
		public static string Header
		{
			get
			{
				StringBuilder sb = new StringBuilder();
				sb.Append(DateTime.Now.ToString("MM/dd/yy H:mm:ss.fff"));
				sb.Append(" [");
				sb.Append(Thread.CurrentThread.ManagedThreadId.ToString());
				sb.Append("] :");
				return sb.ToString();
			}
		}
	}
}
