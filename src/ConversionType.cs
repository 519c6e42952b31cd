using System;

namespace MELVANIA
{
    /// <summary>
    /// Type of unit for conversion
    /// </summary>
    public enum ConversionType
    {
        /// <summary>
        /// Pressure
        /// </summary>
        Pressure = 0,
        /// <summary>
        /// Length
        /// </summary>
        Length = 1,
        /// <summary>
        /// Area
        /// </summary>
        Area = 2,
        /// <summary>
        /// Volume
        /// </summary>
        Volume = 3,
        /// <summary>
        /// Mass
        /// </summary>
        Mass = 4,
        /// <summary>
        /// Density
        /// </summary>
        Density = 5,
        /// <summary>
        /// Airflow
        /// </summary>
        Airflow = 6,
        /// <summary>
        /// Temperature
        /// </summary>
        Temperature = 7,
        /// <summary>
        /// Resistance
        /// </summary>
        Resistance = 8,
        /// <summary>
        /// Friction Factor
        /// </summary>
        FrictionFactor = 9,
        /// <summary>
        /// ThermalDiffusivity
        /// </summary>
        ThermalDiffusivity = 10,
        /// <summary>
        /// Thermal conductivity
        /// </summary>
        ThermalConductivity = 11,
        /// <summary>
        /// Gas concentration
        /// </summary>
        Concentration = 12,
        /// <summary>
        /// Heat input
        /// </summary>
        HeatInput = 13,
        /// <summary>
        /// Methane Production (rate over time)
        /// </summary>
        CH4Production = 14,
        /// <summary>
        /// Contaminant per cubic ft of O2
        /// </summary>
        ContamPerCuFtO2 = 15,
        /// <summary>
        /// Heat per cubic ft of O2
        /// </summary>
        HeatPerCuFtO2 = 16,
        /// <summary>
        /// Methane emission rate surface area (flow/surface)
        /// </summary>
        CH4EmissionRateSurfArea = 17
    }
}
