/*
 * Passes log messages to whatever handler is attached to OnLogReceived on one lazily created
 * instance, prefixing each message with a local timestamp. If no handler is attached, messages are
 * dropped. One overload also copies the text to COutput, and the exception overload raises the
 * event twice.
 */
using System;

namespace MELVANIA
{
	public class CLogger
	{
		private CLogger()
		{
		}

		public static CLogger Instance()
		{
			if (CLogger.m_Instance == null)
			{
				CLogger.m_Instance = new CLogger();
			}
			return CLogger.m_Instance;
		}

		public static void LogMsg(LogSeverityLevel severity, string message, bool sendToOutput)
		{
			CLogger.LogMsg(severity, message);
			// COutput receives the message without the timestamp that the logged copy carries.
			if (sendToOutput)
			{
				COutput.OutMsg(message);
			}
		}

		public static void LogMsg(LogSeverityLevel severity, string message)
		{
			string stampedMessage = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " " + message;
			if (CLogger.Instance().OnLogReceived != null)
			{
				CLogger.Instance().OnLogReceived(severity, stampedMessage);
			}
		}

		public static void LogMsg(LogSeverityLevel severity, Exception ex)
		{
			string message = DateTime.Now.ToString("yyyy/MM/dd HH:mm:ss.fff") + " " + ex.Message + "\r\n";
			if (CLogger.Instance().OnLogReceived != null)
			{
				CLogger.Instance().OnLogReceived(severity, message);
			}
			// The stack trace goes out as a second event with no timestamp, and it is null for an
			// exception that was never thrown.
			string stackTrace = ex.StackTrace;
			if (CLogger.Instance().OnLogReceived != null)
			{
				CLogger.Instance().OnLogReceived(severity, stackTrace);
			}
		}

		public event LogEventHandler OnLogReceived;

		private static CLogger m_Instance;
	}
}
