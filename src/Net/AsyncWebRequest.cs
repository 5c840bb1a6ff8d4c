using System;
using System.IO;
using System.Net;

namespace Shine.Zuoche.Phone.Net
{
	public class AsyncWebRequest
	{
		HttpWebRequest request;
		Action<AsyncRequestEventArgs> callback;

		/// <summary>
		/// 初始化 AsyncWebRequest 类的新实例
		/// </summary>
		/// <param name="uriString">请求地址</param>
		/// <param name="callback">请求结束执行的回调</param>
		public AsyncWebRequest(string uriString, Action<AsyncRequestEventArgs> callback)
		{
			if (callback == null)
			{
				throw new ArgumentNullException("callback");
			}

			this.request = WebRequest.CreateHttp(uriString);
			this.callback = callback;
		}

		/// <summary>
		/// 开始请求
		/// </summary>
		public void Start()
		{
			// The request object is passed as state, but the callback reads it from the field
			// instead.
			this.request.BeginGetResponse(new AsyncCallback(ResponseCallback), this.request);
		}

		// 请求回调
		void ResponseCallback(IAsyncResult ar)
		{
			// get response
			WebResponse response = null;
			StreamReader responseStream = null;
			var requestArgs = new AsyncRequestEventArgs();

			try
			{
				// EndGetResponse throws a WebException for non-success HTTP statuses, and the
				// catch block handles that case.
				response = this.request.EndGetResponse(ar);
				responseStream = new StreamReader(response.GetResponseStream());
				requestArgs.Content = responseStream.ReadToEnd();
				requestArgs.ResponseUri = response.ResponseUri;
				requestArgs.StatusCode = HttpStatusCode.OK;
			}
			catch (WebException e)
			{
				// e.Response is null when the server could not be reached at all; that is reported
				// as a timeout, with no ResponseUri.
				// An error response is taken into response, so that the finally block closes it too.
				response = e.Response;
				var webResponse = e.Response as HttpWebResponse;
				requestArgs.ResponseUri = webResponse == null ? null : webResponse.ResponseUri;
				// Both 408 and 404 are reported as a timeout; every other status becomes
				// UnknowError.
				requestArgs.StatusCode = webResponse == null || webResponse.StatusCode == System.Net.HttpStatusCode.RequestTimeout ||
					webResponse.StatusCode == System.Net.HttpStatusCode.NotFound ? HttpStatusCode.RequestTimeout : HttpStatusCode.UnknowError;
			}
			finally
			{
				if (responseStream != null)
				{
					responseStream.Close();
				}

				if (response != null)
				{
					response.Close();
				}
			}

			// Called on the response thread, so callers must marshal back to the UI thread before
			// touching controls.
			this.callback(requestArgs);
		}
	}
}
