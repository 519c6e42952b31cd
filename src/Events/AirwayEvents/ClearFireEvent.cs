/*
 * Airway event with no fields of its own, carrying only the inherited airway number and event
 * timing.
 */
namespace MELVANIA.Events.AirwayEvents
{
    public class ClearFireEvent : SimulationAirwayEvent
    {
    }
}
