/*
 * Describes one recognised document in a result: file, content type, extracted text, confidence,
 * page count and processing details.
 */
namespace OmniOCR.Client.Dtos;

public class OcrDocument
{
	public string Filename
	{
		get;
		set;
	}

	public string ContentType
	{
		get;
		set;
	}

	public string Text
	{
		get;
		set;
	}

	public float Confidence
	{
		get;
		set;
	}

	public bool UsedOCR
	{
		get;
		set;
	}

	public int Pages
	{
		get;
		set;
	}

	public string UsedTool
	{
		get;
		set;
	}

	public string Server
	{
		get;
		set;
	}
}
