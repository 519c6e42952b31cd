namespace MELVANIA.Events.SettingEvents
{
    /// <summary>
    /// This is used to change parameters after transitions events.  The parameters
    /// can be changed at specific time scheduled and at specific time it will
    /// restore to the original state.
    /// </summary>
    public class ChangeParameterEvent : SimulationSettingEvent
    {
    }
}
