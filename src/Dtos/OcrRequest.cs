/*
 * Recognition request body; the client fills a blank TaskId and MimeType before sending it.
 */
namespace OmniOCR.Client.Dtos;

public class OcrRequest
{
	public string TaskId
	{
		get;
		set;
	} = null;


	public string Filename
	{
		get;
		set;
	} = null;


	public byte[] Content
	{
		get;
		set;
	} = null;


	public string MimeType
	{
		get;
		set;
	} = null;

}
