using System;
using System.Collections.Generic;

namespace MELVANIA.Events.AirwayEvents
{
    /// <summary>
    /// This is used as an airway event where fan curve is changed for the 
    /// selected fan
    /// </summary>
    public class FanEvent : SimulationAirwayEvent
    {
        public FanEvent()
        {
            Data = new List<FanDataPoint>();
        }

        /// <summary>
        /// Private and never called from this class, so disposing a FanEvent does not clear its
        /// points.
        /// </summary>
        private void DisposeManagedResources()
        {
            if (null != Data)
            {
                Data.Clear();
                if (null != (Data as IDisposable))
                    ((IDisposable)Data).Dispose();
            }
        }

        /// <summary>
        /// The fan curve data point count
        /// </summary>
        public int Count;

        /// <summary>
        /// The fan curve data points, created by the constructor as Fan's are
        /// </summary>
        public List<FanDataPoint> Data;
        #region Member Function
        /// <summary>
        /// Add a fan data point
        /// </summary>
        /// <param name="airFlowData">Airway</param>
        /// <param name="pressureData">Pressure drop</param>
        public void AddData(double airFlowData, double pressureData)
        {
            // Count is not updated here and must be kept in step with Data separately.
            FanDataPoint fanData = new FanDataPoint();
            fanData.AirFlowData = airFlowData;
            fanData.PressureData = pressureData;
            Data.Add(fanData);
        }
        #endregion
    }
}
