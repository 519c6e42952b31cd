namespace MELVANIA
{
    /// <summary>
    /// Airway types the calculations test by name
    /// </summary>
    internal enum AirwayType
    {
        /// <summary>Fan branch</summary>
        Fan = 1,
        /// <summary>Constant-pressure branch: Resistance holds a pressure and is not rescaled</summary>
        FixedResistance = 1
    }
}
