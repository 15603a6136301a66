/*
 * Logs a message as an Error entry under a fixed event source, creating that source in the
 * Application log if it is absent; every failure is swallowed.
 */
using System.Diagnostics;
namespace Marshal.XmlEditor
{
	internal class EventLogWriter
	{
		public static string Name
		{
			get
			{
				return "Marshal.XmlEditor";
			}
		}
		public static void Write(string message)
		{
			try
			{
				if (!EventLog.SourceExists(EventLogWriter.Name))
				{
					EventLog.CreateEventSource(EventLogWriter.Name, "Application");
				}
				EventLog.WriteEntry(EventLogWriter.Name, message, EventLogEntryType.Error);
			}
			catch
			{
			}
		}
	}
}
