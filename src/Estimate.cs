using System;

namespace MELVANIA
{
    /// <summary>
    /// Represents some estimate of resulting properties air flow airway, which 
    /// can be based on previous time their values from previous simulation.
    /// This is loaded from initial condition files written by MV System 
    /// Analysis and simulation program
    /// </summary>
    public class Estimate
    {
        /// <summary>
        /// Fields start at zero; an estimate with AirwayNo 0 has not been bound to an airway.
        /// </summary>
        public Estimate()
        {

        }

        /// <summary>
        /// Number of the airway to which the estimate applies
        /// </summary>
        public int AirwayNo;

        /// <summary>
        /// The estimated airway recirculation concentration at the start of the 
        /// simulation
        /// </summary>
        public double EstimatedRecircConc;

        /// <summary>
        /// The estimated airway methane concentration
        /// </summary>
        public double EstimatedCH4Conc;

        /// <summary>
        /// The estimated airway starting temperature
        /// </summary>
        public double EstimatedTemperature;
    }

    /// <summary>
    /// Some properties of an airway before a control volume merge has been implemented
    /// </summary>
    public class OmittedAirwayData
    {
        /// <summary>
        /// Kept parameterless so the record can be filled field by field when the initial condition
        /// data is loaded.
        /// </summary>
        public OmittedAirwayData()
        {
        }

        /// <summary>
        /// Airway number omitted
        /// </summary>
        public int AirwayNo; 

        ///<summary>
        /// Loaded air temperature from the previous run (initial conditions file and loaded here because o control volume)
        ///</summary>
        public double Temperature;

        ///<summary>
        /// Loaded fume concentration from the previous run (initial conditions file and loaded here because o control volume)
        /// </summary>
        public double FumeConc;

        ///<summary>
        /// Loaded methane concentration from the previous run (initial conditions file and loaded here because o control volume)
        ///</summary>
        public double CH4Conc;
    }

    #region Doubly segmented airway

    /// <summary>
    /// At every iteration, an omitted doubly segmented airway will take some properties, which will be stored here.
    /// </summary>
    public class ControlVolumeIterationData : IDisposable
    {
        /// <summary>
        /// Every value starts at zero so that an unused iteration slot reads as zero length and
        /// zero mass.
        /// </summary>
        public ControlVolumeIterationData()
        {
            Length = 0F;
            Temperature = 0F;
            FumeConc = 0F;
            CH4Conc = 0F;
            AirMass = 0F;
        }

        /// <summary>
        /// Length for the iteration
        /// </summary>
        public double Length;

        /// <summary>
        /// Air temperature for the iteration
        /// </summary>
        public double Temperature;

        /// <summary>
        /// Fume concentration for the iteration
        /// </summary>
        public double FumeConc;

        /// <summary>
        /// Methane concentration for the iteration
        /// </summary>
        public double CH4Conc;

        /// <summary>
        /// Air mass for the iteration
        /// </summary>
        public double AirMass;

        #region Dispose pattern

        /// <summary>
        /// There is nothing to release; the method keeps the common dispose shape.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
        }

        /// <summary>
        /// Intentionally empty: the class holds only doubles.
        /// </summary>
        private void DisposeManagedResources()
        {
          
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Repeating the call is harmless.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        #endregion
    }

    /// <summary>
    /// Every iteration data are stored, and any iteration results whose air mass is at the top iteration will 
    /// be selected to work on.
    /// </summary>
    public class ControlVolumeData:IDisposable
    {
        /// <summary>
        /// Both iteration arrays hold 10 null slots, not objects; each slot must be created before
        /// its fields are written, or the write throws NullReferenceException.
        /// </summary>
        public ControlVolumeData()
        {
            // Fixed at 10 entries, so valid iteration indexes are 0 to 9 and index 10 throws
            // IndexOutOfRangeException.
            Iteration = new ControlVolumeIterationData[10];
            IterationBkp = new ControlVolumeIterationData[10];
            // The rear-segment temperatures match the 10 iteration slots index for index.
            AirTempRearSegment = new double[10];
            AirTempRearSegmentBkp = new double[10];
            AirTempFirstSegment = 0.0;
            AirTempFirstSegmentBkp = 0.0;
            AirMassFirstSegment = 0.0;
        }

        /// <summary>
        /// Contains the data storage for every iteration                    
        /// </summary>
        public ControlVolumeIterationData[] Iteration;
        /// <summary>
        /// Contains the data storage for every iteration back up
        /// </summary>
        public ControlVolumeIterationData[] IterationBkp;
        /// <summary>
        /// Rear-segment air temperature for each of the 10 iteration slots.
        /// </summary>
        public double[] AirTempRearSegment;
        /// <summary>
        /// Backup copy of the rear-segment temperatures, one per iteration slot.
        /// </summary>
        public double[] AirTempRearSegmentBkp;
        public double AirTempFirstSegment;
        /// <summary>
        /// Backup of the first-segment temperature, kept alongside AirTempFirstSegment.
        /// </summary>
        public double AirTempFirstSegmentBkp;
        public double AirMassFirstSegment;

        #region Dispose pattern

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
        }

        private void DisposeManagedResources()
        {
            // Arrays are dropped rather than cleared; any access after Dispose throws
            // NullReferenceException. The iteration objects in the arrays are not disposed.
            Iteration = null;
            IterationBkp = null;
            AirTempRearSegment = null;
            AirTempRearSegmentBkp = null;
        }

        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        #endregion
    }

    #endregion 
}
