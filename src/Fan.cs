using System;
using System.Collections.Generic;
using System.Xml.Serialization;

namespace MELVANIA
{
    /// <summary>
    /// The fan class represents a fan installed in the airway.  The fan is
    /// represented by a fan curve, which is a list of tables of air flow and
    /// pressure drop.  The corresponding data of the best fit curve for the 
    /// tables are calculated and stored when a curve fitting method is chosen
    /// and processed.
    /// </summary>
    public class Fan:IDisposable
    {
        /// <summary>
        /// Data is created here because XmlSerializer adds deserialized points to the existing
        /// list; without it AddData would throw on a new fan.
        /// </summary>
        public Fan()
        {
            Data = new List<FanDataPoint>();
        }

        /// <summary>
        /// Number of airway the fan is installed
        /// </summary>
        public int AirwayNo;

        /// <summary>
        /// The number (table index) of the curve the fan is curve is using
        /// </summary>
        public int DataCount;

        /// <summary>
        /// Set to True if the fan curve has been adjusted (de-rated).  The initial
        /// fan curve values for the individual data in the fan curve(s) is stored 
        /// in back up property fields.
        /// </summary>
        [XmlIgnore]
        public bool AdjustedFanCurve;

        /// <summary>
        /// Points to the data sets of fan curve pressure drop and air flow
        /// </summary>
        [XmlIgnore]
        public Regression FanRegression;

        /// <summary>
        /// Air flow data for a particular curve (ie. DataCount, which is the
        /// num)
        /// </summary>
        [XmlIgnore]
        internal double[] AirFlowData;

        /// <summary>
        /// Pressure drop for a particular curve (ie. DataCount, which is the num)
        /// </summary>
        [XmlIgnore]
        internal double[] PressureData;

        /// <summary>
        /// Is set to 1 if the fan has a decreasing slope, 2 if it is increasing
        /// </summary>
        [XmlIgnore]
        internal int FanCharacteristic;
        /// <summary>
        /// Fan curve slope
        /// </summary>
        [XmlIgnore]
        internal double Slope;
        /// <summary>
        /// Set to 0 if the amount of data points are within to curves on the 
        /// list of points given; set to 1 if not
        /// </summary>
        [XmlIgnore]
        internal int CharacteristicsExceeded;

        /// <summary>
        /// Each curve can have curve fitting method applied
        /// Set to 0 if curve fitting has not been done
        /// </summary>
        [XmlIgnore]
        internal int CurveFittingDone;

        /// <summary>
        /// Is set to 0 if flow being in has a positive value through the fan,
        /// and 1 otherwise
        /// </summary>
        [XmlIgnore]
        internal int FlowReversal;    
  
        /// <summary>
        /// Least square coefficients of all polynomial degrees, starting from 1
        /// to 9 if degree 9 was selected to be the best fit algorithm.  This
        /// allows the program to test for best curve fit, using the method
        /// that gives the lowest error.
        /// </summary>
        [XmlIgnore]
        internal double[] LeastSquareCoeff;

        /// <summary>
        /// This is the count of coefficients generated
        /// </summary>
        [XmlIgnore]
        internal int CoeffCount;     

        /// <summary>
        /// This is the selected polynomial degree between 1 and 9
        /// </summary>
        [XmlIgnore]
        internal int LeastSquareDegree;

        /// <summary>
        /// This is the a parameter to a segment of the first spline among the several 
        /// segments you can have for a spline if the curve fitting was done using 
        /// this method
        /// </summary>
        [XmlIgnore]
        internal double[] SplineParm1;

        /// <summary>
        /// This is the b parameter to a segment of the first spline among the 
        /// several segments you can have for a spline if the curve fitting was done 
        /// using this method
        /// </summary>
        [XmlIgnore]
        internal double[] SplineParm2;

        /// <summary>
        /// This is the c parameter to a segment of the first spline among the 
        /// several segments you can have for a spline if the curve fitting was done 
        /// using this method
        /// </summary>
        [XmlIgnore]
        internal double[] SplineParm3;

        /// <summary>
        /// The curve fittings all produces a new array of fan data, that may not
        /// fit exactly what is in the fan curve.  This is so that any searches are
        /// made on the fan curve data to gather pressures based on flow, or the 
        /// search is made in the fan flow data to gather pressure.
        /// </summary>
        [XmlIgnore]
        internal double[] InterpolatedAirFlow;

        /// <summary>
        /// This will point to a cubic equation of the fan constant that would give minimum
        /// energy justifying the fan consumption.  The user can have the program conveniently
        /// calculates the coefficients of a cubic equation.
        /// </summary>
        [XmlIgnore]
        internal double[] FanCoefficient;

        /// <summary>
        /// This is used for polynomial regression ( up to 9 degrees) and 
        /// exponential fitting.  Up to 9 sets of coefficients of each 
        /// polynomial degree can be stored in each element of the array.  Thus,
        /// for a curve, there can be 9 set of outputs for the polynomial
        /// approximation fitting.
        /// </summary>
        [XmlIgnore]
        internal double[][] PolynomialCoeff;

        /// <summary>
        /// List of all the fan curves defined for the fan
        /// </summary>
        public List<FanDataPoint> Data;

        /// <summary>
        /// Method of curve fitting
        /// </summary>
        public int CurveFittingMethod;

        #region Dispose pattern

        /// <summary>
        /// Only the managed Data list is released; with disposing false nothing happens.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                DisposeManagedResources();
            }
        }

        /// <summary>
        /// Data is public and can be replaced with null, so it is checked before clearing.
        /// </summary>
        private void DisposeManagedResources()
        {
            if (null != Data)
            {
                // Clearing empties the list in place, so any event or caller sharing this list
                // loses its points as well.
                Data.Clear();
                // List<FanDataPoint> is not IDisposable, so only the Clear has any effect.
                if (null != (Data as IDisposable))
                    ((IDisposable)Data).Dispose();
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Safe to repeat, since clearing an empty list is a no-op.
        /// </summary>
        public void Dispose()
        {
            // Only the serialized curve points are cleared; the fitted arrays such as
            // PolynomialCoeff stay referenced until the fan is collected.
            Dispose(true);
            GC.SuppressFinalize(this);

        }

        #endregion

        #region Member Functions

        /// <summary>
        /// Add a fan data point, which is consisted of a point of air flow and
        /// pressure drop
        /// </summary>
        /// <param name="airFlowData">Air flow</param>
        /// <param name="pressureData">Pressure drop</param>
        public void AddData(double airFlowData, double pressureData)
        {
            // Each call appends one point, so points stay in call order, and a duplicate flow
            // value is stored again rather than merged.
            FanDataPoint fanData = new FanDataPoint();
            fanData.AirFlowData = airFlowData;
            fanData.PressureData = pressureData;
            Data.Add(fanData);
        }
        #endregion
    }
}
