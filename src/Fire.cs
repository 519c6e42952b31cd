using System;
using System.Xml.Serialization;

namespace MELVANIA
{
    /// <summary>
    /// Represents a fire source where flame is present, or a hot spot or a 
    /// place where explosion or belching of noxious gases occur.
    /// </summary>
    public class Fire:IDisposable
    {
        /// <summary>
        /// The parameterless constructor is kept for XmlSerializer; every serialized field defaults
        /// to zero until it is set.
        /// </summary>
        public Fire()
        {

        }

        /// <summary>
        /// Airway number the fire is installed
        /// </summary>
        public int AirwayNo;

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

        /// <summary>
        /// Temperatue behind the fire
        /// </summary>
        [XmlIgnore]
        internal double TemperatureBehindFire;

        /// <summary>
        /// Oxygen trace behind the fire
        /// </summary>
        [XmlIgnore]
        internal double O2BehindFire;

        /// <summary>
        /// Reducted heat input for heat loss through conduction and reradiation
        /// of heat
        /// </summary>
        [XmlIgnore]
        internal double ReducedHeatInput;

        #region Dispose pattern

        /// <summary>
        /// Fire holds no resources, so disposing it releases nothing; it exists to follow the
        /// pattern shared with the other model classes.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
        }

        /// <summary>
        /// Intentionally empty: a fire holds only numeric values.
        /// </summary>
        private void DisposeManagedResources()
        {

        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Harmless to call more than once because nothing is released.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        #endregion
    }
}
