/*
 * Each client call against the stand-in service, started in-process on a free port of this
 * machine, then the ways a call fails: an unreadable content type and a refused API key.
 */
using System.Text;
using Microsoft.AspNetCore.Builder;
using OmniOCR.Client.Dtos;
using OmniOCR.Stubs.OcrService;

namespace OmniOCR.Client.Tests;

public class ServiceTests
{
	private static async Task<WebApplication> StartAsync(params string[] args)
	{
		// Port 0 lets the operating system pick a free port. The extra args come after it, so
		// "--ApiKey", "secret" becomes the ApiKey setting that Build reads.
		var app = Program.Build(["--urls", "http://127.0.0.1:0", .. args]);
		await app.StartAsync();
		return app;
	}

	/// <summary>
	/// app.Urls holds the real bound port only once the service has started.
	/// </summary>
	private static OmniOcrClient ClientFor(WebApplication app, string apiKey = null) =>
		new(new OmniOcrClientOptions { BaseUrl = app.Urls.First(), ApiKey = apiKey });

	[Fact]
	public async Task HealthAndVersion()
	{
		await using var app = await StartAsync();
		using var client = ClientFor(app);
		var health = await client.GetHealthAsync();
		Assert.Equal("ok", health.Status);
		Assert.Equal(Environment.MachineName, health.Hostname);
		var version = await client.GetVersionAsync();
		Assert.Equal("OcrService", version.Application);
		Assert.Equal(health.Version, version.Version);
	}

	[Fact]
	public async Task TextFileComesBackWithGuessedTypeAndTaskId()
	{
		await using var app = await StartAsync();
		using var client = ClientFor(app);
		// The .txt extension is what should make the client guess text/plain.
		var path = Path.Combine(Path.GetTempPath(), $"{Guid.NewGuid():N}.txt");
		await File.WriteAllTextAsync(path, "hello world");
		try
		{
			var result = await client.ProcessFileAsync(path, "task-1");
			Assert.Equal(OcrResultStatus.Valid, result.Status);
			Assert.Equal("task-1", result.Id);
			Assert.Equal("hello world", result.GetMergedText());
			Assert.Equal("text/plain", result.Documents.Single().ContentType);
			// The stub decodes text/ content directly and never sets UsedOCR, so it stays false.
			Assert.False(result.Documents.Single().UsedOCR);
		}
		finally
		{
			File.Delete(path);
		}
	}

	[Fact]
	public async Task BytesAndStreamFromItsPosition()
	{
		await using var app = await StartAsync();
		using var client = ClientFor(app);
		Assert.Equal("bytes", (await client.ProcessBytesAsync("bytes"u8.ToArray(), "b.txt")).GetMergedText());
		// Position 5 skips the five bytes of "skip|", so only "rest" should be sent.
		using var stream = new MemoryStream(Encoding.UTF8.GetBytes("skip|rest")) { Position = 5 };
		Assert.Equal("rest", (await client.ProcessStreamAsync(stream, "s.txt")).GetMergedText());
	}

	[Fact]
	public async Task BlankTaskIdAndMimeTypeAreFilledOnTheRequest()
	{
		await using var app = await StartAsync();
		using var client = ClientFor(app);
		var request = new OcrRequest { TaskId = " ", Filename = "r.txt", Content = "r"u8.ToArray(), MimeType = "" };
		var result = await client.ProcessAsync(request);
		// The request object itself is checked: the client should write a generated TaskId and the
		// guessed type back into it.
		Assert.False(string.IsNullOrWhiteSpace(request.TaskId));
		Assert.Equal("text/plain", request.MimeType);
		Assert.Equal(request.TaskId, result.Id);
	}

	[Fact]
	public async Task UnreadableContentTypeGivesInvalidResult()
	{
		await using var app = await StartAsync();
		using var client = ClientFor(app);
		// data.bin is typed application/octet-stream, which is neither text/ nor image/. The stub
		// throws, and its message naming the type becomes Error while IsValid stays 0.
		var result = await client.ProcessBytesAsync([1, 2, 3], "data.bin");
		Assert.Equal(OcrResultStatus.Invalid, result.Status);
		Assert.Contains("application/octet-stream", result.Error);
	}

	[Fact]
	public async Task ApiKeyIsCheckedAndRefusalRaisesStatusAndBody()
	{
		await using var app = await StartAsync("--ApiKey", "secret");
		using var right = ClientFor(app, "secret");
		Assert.Equal("ok", (await right.GetHealthAsync()).Status);
		using var wrong = ClientFor(app, "wrong");
		var error = await Assert.ThrowsAsync<OmniOcrException>(() => wrong.GetVersionAsync());
		Assert.Equal(401, error.StatusCode);
		Assert.Equal("Invalid or missing API key.", error.ResponseBody);
	}

	[Fact]
	public async Task SharedHttpClientKeepsBaseAddressGetsKeyOnceAndOutlivesClients()
	{
		await using var app = await StartAsync("--ApiKey", "secret");
		using var http = new HttpClient { BaseAddress = new Uri(app.Urls.First() + "/") };
		var options = new OmniOcrClientOptions { ApiKey = "secret" };
		using (var first = new OmniOcrClient(options, http))
		using (var second = new OmniOcrClient(options, http))
		{
			await first.GetHealthAsync();
			await second.GetHealthAsync();
		}
		// Single fails if each client added the key header to the shared HttpClient.
		Assert.Single(http.DefaultRequestHeaders.GetValues("X-Api-Key"));
		// After both clients are disposed, the shared HttpClient still works and still sends the
		// key that the service demands.
		Assert.True((await http.GetAsync("healthz")).IsSuccessStatusCode);
	}
}
