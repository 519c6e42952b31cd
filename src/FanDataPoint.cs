/*
 * Stores one airflow value paired with one pressure value. Dispose releases nothing because
 * _Dispose has no body.
 */
using System;

namespace MELVANIA
{
	public class FanDataPoint : IDisposable
	{
		public FanDataPoint()
		{
		}

		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this._Dispose();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void _Dispose()
		{
		}

		public double AirFlowData;

		public double PressureData;
	}
}
