/*
 * Runs one update check as a background service task: it posts the request document as UTF-8 text,
 * parses the reply into Response and validates it. Failures surface as exceptions, and web
 * failures are logged together with the scheduled time instead of going to the base handler.
 */
using System;
using System.Globalization;
using System.IO;
using System.Net;

internal sealed class UpdateFetchJob : ServiceTask
{
	protected override string Description
	{
		get
		{
			return StringTable.bj(53882);
		}
	}

	public bool HasNewerVersion
	{
		get
		{
			return this.Response.x > BuildInfo.Version;
		}
	}

	public UpdateFetchJob(ProfileDocument request, DateTime scheduledTime)
	{
		this.Request = request;
		this.scheduledTime = scheduledTime;
		this.MaxAttempts = 0;
	}

	protected override void OnError(Exception value)
	{
		if (value is WebException)
		{
			Logger.j(StringTable.bj(53911) + this.scheduledTime.ToString(StringTable.bj(53980), CultureInfo.InvariantCulture) + StringTable.bj(54007) + value);
			return;
		}
		base.OnError(value);
	}

	protected override void Do()
	{
		CacheSession session = new CacheSession(false, false);
		// The session snapshot is attached only when the session is not ready; whether
		// Request.Data is set later decides if the reply is passed back to the session.
		this.Request.Data = (session.IsReady ? null : session.Snapshot);
		this.Request.r = session.Snapshot.b;
		this.Request.s = session.Snapshot.a;
		WebRequest webRequest = WebRequest.Create(UrlBuilder.SupportInfo.SupportUrl);
		webRequest.Method = StringTable.bj(54001);
		webRequest.Proxy = ProxyFactory.GetDefaultProxy();
		// Timeout and, for HTTP requests, ReadWriteTimeout are both 30,000 ms.
		webRequest.Timeout = 30000;
		HttpWebRequest httpWebRequest = webRequest as HttpWebRequest;
		if (httpWebRequest != null)
		{
			httpWebRequest.ReadWriteTimeout = 30000;
		}
		byte[] bytes = System.Text.Encoding.UTF8.GetBytes(this.Request.ToVersionText());
		webRequest.ContentLength = (long)bytes.Length;
		using (Stream requestStream = webRequest.GetRequestStream())
		{
			requestStream.Write(bytes, 0, bytes.Length);
		}
		using (WebResponse response = webRequest.GetResponse())
		{
			this.Response = ProfileDocument.Load(response.GetResponseStream());
		}
		if (this.Request.Data != null && (this.Response.et_ || !string.IsNullOrEmpty(this.Response.Comment) || this.Response.Kind != 0))
		{
			session.Contains(this.Response);
		}
		// A reply without the et_ flag becomes a WebException carrying the reply's t text, so it
		// reaches the logging branch of OnError.
		if (!this.Response.et_)
		{
			throw new WebException(this.Response.t, WebExceptionStatus.ProtocolError);
		}
		// A missing version, or one no higher than 0.0.0, is rejected.
		if (this.Response.x == null || this.Response.x <= new Version(0, 0, 0))
		{
			throw new InvalidDataException(StringTable.bj(54014));
		}
		if (this.HasNewerVersion)
		{
			Logger.i(string.Format(StringTable.bj(54067), StringTable.bj(54101), this.Response.x));
		}
	}

	private readonly DateTime scheduledTime;

	public ProfileDocument Request = new ProfileDocument();

	public ProfileDocument Response = new ProfileDocument();
}
