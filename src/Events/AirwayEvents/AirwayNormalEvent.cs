namespace MELVANIA.Events.AirwayEvents
{
    /// <summary>
    /// This is used as an airway event to restore an airway to its original state
    /// after setting some events to change its properties.
    /// </summary>
    public class AirwayNormalEvent:SimulationAirwayEvent
    {
        /// <summary>
        /// This is the original standard resistance for the airway
        /// </summary>
        public double StandardResistance;
    }
}
