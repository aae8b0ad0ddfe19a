/*
 * Holds the user's language and unit preferences. Each unit setter stores the chosen enum,
 * resolves a matching UnitUtil unit object and fires a change event through EventManager. The
 * language setter also saves the choice to PlayerPrefsDatabase. Only the enums are serialized, so
 * Refresh re-runs every setter with its current value to rebuild the unit objects and re-announce
 * each choice.
 */
using UnityEngine;

using System;
using System.Collections.Generic;

[Serializable]
public class Localization {
	
	public enum DistanceUnitType
	{
		Meter,
		Foot
	}
	
	public enum TemperatureUnitType
	{
		Celsius,
		Fahrenheit
	}
	
	public enum SpeedUnitType
	{
		MetersPerSecond,
		Knots
	}
	
	public List<SystemLanguage> AvailableLanguages = new List<SystemLanguage> {SystemLanguage.German, SystemLanguage.English};
	
	/// <summary>
	/// The UserDistanceUnit, UserTemperatureUnit and UserSpeedUnit getters return only what a
	/// setter last stored, so they hold their unset default until a setter or this method runs.
	/// </summary>
	public void Refresh()
	{
		UserLanguage = UserLanguage;
		UserDistanceUnitType = UserDistanceUnitType;
		UserTemperatureUnitType = UserTemperatureUnitType;
		UserSpeedUnitType = UserSpeedUnitType;
	}
	
	public bool AppSupportsLanguage(SystemLanguage language)
	{
		// A linear membership test over AvailableLanguages.
		return ( AvailableLanguages.IndexOf(language) >= 0 );
	}
	
	public bool m_setLanguageFromUserSystem = false;
	
	[SerializeField]
	private SystemLanguage m_userLanguage;
	public SystemLanguage UserLanguage
	{
		get
		{
			return m_userLanguage;	
		}
		set
		{
			m_userLanguage = value;
			// Unlike the unit setters, this one dereferences PlayerPrefsDatabase.instance and
			// EventManager.instance without a null check, so both must exist when it runs.
			PlayerPrefsDatabase.instance.setUserLanguage(m_userLanguage);
			// The language event is held back while ReefInfo exists but is not yet initialised, so
			// reef listeners never see it during startup; the preference is always saved.
			if(ReefInfo.instance == null || ReefInfo.instance.IsInit)
			{
				EventManager.instance.fire("onLanguageChange", m_userLanguage);
			}
		}
	}
	public string UserLanguageId
	{
		get
		{
			return GetLanguageId( UserLanguage );
		}
	}
	public static string GetLanguageId(SystemLanguage language)
	{
		switch (language)
		{
			case SystemLanguage.German:
				return "de";
			// Any language other than German, including ones not in AvailableLanguages, maps to
			// "en".
			default:
			case SystemLanguage.English:
				return "en";
		}
	}
	
	[SerializeField]
	private DistanceUnitType m_userDistanceUnitType;
	private UnitUtil.DistanceUnit m_userDistanceUnit;
	public DistanceUnitType UserDistanceUnitType
	{
		get
		{
			return m_userDistanceUnitType;
		}
		set
		{
			m_userDistanceUnitType = value;
			
			switch (m_userDistanceUnitType)
			{
				case DistanceUnitType.Foot:
					m_userDistanceUnit = UnitUtil.DistanceUnit.GetFootUnit();
					break;
					
				case DistanceUnitType.Meter:
				default:
					m_userDistanceUnit = UnitUtil.DistanceUnit.GetMeterUnit();
					break;
			}

			// Without an EventManager the unit field is still updated and only the event is
			// skipped.
			if(EventManager.instance != null)
			{
				EventManager.instance.fire("OnDistanceUnitChanged", m_userDistanceUnit);
			}
		}
	}
	public UnitUtil.DistanceUnit UserDistanceUnit
	{
		get
		{
			return m_userDistanceUnit;
		}
	}
	
	[SerializeField]
	private TemperatureUnitType m_userTemperatureUnitType;
	private UnitUtil.TemperatureUnit m_userTemperatureUnit;
	public TemperatureUnitType UserTemperatureUnitType
	{
		get
		{
			return m_userTemperatureUnitType;
		}
		set
		{
			m_userTemperatureUnitType = value;
			
			switch (m_userTemperatureUnitType)
			{
				case TemperatureUnitType.Celsius:
					m_userTemperatureUnit = UnitUtil.TemperatureUnit.GetCelsiusUnit();
					break;
					
				// Any value other than Celsius resolves to Fahrenheit, while distance and speed
				// fall back to meters and meters per second.
				case TemperatureUnitType.Fahrenheit:
				default:
					m_userTemperatureUnit = UnitUtil.TemperatureUnit.GetFahrenheitUnit();
					break;
			}

			if(EventManager.instance != null)
			{
				EventManager.instance.fire("OnTemperatureUnitChanged", m_userTemperatureUnit);
			}
		}
	}
	public UnitUtil.TemperatureUnit UserTemperatureUnit
	{
		get
		{
			return m_userTemperatureUnit;
		}
	}
	
	[SerializeField]
	private SpeedUnitType m_userSpeedUnitType;
	private UnitUtil.SpeedUnit m_userSpeedUnit;
	public SpeedUnitType UserSpeedUnitType
	{
		get
		{
			return m_userSpeedUnitType;
		}
		set
		{
			m_userSpeedUnitType = value;
			
			switch (m_userSpeedUnitType)
			{
				case SpeedUnitType.Knots:
					m_userSpeedUnit = UnitUtil.SpeedUnit.GetKnotsUnit();
					break;
					
				case SpeedUnitType.MetersPerSecond:
				default:
					m_userSpeedUnit = UnitUtil.SpeedUnit.GetMetersPerSecondUnit();
					break;
			}

			if(EventManager.instance != null)
			{
				EventManager.instance.fire("OnSpeedUnitChanged", m_userSpeedUnit);
			}
		}
	}
	public UnitUtil.SpeedUnit UserSpeedUnit
	{
		get
		{
			return m_userSpeedUnit;
		}
	}
}
