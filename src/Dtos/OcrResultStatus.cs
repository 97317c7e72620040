/*
 * Maps the numeric IsValid value of a result to named states.
 */
namespace OmniOCR.Client.Dtos;

public enum OcrResultStatus
{
	/// <summary>Status was not read or is not known.</summary>
	Unknown = -1,

	Invalid = 0,

	Valid = 1,

	InQueueWithCallback = 3,
}
