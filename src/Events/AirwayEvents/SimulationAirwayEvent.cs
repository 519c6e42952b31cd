namespace MELVANIA.Events.AirwayEvents
{
    /// <summary>
    /// Creates a class as a base class for all airway events
    /// </summary>
    public class SimulationAirwayEvent:SimulationEvent
    {
        /// <summary>
        /// Number of the airway the event applies to
        /// </summary>
        public int AirwayNo;
    }
}
