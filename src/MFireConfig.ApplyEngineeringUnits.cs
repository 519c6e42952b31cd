/*
 * Converts every unit-bearing value of the configuration from its current unit system to another
 * one, assigning each converted value back to the property it came from. Two overloads share the
 * same walk: global reference values and averages first, then airways, junctions, fan curve
 * points, fires, and finally the airway, fan and fire-source events. Both overloads use InputUnits
 * as the record of which system the stored values are in. They compare it before doing any work
 * and overwrite it only after every value has been converted, so a repeated call with the same
 * target leaves the values unchanged.
 */
namespace MELVANIA {
    #region Namespace Inclusions
    using System;

    using System.Xml.XPath;
    using System.Xml.Xsl;
    using System.Xml.Serialization;

    using System.Security.Cryptography;
    using System.Reflection.Emit;
    using System.Resources;
    using MELVANIA.Events;
    using MELVANIA.Events.AirwayEvents;

    #endregion


    #region Class MFireConfig

    public partial class MFireConfig : IDisposable {

        /// <summary>
        /// Brings the whole configuration into TargetUnits by passing each stored value through
        /// ConvertUnits with the ConversionType that matches its physical quantity. When InputUnits
        /// already equals TargetUnits the guard is false and the method returns without touching
        /// anything. For example, a metric configuration asked for metric units stays exactly as it
        /// is. That guard matters because every value is overwritten with its converted form, so
        /// converting a second time would scale values that were already converted.
        /// </summary>
        private void ApplyEngineeringUnits(EngineeringUnits TargetUnits){
            if (this.InputUnits != TargetUnits){
                // Global reference values and averages come first. Temperature conversion is used
                // for the reference, start-junction and limit temperatures alike, so any change to
                // how temperatures are converted affects all three.
                this.ReferenceTemperature = ConvertUnits(TargetUnits, ConversionType.Temperature,this.ReferenceTemperature);
                this.ReferenceDensity = ConvertUnits(TargetUnits, ConversionType.Density, this.ReferenceDensity);
                this.StartJunctionTemperature = ConvertUnits(TargetUnits, ConversionType.Temperature, this.StartJunctionTemperature);
                this.PressureDropWarningLimit = ConvertUnits(TargetUnits, ConversionType.Pressure, this.PressureDropWarningLimit);
                this.TemperatureLimit = ConvertUnits(TargetUnits, ConversionType.Temperature, this.TemperatureLimit);
                this.AverageLength = ConvertUnits(TargetUnits, ConversionType.Length, this.AverageLength);
                this.AveragePerimiter = ConvertUnits(TargetUnits, ConversionType.Length, this.AveragePerimiter);
                this.AverageCrossSection = ConvertUnits(TargetUnits, ConversionType.Area, this.AverageCrossSection);
                this.AverageDiffusivity = ConvertUnits(TargetUnits, ConversionType.ThermalDiffusivity, this.AverageDiffusivity);
                this.AverageConductivity = ConvertUnits(TargetUnits, ConversionType.ThermalConductivity, this.AverageConductivity);
                this.AverageFrictionFactor = ConvertUnits(TargetUnits, ConversionType.FrictionFactor, this.AverageFrictionFactor);
                // Each airway's geometry, flow, thermal and methane-emission properties are
                // converted. Both Length and Perimeter use the Length conversion, while
                // CrossSectionalArea uses Area, so the two kinds of geometric value are scaled by
                // different rules.
                for (int i = 0; i < Airways.Count; i++) {
                    Airway a = Airways[i];
                    a.Resistance = ConvertUnits(TargetUnits, ConversionType.Resistance, a.Resistance);
                    a.FlowRate = ConvertUnits(TargetUnits, ConversionType.Airflow, a.FlowRate);
                    a.FrictionFactor = ConvertUnits(TargetUnits, ConversionType.FrictionFactor, a.FrictionFactor);
                    a.Length = ConvertUnits(TargetUnits, ConversionType.Length, a.Length);
                    a.CrossSectionalArea = ConvertUnits(TargetUnits, ConversionType.Area, a.CrossSectionalArea);
                    a.Perimeter = ConvertUnits(TargetUnits, ConversionType.Length, a.Perimeter);
                    a.ThermalDefusivity = ConvertUnits(TargetUnits, ConversionType.ThermalDiffusivity, a.ThermalDefusivity);
                    a.ThermalConductivity = ConvertUnits(TargetUnits, ConversionType.ThermalConductivity, a.ThermalConductivity);
                    a.CH4EmissionRateAirway = ConvertUnits(TargetUnits, ConversionType.CH4Production, a.CH4EmissionRateAirway);
                    a.CH4EmissionRateSurfArea = ConvertUnits(TargetUnits, ConversionType.CH4EmissionRateSurfArea, a.CH4EmissionRateSurfArea);
                    a.RockTemperature = ConvertUnits(TargetUnits, ConversionType.Temperature, a.RockTemperature);
                }

            
                // Junction elevation is a height, so it uses the same Length conversion as airway
                // lengths.
                for (int i = 0; i < this.Junctions.Count; i++) {
                    Junction j = Junctions[i];
                    j.Temperature = ConvertUnits(TargetUnits, ConversionType.Temperature, j.Temperature);
                    j.Elevation = ConvertUnits(TargetUnits, ConversionType.Length, j.Elevation);
                }


                // Every point on every fan curve has its airflow and pressure converted. This
                // keeps each curve in the same system as the airway flows and the pressure warning
                // limit it is compared with.
                for (int i = 0; i < this.Fans.Count; i++) {
                    Fan fan = Fans[i];
                    for (int j = 0; j < fan.Data.Count; j++) {
                        FanDataPoint fdp = fan.Data[j];
                        fdp.AirFlowData = ConvertUnits(TargetUnits, ConversionType.Airflow, fdp.AirFlowData);
                        fdp.PressureData = ConvertUnits(TargetUnits, ConversionType.Pressure, fdp.PressureData);
                    }
                    
                }


                // Fire contaminant flow and standard airflow both use the Airflow conversion. Heat
                // input and the two per-oxygen-volume rates each have a conversion type of their
                // own.
                for (int i = 0; i < this.Fires.Count; i++) {
                    Fire f = Fires[i];
                    f.ContamFlowRate = ConvertUnits(TargetUnits, ConversionType.Airflow, f.ContamFlowRate);
                    f.HeatInput = ConvertUnits(TargetUnits, ConversionType.HeatInput, f.HeatInput);
                    f.ContamPerCuFtO2 = ConvertUnits(TargetUnits, ConversionType.ContamPerCuFtO2, f.ContamPerCuFtO2);
                    f.HeatPerCuFtO2 = ConvertUnits(TargetUnits, ConversionType.HeatPerCuFtO2, f.HeatPerCuFtO2);
                    f.StandardAirFlow = ConvertUnits(TargetUnits, ConversionType.Airflow, f.StandardAirFlow);
                }

                // Normal airway events carry only a standard resistance, converted the same way as
                // the airway Resistance above.
                if (this.AirwayNormalEvents.Count > 0) {
                    for (int i = 0; i < this.AirwayNormalEvents.Count; i++) {
                        MELVANIA.Events.AirwayEvents.AirwayNormalEvent ane = this.AirwayNormalEvents[i];
                        ane.StandardResistance = ConvertUnits(TargetUnits, ConversionType.Resistance, ane.StandardResistance);
                    }
                }
                // Fan events hold curve points of their own, and these are converted the same way
                // as the fan curves above. The inner loop is bounded by the event's Count and
                // reads and writes through its Data list.
                if (this.FanEvents.Count > 0) {
                    for (int s = 0; s < this.FanEvents.Count; s++) {
                        MELVANIA.Events.AirwayEvents.FanEvent e = this.FanEvents[s];
                        for (int j = 0; j < e.Count; j++) {
                            e.Data[j].AirFlowData = ConvertUnits(TargetUnits, ConversionType.Airflow, e.Data[j].AirFlowData);
                            e.Data[j].PressureData = ConvertUnits(TargetUnits, ConversionType.Pressure, e.Data[j].PressureData);
                        }
                    }
                }
                // Fire source events convert the same five quantities as Fire, using the same
                // conversion types, so event values and fire values end up in one unit system.
                if (this.FireSourceEvents.Count > 0) {
                    for (int s = 0; s < this.FireSourceEvents.Count; s++) {
                        MELVANIA.Events.AirwayEvents.FireSourceEvent fse = this.FireSourceEvents[s];
                        fse.ContamFlowRate = ConvertUnits(TargetUnits, ConversionType.Airflow, fse.ContamFlowRate);
                        fse.HeatInput = ConvertUnits(TargetUnits, ConversionType.HeatInput, fse.HeatInput);
                        fse.ContamPerCuFtO2 = ConvertUnits(TargetUnits, ConversionType.ContamPerCuFtO2, fse.ContamPerCuFtO2);
                        fse.HeatPerCuFtO2 = ConvertUnits(TargetUnits, ConversionType.HeatPerCuFtO2, fse.HeatPerCuFtO2);
                        fse.StandardAirFlow = ConvertUnits(TargetUnits, ConversionType.Airflow, fse.StandardAirFlow);
                    }
                }

                // InputUnits is updated only after every conversion has run. From then on it
                // describes the converted values, and a later call with the same target is stopped
                // by the guard at the top.
                this.InputUnits = TargetUnits;
            }
        }

        /// <summary>
        /// If the input is metric, converts it to imperial.
        /// </summary>
        private void ApplyEngineeringUnits() {
            // Any unit system other than Imperial is treated as the source to convert from. An
            // Imperial configuration is left untouched.
            if (this.InputUnits != EngineeringUnits.Imperial) {

                // Records in the log that a conversion is happening before any values change.
                CLogger.LogMsg(LogSeverityLevel.INFO, "Converting metric units to imperial units");

                // Each ConvertInputUnits call receives the current InputUnits as the source
                // system. That is why InputUnits must stay unchanged until the final assignment
                // below. If it were set to Imperial earlier, the remaining calls would be told the
                // values were already Imperial.
                this.ReferenceTemperature = ConvertInputUnits(ConversionType.Temperature, this.ReferenceTemperature, InputUnits);
                this.ReferenceDensity = ConvertInputUnits(ConversionType.Density, this.ReferenceDensity, InputUnits);
                this.StartJunctionTemperature = ConvertInputUnits(ConversionType.Temperature, this.StartJunctionTemperature, InputUnits);
                this.PressureDropWarningLimit = ConvertInputUnits(ConversionType.Pressure, this.PressureDropWarningLimit, InputUnits);
                this.TemperatureLimit = ConvertInputUnits(ConversionType.Temperature, this.TemperatureLimit, InputUnits);
                this.AverageLength = ConvertInputUnits(ConversionType.Length, this.AverageLength, InputUnits);
                this.AveragePerimiter = ConvertInputUnits(ConversionType.Length, this.AveragePerimiter, InputUnits);
                this.AverageCrossSection = ConvertInputUnits(ConversionType.Area, this.AverageCrossSection, InputUnits);
                this.AverageDiffusivity = ConvertInputUnits(ConversionType.ThermalDiffusivity, this.AverageDiffusivity, InputUnits);
                this.AverageConductivity = ConvertInputUnits(ConversionType.ThermalConductivity, this.AverageConductivity, InputUnits);
                this.AverageFrictionFactor = ConvertInputUnits(ConversionType.FrictionFactor, this.AverageFrictionFactor, InputUnits);

                // Airway properties are converted with the same quantity-to-conversion pairing as
                // the targeted overload above, so both paths treat each field as the same physical
                // quantity.
                for (int i = 0; i < this.Airways.Count; i++) {
                    Airway a = Airways[i];
                    a.Resistance = ConvertInputUnits(ConversionType.Resistance, a.Resistance, InputUnits);
                    a.FlowRate = ConvertInputUnits(ConversionType.Airflow, a.FlowRate, InputUnits);
                    a.FrictionFactor = ConvertInputUnits(ConversionType.FrictionFactor, a.FrictionFactor, InputUnits);
                    a.Length = ConvertInputUnits(ConversionType.Length, a.Length, InputUnits);
                    a.CrossSectionalArea = ConvertInputUnits(ConversionType.Area, a.CrossSectionalArea, InputUnits);
                    a.Perimeter = ConvertInputUnits(ConversionType.Length, a.Perimeter, InputUnits);
                    a.ThermalDefusivity = ConvertInputUnits(ConversionType.ThermalDiffusivity, a.ThermalDefusivity, InputUnits);
                    a.ThermalConductivity = ConvertInputUnits(ConversionType.ThermalConductivity, a.ThermalConductivity, InputUnits);
                    a.CH4EmissionRateAirway = ConvertInputUnits(ConversionType.CH4Production, a.CH4EmissionRateAirway, InputUnits);
                    a.CH4EmissionRateSurfArea = ConvertInputUnits(ConversionType.CH4EmissionRateSurfArea, a.CH4EmissionRateSurfArea, InputUnits);
                    a.RockTemperature = ConvertInputUnits(ConversionType.Temperature, a.RockTemperature, InputUnits);
                }

                // Junction temperature and elevation are converted as Temperature and Length.
                for (int i = 0; i < this.Junctions.Count; i++) {
                    Junction j = Junctions[i];
                    j.Temperature = ConvertInputUnits(ConversionType.Temperature, j.Temperature, InputUnits);
                    j.Elevation = ConvertInputUnits(ConversionType.Length, j.Elevation, InputUnits);
                }


                // Fan curve points are converted so that the flow and pressure values on each
                // curve match the converted airway data.
                for (int i = 0; i < this.Fans.Count; i++) {
                    Fan fan = Fans[i];
                    for (int j = 0; j < fan.Data.Count; j++) {
                        FanDataPoint fdp = fan.Data[j];
                        fdp.AirFlowData = ConvertInputUnits(ConversionType.Airflow, fdp.AirFlowData, InputUnits);
                        fdp.PressureData = ConvertInputUnits(ConversionType.Pressure, fdp.PressureData, InputUnits);
                    }
                }


                // Fire values follow the same pairing as in the targeted overload, with
                // contaminant flow converted as Airflow.
                for (int i = 0; i < this.Fires.Count; i++) {
                    Fire f = Fires[i];
                    f.ContamFlowRate = ConvertInputUnits(ConversionType.Airflow, f.ContamFlowRate, InputUnits);
                    f.HeatInput = ConvertInputUnits(ConversionType.HeatInput, f.HeatInput, InputUnits);
                    f.ContamPerCuFtO2 = ConvertInputUnits(ConversionType.ContamPerCuFtO2, f.ContamPerCuFtO2, InputUnits);
                    f.HeatPerCuFtO2 = ConvertInputUnits(ConversionType.HeatPerCuFtO2, f.HeatPerCuFtO2, InputUnits);
                    f.StandardAirFlow = ConvertInputUnits(ConversionType.Airflow, f.StandardAirFlow, InputUnits);
                }

                // Standard resistance on normal airway events is converted like airway resistance.
                if (this.AirwayNormalEvents.Count > 0) {
                    for (int i = 0; i < this.AirwayNormalEvents.Count; i++) {
                        MELVANIA.Events.AirwayEvents.AirwayNormalEvent ane = this.AirwayNormalEvents[i];
                        ane.StandardResistance = ConvertInputUnits(ConversionType.Resistance, ane.StandardResistance, InputUnits);
                    }
                }
                // Fan event curve points are converted point by point, bounded by the event's
                // Count, matching the fan curves.
                if (this.FanEvents.Count > 0) {
                    for (int i = 0; i < this.FanEvents.Count; i++) {
                        MELVANIA.Events.AirwayEvents.FanEvent e = this.FanEvents[i];
                        for (int j = 0; j < e.Count; j++) {
                            e.Data[j].AirFlowData = ConvertInputUnits(ConversionType.Airflow, e.Data[j].AirFlowData, InputUnits);
                            e.Data[j].PressureData = ConvertInputUnits(ConversionType.Pressure, e.Data[j].PressureData, InputUnits);
                        }
                    }
                }
                // Fire source events get the same five conversions as fires.
                if (this.FireSourceEvents.Count > 0) {
                    for (int i = 0; i < this.FireSourceEvents.Count; i++) {
                        MELVANIA.Events.AirwayEvents.FireSourceEvent fse = this.FireSourceEvents[i];
                        fse.ContamFlowRate = ConvertInputUnits(ConversionType.Airflow, fse.ContamFlowRate, InputUnits);
                        fse.HeatInput = ConvertInputUnits(ConversionType.HeatInput, fse.HeatInput, InputUnits);
                        fse.ContamPerCuFtO2 = ConvertInputUnits(ConversionType.ContamPerCuFtO2, fse.ContamPerCuFtO2, InputUnits);
                        fse.HeatPerCuFtO2 = ConvertInputUnits(ConversionType.HeatPerCuFtO2, fse.HeatPerCuFtO2, InputUnits);
                        fse.StandardAirFlow = ConvertInputUnits(ConversionType.Airflow, fse.StandardAirFlow, InputUnits);
                    }
                }
                // Marking the configuration as Imperial last means InputUnits described the source
                // system throughout the conversions above. It also means a second call finds
                // Imperial and does nothing.
                this.InputUnits = EngineeringUnits.Imperial;
            }
        }

    }
    #endregion
}
