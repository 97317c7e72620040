/*
 * Holds the service health reply: status, version and host name.
 */
namespace OmniOCR.Client.Dtos;

public class HealthResponse
{
	public string Status
	{
		get;
		set;
	}

	public string Version
	{
		get;
		set;
	}

	public string Hostname
	{
		get;
		set;
	}
}
