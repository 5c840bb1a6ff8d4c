/*
 * Tests XmlProtocol parsing of a protocol packet, then runs AsyncWebRequest against a local
 * HttpListener that answers with a chosen status. They check how the status maps to
 * HttpStatusCode, which message box is shown and whether the success callback gets a protocol. The
 * assembly attribute turns off parallel runs because these tests and AppTests share static state:
 * MessageBox.Shown, Application.Current and the server flag.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows;
using Shine.Zuoche.Phone.Common;
using Shine.Zuoche.Phone.Net;
using Xunit;
using HttpStatusCode = Shine.Zuoche.Phone.Net.HttpStatusCode;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Shine.Zuoche.Phone.Tests
{
	public class RequestTests
	{
		const string Packet = "<protocol version=\"1.0\" name=\"busLines\"><code>200</code><msg>ok</msg><content><busLine>1</busLine></content></protocol>";
		const string Timeout = "请求超时,请检查您的设备是否已连上网络.";

		[Fact]
		public void XmlProtocol_ReadsAFullPacketAndRejectsAnIncompleteOne()
		{
			var protocol = new XmlProtocol(Packet);
			Assert.Equal(new object[] { "1.0", "busLines", 200, "ok", "1" }, new object[] { protocol.Version, protocol.Name, protocol.Code, protocol.Message, protocol.ContentElement.Value });

			// Removing the version attribute or the msg element, or making the code non-numeric,
			// each gives a FormatException.
			Assert.Throws<FormatException>(() => new XmlProtocol(Packet.Replace(" version=\"1.0\"", string.Empty)));
			Assert.Throws<FormatException>(() => new XmlProtocol(Packet.Replace("<msg>ok</msg>", string.Empty)));
			Assert.Throws<FormatException>(() => new XmlProtocol(Packet.Replace("200", "OK")));
			Assert.Throws<ArgumentNullException>(() => new XmlProtocol(null));
		}

		[Theory]
		[InlineData(200, HttpStatusCode.OK, null)]
		[InlineData(404, HttpStatusCode.RequestTimeout, Timeout)]
		[InlineData(408, HttpStatusCode.RequestTimeout, Timeout)]
		[InlineData(500, HttpStatusCode.UnknowError, "很抱歉,服务器发生故障,请稍候再试.")]
		[InlineData(0, HttpStatusCode.RequestTimeout, Timeout)]
		public void Request_GivesTheProtocolOrShowsTheMessageOfTheStatus(int status, HttpStatusCode expected, string message)
		{
			string prefix = "http://127.0.0.1:" + FreePort() + "/";
			var listener = new HttpListener();
			listener.Prefixes.Add(prefix);
			// For status 0 the listener is never started, so the request fails to connect and gets
			// no ResponseUri.
			if (status > 0)
			{
				listener.Start();
				// Answers the single request with the given status and always writes the full
				// packet, even for error statuses.
				listener.GetContextAsync().ContinueWith(t =>
				{
					t.Result.Response.StatusCode = status;
					t.Result.Response.OutputStream.Write(Encoding.UTF8.GetBytes(Packet));
					t.Result.Response.Close();
				});
			}

			XmlProtocol protocol = null;
			var e = Request(prefix, p => protocol = p);

			Assert.Equal(expected, e.StatusCode);
			Assert.Equal(message == null ? new string[0] : new[] { message }, MessageBox.Shown);
			// The success callback must get a protocol exactly when no message box is shown.
			Assert.Equal(message == null, protocol != null);
			Assert.Equal(status == 0, e.ResponseUri == null);
			listener.Close();
		}

		static AsyncRequestEventArgs Request(string uri, Action<XmlProtocol> success)
		{
			MessageBox.Shown.Clear();
			AsyncRequestEventArgs result = null;
			var done = new ManualResetEventSlim();
			// The callback runs on another thread, so the event is set only after InvokeXml has
			// either passed the protocol on or shown the message.
			new AsyncWebRequest(uri, e =>
			{
				result = e;
				WebRequestHelper.InvokeXml(e, success);
				done.Set();
			}).Start();

			Assert.True(done.Wait(TimeSpan.FromSeconds(10)), "the request never called back");
			return result;
		}

		static int FreePort()
		{
			// Binding port 0 lets the OS pick a free loopback port, which is read and then
			// released for the HttpListener.
			var probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint)probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}
	}
}
