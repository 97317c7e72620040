/*
 * Example use of the client: prints the service's health and version, then recognises each file
 * named on the command line. The service URL and API key come from the OMNIOCR_URL and
 * OMNIOCR_API_KEY environment variables; the URL defaults to the library's.
 */
using OmniOCR.Client;

var options = new OmniOcrClientOptions { ApiKey = Environment.GetEnvironmentVariable("OMNIOCR_API_KEY") };
options.BaseUrl = Environment.GetEnvironmentVariable("OMNIOCR_URL") ?? options.BaseUrl;
using var client = new OmniOcrClient(options);

await Run("service", async () =>
{
	var health = await client.GetHealthAsync();
	Console.WriteLine($"health: {health.Status}, version {health.Version} on {health.Hostname}");
	var version = await client.GetVersionAsync();
	Console.WriteLine($"version: {version.Application} {version.Version}");
});
foreach (var path in args)
{
	await Run(path, async () =>
	{
		var result = await client.ProcessFileAsync(path);
		Console.WriteLine($"{path}: {result.Status} {result.Error}");
		foreach (var doc in result.Documents)
			Console.WriteLine($"  tool: {doc.UsedTool ?? "none"}, confidence: {doc.Confidence:0.00}, pages: {doc.Pages}");
		Console.WriteLine(result.GetMergedText());
	});
}

// A refusal by the service, or an argument that the library rejects, is printed and the next job goes on.
static async Task Run(string what, Func<Task> job)
{
	try
	{
		await job();
	}
	catch (OmniOcrException e)
	{
		Console.WriteLine($"{what}: refused with {e.StatusCode}: {e.ResponseBody}");
	}
	catch (Exception e) when (e is ArgumentException or FileNotFoundException)
	{
		Console.WriteLine($"{what}: {e.Message}");
	}
}
