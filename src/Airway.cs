/*
 * Holds the data for one airway that links a start junction to an end junction. Public fields are
 * the inputs that XML serialization reads and writes. The [XmlIgnore] fields are working values
 * the model sets and reads while it runs. No method here computes any field: other code reads and
 * writes them directly. The Dispose pair follows the standard pattern, and because _Dispose has no
 * body, disposing releases nothing.
 */
using System;
using System.Xml.Serialization;

namespace MELVANIA
{
	public class Airway : IDisposable
	{
		public Airway()
		{
		}

		/// <summary>
		/// disposing is true only on the explicit Dispose call, so the cleanup branch never runs
		/// from a finalizer.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (disposing)
			{
				this._Dispose();
			}
		}

		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
		}

		private void _Dispose()
		{
		}

		/// <summary>
		/// XmlSerializer writes each public field as an element named after the field, so renaming
		/// one breaks existing files.
		/// </summary>
		public int Number;

		public int StartJunction;

		public int EndJunction;

		public int Type;

		public double Resistance;

		public double FlowRate;

		public double FrictionFactor;

		public double Length;

		public double CrossSectionalArea;

		public double Perimeter;

		public double ThermalDefusivity;

		public double ThermalConductivity;

		public double CH4EmissionRateAirway;

		public double CH4EmissionRateSurfArea;

		public double RockTemperature;

		/// <summary>
		/// From here on, fields are left out of the XML, so after deserialization they hold type
		/// defaults until the running model sets them. PressureLoss starts at zero.
		/// </summary>
		[XmlIgnore]
		internal double PressureLoss = 0.0;

		[XmlIgnore]
		internal double StandardResistance;

		[XmlIgnore]
		internal double ElevationDifference;

		[XmlIgnore]
		internal double TemperatureByElevation;

		[XmlIgnore]
		internal double ElevationPerTemperature;

		[XmlIgnore]
		internal int IntervalReversals;

		[XmlIgnore]
		internal int SimulationReversals;

		[XmlIgnore]
		internal double RoadEndCH4Conc;

		[XmlIgnore]
		internal double RoadEndCH4ConcBkp;

		[XmlIgnore]
		internal double RoadEndContamConc;

		[XmlIgnore]
		internal double RoadEndContamConcBkp;

		[XmlIgnore]
		internal double RoadBegTemperature;

		[XmlIgnore]
		internal double RoadBegTemperatureInter;

		[XmlIgnore]
		internal double RoadBegTemperatureBkp;

		[XmlIgnore]
		internal double RoadEndTemperature;

		[XmlIgnore]
		internal double RoadEndTemperatureInter;

		[XmlIgnore]
		internal double RoadEndTemperatureBkp;

		[XmlIgnore]
		internal double FlowRateInter;

		[XmlIgnore]
		internal double AverageTemperature;

		[XmlIgnore]
		internal double AverageTemperatureBkp;

		[XmlIgnore]
		internal double ResistanceBkp;

		[XmlIgnore]
		internal double TemperatureExponent;

		[XmlIgnore]
		internal double CoeffOfAge;

		[XmlIgnore]
		internal double FlowRateDamped;

		[XmlIgnore]
		internal double AvgFlowRateAtReversal;

		[XmlIgnore]
		internal double FlowRateDelta;

		[XmlIgnore]
		internal double FlowRateBkp;

		/// <summary>
		/// Unlike the other backup fields, this one is an int because it copies a junction number.
		/// </summary>
		[XmlIgnore]
		internal int StartJunctionBkp;

		[XmlIgnore]
		internal double Biot;

		[XmlIgnore]
		internal double ResistanceXFlowRate;

		[XmlIgnore]
		internal int ControlVolumeDataIndex;

		[XmlIgnore]
		internal int ControlVolumeDataFlag;

		[XmlIgnore]
		internal int ControlVolumeDataCount;

		[XmlIgnore]
		internal int ControlVolumeDataFlagBkp;

		[XmlIgnore]
		internal int ControlVolumeDataCountBkp;

		[XmlIgnore]
		internal bool CollectDetailedData;

		/// <summary>
		/// Both arrays start null, so code that records per-iteration values must allocate them
		/// before writing.
		/// </summary>
		[XmlIgnore]
		internal double[] IterAvgTemp;

		[XmlIgnore]
		internal double[] IterAvgFlowRate;
	}
}
