/*
 * Stand-in for the MimeMapping package, which the package registry here does not serve. It holds
 * only the call the client makes, and hands the lookup by file name to the MimeTypesMap package,
 * which answers application/octet-stream for an unknown extension.
 */
using HeyRed.Mime;

namespace MimeMapping;

public static class MimeUtility
{
	public static string GetMimeMapping(string filename) => MimeTypesMap.GetMimeType(filename);
}
