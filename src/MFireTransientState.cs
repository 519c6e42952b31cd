namespace MELVANIA
{
    /// <summary>
    /// Transient state of the simulation
    /// </summary>
    internal enum MFireTransientState
    {
        /// <summary>Airflow, temperatures and concentrations are calculated</summary>
        None = 0,
        /// <summary>Concentrations only</summary>
        Transient = 1
    }
}
