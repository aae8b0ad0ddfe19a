/*
 * Converts values between display units and SI base units (meters, kelvin, meters per second)
 * behind the IUnit interface. Each unit class maps local values to SI and back, and ConvertUnit
 * chains one unit's ToSiUnits with another's FromSiUnits, using SI as the common step. The
 * Distance, Temperature and Speed structs pair a value with its unit, and fixed-factor helpers at
 * the end convert without unit objects.
 */
using UnityEngine;

public static class UnitUtil
{
    public interface IUnit
	{
		float ToSiUnits(float value);

		float FromSiUnits(float si_value);

		string UnitSymbol { get; }

		string FormatFromSiUnits(float si_value, int decimals);
	}

	public class DistanceUnit : IUnit
	{
		public enum Type
		{
			None,
			Meter,
			Foot,
		};	private string m_unitSymbol;
		/// <summary>
		/// Holds how many meters one local unit is, e.g. 0.3048 for feet, so
		/// ToSiUnits multiplies by it.
		/// </summary>
		private float m_LocalUnits_to_SI;
		private float m_SI_to_LocalUnits;

		public string UnitSymbol { get { return m_unitSymbol; } }

		/// <summary>
		/// Any symbol other than "m" or "ft" falls back to "meter".
		/// </summary>
		public string UnitName
		{
			get 
			{
				switch (m_unitSymbol)
				{
					case "m":
						return "meter";
					case "ft":
						return "feet";
					default:
						return "meter";
				}
			}
		}

		public float OneUnitInMeters { get { return m_LocalUnits_to_SI; } }

		public float ToSiUnits(float value)
		{
			return value * m_LocalUnits_to_SI;
		}

		public float FromSiUnits(float meters)
		{
			return meters * m_SI_to_LocalUnits;
		}

		/// <summary>
		/// "n" formatting adds group separators for the current culture, and the symbol follows
		/// with no space: 1234.5 m shown in feet with one decimal gives "4,050.2ft" in an English
		/// culture.
		/// </summary>
		public string FormatFromSiUnits(float meters, int decimals)
		{
			return FromSiUnits(meters).ToString("n" + decimals) + UnitSymbol;
		}

		public DistanceUnit(string symbol, float meters)
		{
			m_unitSymbol = symbol;
			m_LocalUnits_to_SI = meters;
			// A zero factor gives an infinite inverse in float arithmetic rather than an
			// exception.
			m_SI_to_LocalUnits = 1f / meters;
		}

		public static DistanceUnit GetMeterUnit()
		{
			return new DistanceUnit("m", 1f);
		}

		public static DistanceUnit GetFootUnit()
		{
			return new DistanceUnit("ft", 0.3048f);
		}

		/// <summary>
		/// None and any other unlisted value fall back to meters.
		/// </summary>
		public static DistanceUnit GetUnit(DistanceUnit.Type distanceUnitType)
		{
			switch(distanceUnitType)
			{
				case(DistanceUnit.Type.Meter):
					return GetMeterUnit();
				case(DistanceUnit.Type.Foot):
					return GetFootUnit();
				default:
					return GetMeterUnit();
			}
		}
	}

	public struct Distance
	{
		/// <summary>
		/// A default value has a null m_unit, so ToSiUnits needs the unit assigned first.
		/// </summary>
		public DistanceUnit m_unit;
		public float m_value;

		public float ToSiUnits()
		{
			return m_unit.ToSiUnits(m_value);
		}
	}

	public class TemperatureUnit : IUnit
	{
		public enum Type
		{
			None,
			Celsius,
			Fahrenheit,
		};	private string m_unitSymbol;
		/// <summary>
		/// These are delegates rather than a single factor because temperature scales differ by an
		/// offset, not only a ratio.
		/// </summary>
		private System.Func<float, float> m_LocalUnits_to_SI;
		private System.Func<float, float> m_SI_to_LocalUnits;

		public string UnitSymbol { get { return m_unitSymbol; } }

		public float ToSiUnits(float value)
		{
			return m_LocalUnits_to_SI(value);
		}

		public float FromSiUnits(float kelvin)
		{
			return m_SI_to_LocalUnits(kelvin);
		}

		public string FormatFromSiUnits(float kelvin, int decimals)
		{
			return FromSiUnits(kelvin).ToString("n" + decimals) + UnitSymbol;
		}

		public TemperatureUnit(string symbol, System.Func<float, float> toSI, System.Func<float, float> toLocalUnit)
		{
			m_unitSymbol = symbol;
			m_LocalUnits_to_SI = toSI;
			m_SI_to_LocalUnits = toLocalUnit;
		}

		public static TemperatureUnit GetCelsiusUnit()
		{
			return new TemperatureUnit("°C", (float c) => { return c + 273.15f; }, (float k) => { return k - 273.15f; });
		}

		public static TemperatureUnit GetFahrenheitUnit()
		{
			// Example: 212 °F becomes (212-32)/1.8+273.15 = 373.15 K, and the reverse lambda maps
			// 373.15 K back to 212.
			return new TemperatureUnit("°F", (float f) => { return (f - 32f) / 1.8f + 273.15f; }, (float k) => { return (k - 273.15f) * 1.8f + 32f; });
		}

		public static TemperatureUnit GetUnit(TemperatureUnit.Type temperatureUnitType)
		{
			switch(temperatureUnitType)
			{
				case(TemperatureUnit.Type.Celsius):
					return GetCelsiusUnit();
				case(TemperatureUnit.Type.Fahrenheit):
					return GetFahrenheitUnit();
				default:
					return GetCelsiusUnit();
			}
		}
	}

	public struct Temperature
	{
		public TemperatureUnit m_unit;
		public float m_value;

		public float ToSiUnits()
		{
			return m_unit.ToSiUnits(m_value);
		}
	}

	public class SpeedUnit : IUnit
	{
		public enum Type
		{
			None,
			MetersPerSecond,
			Knots,
		};	private string m_unitSymbol;
		private float m_LocalUnits_to_SI;
		private float m_SI_to_LocalUnits;

		public string UnitSymbol { get { return m_unitSymbol; } }

		public float OneUnitInMeters { get { return m_LocalUnits_to_SI; } }

		public float ToSiUnits(float value)
		{
			return value * m_LocalUnits_to_SI;
		}

		public float FromSiUnits(float metersPerSecond)
		{
			return metersPerSecond * m_SI_to_LocalUnits;
		}

		public string FormatFromSiUnits(float metersPerSecond, int decimals)
		{
			return FromSiUnits(metersPerSecond).ToString("n" + decimals) + UnitSymbol;
		}

		public SpeedUnit(string symbol, float metersPerSecond)
		{
			m_unitSymbol = symbol;
			// As DistanceUnit: the value is how many m/s one local unit is, e.g. 0.514444 for knots.
			m_LocalUnits_to_SI = metersPerSecond;
			m_SI_to_LocalUnits = 1f / metersPerSecond;
		}

		public static SpeedUnit GetKnotsUnit()
		{
			// 1/1.943844 is about 0.514444 m/s per knot; unlike the other unit classes, this one
			// has no GetUnit factory.
			return new SpeedUnit("kn", 1f / 1.943844f);
		}

		public static SpeedUnit GetMetersPerSecondUnit()
		{
			return new SpeedUnit("m/s", 1f);
		}
	}

	public struct Speed
	{
		public SpeedUnit m_unit;
		public float m_value;

		public float ToSiUnits()
		{
			return m_unit.ToSiUnits(m_value);
		}
	}

	/**
	 * Convert a value from one unit to another.
	 * */
	public static float ConvertUnit(IUnit from, IUnit to, float value, int digits = 0)
	{
        // A negative digits value skips rounding. Otherwise Math.Round uses banker's rounding, so
        // with the default 0 a result of 2.5 becomes 2. For example, 10 kn to m/s with 2 digits
        // gives 5.14444, rounded to 5.14.
        if (digits < 0)
        {
            return to.FromSiUnits(from.ToSiUnits(value));
        }
        else
        {
            return (float)System.Math.Round(to.FromSiUnits(from.ToSiUnits(value)), digits);
        }
	}

	/// <summary>
	/// These use fixed factors and do not go through the unit classes.
	/// </summary>
	public static float metersPerSecToKnots(float metersPerSec)
    {
        return metersPerSec * 1.943844f;
    }

    public static float metersToFeet(float meters)
    {
        return meters * 3.28084f;
    }

    public static float feetToMeters(float feet)
    {
        return feet / 3.28084f;
    }
}
