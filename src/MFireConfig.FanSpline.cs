/*
 * Fits a natural cubic spline through one fan's table of airflow and pressure points, then
 * evaluates it to get the fan pressure at a requested airflow. When the iteration count is zero,
 * the coefficients are rebuilt and stored on the fan entry, so later iterations reuse them and
 * depend on that first call having run. Evaluation applies the boundary mode in FanCurveBoundry to
 * flows outside the table and can scale the pressure by a ratio of absolute temperatures. It also
 * stores the curve slope on the fan and writes one comma-separated row through
 * CppSQL.WriteFANCALCS. Any exception is logged and rethrown.
 */
using System;
using System.Xml.Serialization;

namespace MELVANIA
{
    public partial class MFireConfig
    {
        /// <summary>
        /// fanIndex selects the entry in Fans, and the result is written through the pressure
        /// pointer, which must point at writable memory. airflow may be signed: the lookup uses the
        /// value returned by Module1.abs, while the logged row carries the signed value. When
        /// skipTemperatureCorrection is true, the pressure is the raw curve value and the logged
        /// flag is 1.
        /// </summary>
        unsafe void MF_SPLINE(int fanIndex, double airflow, double* pressure, double temperature, int iteration, bool skipTemperatureCorrection)
        {
            // Index of the cubic segment used for the result; it stays zero unless a branch
            // assigns it.
            int segment = default;
            try
            {
                // The segment arithmetic assumes at least two data points with airflows in
                // ascending order. Two equal neighbouring airflows give a zero interval width, and
                // double division by zero then yields infinities or NaN rather than an exception.
                int pointCount = Fans[fanIndex].DataCount;
                // Only the iteration-zero call refits the curve. Later calls read the coefficients
                // stored by that call, so changes to the data points have no effect until the next
                // zero iteration.
                if (iteration == 0)
                {
                    // Interval widths h[i] = x[i+1] - x[i]; for example, airflows 0, 10, 30 give
                    // widths 10 and 20.
                    for (int i = 0; i < pointCount - 1; i++)
                    {
                        Fans[fanIndex].InterpolatedAirFlow[i] = Fans[fanIndex].AirFlowData[i + 1] - Fans[fanIndex].AirFlowData[i];
                    }
                    // Right-hand side for each interior point, algebraically 3(y[i+1]-y[i])/h[i] -
                    // 3(y[i]-y[i-1])/h[i-1], written over a common denominator. With x 0, 10, 30
                    // and y 5, 4, 1 this is 3(-3)/20 - 3(-1)/10 = -0.45 + 0.3 = -0.15.
                    for (int i = 1; i < pointCount - 1; i++)
                    {
                        double weighted = Fans[fanIndex].InterpolatedAirFlow[i - 1] * Fans[fanIndex].PressureData[i + 1];
                        double span = Fans[fanIndex].AirFlowData[i + 1] - Fans[fanIndex].AirFlowData[i - 1];
                        double difference = weighted - Fans[fanIndex].PressureData[i] * span;
                        double numerator = (Fans[fanIndex].InterpolatedAirFlow[i] * Fans[fanIndex].PressureData[i - 1] + difference) * 3;
                        Fans[fanIndex].SplineParm3[i] = numerator / (Fans[fanIndex].InterpolatedAirFlow[i] * Fans[fanIndex].InterpolatedAirFlow[i - 1]);
                    }
                    // Starts the forward sweep of the tridiagonal system for the quadratic terms;
                    // these first-row values force the curvature at the first point to zero, the
                    // natural end condition.
                    Fans[fanIndex].FanCoefficient[0] = 1.0;
                    Fans[fanIndex].SplineParm1[0] = 0.0E+0;
                    Fans[fanIndex].SplineParm2[0] = 0.0E+0;
                    // Each interior row computes the pivot l[i] = 2(x[i+1]-x[i-1]) -
                    // h[i-1]·mu[i-1], then mu[i] = h[i]/l[i] and z[i] = (rhs[i] -
                    // h[i-1]·z[i-1])/l[i]. In the example, l[1] = 2·30 - 10·0 = 60, mu[1] = 20/60
                    // and z[1] = -0.15/60 = -0.0025.
                    for (int i = 1; i < pointCount - 1; i++)
                    {
                        double diagonal = (Fans[fanIndex].AirFlowData[i + 1] - Fans[fanIndex].AirFlowData[i - 1]) * 2;
                        Fans[fanIndex].FanCoefficient[i] = diagonal - Fans[fanIndex].InterpolatedAirFlow[i - 1] * Fans[fanIndex].SplineParm1[i - 1];
                        Fans[fanIndex].SplineParm1[i] = Fans[fanIndex].InterpolatedAirFlow[i] / Fans[fanIndex].FanCoefficient[i];
                        double reduced = Fans[fanIndex].SplineParm3[i] - Fans[fanIndex].InterpolatedAirFlow[i - 1] * Fans[fanIndex].SplineParm2[i - 1];
                        Fans[fanIndex].SplineParm2[i] = reduced / Fans[fanIndex].FanCoefficient[i];
                    }
                    // The quadratic coefficient at the last point is set to zero, which is the
                    // natural condition at the far end and seeds the back substitution.
                    int lastPoint = pointCount - 1;
                    Fans[fanIndex].FanCoefficient[lastPoint] = 1.0;
                    Fans[fanIndex].SplineParm3[lastPoint] = 0.0E+0;
                    Fans[fanIndex].PolynomialCoeff[lastPoint][2] = 0.0E+0;
                    // Back substitution runs from the end: c[i] = z[i] - mu[i]·c[i+1], slope b[i]
                    // is the chord gradient minus h[i](2c[i]+c[i+1])/3, and cubic term d[i] =
                    // (c[i+1]-c[i])/(3h[i]). In the example c[1] = -0.0025, c[0] = 0 and b[0] =
                    // -0.1 - 10(-0.0025)/3 ≈ -0.0917. With only two points there are no interior
                    // rows, so c and d are zero and the curve is the straight chord.
                    for (int i = pointCount - 2; i >= 0; i--)
                    {
                        Fans[fanIndex].PolynomialCoeff[i][2] = Fans[fanIndex].SplineParm2[i] - Fans[fanIndex].SplineParm1[i] * Fans[fanIndex].PolynomialCoeff[i + 1][2];
                        double gradient = (Fans[fanIndex].PressureData[i + 1] - Fans[fanIndex].PressureData[i]) / Fans[fanIndex].InterpolatedAirFlow[i];
                        double curvature = Fans[fanIndex].PolynomialCoeff[i][2] * 2 + Fans[fanIndex].PolynomialCoeff[i + 1][2];
                        Fans[fanIndex].PolynomialCoeff[i][1] = gradient - Fans[fanIndex].InterpolatedAirFlow[i] * curvature / 3;
                        double change = Fans[fanIndex].PolynomialCoeff[i + 1][2] - Fans[fanIndex].PolynomialCoeff[i][2];
                        Fans[fanIndex].PolynomialCoeff[i][3] = change / (Fans[fanIndex].InterpolatedAirFlow[i] * 3);
                    }
                    // Each segment's constant term is the pressure at its left point, so every
                    // cubic is expressed in powers of (flow - x[i]).
                    for (int i = 0; i < pointCount - 1; i++)
                    {
                        Fans[fanIndex].PolynomialCoeff[i][0] = Fans[fanIndex].PressureData[i];
                    }
                    // Marks the fan as fitted; this method does not read the flag back.
                    Fans[fanIndex].CurveFittingDone = 1;
                }

                // All lookups below use this value, the result of Module1.abs applied to the
                // airflow.
                double flowMagnitude = Module1.abs(airflow);
                bool handled = false;
                // Mode 1 extends both ends linearly, mode 2 holds the last pressure above the
                // table and extends linearly below it, and mode 3 holds the end pressures at both
                // ends. Any other value leaves handled false, so the end cubics themselves are
                // extended outside the table.
                switch (FanCurveBoundry)
                {
                    // In mode 1, in-range flows fall through to the spline, and a flow at or past
                    // the last point follows the last segment's end tangent.
                    case 1:
                        // The else branch takes flows at or below the first point, and also every
                        // flow when FlowReversal is 1 or more, even a flow inside the table.
                        if (flowMagnitude > Fans[fanIndex].AirFlowData[0] && Fans[fanIndex].FlowReversal < 1)
                        {
                            int last = pointCount - 1;
                            if (flowMagnitude >= Fans[fanIndex].AirFlowData[last])
                            {
                                double segmentLength = Fans[fanIndex].AirFlowData[last] - Fans[fanIndex].AirFlowData[pointCount - 2];
                                double offset = flowMagnitude - Fans[fanIndex].AirFlowData[last];
                                segment = pointCount - 2;
                                // This is the derivative b + 2c·h + 3d·h² of the last cubic at its
                                // right end, where h is that segment's width. For example, a slope
                                // of -0.2 and a flow 5 beyond the last point at pressure 1.0 give
                                // 1.0 - 1.0 = 0.0.
                                double endSlope = Fans[fanIndex].PolynomialCoeff[segment][3] * 3 * (segmentLength * segmentLength) + (Fans[fanIndex].PolynomialCoeff[segment][1] + Fans[fanIndex].PolynomialCoeff[segment][2] * 2 * segmentLength);
                                Fans[fanIndex].Slope = endSlope;
                                double extrapolated = Fans[fanIndex].Slope * offset + Fans[fanIndex].PressureData[last];
                                *pressure = extrapolated;
                                // Scales by the ratio of absolute temperatures, using the
                                // Fahrenheit-to-Rankine offset of 460. With ReferenceTemperature
                                // 60 and temperature 100 the factor is 520/560 ≈ 0.929, so a
                                // pressure of 2.0 becomes about 1.857.
                                if (skipTemperatureCorrection == false)
                                    *pressure = (ReferenceTemperature + 460) * extrapolated / (temperature + 460.0);
                                Fans[fanIndex].CharacteristicsExceeded = 1;

                                int correctionFlag = 0;
                                if (skipTemperatureCorrection)
                                    correctionFlag = 1;
                                // The row fields are TimeAfterEvent, the airway number, the signed
                                // airflow, the final pressure and the temperature (each converted
                                // with VDSOutputUnits), then the iteration, a literal 0 and the
                                // skip flag.
                                CppSQL.WriteFANCALCS(TimeAfterEvent.ToString() + "," + Fans[fanIndex].AirwayNo.ToString() + "," + ConvertOutputUnits(ConversionType.Airflow, airflow, VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Pressure, (*pressure), VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Temperature, temperature, VDSOutputUnits) + "," + iteration.ToString() + "," + "0," + correctionFlag.ToString());
                                handled = true;
                            }
                        }
                        else
                        {
                            // The offset is zero or negative for flows at or below the first
                            // point, but positive under flow reversal with a flow above it, so the
                            // start tangent is followed in either direction.
                            double offset = flowMagnitude - Fans[fanIndex].AirFlowData[0];
                            segment = 0;
                            // The zero-distance terms vanish, leaving the first segment's
                            // coefficient b[0] as the tangent at the first point.
                            double startSlope = Fans[fanIndex].PolynomialCoeff[0][3] * 3 * (0.0E0 * 0.0E0) + (Fans[fanIndex].PolynomialCoeff[0][1] + Fans[fanIndex].PolynomialCoeff[0][2] * 2 * 0.0E0);
                            Fans[fanIndex].Slope = startSlope;
                            double extrapolated = Fans[fanIndex].Slope * offset + Fans[fanIndex].PressureData[0];
                            *pressure = extrapolated;
                            if (skipTemperatureCorrection == false)
                                *pressure = (ReferenceTemperature + 460) * extrapolated / (temperature + 460.0);
                            Fans[fanIndex].CharacteristicsExceeded = 1;

                            int correctionFlag = 0;
                            if (skipTemperatureCorrection)
                                correctionFlag = 1;
                            CppSQL.WriteFANCALCS(TimeAfterEvent.ToString() + "," + Fans[fanIndex].AirwayNo.ToString() + "," + ConvertOutputUnits(ConversionType.Airflow, airflow, VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Pressure, (*pressure), VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Temperature, temperature, VDSOutputUnits) + "," + iteration.ToString() + "," + "0," + correctionFlag.ToString());
                            handled = true;
                        }
                        break;

                    // In mode 2, in-range flows fall through to the spline. Above the table the
                    // last pressure is held flat with a slope of zero; below it, or under flow
                    // reversal, the start tangent is extended as in mode 1.
                    case 2:
                        if (flowMagnitude > Fans[fanIndex].AirFlowData[0] && Fans[fanIndex].FlowReversal < 1)
                        {
                            int last = pointCount - 1;
                            if (flowMagnitude >= Fans[fanIndex].AirFlowData[last])
                            {
                                // The held end pressure gets the same absolute-temperature scaling
                                // as the spline value.
                                if (skipTemperatureCorrection == false)
                                    *pressure = Fans[fanIndex].PressureData[last] * (ReferenceTemperature + 460) / (temperature + 460);
                                else
                                    *pressure = Fans[fanIndex].PressureData[last];
                                Fans[fanIndex].Slope = 0.0E+0;
                                Fans[fanIndex].CharacteristicsExceeded = 1;

                                int correctionFlag = 0;
                                if (skipTemperatureCorrection)
                                    correctionFlag = 1;
                                CppSQL.WriteFANCALCS(TimeAfterEvent.ToString() + "," + Fans[fanIndex].AirwayNo.ToString() + "," + ConvertOutputUnits(ConversionType.Airflow, airflow, VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Pressure, (*pressure), VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Temperature, temperature, VDSOutputUnits) + "," + iteration.ToString() + "," + "0," + correctionFlag.ToString());
                                handled = true;
                            }
                        }
                        else
                        {
                            double offset = flowMagnitude - Fans[fanIndex].AirFlowData[0];
                            segment = 0;
                            double startSlope = Fans[fanIndex].PolynomialCoeff[0][3] * 3 * (0.0E0 * 0.0E0) + (Fans[fanIndex].PolynomialCoeff[0][1] + Fans[fanIndex].PolynomialCoeff[0][2] * 2 * 0.0E0);
                            Fans[fanIndex].Slope = startSlope;
                            double extrapolated = Fans[fanIndex].Slope * offset + Fans[fanIndex].PressureData[0];
                            *pressure = extrapolated;
                            if (skipTemperatureCorrection == false)
                                *pressure = (ReferenceTemperature + 460) * extrapolated / (temperature + 460.0);
                            Fans[fanIndex].CharacteristicsExceeded = 1;

                            int correctionFlag = 0;
                            if (skipTemperatureCorrection)
                                correctionFlag = 1;
                            CppSQL.WriteFANCALCS(TimeAfterEvent.ToString() + "," + Fans[fanIndex].AirwayNo.ToString() + "," + ConvertOutputUnits(ConversionType.Airflow, airflow, VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Pressure, (*pressure), VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Temperature, temperature, VDSOutputUnits) + "," + iteration.ToString() + "," + "0," + correctionFlag.ToString());
                            handled = true;
                        }
                        break;

                    // In mode 3, in-range flows fall through to the spline. Outside the table, or
                    // under flow reversal, the nearest end pressure is held and Slope is zero.
                    case 3:
                        if (flowMagnitude > Fans[fanIndex].AirFlowData[0] && Fans[fanIndex].FlowReversal < 1)
                        {
                            int last = pointCount - 1;
                            if (flowMagnitude >= Fans[fanIndex].AirFlowData[last])
                            {
                                if (skipTemperatureCorrection == false)
                                    *pressure = Fans[fanIndex].PressureData[last] * (ReferenceTemperature + 460) / (temperature + 460);
                                else
                                    *pressure = Fans[fanIndex].PressureData[last];
                                Fans[fanIndex].Slope = 0.0E+0;
                                Fans[fanIndex].CharacteristicsExceeded = 1;

                                int correctionFlag = 0;
                                if (skipTemperatureCorrection)
                                    correctionFlag = 1;
                                CppSQL.WriteFANCALCS(TimeAfterEvent.ToString() + "," + Fans[fanIndex].AirwayNo.ToString() + "," + ConvertOutputUnits(ConversionType.Airflow, airflow, VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Pressure, (*pressure), VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Temperature, temperature, VDSOutputUnits) + "," + iteration.ToString() + "," + "0," + correctionFlag.ToString());
                                handled = true;
                            }
                        }
                        else
                        {
                            // Under flow reversal this branch holds the first point's pressure
                            // whatever the flow.
                            if (skipTemperatureCorrection == false)
                                *pressure = Fans[fanIndex].PressureData[0] * (ReferenceTemperature + 460) / (temperature + 460);
                            else
                                *pressure = Fans[fanIndex].PressureData[0];
                            Fans[fanIndex].Slope = 0.0E+0;
                            Fans[fanIndex].CharacteristicsExceeded = 1;

                            int correctionFlag = 0;
                            if (skipTemperatureCorrection)
                                correctionFlag = 1;
                            CppSQL.WriteFANCALCS(TimeAfterEvent.ToString() + "," + Fans[fanIndex].AirwayNo.ToString() + "," + ConvertOutputUnits(ConversionType.Airflow, airflow, VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Pressure, (*pressure), VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Temperature, temperature, VDSOutputUnits) + "," + iteration.ToString() + "," + "0," + correctionFlag.ToString());
                            handled = true;
                        }
                        break;
                }

                // The interpolation path also serves in-range flows in modes 1 to 3 and every flow
                // in any other mode.
                if (!handled)
                {
                    // Flows at or below the first point use segment 0 with a negative distance,
                    // which extends the first cubic backwards.
                    if (Fans[fanIndex].AirFlowData[0] >= flowMagnitude)
                    {
                        segment = 0;
                    }
                    else
                    {
                        bool found = false;
                        // The search takes the first point at or above the flow, so the segment is
                        // the interval ending at that point. With airflows 0, 10, 20, 30 and a
                        // flow of 15, i is 2, the segment is 1 and the distance is 5.
                        for (int i = 1; i < pointCount; i++)
                        {
                            if (Fans[fanIndex].AirFlowData[i] >= flowMagnitude)
                            {
                                segment = i - 1;
                                found = true;
                                break;
                            }
                        }
                        if (found == false)
                        {
                            // Reached only when the flow exceeds every data point and no boundary
                            // mode handled it: the last segment's cubic is extended.
                            segment = pointCount - 2;
                        }
                    }
                    // Evaluates a + b·t + c·t² + d·t³, where t is the distance from the segment's
                    // left point.
                    double distance = flowMagnitude - Fans[fanIndex].AirFlowData[segment];
                    double linearPart = Fans[fanIndex].PolynomialCoeff[segment][0] + Fans[fanIndex].PolynomialCoeff[segment][1] * distance;
                    double distanceSquared = distance * distance;
                    double quadraticPart = Fans[fanIndex].PolynomialCoeff[segment][2] * distanceSquared + linearPart;
                    double splineValue = Fans[fanIndex].PolynomialCoeff[segment][3] * (distanceSquared * distance) + quadraticPart;
                    *pressure = splineValue;
                    // Uses the same absolute-temperature scaling as the boundary branches; the
                    // Slope stored below comes from the unscaled cubic.
                    double referenceAbsolute = ReferenceTemperature + 460;
                    double actualAbsolute = temperature + 460;
                    if (skipTemperatureCorrection == false)
                        *pressure = splineValue * referenceAbsolute / actualAbsolute;
                    // Slope is the cubic's derivative b + 2c·t + 3d·t² at the same distance, so
                    // callers see the local gradient of the uncorrected curve.
                    double slopeLinear = Fans[fanIndex].PolynomialCoeff[segment][1] + Fans[fanIndex].PolynomialCoeff[segment][2] * 2 * distance;
                    Fans[fanIndex].Slope = Fans[fanIndex].PolynomialCoeff[segment][3] * 3 * distanceSquared + slopeLinear;

                    int correctionFlag = 0;
                    if (skipTemperatureCorrection)
                        correctionFlag = 1;
                    // Each call that does not throw writes exactly one row, whichever branch
                    // produced the pressure.
                    CppSQL.WriteFANCALCS(TimeAfterEvent.ToString() + "," + Fans[fanIndex].AirwayNo.ToString() + "," + ConvertOutputUnits(ConversionType.Airflow, airflow, VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Pressure, (*pressure), VDSOutputUnits) + "," + ConvertOutputUnits(ConversionType.Temperature, temperature, VDSOutputUnits) + "," + iteration.ToString() + "," + "0," + correctionFlag.ToString());
                }
            }
            catch (Exception e)
            {
                // Logs a critical error for any failure in the fit or the evaluation, then
                // rethrows so the caller still receives the exception.
                CLogger.LogMsg(LogSeverityLevel.ERROR_MF, "\r\n CRITICAL PROBLEM IN MF_SPLINE. \r\n", true);
                throw e;
            }
        }
    }
}
