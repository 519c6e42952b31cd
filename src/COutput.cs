/*
 * Routes output through one lazily created instance. OutMsg forwards text at once to
 * OnOutputReceived handlers. OutData appends to a shared static buffer, which SendDataReport
 * publishes as one string and then empties.
 */
namespace MELVANIA
{
	public class COutput
	{
		private COutput()
		{
		}

		public static COutput Instance()
		{
			if (COutput.m_Instance == null)
			{
				COutput.m_Instance = new COutput();
				// The buffer is reset only on first creation, so later Instance calls keep data
				// that has already accumulated.
				COutput.m_DataReport = "";
			}
			return COutput.m_Instance;
		}

		public static void OutMsg(string message)
		{
			if (COutput.Instance().OnOutputReceived != null)
			{
				COutput.Instance().OnOutputReceived(message);
			}
		}

		public static void OutData(string message)
		{
			// Appends with no separator, so callers must add their own line breaks.
			COutput.m_DataReport += message;
		}

		public static void ClearDataReport()
		{
			COutput.m_DataReport = "";
		}

		public static void SendDataReport()
		{
			CLogger.LogMsg(LogSeverityLevel.INFO, "Publishing data report");
			string dataReport = COutput.m_DataReport;
			if (COutput.Instance().OnDataReportReceived != null)
			{
				COutput.Instance().OnDataReportReceived(dataReport);
			}
			// The buffer is cleared even when no handler received it.
			COutput.m_DataReport = "";
		}

		public event OutputEventHandler OnOutputReceived;

		public event OutputEventHandler OnDataReportReceived;

		private static COutput m_Instance;

		private static string m_DataReport;
	}
}
