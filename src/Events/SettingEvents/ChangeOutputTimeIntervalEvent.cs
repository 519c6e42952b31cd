/*
 * Setting event that adds one double, TimeIntervalForReport, to the inherited Value and Parameter.
 */
namespace MELVANIA.Events.SettingEvents
{
    public class ChangeOutputTimeIntervalEvent : SimulationSettingEvent
    {
        public double TimeIntervalForReport;
    }
}
