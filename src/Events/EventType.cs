namespace MELVANIA.Events
{
    /// <summary>
    /// Enumeration of the event types supported by the Mine Ventilation Simulation Kernel v7
    /// </summary>
    public enum EventType
    {
        /// <summary>Change strata resistance in an airway</summary>
        ChangeAirwayResistance = 1,
        /// <summary>Edit an existing fan</summary>
        EditFan = 2,
        /// <summary>Add a new fire</summary>
        AddFire = 3,
        /// <summary>Remove an existing fire</summary>
        RemoveFire = 4,
        /// <summary>Change the numerical time increment</summary>
        ChangeTimeIncrement = 5,
        /// <summary>Change the duration of time between outputs</summary>
        ChangeOutputTimeInterval = 6,
        /// <summary>
        /// Trigger a detailed dump showing all calculations for the most recent time increment
        /// </summary>
        ShowDetailedJunctionOutput = 7,
        /// <summary>Request that the simulation pause at a later time</summary>
        Pause = 8,
        /// <summary>Resume a paused simulation</summary>
        Continue = 9,
        /// <summary>Change a parameter value of the simulation</summary>
        ChangeParameter = 10,
        /// <summary>Reply to a custom data report feedback from the actual ventilation system</summary>
        DataReport = 11,
        /// <summary>Query the engine for its current model property values</summary>
        QuerySimulationModel = 12,
        /// <summary>Resume simulation after auto-pause for event feedback data from operator</summary>
        SimulationResume = 13
    }
}
