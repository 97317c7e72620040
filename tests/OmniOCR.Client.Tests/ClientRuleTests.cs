/*
 * The rules that need no service: the argument checks of the recognition calls, which fail before
 * anything is sent, and how a result reads its status and merged text.
 */
using OmniOCR.Client.Dtos;

namespace OmniOCR.Client.Tests;

public class ClientRuleTests
{
	[Fact]
	public async Task RecognitionCallsRejectBadArguments()
	{
		using var client = new OmniOcrClient(new OmniOcrClientOptions());
		await Assert.ThrowsAsync<ArgumentException>(() => client.ProcessAsync(new OcrRequest { Filename = " ", Content = [1] }));
		await Assert.ThrowsAsync<ArgumentException>(() => client.ProcessAsync(new OcrRequest { Filename = "a.txt" }));
		await Assert.ThrowsAsync<ArgumentException>(() => client.ProcessBytesAsync([], "a.txt"));
		await Assert.ThrowsAsync<FileNotFoundException>(() => client.ProcessFileAsync("no/such/file.txt"));
		await Assert.ThrowsAsync<ArgumentNullException>(() => client.ProcessStreamAsync(null, "a.txt"));
	}

	[Fact]
	public void ResultReadsStatusAndMergedText()
	{
		var result = new OcrResult { IsValid = 1, Documents = [new() { Text = "a" }, new(), new() { Text = "b" }] };
		Assert.Equal(OcrResultStatus.Valid, result.Status);
		Assert.Equal("a||b", result.GetMergedText("|"));
		Assert.Equal("a\n\n\n\nb", result.GetMergedText());

		var empty = new OcrResult();
		Assert.Equal(OcrResultStatus.Invalid, empty.Status);
		Assert.Equal("", empty.GetMergedText());
	}
}
