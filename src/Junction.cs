using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MELVANIA
{
    /// <summary>
    /// The junction class represents a junction (node) in the mine network
    /// </summary>
    public class Junction:IDisposable
    {
        /// <summary>
        /// The parameterless constructor lets XmlSerializer create junctions; fields marked
        /// XmlIgnore are not read back and keep their defaults until the solver fills them.
        /// </summary>
        public Junction()
        {

        }

        /// <summary>
        /// Number of junction
        /// </summary>
        public int Number;      

        /// <summary>
        /// Temperature of junction (in Kelvin)
        /// </summary>
        public double Temperature;
        /// <summary>
        /// Temperature of junction (in Kelvin) stored as a back up
        /// </summary>
        [XmlIgnore]
        internal double TemperatureBkp;
        /// <summary>
        /// Intermediate Temperature of junction (in Kelvin)
        /// This is used to calculate resulting temperature considering
        /// external heat sources
        /// </summary>
        [XmlIgnore]
        internal double TemperatureInter;
        /// <summary>
        /// Elevation of junction (in feet)
        /// </summary>
        public double Elevation;      

        /// <summary>
        /// Initial contaminant concentration of junction
        /// </summary>        
        public double CH4InitialConc;

        /// <summary>
        /// Contaminant concentration of junction
        /// </summary>        
        [XmlIgnore]
        internal double ContamConcentration;

        /// <summary>
        /// Contaminant concentration of junction store as a back up
        /// </summary>
        [XmlIgnore]
        internal double ContamConcentrationBkp;
     
        /// <summary>
        /// Methane concentration of junction 
        /// </summary>
        [XmlIgnore]
        internal double CH4Concentration;

        /// <summary>
        /// Methane concentration of junction store as a back up
        /// </summary>
        [XmlIgnore]
        internal double CH4ConcentrationBkp;

        /// <summary>
        /// Is True if the junction is in atmosphere
        /// </summary>
        public bool IsInAtmosphere;     
        
        /// <summary>
        /// Type of the junction with respect to the atmosphere
        /// </summary>
        public int AtmosphereJuncType;     

        /// <summary>
        /// Total volume of air flow from airway connected to this junction
        /// </summary>
        [XmlIgnore]
        internal double TotalAirFlow;

        /// <summary>
        /// Total volume of contaminant from airway connected to this junction
        /// </summary>
        [XmlIgnore]
        internal double TotalContaminant;

        /// <summary>
        /// Total volume of methane from airway connected to this junction
        /// </summary>
        [XmlIgnore]
        internal double TotalCH4;

        /// <summary>
        /// Total heat of air from airway connected to this junction
        /// </summary>
        [XmlIgnore]
        internal double TotalHeat;

        /// <summary>
        /// The number of the last airway connected to this junction
        /// </summary>
        [XmlIgnore]
        internal int ConnectedAirway;

        /// <summary>
        /// Junction NVP adjustment
        /// </summary>
        [XmlIgnore]
        public double NVPAdjustment;

        /// <summary>
        /// Ambient temperature of atmosphere when the junction
        /// is connected to an airway to outside
        /// </summary>
        [XmlIgnore]
        internal double AtmosphereTemperature;

        /// <summary>
        /// Time interval increment for export which was sent here if this junction
        /// is the only one that was spotlighted for interval export overriding the 
        /// general time intreval for export
        /// </summary>
        [XmlIgnore]
        internal double TimeIntervalIncrement;

        /// <summary>
        /// Not serialized, so a junction loaded from XML always starts with this flag false.
        /// </summary>
        [XmlIgnore]
        internal bool ConditionChanged;

        /// <summary>
        /// List of airways that enters this junction
        /// </summary>
        [XmlIgnore]
        internal List<int> EnteringAirways;

        /// <summary>
        /// Number of airways that enters this junction
        /// </summary>
        [XmlIgnore]
        internal int EnteringAirwayCount;

        /// <summary>
        /// List of airways that exits this junction
        /// </summary>
        [XmlIgnore]
        internal List<int> ExitingAirways;

        /// <summary>
        /// Number of airways that exits this junction
        /// </summary>
        [XmlIgnore]
        internal int ExitingAirwayCount;

        #region Dispose pattern

        /// <summary>
        /// Only managed lists are released, so there is no finalizer and the disposing flag false
        /// does nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
        }

        /// <summary>
        /// Either list may still be null if the junction was never connected, hence the null checks
        /// before clearing.
        /// </summary>
        private void DisposeManagedResources()
        {
            if (null != EnteringAirways)
            {
                // Clearing empties the shared list instance, so any other holder of the same list
                // sees it empty too.
                EnteringAirways.Clear();
                // List<int> does not implement IDisposable, so this cast yields null and only the
                // Clear takes effect.
                if (null != (EnteringAirways as IDisposable))
                    ((IDisposable)EnteringAirways).Dispose();
            }

            // Handled the same way as the entering list; a null list is skipped.
            if (null != ExitingAirways)
            {
                ExitingAirways.Clear();
                if (null != (ExitingAirways as IDisposable))
                    ((IDisposable)ExitingAirways).Dispose();
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Calling Dispose twice is harmless because clearing an empty list does nothing.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            // There is no finalizer to suppress; the call keeps the standard pattern for
            // subclasses that might add one.
            GC.SuppressFinalize(this);

        }

        #endregion
    }
}
