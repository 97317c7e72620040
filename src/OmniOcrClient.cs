/*
 * Wraps an HttpClient to call the recognition service's health, version and processing endpoints,
 * either owning that client or borrowing one the caller supplies. The constructor sets the base
 * address and API key header once, and every call then uses relative paths. The file, byte and
 * stream overloads each build a request and funnel into ProcessAsync, which validates it, fills
 * defaults, posts JSON and deserialises the result. Every response passes through
 * EnsureSuccessAsync first, so a non-success code surfaces as an exception rather than a failed
 * parse.
 */
using System;
using System.IO;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using MimeMapping;
using OmniOCR.Client.Dtos;

namespace OmniOCR.Client;

public class OmniOcrClient : IDisposable
{
	/// <summary>
	/// Web defaults give camelCase names and case-insensitive reading for both requests and
	/// replies.
	/// </summary>
	private static readonly JsonSerializerOptions JsonOpts = new(JsonSerializerDefaults.Web);

	private readonly HttpClient _http;
	/// <summary>
	/// True only when this instance created the HttpClient; Dispose checks it.
	/// </summary>
	private readonly bool _ownsHttp;
	private readonly OmniOcrClientOptions _options;

	/// <summary>Creates a client that owns its own <see cref="HttpClient"/>.</summary>
	public OmniOcrClient(OmniOcrClientOptions options)
		: this(options, CreateDefaultHttpClient(options), ownsHttp: true)
	{
	}

	/// <summary>Creates a client that uses an externally managed <see cref="HttpClient"/> (e.g. from IHttpClientFactory).</summary>
	public OmniOcrClient(OmniOcrClientOptions options, HttpClient http)
		: this(options, http, ownsHttp: false)
	{
	}

	private OmniOcrClient(OmniOcrClientOptions options, HttpClient http, bool ownsHttp)
	{
		_options = options ?? throw new ArgumentNullException(nameof(options));
		_http = http ?? throw new ArgumentNullException(nameof(http));
		_ownsHttp = ownsHttp;

		if (string.IsNullOrWhiteSpace(_options.BaseUrl)) throw new ArgumentException("BaseUrl must be set.", nameof(options));

		// A base address already set on a supplied client is kept. The appended slash makes
		// relative paths extend the base path: a base ending in /svc becomes /svc/, so healthz
		// resolves under svc instead of replacing that segment.
		if (_http.BaseAddress == null)
			_http.BaseAddress = new Uri(_options.BaseUrl.TrimEnd('/') + "/");

		// The header check keeps a shared client from getting the key added twice when several
		// instances wrap it.
		if (!string.IsNullOrWhiteSpace(_options.ApiKey) && !_http.DefaultRequestHeaders.Contains("X-Api-Key"))
			_http.DefaultRequestHeaders.Add("X-Api-Key", _options.ApiKey);
	}

	private static HttpClient CreateDefaultHttpClient(OmniOcrClientOptions options)
	{
		// Timeout and the JSON Accept header apply only to this owned client; a supplied client
		// keeps its own settings.
		var http = new HttpClient { Timeout = options.Timeout };
		http.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
		return http;
	}

	// ------------------------------------------------------------------ info

	public async Task<HealthResponse> GetHealthAsync(CancellationToken ct = default)
	{
		using var resp = await _http.GetAsync("healthz", ct).ConfigureAwait(false);
		await EnsureSuccessAsync(resp, ct).ConfigureAwait(false);
		return await resp.Content.ReadFromJsonAsync<HealthResponse>(JsonOpts, ct).ConfigureAwait(false)
			   ?? throw new OmniOcrException("Empty /healthz response.");
	}

	public async Task<VersionResponse> GetVersionAsync(CancellationToken ct = default)
	{
		using var resp = await _http.GetAsync("version", ct).ConfigureAwait(false);
		await EnsureSuccessAsync(resp, ct).ConfigureAwait(false);
		return await resp.Content.ReadFromJsonAsync<VersionResponse>(JsonOpts, ct).ConfigureAwait(false)
			   ?? throw new OmniOcrException("Empty /version response.");
	}

	// ------------------------------------------------------------------ OCR

	/// <summary>
	/// POSTs an OCR request (content as base64) to <c>/api/ocr/process</c> and returns the result.
	/// </summary>
	public async Task<OcrResult> ProcessAsync(OcrRequest request, CancellationToken ct = default)
	{
		if (request == null) throw new ArgumentNullException(nameof(request));
		if (string.IsNullOrWhiteSpace(request.Filename)) throw new ArgumentException("Filename is required.", nameof(request));
		if (request.Content == null || request.Content.Length == 0) throw new ArgumentException("Content is required and must not be empty.", nameof(request));

		// Fills the caller's request object in place, so a reused request keeps the generated task
		// id and guessed type.
		if (string.IsNullOrWhiteSpace(request.TaskId)) request.TaskId = Guid.NewGuid().ToString("N");
		if (string.IsNullOrWhiteSpace(request.MimeType)) request.MimeType = GuessMimeType(request.Filename);

		// Content is a byte array, which the serializer writes as a base64 string.
		using var resp = await _http.PostAsJsonAsync("api/ocr/process", request, JsonOpts, ct).ConfigureAwait(false);

		await EnsureSuccessAsync(resp, ct).ConfigureAwait(false);

		return await resp.Content.ReadFromJsonAsync<OcrResult>(JsonOpts, ct).ConfigureAwait(false)
			   ?? throw new OmniOcrException("Empty response from /api/ocr/process.");
	}

	/// <summary>Convenience overload: reads a local file and processes it.</summary>
	public async Task<OcrResult> ProcessFileAsync(string filePath, string? taskId = null, string? mimeType = null,
		CancellationToken ct = default)
	{
		if (string.IsNullOrWhiteSpace(filePath)) throw new ArgumentException("File path is required.", nameof(filePath));
		if (!File.Exists(filePath)) throw new FileNotFoundException("File not found.", filePath);

		// The whole file is loaded into memory before sending.
		var bytes = await File.ReadAllBytesAsync(filePath, ct).ConfigureAwait(false);
		var filename = Path.GetFileName(filePath);

		// A whitespace-only task id passes through here and is replaced inside ProcessAsync.
		var request = new OcrRequest
		{
			TaskId = taskId ?? Guid.NewGuid().ToString("N"),
			Filename = filename,
			Content = bytes,
			MimeType = mimeType ?? GuessMimeType(filename),
		};

		return await ProcessAsync(request, ct).ConfigureAwait(false);
	}

	/// <summary>Convenience overload: accepts raw content bytes.</summary>
	public Task<OcrResult> ProcessBytesAsync(byte[] content, string filename, string? taskId = null,
		string? mimeType = null, CancellationToken ct = default)
	{
		// Nothing is checked here; ProcessAsync rejects null or empty content or a blank filename,
		// and it reports this through the returned task.
		var request = new OcrRequest
		{
			TaskId = taskId ?? Guid.NewGuid().ToString("N"),
			Filename = filename,
			Content = content,
			MimeType = mimeType ?? GuessMimeType(filename),
		};

		return ProcessAsync(request, ct);
	}

	/// <summary>Convenience overload: accepts a stream (will be read fully into memory).</summary>
	public async Task<OcrResult> ProcessStreamAsync(Stream content, string filename, string? taskId = null,
		string? mimeType = null, CancellationToken ct = default)
	{
		if (content == null) throw new ArgumentNullException(nameof(content));

		// Copies from the stream's current position to its end; the caller's stream is not
		// disposed.
		await using var ms = new MemoryStream();
		await content.CopyToAsync(ms, ct).ConfigureAwait(false);

		return await ProcessBytesAsync(ms.ToArray(), filename, taskId, mimeType, ct).ConfigureAwait(false);
	}

	// ------------------------------------------------------------------ internals

	private static string GuessMimeType(string filename)
	{
		// Any exception from the lookup falls back to the generic binary type.
		try
		{
			return MimeUtility.GetMimeMapping(filename);
		}
		catch
		{
			return "application/octet-stream";
		}
	}

	private static async Task EnsureSuccessAsync(HttpResponseMessage resp, CancellationToken ct)
	{
		if (resp.IsSuccessStatusCode) return;

		// Reading the body is best effort: if it fails, body stays null and the status code is
		// still reported.
		string? body = null;
		try
		{
			body = await resp.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
		}
		catch
		{
			/* ignore */
		}

		// For example, a 404 gives a message with 404 and the reason phrase, StatusCode 404 and
		// whatever body was read.
		throw new OmniOcrException(
			$"OmniOCR request failed: {(int)resp.StatusCode} {resp.ReasonPhrase}.",
			(int)resp.StatusCode,
			body);
	}

	public void Dispose()
	{
		// A supplied HttpClient is left to its owner.
		if (_ownsHttp) _http.Dispose();
		GC.SuppressFinalize(this);
	}
}
