/*
 * Holds the service version reply: application name and version string.
 */
namespace OmniOCR.Client.Dtos;

public class VersionResponse
{
	public string Application
	{
		get;
		set;
	}

	public string Version
	{
		get;
		set;
	}
}
