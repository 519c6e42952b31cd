/*
 * Setting event that adds a junction number to the inherited Value and Parameter fields.
 */
namespace MELVANIA.Events.SettingEvents
{
    public class ShowDetailedJunctionOutputEvent : SimulationSettingEvent
    {
        public int JunctionNo;
    }
}
