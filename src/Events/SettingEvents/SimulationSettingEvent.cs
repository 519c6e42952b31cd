namespace MELVANIA.Events.SettingEvents
{
    /// <summary>
    /// This a base class for all events that changes parameters
    /// </summary>
    public class SimulationSettingEvent : SimulationEvent
    {
        /// <summary>
        /// Value gives the new setting for the selected Parameter.
        /// </summary>
        public double Value;
        public SimulationParameter Parameter;
    }
}
