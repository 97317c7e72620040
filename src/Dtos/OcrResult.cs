/*
 * Holds a recognition reply: the documents found, identifiers, error text and timing, with its
 * status derived from the numeric IsValid field.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace OmniOCR.Client.Dtos;

public class OcrResult
{
	public List<OcrDocument> Documents
	{
		get;
		set;
	} = new List<OcrDocument>();


	public string Id
	{
		get;
		set;
	}

	public int IsValid
	{
		get;
		set;
	}

	public string Error
	{
		get;
		set;
	}

	public string Server
	{
		get;
		set;
	}

	public DateTime Started
	{
		get;
		set;
	}

	public DateTime Ends
	{
		get;
		set;
	}

	public OcrResultStatus Status => (OcrResultStatus)IsValid;

	public string GetMergedText(string separator = "\n\n")
	{
		// Missing texts count as empty, so an empty Documents list yields an empty string.
		return string.Join(separator, Documents.Select(d => d.Text ?? string.Empty));
	}
}
