/*
 * Turns an AsyncRequestEventArgs into a parsed XmlProtocol for the caller's callback, or shows a
 * message box for timeouts and server errors.
 */
using System;
using System.Windows;
using Shine.Zuoche.Phone.Net;

namespace Shine.Zuoche.Phone.Common
{
	public class WebRequestHelper
	{
		/// <summary>
		/// 执行xml请求结果
		/// </summary>
		public static bool InvokeXml(AsyncRequestEventArgs e, Action<XmlProtocol> successCallback)
		{
			switch (e.StatusCode)
			{
				case HttpStatusCode.OK:
					{
						successCallback(new XmlProtocol(e.Content));
						return true;
					}

				case HttpStatusCode.RequestTimeout:
					MessageBox.Show("请求超时,请检查您的设备是否已连上网络.");
					break;

				case HttpStatusCode.UnknowError:
					MessageBox.Show("很抱歉,服务器发生故障,请稍候再试.");
					break;
			}

			// Any other status code returns false without showing a message.
			return false;
		}
	}
}
