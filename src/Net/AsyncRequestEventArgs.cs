using System;
using System.Net;

namespace Shine.Zuoche.Phone.Net
{
	/// <summary>
	/// Content and ResponseUri are set only on success; on a WebException only ResponseUri and
	/// StatusCode are set.
	/// </summary>
	public class AsyncRequestEventArgs : EventArgs
	{
		/// <summary>
		/// 获取或设置 Http请求的状态码
		/// </summary>
		public HttpStatusCode StatusCode { get; set; }

		/// <summary>
		/// 获取或设置响应返回的主体内容
		/// </summary>
		public string Content { get; set; }

		/// <summary>
		/// 获取或设置响应返回的Url位置
		/// </summary>
		public Uri ResponseUri { get; set; }
	}
}
