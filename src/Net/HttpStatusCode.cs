namespace Shine.Zuoche.Phone.Net
{
	/// <summary>
	/// Http请求的结果: AsyncWebRequest maps every HTTP status onto one of these.
	/// </summary>
	public enum HttpStatusCode
	{
		OK,
		RequestTimeout,
		UnknowError
	}
}
