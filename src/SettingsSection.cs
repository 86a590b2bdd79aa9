/*
 * Maps an XML configuration section onto typed elements. Most settings are an element carrying a
 * single `value` attribute, SoundChannels is a repeatable list of integer Channel entries, and Map
 * holds two attributes on one element. GetConfig reads the section through ConfigurationManager's
 * cache, and Refresh empties that cache so the next GetConfig rereads the file. The overload
 * taking a Configuration object reads from that object instead of the cache.
 */
using System.Configuration;

namespace ExpertM4 {
	class SettingsSection : ConfigurationSection {

		/// <summary>
		/// This must match the section's element name in the config file and its configSections
		/// entry. The field is static and writable, so changing it redirects every later Refresh
		/// and GetConfig.
		/// </summary>
		public static string SectionName = "AppSettings";

		public static void Refresh() {
			ConfigurationManager.RefreshSection(SectionName);
		}
		/// <summary>
		/// When the section is absent or not a SettingsSection, a new instance is returned. Callers
		/// then see the declared defaults (false flags, volume 1.0, empty strings) instead of null.
		/// </summary>
		public static SettingsSection GetConfig() {
			var section = ConfigurationManager.GetSection(SectionName) as SettingsSection;
			return section ?? new SettingsSection();
		}

		/// <summary>
		/// Unlike the parameterless overload, this returns null when the section is missing or of
		/// another type.
		/// </summary>
		public static SettingsSection GetConfig(System.Configuration.Configuration configuration) {
			return configuration.GetSection(SectionName) as SettingsSection;
		}
		/// <summary>
		/// Each property reads and writes the base indexer under the same name as its
		/// ConfigurationProperty attribute. A mismatch between the two names would make the cast
		/// fail or read a different entry.
		/// </summary>
		[ConfigurationProperty("ShowDebugInfo")]
		public ShowDebugInfoConfig ShowDebugInfo {
			get { return (ShowDebugInfoConfig)this["ShowDebugInfo"]; }
			set { this["ShowDebugInfo"] = value; }
		}
		[ConfigurationProperty("SoundChannels")]
		public SoundChannelsCollections SoundChannels {
			get { return (SoundChannelsCollections)this["SoundChannels"]; }
			set { this["SoundChannels"] = value; }
		}
		[ConfigurationProperty("HighSpeedImageScaleQuality")]
		public HighSpeedImageScaleQualityConfig HighSpeedImageScaleQuality {
			get { return (HighSpeedImageScaleQualityConfig)this["HighSpeedImageScaleQuality"]; }
			set { this["HighSpeedImageScaleQuality"] = value; }
		}
		[ConfigurationProperty("OmitFrames")]
		public OmitFramesConfig OmitFrames {
			get { return (OmitFramesConfig)this["OmitFrames"]; }
			set { this["OmitFrames"] = value; }
		}
		[ConfigurationProperty("DecodeOnlyVisibleCams")]
		public DecodeOnlyVisibleCamsConfig DecodeOnlyVisibleCams {
			get { return (DecodeOnlyVisibleCamsConfig)this["DecodeOnlyVisibleCams"]; }
			set { this["DecodeOnlyVisibleCams"] = value; }
		}
		[ConfigurationProperty("SoundVolume")]
		public SoundVolumeConfig SoundVolume {
			get { return (SoundVolumeConfig)this["SoundVolume"]; }
			set { this["SoundVolume"] = value; }
		}
		[ConfigurationProperty("Map")]
		public MapConfig Map {
			get { return (MapConfig)this["Map"]; }
			set { this["Map"] = value; }
		}
	}
	public class ShowDebugInfoConfig : ConfigurationElement {
		[ConfigurationProperty("value", DefaultValue = false)]
		public bool value {
			get { return (bool)this["value"]; }
			set { this["value"] = value; }
		}
	}
	/// <summary>
	/// AddItemName lets the file list entries as Channel elements instead of the default add
	/// element.
	/// </summary>
	[ConfigurationCollection(typeof(SoundChannelElement), AddItemName = "Channel")]
	public class SoundChannelsCollections : ConfigurationElementCollection {
		protected override ConfigurationElement CreateNewElement() {
			return new SoundChannelElement();
		}

		/// <summary>
		/// The element object itself is its key, not any of its attributes.
		/// </summary>
		protected override object GetElementKey(ConfigurationElement element) {
			return element;
		}
		public SoundChannelElement this[int idx] {
			get { return (SoundChannelElement)BaseGet(idx); }
		}
		public void Add(SoundChannelElement elem) {
			BaseAdd(elem);
		}
		/// <summary>
		/// This removes index 0, and the remaining channels move down one position.
		/// </summary>
		public void RemoveFirstElement() {
			BaseRemoveAt(0);
		}
		public void Clear() {
			base.BaseClear();
		}
	}
	public class SoundChannelElement : ConfigurationElement {
		[ConfigurationProperty("value")]
		public int value {
			get { return (int)this["value"]; }
			set { this["value"] = value; }
		}
	}
	public class HighSpeedImageScaleQualityConfig : ConfigurationElement {
		[ConfigurationProperty("value", DefaultValue = false)]
		public bool value {
			get { return (bool)this["value"]; }
			set { this["value"] = value; }
		}
	}
	public class OmitFramesConfig : ConfigurationElement {
		[ConfigurationProperty("value", DefaultValue = false)]
		public bool value {
			get { return (bool)this["value"]; }
			set { this["value"] = value; }
		}
	}
	public class DecodeOnlyVisibleCamsConfig : ConfigurationElement {
		[ConfigurationProperty("value", DefaultValue = false)]
		public bool value {
			get { return (bool)this["value"]; }
			set { this["value"] = value; }
		}
	}
	public class SoundVolumeConfig : ConfigurationElement {
		/// <summary>
		/// A missing attribute reads as full volume, 1.0.
		/// </summary>
		[ConfigurationProperty("value", DefaultValue = 1.0f)]
		public float value {
			get { return (float)this["value"]; }
			set { this["value"] = value; }
		}
	}
	/// <summary>
	/// These are general single-value elements for a bool or a string, shaped like the per-setting
	/// classes above.
	/// </summary>
	public class BoolValueConfig : ConfigurationElement {
		[ConfigurationProperty("value", DefaultValue = false)]
		public bool value {
			get { return (bool)this["value"]; }
			set { this["value"] = value; }
		}
	}
	public class StringValueConfig : ConfigurationElement {
		[ConfigurationProperty("value", DefaultValue = "")]
		public string value {
			get { return (string)this["value"]; }
			set { this["value"] = value; }
		}
	}
	/// <summary>
	/// The two map settings sit as attributes on one element, not as nested value elements.
	/// </summary>
	public class MapConfig : ConfigurationElement {
		[ConfigurationProperty("ShowMap", DefaultValue = false)]
		public bool ShowMap {
			get { return (bool)this["ShowMap"]; }
			set { this["ShowMap"] = value; }
		}
		[ConfigurationProperty("MapProvider", DefaultValue = "")]
		public string MapProvider {
			get { return (string)this["MapProvider"]; }
			set { this["MapProvider"] = value; }
		}
	}
}
