// Stand-in for Unity's engine API: WWW and WWWForm, real HTTP GET and form POST run on a worker thread.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace UnityEngine
{
	public class WWWForm
	{
		private readonly StringBuilder m_body = new StringBuilder();

		public void AddField(string fieldName, string value)
		{
			if (m_body.Length > 0)
			{
				m_body.Append('&');
			}
			m_body.Append(Uri.EscapeDataString(fieldName)).Append('=').Append(Uri.EscapeDataString(value ?? string.Empty));
		}

		/// <summary>The fields, url-encoded as application/x-www-form-urlencoded.</summary>
		public byte[] data
		{
			get { return Encoding.UTF8.GetBytes(m_body.ToString()); }
		}
	}

	/// <summary>
	/// One HTTP request, started by the constructor: a GET, or a POST of the form's fields. Yielding it in
	/// a coroutine waits until isDone. error is null on success; for an HTTP error it is the status line
	/// (e.g. "503 Service Unavailable") and text/bytes hold the answer's body.
	/// </summary>
	public class WWW : CustomYieldInstruction
	{
		private readonly string m_url;
		private readonly byte[] m_postData;
		private volatile bool m_isDone;
		private volatile float m_progress;
		private byte[] m_bytes = new byte[0];
		private string m_error;
		private Dictionary<string, string> m_responseHeaders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

		public WWW(string url) : this(url, (byte[])null)
		{
		}

		public WWW(string url, WWWForm form) : this(url, form.data)
		{
		}

		private WWW(string url, byte[] postData)
		{
			m_url = url;
			m_postData = postData;
			// Nothing here stops the worker once it has started, whereas Unity's WWW can be
			// disposed to abort its request; each request runs to its end on its own background
			// thread.
			Thread worker = new Thread(Fetch);
			worker.IsBackground = true;
			worker.Name = "WWW " + url;
			worker.Start();
		}

		public bool isDone
		{
			get { return m_isDone; }
		}

		/// <summary>Download progress from 0 to 1 (0 while the length is unknown).</summary>
		public float progress
		{
			get { return m_isDone ? 1f : m_progress; }
		}

		public string error
		{
			get { return m_isDone ? m_error : null; }
		}

		public byte[] bytes
		{
			get { return m_isDone ? m_bytes : new byte[0]; }
		}

		public string text
		{
			get
			{
				byte[] data = bytes;
				int start = data.Length >= 3 && data[0] == 0xEF && data[1] == 0xBB && data[2] == 0xBF ? 3 : 0;
				return Encoding.UTF8.GetString(data, start, data.Length - start);
			}
		}

		/// <summary>The answer's headers by upper-case name, and "STATUS" with the status line (e.g. "HTTP/1.1 200 OK").</summary>
		public Dictionary<string, string> responseHeaders
		{
			get { return m_isDone ? m_responseHeaders : new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase); }
		}

		public override bool keepWaiting
		{
			get { return !m_isDone; }
		}

		private void Fetch()
		{
			byte[] body = new byte[0];
			string error = null;
			Dictionary<string, string> headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			try
			{
				WebRequest request = WebRequest.Create(m_url);
				if (request is HttpWebRequest && request.RequestUri.IsLoopback)
				{
					request.Proxy = null;
				}
				if (m_postData != null)
				{
					request.Method = "POST";
					request.ContentType = "application/x-www-form-urlencoded";
					request.ContentLength = m_postData.Length;
					using (Stream requestStream = request.GetRequestStream())
					{
						requestStream.Write(m_postData, 0, m_postData.Length);
					}
				}
				WebResponse response;
				try
				{
					response = request.GetResponse();
				}
				catch (WebException e)
				{
					if (e.Status != WebExceptionStatus.ProtocolError || e.Response == null)
					{
						throw;
					}
					response = e.Response;
				}
				using (response)
				{
					foreach (string key in response.Headers.AllKeys)
					{
						headers[key.ToUpperInvariant()] = response.Headers[key];
					}
					HttpWebResponse httpResponse = response as HttpWebResponse;
					if (httpResponse != null)
					{
						int status = (int)httpResponse.StatusCode;
						headers["STATUS"] = string.Format("HTTP/{0} {1} {2}", httpResponse.ProtocolVersion, status, httpResponse.StatusDescription);
						if (status >= 400)
						{
							error = status + " " + httpResponse.StatusDescription;
						}
					}
					body = ReadBody(response);
				}
			}
			catch (WebException e)
			{
				error = DescribeFailure(e);
			}
			catch (Exception e)
			{
				error = e.Message;
			}
			m_bytes = body;
			m_error = error;
			m_responseHeaders = headers;
			m_isDone = true;
		}

		private byte[] ReadBody(WebResponse response)
		{
			long length = response.ContentLength;
			using (Stream stream = response.GetResponseStream())
			using (MemoryStream buffer = new MemoryStream())
			{
				byte[] chunk = new byte[65536];
				int read;
				while ((read = stream.Read(chunk, 0, chunk.Length)) > 0)
				{
					buffer.Write(chunk, 0, read);
					if (length > 0)
					{
						m_progress = Math.Min(0.99f, (float)buffer.Length / length);
					}
				}
				return buffer.ToArray();
			}
		}

		private static string DescribeFailure(WebException e)
		{
			switch (e.Status)
			{
				case WebExceptionStatus.NameResolutionFailure:
					return "Cannot resolve destination host";
				case WebExceptionStatus.ConnectFailure:
					return "Cannot connect to destination host";
				case WebExceptionStatus.Timeout:
					return "Request timeout";
				default:
					return e.Message;
			}
		}
	}
}
