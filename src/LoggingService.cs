/*
 * Writes tab-separated exception records either to one shared log under the application base
 * directory or to a per-caller log whose path is built from a domain name, thread ID and API name.
 * A constructor clears its file and writes the header row, the add methods then append one row per
 * CustomLog, and the remove methods delete the file. Every file operation catches and ignores any
 * exception, so callers get no signal of failure.
 */
using System.Text;

namespace Violet.Communication.Services;

public class LoggingService : IDisposable
{
	private readonly string logFileLocation;

	private readonly string threadLogFileLocation;

	public LoggingService()
	{
		logFileLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exception-logs", "logs.log");
		// The placeholders are filled by string replacement in each per-caller method, so domain
		// "a", thread "7" and API "x" give base/a/7/x/exception-logs/logs.log.
		threadLogFileLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "{{DomainID}}", "{{ThreadID}}", "{{ServiceProvider}}", "exception-logs", "logs.log");
		try
		{
			// The header has the same five tab-separated columns as the rows that
			// AddExceptionInLogs writes.
			var value = string.Format("{0}\t{1}\t{2}\t{3}\t{4}{5}", "Service Name", "Error Occurred On", "Message", "Inner Exception", "Stack trace", Environment.NewLine);
		if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exception-logs")))
		{
			Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exception-logs"));
		}
		// WriteAllText replaces an existing file, so each construction discards earlier records.
		File.WriteAllText(logFileLocation, value, Encoding.UTF8);
	}
	catch {
	}
	}

	public LoggingService(string domainName, string threadID, string api)
	{
		logFileLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "exception-logs", "logs.log");
		threadLogFileLocation = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "{{DomainID}}", "{{ThreadID}}", "{{ServiceProvider}}", "exception-logs", "logs.log");
		try
		{
			var threadLogFile = threadLogFileLocation.Replace("{{DomainID}}", domainName).Replace("{{ThreadID}}", threadID).Replace("{{ServiceProvider}}", api);
			var value = string.Format("{0}\t{1}\t{2}\t{3}\t{4}{5}", "Service Name", "Error Occurred On", "Message", "Inner Exception", "Stack trace", Environment.NewLine);
			// The folders are created first because WriteAllText does not create missing
			// directories.
			if (!Directory.Exists(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, domainName, threadID, api, "exception-logs")))
			{
				Directory.CreateDirectory(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, domainName, threadID, api, "exception-logs"));
			}
			File.WriteAllText(threadLogFile, value, Encoding.UTF8);
		}
		catch { }
	}

	public void RemoveFile()
	{
		try
		{
			File.Delete(logFileLocation);
		}
		catch { }
	}

	public void RemoveFile(string domainName, string threadID, string api)
	{
		try
		{
			var threadLogFile = threadLogFileLocation.Replace("{{DomainID}}", domainName).Replace("{{ThreadID}}", threadID).Replace("{{ServiceProvider}}", api);
			File.Delete(threadLogFile);

		}
		catch { }
	}

	public void AddExceptionInLogs(CustomLog log)
	{
		try
		{
			// The date is a two-digit day, abbreviated month name, four-digit year and 12-hour
			// time with AM/PM, all in the current culture.
			var value = string.Format("{0}\t{1}\t{2}\t{3}\t{4}{5}", log.ServiceName, log.ErrorOccurredOn.ToString("dd-MMM-yyyy hh:mm:ss tt"), log.Message, log.InnerExceptionMessage, log.StackTrace, Environment.NewLine);
			File.AppendAllText(logFileLocation, value, Encoding.UTF8);
		}
		catch { }
	}

	/// <summary>
	/// No directory is created here, so the matching constructor must run first, or the append
	/// fails and the error is ignored.
	/// </summary>
	public void AddExceptionInLogs(string domainName, string threadID, string api, CustomLog log)
	{
		try
		{
			var threadLogFile = threadLogFileLocation.Replace("{{DomainID}}", domainName).Replace("{{ThreadID}}", threadID).Replace("{{ServiceProvider}}", api);
			var value = string.Format("{0}\t{1}\t{2}\t{3}\t{4}{5}", log.ServiceName, log.ErrorOccurredOn.ToString("dd-MMM-yyyy hh:mm:ss tt"), log.Message, log.InnerExceptionMessage, log.StackTrace, Environment.NewLine);
			File.AppendAllText(threadLogFile, value, Encoding.UTF8);
		}
		catch { }
	}

	/// <summary>
	/// Nothing is released here because each call opens and closes the file itself.
	/// </summary>
	public void Dispose()
	{
	}
}
