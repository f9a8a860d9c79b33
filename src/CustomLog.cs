/*
 * Holds one exception record's fields, which LoggingService writes as one tab-separated row.
 */
namespace Violet.Communication.Services;

public class CustomLog
{
	public string ServiceName { get; set; }

	public DateTime ErrorOccurredOn { get; set; }

	public string Message { get; set; }

	public string InnerExceptionMessage { get; set; }

	public string StackTrace { get; set; }
}
