/*
 * Provides static unit-conversion helpers and public static factors for converting metric values
 * to imperial ones. The factors are mutable fields rather than constants, so assigning one changes
 * every later conversion that uses it. The area and volume conversions raise the length factor to
 * the second or third power instead of storing factors of their own.
 */
using System;

namespace MELVANIA
{
	public class MFireConvert
	{
		public static double CelciusToFarenheit(double c)
		{
			return c * 1.8 + 32.0;
		}

		public static double FarenheitToCelcius(double f)
		{
			// 0.5555... is 5/9, so 212 F gives 180 * 5/9 = 100 C, which inverts
			// CelciusToFarenheit's 100 * 1.8 + 32 = 212.
			return (f - 32.0) * 0.55555555555555558;
		}

		public static double PascalsToInWG(double pa)
		{
			return MFireConvert.PASCALS_TO_INCH_WATER_GAUGE * pa;
		}

		public static double MetersToFeet(double m)
		{
			return MFireConvert.METERS_TO_FEET * m;
		}

		public static double SquareMetersToSquareFeet(double m)
		{
			// Squaring METERS_TO_FEET gives about 10.7639, so 2 square meters become about 21.53
			// square feet.
			return Math.Pow(MFireConvert.METERS_TO_FEET, 2.0) * m;
		}

		public static double CubicMetersToCubicFeet(double m)
		{
			// Cubing the factor gives about 35.3147, so 1 cubic meter becomes about 35.31 cubic
			// feet.
			return Math.Pow(MFireConvert.METERS_TO_FEET, 3.0) * m;
		}

		public static double THERMAL_CONDUCTIVITY_CONV_FACTOR = 0.5778;

		public static double FRICTION_FACTOR_CONV_FACTOR = 5391.0;

		public static double RESISTANCE_CONV_FACTOR = 8.953;

		public static double THERMAL_DIFFUSIVITY_CONV_FACTOR = 38750.0;

		public static double PASCALS_TO_INCH_WATER_GAUGE = 0.0040146307919899993;

		public static double METERS_TO_FEET = 3.280839895;

		public static double KILOGRAMS_TO_POUNDS = 2.2046226218500001;

		public static double KILOGRAMS_PER_CUBIC_METER_TO_POUNDS_PER_CUBIC_FOOT = 0.062427999999999998;

		public static double WATTS_TO_BTU_PER_MINUTE = 0.056869999999999998;

		public static double CUBIC_METER_PER_SECOND_TO_CUBIC_FEET_PER_MINUTE = 2118.8799999999997;

		public static double SQUARE_METER_PER_SECOND_TO_SQUARE_FEET_PER_HOUR = 38750.077500000014;

		public static double CONTAMINENT_PER_CUBIC_FOOT_OF_O2 = 1.0;

		public static double HEAT_PER_CUBIC_FOOT_OF_O2 = 33.472;

		public static double EMISSION_RATE_SURFACE_AREA = 0.0050799999999999999;
	}
}
