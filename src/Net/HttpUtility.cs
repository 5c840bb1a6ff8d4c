/*
 * Encodes values for URL queries through WebUtility.UrlEncode, which turns a space into a plus
 * sign.
 */
using System.Net;

namespace Shine.Zuoche.Phone.Net
{
	public static class HttpUtility
	{
		/// <summary>
		/// 对Url中的值进行UTF-8编码
		/// </summary>
		public static string UrlEncode(string value)
		{
			return WebUtility.UrlEncode(value);
		}
	}
}
