/*
 * Lists the settings an event may change, numbered from 0 in declaration order, so adding or
 * moving a member renumbers those after it.
 */
namespace MELVANIA.Events
{
    /// <summary>
    /// Enumeration of the simulation parameters that a change parameter event can set
    /// </summary>
    public enum SimulationParameter
    {
        /// <summary>
        /// AutoStart has no column in the MFireConfig input tables; every other name here matches a
        /// column spelled the same way there, FanCurveBoundry and AveragePerimiter included.
        /// </summary>
        AutoStart,
        OmitJunctions,
        NetworkOnly,
        ReferenceTemperature,
        MaxTemperatureIterations,
        MaxDynamicIterations,
        TemperatureOnly,
        TimeIncrement,
        TimeSpan,
        OutputDetail,
        TimeIntervalForReport,
        TransientState,
        ReferenceDensity,
        FanCurveBoundry,
        StartJunction,
        StartJunctionTemperature,
        TimeEquillibrium,
        FumeCriteria,
        CH4Criteria,
        TemperatureCriteria,
        PressureDropWarningLimit,
        FumeWarningLimit,
        CH4WarningLimit,
        TemperatureLimit,
        AverageDiffusivity,
        AverageConductivity,
        AverageFrictionFactor,
        AverageLength,
        AverageCrossSection,
        AveragePerimiter
    }
}
