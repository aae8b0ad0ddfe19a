/*
 * Defines the reef data model read through XmlSerializer and Unity serialization: identity,
 * position, localized text per language code, pictures, tours, hotspots and display settings.
 * Nested types group related elements and are reused. LanguageContent holds the text of reefs,
 * pictures, hotspots and tours, and Picture holds the images of reefs, hotspots and tours.
 * Runtime-only members carry both XmlIgnore and NonSerialized, so neither serializer writes them.
 * Distance and temperature units are not part of the data; their getters fall back to meters and
 * Celsius on first read.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using UnityEngine;

[Serializable]
[XmlRoot("Reefs")]
public class Reef {

	// do not use these directly, they are a cache. use distanceUnit/temperatureUnit instead.
	// reason: these are reset in the prefab when the scene runs, so this is a hack so we
	// can cache them.
	[XmlIgnore][NonSerialized] UnitUtil.DistanceUnit m_distanceUnit;
	/// <summary>
	/// Public, unlike m_distanceUnit, so a unit can be assigned directly; temperatureUnit returns
	/// it when set and otherwise caches Celsius here.
	/// </summary>
	[XmlIgnore][NonSerialized] public UnitUtil.TemperatureUnit m_temperatureUnit;


	[XmlElement("Reference")]
	public string id;
	/// <summary>
	/// Wrapped form: one &lt;Languages&gt; element holding a &lt;Language&gt; per entry, each read
	/// as LanguageContent.
	/// </summary>
	[XmlArray("Languages")] [XmlArrayItem("Language")]
	public List<LanguageContent> languages;

	[XmlElement("Lat")]
	public float lat;
	[XmlElement("Lon")]
	public float lon;
	/// <summary>
	/// Fields without an XmlElement attribute map to elements named exactly like the field, such as
	/// &lt;accessibility&gt; or &lt;maxDepth&gt;.
	/// </summary>
	public string accessibility;
	public WreckDimensions wreckDimensions;
	public string[] flora;
	public string[] fauna;
	public string[] flora_and_fauna;
	public int currentStrength;
	public string ISBN;
	[Serializable]
	public class GraphicSettings {
		public int startDarkeningWater;
		public float visibility = 0.85f;
		public float depthShaderStartMaxDepth = 25;
		public int endDarkeningWater = 200;
		public float lightIntensity = 1;
		public float lightRotationY = -30;
	}
	[Serializable]
	public class MapSettings {
		public bool showHighPrecisionDepthDigits = false;
		public ShaderPackageReplacement[] shaderPackageReplacements = null;
	}
	[Serializable]
	public class ShaderPackageReplacement {
		public ShaderPackageMapping[] shaderMapping = null;
	}
	[Serializable]
	public class ShaderPackageMapping {
		public int fromPackage = 0;
		public int toPackage = 0;
	}
	public float maxDepth;
	public float maxTourDepth;

	[XmlElement("Fish")]
	public bool fish;
	[XmlElement("Corals")]
	public bool corals;
	[XmlElement("BigFish")]
	public bool bigFish;
	[XmlElement("Wrecks")]
	public bool wrecks;
	public GraphicSettings graphicSettings;
	public MapSettings mapSettings;

	[XmlElement("Challenge")]
	public int challenge;
	public int entry;

	[XmlElement("Temperature")]
	public MinMaxPair temperature;
	[XmlElement("Visibility")]
	public MinMaxPair visibility;
	[XmlArray("Pictures")] [XmlArrayItem("Picture")]
	public List<Picture> pictures;

	/// <summary>
	/// Read from &lt;StaticTours&gt; with one &lt;Tour&gt; per entry, so the XML names differ from
	/// the field name.
	/// </summary>
	[XmlArray("StaticTours")]
	[XmlArrayItem("Tour")]
	public List<Tour> tours;

	[XmlArray("StaticHotspots")]
	[XmlArrayItem("Hotspot")]
	public List<Hotspot> hotspots;

	public UnitUtil.DistanceUnit distanceUnit {
		get {
			// m_distanceUnit is never filled by serialization, so each freshly loaded Reef
			// resolves Meter on its first read and reuses it afterwards.
			if (m_distanceUnit == null) {
				m_distanceUnit = UnitUtil.DistanceUnit.GetUnit(UnitUtil.DistanceUnit.Type.Meter);
			}
			return m_distanceUnit;
		}
	}

	public UnitUtil.TemperatureUnit temperatureUnit {
		get {
			if (m_temperatureUnit == null) {
				m_temperatureUnit = UnitUtil.TemperatureUnit.GetUnit(UnitUtil.TemperatureUnit.Type.Celsius);
			}
			return m_temperatureUnit;
		}
	}

	[Serializable]
	public class LanguageContent {
		[XmlElement("Code")]
		public string code;
		[XmlElement("Title")]
		public string title;
		[XmlElement("Excerpt")]
		public string excerpt;
		[XmlElement("Description")]
		public string description;
		[XmlElement("Region")]
		public string[] region; // <!-- a fuzzy description of the region --> <Region>Great Barrier Reef, Australia</Region>
	}

	[Serializable]
	public class WreckDimensions {
		public float length;
		public float beam;
		public float draft;
	}

	[Serializable]
	public class Picture {
		[XmlElement("Image")]
		public string link;
		[XmlArray("Languages")]
		[XmlArrayItem("Language")]
		public List<LanguageContent> languages;
		[XmlElement("Copyright")]
		public string author;
		/**
		 * Actual image objects
		 */
		[NonSerialized][XmlIgnore] public Texture2D thumbImage;
		[NonSerialized][XmlIgnore] public Texture2D fullImage;
	}

	[Serializable]
	public class ReefCurrent {
		[XmlElement("Reference")]
		public string id; // name of referenced current in current container
		[XmlElement("Type")]
		public string type; // type of referenced current. Example: "current"
		[XmlElement("DayTime")]
		public string daytime; // at wich day/daytime the current is active
		[XmlElement("Strength")]
		public int strength; // in %
		[XmlElement("Angle")]
		public int angle; // Compass direction from which the current comes 
		// (Example: 0 (north), 90 (west), 180 (south), 270 (east))
	}

	[Serializable]
	public class Hotspot {
		[XmlElement("Reference")]
		public string id;
		public string icon;
		[XmlArray("Languages")]
		[XmlArrayItem("Language")]
		public List<LanguageContent> languages;
		[XmlArray("Pictures")]
		[XmlArrayItem("Picture")]
		public List<Picture> pictures;
	}

	[Serializable]
	public class Tour {
		[XmlElement("Reference")]
		public string id;
		[XmlArray("Languages")]
		[XmlArrayItem("Language")]
		public List<LanguageContent> languages; // Title
		// Description
		[XmlElement("Challenge")]
		public int challenge;
		[XmlElement("Divetime")]
		public int divetime;
		[XmlArray("Pictures")]
		[XmlArrayItem("Picture")]
		public List<Picture> pictures;
		/// <summary>
		/// Not loaded from XML either; null until assigned.
		/// </summary>
		[NonSerialized][XmlIgnore] public TourController m_tourController;
	}

	/// <summary>
	/// Four From/To float pairs, one per Q1 to Q4 element; nothing here checks that From is below
	/// To.
	/// </summary>
	[Serializable]
	public class QuartalValuePairs {
		[XmlElement("Q1From")]
		public float q1From;
		[XmlElement("Q1To")]
		public float q1To;
		[XmlElement("Q2From")]
		public float q2From;
		[XmlElement("Q2To")]
		public float q2To;
		[XmlElement("Q3From")]
		public float q3From;
		[XmlElement("Q3To")]
		public float q3To;
		[XmlElement("Q4From")]
		public float q4From;
		[XmlElement("Q4To")]
		public float q4To;
	}

	[Serializable]
	public class MinMaxPair {
		public float min;
		public float max;
	}

	/// <summary>
	/// &lt;Shallow&gt; and &lt;Deep&gt; each carry their color as element text, stored raw in
	/// WaterColor.color.
	/// </summary>
	[Serializable]
	public class WatercolorConfiguration{
		[XmlElement("Shallow")]
		public WaterColor shallow;
		[XmlElement("Deep")]
		public WaterColor deep;
	}

	[Serializable]
	public class WaterColor {
		[XmlText]
		public string color;

		/// <summary>
		/// Private fields are skipped by XmlSerializer, so each loaded WaterColor starts unparsed.
		/// </summary>
		Color _color;
		bool m_parsed = false;

		public bool IsSet {get{ return !string.IsNullOrEmpty(this.color); }}
		public Color Color {
			// Accepts what ColorUtility.TryParseHtmlString accepts, such as "#FF8000" or "red".
			// Changing color after the first read has no effect, because the cached value is
			// reused.
			get {
				if (!this.m_parsed) {
					bool result = ColorUtility.TryParseHtmlString(this.color, out this._color);
					// The parse is attempted only once. A failed parse keeps black for every read.
					this.m_parsed = true;

					if (!result) {
						return this._color = Color.black;
					}
				}
				return this._color;
			}
		}
	}

	[Serializable]
	public class Reference {
		[XmlElement("Reference")]	// required to serialice $commonCurrents.xml
		public string id;
	}

	[Serializable]
	public class Safari {
		[XmlElement("Reference")]
		public string id; // the id it is referencing (??)
		[XmlArray("Languages")]
		[XmlArrayItem("Language")]
		public List<LanguageContent> languages; // Title Excerpt Description
		/// <summary>
		/// Reef ids arrive as
		/// &lt;Reefs&gt;&lt;Reef&gt;&lt;Reference&gt;id&lt;/Reference&gt;&lt;/Reef&gt;&lt;/Reefs&gt;.
		/// </summary>
		[XmlArray("Reefs")]
		[XmlArrayItem("Reef")]
		public List<Reference> reefRefs = new List<Reference>();
	}

	[Serializable]
	public class Point {
		/// <summary>
		/// Copies the three vector components into the serializable fields.
		/// </summary>
		public Point(Vector3 vec) {
			this.X = vec.x;
			this.Y = vec.y;
			this.Z = vec.z;
		}
		public Point(){} // needed for Serialization!
		public float X;
		public float Y;
		public float Z;
	}

}
