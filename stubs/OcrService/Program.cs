/*
 * Stand-in for the OCR web service that the client calls, which this project does not hold: a
 * minimal ASP.NET Core API with its healthz, version and api/ocr/process endpoints, using the
 * client's Dtos. Text content is decoded as UTF-8 and images are read by Debian's tesseract
 * command; any other content type, or a failed recognition, gives an invalid result with the
 * reason. With the ApiKey setting, a request without that X-Api-Key value gets 401.
 */
using System.Diagnostics;
using System.Globalization;
using System.Text;
using OmniOCR.Client.Dtos;

namespace OmniOCR.Stubs.OcrService;

public static class Program
{
	private static readonly System.Reflection.AssemblyName Name = typeof(Program).Assembly.GetName();
	private static readonly string Version = Name.Version.ToString(3);

	public static void Main(string[] args) => Build(args).Run();

	/// <summary>Builds the service from command-line args; the tests start it in-process.</summary>
	public static WebApplication Build(string[] args)
	{
		var app = WebApplication.CreateBuilder(args).Build();
		var apiKey = app.Configuration["ApiKey"];
		app.Use(async (ctx, next) =>
		{
			if (string.IsNullOrEmpty(apiKey) || ctx.Request.Headers["X-Api-Key"] == apiKey)
			{
				await next();
				return;
			}
			ctx.Response.StatusCode = StatusCodes.Status401Unauthorized;
			await ctx.Response.WriteAsync("Invalid or missing API key.");
		});
		app.MapGet("/healthz", () => new HealthResponse { Status = "ok", Version = Version, Hostname = Environment.MachineName });
		app.MapGet("/version", () => new VersionResponse { Application = Name.Name, Version = Version });
		app.MapPost("/api/ocr/process", ProcessRequestAsync);
		return app;
	}

	private static async Task<OcrResult> ProcessRequestAsync(OcrRequest request)
	{
		var result = new OcrResult { Id = request.TaskId, Server = Environment.MachineName, Started = DateTime.UtcNow };
		var doc = new OcrDocument { Filename = request.Filename, ContentType = request.MimeType, Server = result.Server };
		result.Documents.Add(doc);
		try
		{
			var type = request.MimeType ?? "";
			if (type.StartsWith("text/"))
			{
				doc.Text = Encoding.UTF8.GetString(request.Content);
				doc.Pages = 1;
				doc.Confidence = 1;
			}
			else if (type.StartsWith("image/"))
				await RunTesseractAsync(request.Content, doc);
			else
				throw new NotSupportedException($"Content type '{type}' cannot be read.");
			result.IsValid = (int)OcrResultStatus.Valid;
		}
		catch (Exception e)
		{
			result.Error = e.Message;
		}
		result.Ends = DateTime.UtcNow;
		return result;
	}

	/// <summary>Reads an image with tesseract into its text and tsv outputs, which give the pages and word confidences.</summary>
	private static async Task RunTesseractAsync(byte[] image, OcrDocument doc)
	{
		var input = Path.GetTempFileName();
		try
		{
			await File.WriteAllBytesAsync(input, image);
			using var tesseract = Process.Start(new ProcessStartInfo("tesseract", [input, input, "txt", "tsv"]) { RedirectStandardError = true });
			var errors = await tesseract.StandardError.ReadToEndAsync();
			await tesseract.WaitForExitAsync();
			if (tesseract.ExitCode != 0) throw new InvalidOperationException($"tesseract could not read the image: {errors.Trim()}");

			var text = await File.ReadAllTextAsync(input + ".txt");
			// A form feed stands between pages (after each page in older versions).
			doc.Pages = text.TrimEnd().Split('\f').Length;
			doc.Text = text.Trim();
			// Word rows have level 5; column 10 is the word's confidence from 0 to 100.
			var confidences = File.ReadLines(input + ".tsv").Select(line => line.Split('\t'))
				.Where(cols => cols[0] == "5").Select(cols => float.Parse(cols[10], CultureInfo.InvariantCulture)).ToList();
			doc.Confidence = confidences.Count == 0 ? 0 : confidences.Average() / 100;
			doc.UsedOCR = true;
			doc.UsedTool = "tesseract";
		}
		finally
		{
			foreach (var file in new[] { input, input + ".txt", input + ".tsv" }) File.Delete(file);
		}
	}
}
