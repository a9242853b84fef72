// Stand-in for UnityEngine (Unity 4): WWW and WWWForm, real HTTP to hosts mapped onto this machine only (StandIn.HostMap). Not Unity; a small working replacement.
using System;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	// No form is sent: the game's one use of a form (AnalyticsController.SendForm) is never called.
	public sealed class WWWForm { }

	// GET; the request runs in the background and a coroutine yielding it waits for isDone.
	public sealed class WWW
	{
		static readonly HttpClient s_http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };
		volatile bool _done;
		string _text = "", _error;

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Uri uri;
			string target;
			IPEndPoint ep;
			// Unlike Unity's WWW, which fetches any URL, this fails every host that
			// StandIn.HostMap does not map to a loopback address.
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !StandIn.HostMap.TryGetValue(uri.Host, out target)
				|| !IPEndPoint.TryParse(target, out ep) || !IPAddress.IsLoopback(ep.Address))
			{
				_error = "host not reachable";
				_done = true;
				return;
			}
			UriBuilder b = new UriBuilder(uri) { Scheme = "http", Host = ep.Address.ToString(), Port = ep.Port };
			HttpRequestMessage req = new HttpRequestMessage(HttpMethod.Get, b.Uri);
			Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage res = await s_http.SendAsync(req);
					_text = Encoding.UTF8.GetString(await res.Content.ReadAsByteArrayAsync());
					if (!res.IsSuccessStatusCode) _error = (int)res.StatusCode + " " + res.ReasonPhrase;
				}
				catch (Exception e) { _error = e.Message; }
				_done = true;
			});
		}

		public string url { get; private set; }
		public bool isDone { get { return _done; } }
		public string error { get { return _done ? _error : null; } }
		public string text { get { return _done ? _text : ""; } }
	}
}
