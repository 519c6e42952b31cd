/*
 * Setting event that adds one double, TimeIncrement, to the inherited Value and Parameter fields.
 */
namespace MELVANIA.Events.SettingEvents
{
    public class ChangeTimeIncrementEvent : SimulationSettingEvent
    {
        public double TimeIncrement;
    }
}
