/*
 * Settings read when a client is constructed; Timeout is used only when the client builds its own
 * HttpClient, and a blank ApiKey sends no header.
 */
using System;

namespace OmniOCR.Client;

public class OmniOcrClientOptions
{
	/// <summary>Base URL of the OmniOCR Web API, e.g. <c>http://localhost:5102</c>.</summary>
	public string BaseUrl { get; set; } = "http://localhost:5102";

	/// <summary>Optional API key, sent as the <c>X-Api-Key</c> header.</summary>
	public string ApiKey { get; set; }

	/// <summary>Timeout for all requests.</summary>
	public TimeSpan Timeout { get; set; } = TimeSpan.FromMinutes(10);
}
