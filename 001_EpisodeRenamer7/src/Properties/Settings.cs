using System.Configuration;

namespace EpisodeRenamer7.Properties
{
	/// <summary>
	/// The user's settings, kept between runs in the user's configuration file.
	/// </summary>
	internal sealed class Settings : ApplicationSettingsBase
	{
		public static Settings Default { get; } = (Settings)Synchronized(new Settings());

		[UserScopedSetting]
		[DefaultSettingValue("True")]
		public bool IncludeYearCheck
		{
			get => (bool)this[nameof(IncludeYearCheck)];
			set => this[nameof(IncludeYearCheck)] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string OtherRemovalPattern
		{
			get => (string)this[nameof(OtherRemovalPattern)];
			set => this[nameof(OtherRemovalPattern)] = value;
		}

		/// <summary>
		/// The media extensions as a JSON list; empty means MediaInfo keeps its own.
		/// </summary>
		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string MediaExtensions
		{
			get => (string)this[nameof(MediaExtensions)];
			set => this[nameof(MediaExtensions)] = value;
		}

		[UserScopedSetting]
		[DefaultSettingValue("")]
		public string LastFolderPath
		{
			get => (string)this[nameof(LastFolderPath)];
			set => this[nameof(LastFolderPath)] = value;
		}
	}
}
