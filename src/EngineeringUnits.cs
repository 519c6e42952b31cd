namespace MELVANIA
{
    /// <summary>
    /// Engineering units to be rendered
    /// </summary>
    public enum EngineeringUnits
    {
        /// <summary>
        /// Imperial units
        /// </summary>
        Imperial = 0,
        /// <summary>
        /// Metric units
        /// </summary>
        Metric = 1
    }
}
