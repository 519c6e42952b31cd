namespace MELVANIA.Events.AirwayEvents
{
    /// <summary>
    /// This is used as an airway event to activate the presence of a fire.
    /// The fire has specific input rates of contaminant concentration, 
    /// heat input, oxygen concentration, oxygen diluition rate for contaminant,
    /// oxygen diluition rate for heat and standard air flow.
    /// </summary>
    public class FireSourceEvent : SimulationAirwayEvent
    {
        /// <summary>
        /// Rate of flow of the contaminant
        /// </summary>
        public double ContamFlowRate;

        /// <summary>
        /// The contaminant concentration above normal coming from a fire
        /// </summary>
        public double ContamConcentration;

        /// <summary>
        /// Heat coming from a fire measured in BTU/min
        /// </summary>
        public double HeatInput;

        /// <summary>
        /// Oxygen concentration couming from a fire if a flame is involved
        /// </summary>
        public double O2ConcLeavingFire;

        /// <summary>
        /// Amount of contaminant is burned for every cubic foot of oxygen consumed
        /// </summary>
        public double ContamPerCuFtO2;

        /// <summary>
        /// Amount of heat is burned for every cubic foot of oxygen consumed
        /// </summary>
        public double HeatPerCuFtO2;

        /// <summary>
        /// This is the standard air flow that goes into a fire transitioning from ambient
        /// temperature at the return side of the fire to the higher temperature.  Because
        /// any runs with output in standard air flow, it is save to assume that the air 
        /// flow conditions is at the return side of the fire.
        /// </summary>
        public double StandardAirFlow;

        /// <summary>
        /// This is the time it takes from ambient temperature at the fire return side of 
        /// fire to upgrade to a temparature at the output return leave of the fire
        /// </summary>
        public double TransitionTime;
    }
}
