// Stand-in for UnityEngine (Unity 4): WWW and WWWForm, real HTTP to hosts mapped onto this machine only (StandIn.HostMap). Not Unity; a small working replacement.
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine
{
	public sealed class WWWForm
	{
		readonly List<string> _fields = new List<string>();

		public void AddField(string fieldName, string value) { _fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		public byte[] data { get { return Encoding.UTF8.GetBytes(string.Join("&", _fields)); } }
	}

	// GET, or POST with a form; the request runs in the background and a coroutine yielding it waits for isDone.
	public sealed class WWW
	{
		static readonly HttpClient s_http = new HttpClient(new HttpClientHandler { UseProxy = false }) { Timeout = TimeSpan.FromSeconds(30) };
		volatile bool _done;
		string _text = "", _error;
		byte[] _bytes = new byte[0];

		public WWW(string url) : this(url, null) { }

		public WWW(string url, WWWForm form)
		{
			this.url = url;
			Uri uri;
			string target;
			IPEndPoint ep;
			if (!Uri.TryCreate(url, UriKind.Absolute, out uri) || !StandIn.HostMap.TryGetValue(uri.Host, out target)
				|| !IPEndPoint.TryParse(target, out ep) || !IPAddress.IsLoopback(ep.Address))
			{
				_error = "host not reachable";
				_done = true;
				return;
			}
			UriBuilder b = new UriBuilder(uri) { Scheme = "http", Host = ep.Address.ToString(), Port = ep.Port };
			HttpRequestMessage req = new HttpRequestMessage(form == null ? HttpMethod.Get : HttpMethod.Post, b.Uri);
			if (form != null)
			{
				req.Content = new ByteArrayContent(form.data);
				req.Content.Headers.ContentType = new System.Net.Http.Headers.MediaTypeHeaderValue("application/x-www-form-urlencoded");
			}
			Task.Run(async () =>
			{
				try
				{
					HttpResponseMessage res = await s_http.SendAsync(req);
					_bytes = await res.Content.ReadAsByteArrayAsync();
					_text = Encoding.UTF8.GetString(_bytes);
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
		public byte[] bytes { get { return _done ? _bytes : new byte[0]; } }
	}
}
