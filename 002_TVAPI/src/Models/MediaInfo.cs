/*
 * Derives a display title, a media type and, for TV series, season and episode numbers from a
 * video file's name, and can rename the file to that title. Loading strips a combined removal
 * regex from the name and takes the middle season/episode match, if there is one. The text before
 * that match is title-cased; with no match, the whole cleaned name becomes a movie title. Static
 * settings are shared by every instance and report changes through OnSettingsChange, while
 * instance setters raise PropertyChanged and the shared OnMediaInfoChange callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.ComponentModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.CompilerServices;
using System.Globalization;

namespace TVAPI.Models
{
    public class MediaInfo : INotifyPropertyChanged
    {
        public static readonly List<string> DefaultMediaExtensions = new List<string>()
        {
            "h263", "h264", "h265", "x263", "x264", "x265", "mp4", "m4v", "avi", "wmv", "mkv", "xvid", "divx", "m2ts"
        };

        private static readonly string defaultTitleRemovals = @"[^a-z\d\s'-]";
        /// <summary>
        /// Example: after cleanup "Show.Name.S01E02." matches "S01E02" with season "01" and episode
        /// "02"; the S and the separator are optional, so "1x02" or "102" also match.
        /// </summary>
        private static readonly string defaultSeriesPattern = @"S?\s?(?<season>\d{1,3})\s?[Ex&\-\s_]?(?<episode>\d{1,3}){1,}";
        /// <summary>
        /// Matches four-digit years from 1930 to 2059.
        /// </summary>
        private static readonly string defaultYearPattern = @"(?:19[3-9]\d)|(?:20[0-5]\d)";
        /// <summary>
        /// The last entry is a character class that removes single symbols such as ':' or '?',
        /// which the patterns above do not cover.
        /// </summary>
        private static readonly string defaultRemovalPatterns = string.Join("|", new string[]
        {
            "DVD",
            @"[^a-z\d]DL[^a-z\d]",
            "3D",
            "BluRay",
            "HD\\s?DVD",
            "720p",
            "1080p",
            "1440p",
            "2160p",
            "480p",
            "HDTV",
            "DD[5-8].1",
            "DTS",
            "Atmos",
            "track[_\\s]\\d",
            @"[\~#%&*{}/:<>?|""]"
        });

        /// <summary>
        /// Letter-plus-digits extensions also get a dotted form, so "h264" becomes "h264|h.264".
        /// "mp4" and "m2ts" stay unchanged because their digit runs are shorter than two.
        /// </summary>
        public static string MediaExtensionsPattern => string.Join("|",
            MediaExtensions
                .Select(x => Regex.Replace(x, "([a-z])(\\d{2,3})", "$1$2|$1.$2", RegexOptions.IgnoreCase)))
            .Trim('|');

        /// <summary>
        /// Rebuilt on every access, so changed settings apply on the next load or reload. Stripping
        /// years and resolutions first keeps "2019" or "1080p" from being read as a season and
        /// episode. The built-in removals are not cut out of longer words (see WholeWords).
        /// </summary>
        private static Regex RemovalsPattern => new Regex((IncludeYearCheck ?
                string.Join("|",
                    new string[] { WholeWords(defaultRemovalPatterns), WholeWords(defaultYearPattern), WholeWords(MediaExtensionsPattern), OtherRemovalsPattern })
                : string.Join("|",
                    new string[] { WholeWords(defaultRemovalPatterns), WholeWords(MediaExtensionsPattern), OtherRemovalsPattern })
            ).Trim('|'), RegexOptions.IgnoreCase);

        /// <summary>
        /// A match that begins or ends with a letter or digit may not have another letter or digit
        /// beside that end, so "avi" stays in "Gravity" and "Atmos" in "Atmosphere"; matches that
        /// begin and end with separators or symbols are unaffected.
        /// </summary>
        private static string WholeWords(string pattern) => $@"(?:(?<![a-z\d])|(?![a-z\d]))(?:{pattern})(?:(?![a-z\d])|(?<![a-z\d]))";

        /// <summary>
        /// The Description texts are display labels only; parsing uses the enum values.
        /// </summary>
        public enum Type
        {
            [Description("TV Series")]
            Series,
            [Description("Movie")]
            Movie
        }

        /// <summary>
        /// ToTitleCase capitalises the first letter of each word and leaves all-uppercase words,
        /// such as acronyms, as they are.
        /// </summary>
        private static TextInfo englishTitleCase = new CultureInfo("en-US", false).TextInfo;

        private static List<string> mediaExtensions = new List<string>(DefaultMediaExtensions);
        public static List<string> MediaExtensions
        {
            get
            {
                return mediaExtensions;
            }
            set
            {
                mediaExtensions = value;
                OnSettingsChange?.Invoke("MediaExtensions");
            }
        }

        public static string otherRemovalsPattern = "";
        public static string OtherRemovalsPattern
        {
            get
            {
                return otherRemovalsPattern;
            }
            set
            {
                // An empty or unparsable pattern is stored as "". That leaves a trailing '|' in
                // the join, which RemovalsPattern trims, so no empty alternative that matches
                // everywhere is added.
                otherRemovalsPattern = IsValidRegex(value) ? value : "";
                OnSettingsChange?.Invoke("OtherRemovalsPattern");
            }
        }

        private static bool includeYearCheck = true;
        public static bool IncludeYearCheck
        {
            get
            {
                return includeYearCheck;
            }
            set
            {
                includeYearCheck = value;
                OnSettingsChange?.Invoke("IncludeYearCheck");
            }
        }

        /// <summary>
        /// Both callbacks are static, so one handler receives events from every instance and from
        /// all settings.
        /// </summary>
        public static Action<string> OnSettingsChange { get; set; } = null;
        public static Action<MediaInfo, string> OnMediaInfoChange { get; set; } = null;

        public FileInfo File { get; private set; }

        private Type mediaType = Type.Movie;

        /// <summary>
        /// True only while OnMediaInfoChanged assigns a property, so that assignment raises
        /// PropertyChanged but not OnMediaInfoChange.
        /// </summary>
        private bool triggeredUpdate = false;
        public string title;
        public string Title
        {
            get => title;
            set
            {
                // Recomputing fullTitle here also replaces any hand-typed FullTitle. The same
                // holds for the season and episode setters below.
                title = value;
                fullTitle = FullTitleFormattedString;
                MediaInfoChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullTitle"));
            }
        }
        public string SearchTerm
        {
            // Drops punctuation such as apostrophes and hyphens that the title cleanup keeps, for
            // example "Bob's Show" becomes "Bobs Show".
            get => Regex.Replace(Title, @"[^\w\s\d]", "", RegexOptions.IgnoreCase);
        }
        public int? Group { get; set; }
        /// <summary>
        /// Unknown whenever no series info has been matched.
        /// </summary>
        public API.Source InfoSource => SeriesMatch?.InfoSource ?? API.Source.Unknown;
        private ITVSeriesInfo<ITVSeriesEpisode> seriesMatch;
        public ITVSeriesInfo<ITVSeriesEpisode> SeriesMatch
        {
            get => seriesMatch;
            set
            {
                seriesMatch = value;
                MediaInfoChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("SeasonOptions"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EpisodeOptions"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullTitle"));
            }
        }
        public Type MediaType
        {
            get
            {
                return mediaType;
            }
            set
            {
                mediaType = value;
                MediaInfoChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullTitle"));
            }
        }
        private bool manualMode = false;
        public bool ManualMode
        {
            get => manualMode;
            set
            {
                manualMode = value;
                MediaInfoChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullTitle"));
            }
        }
        private int seriesSeason = 0;
        public int SeriesSeason
        {
            get => seriesSeason;
            set
            {
                seriesSeason = value;
                fullTitle = FullTitleFormattedString;
                MediaInfoChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("EpisodeOptions"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullTitle"));
            }
        }
        public int seriesEpisode = 0;
        public int SeriesEpisode
        {
            get => seriesEpisode;
            set
            {
                seriesEpisode = value;
                fullTitle = FullTitleFormattedString;
                MediaInfoChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullTitle"));
            }
        }
        private int manualSeason = 0;
        public int ManualSeason
        {
            get => manualSeason;
            set
            {
                // manualMode is set through the field before the title is formatted, so Season
                // already reads manualSeason. Because the ManualMode setter is bypassed, its
                // change event is raised by hand.
                manualSeason = value;
                manualMode = true;
                fullTitle = FullTitleFormattedString;
                MediaInfoChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ManualMode"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullTitle"));
            }
        }
        private int manualEpisode = 0;
        public int ManualEpisode
        {
            get => manualEpisode;
            set
            {
                manualEpisode = value;
                manualMode = true;
                fullTitle = FullTitleFormattedString;
                MediaInfoChanged();
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ManualMode"));
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("FullTitle"));
            }
        }
        public string SeriesTitle => SeriesMatch?.Name ?? Title;
        /// <summary>
        /// Formatting uses these, but EpisodeOptions and EpisodeName below always index by the
        /// parsed SeriesSeason and SeriesEpisode.
        /// </summary>
        public int Season => ManualMode ? ManualSeason : SeriesSeason;
        public int Episode => ManualMode ? ManualEpisode : SeriesEpisode;
        public List<SeasonInfo> SeasonOptions => SeriesMatch?.Seasons;
        public List<ITVSeriesEpisode> EpisodeOptions => SeriesMatch?[SeriesSeason];
        public string EpisodeName => SeriesMatch?[SeriesSeason, SeriesEpisode]?.Name ?? "Not Found";
        private string fullTitle;
        public string FullTitle
        {
            get
            {
                // Outside manual mode the title is rebuilt on every read, so it follows Title,
                // season and series changes without being stored.
                return ManualMode ? fullTitle : FullTitleFormattedString;
            }
            set
            {
                // A hand-typed title switches to manual mode. It raises ManualMode but not
                // OnMediaInfoChange.
                fullTitle = value;
                manualMode = true;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("ManualMode"));
            }
        }
        /// <summary>
        /// Example: Title "Show Name" as Series, season 1, episode 2, with no SeriesMatch, gives
        /// "Show Name S01E02 - Not Found"; a Movie gives "Show Name" after Trim removes the
        /// trailing space.
        /// </summary>
        private string FullTitleFormattedString => $"{Title} {(MediaType == Type.Series ? SeriesFormattedString : "") }".Trim();
        private string SeriesFormattedString => $"S{Season.ToString().PadLeft(2, '0')}E{Episode.ToString().PadLeft(2, '0')} - {EpisodeName}";
        public event PropertyChangedEventHandler PropertyChanged;

        public MediaInfo(string filePath) : this(new FileInfo(filePath))
        {

        }

        /// <summary>
        /// Parsing runs inside the constructor, so OnMediaInfoChange fires for MediaType and Title
        /// before the season and episode fields are filled.
        /// </summary>
        public MediaInfo(FileInfo fileInfo)
        {
            File = fileInfo;
            LoadMediaInfo();
        }

        public void ReloadMediaInfo()
        {
            LoadMediaInfo();
        }

        public void OnPropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        /// <summary>
        /// The caller's function receives the PropertyInfo looked up by name and returns the value
        /// to assign; the flag keeps this assignment from calling OnMediaInfoChange back.
        /// </summary>
        public void OnMediaInfoChanged(string property, Func<System.Reflection.PropertyInfo, object> setterFunc)
        {
            var prop = GetType().GetProperty(property);
            var newVal = setterFunc(prop);
            triggeredUpdate = true;
            prop.SetValue(this, newVal);
            triggeredUpdate = false;
        }

        public bool RenameFile()
        {
            try
            {
                // The invalid characters come from Path.GetInvalidFileNameChars, so the set
                // depends on the platform. On Windows, "Show: Pilot?" becomes "Show Pilot" with
                // the original extension appended.
                var invalidCharacters = new Regex("[" + Regex.Escape(new string(Path.GetInvalidFileNameChars())) + "]", RegexOptions.IgnoreCase);
                var filename = $"{invalidCharacters.Replace(FullTitle, "")}.{File.Extension.TrimStart('.')}";

                // MoveTo also repoints File at the new path, so File.Name, ToString and a later
                // reload see the new name. Any failure, such as an existing target, returns false.
                File.MoveTo(Path.Combine(File.DirectoryName, filename));
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        private void LoadMediaInfo()
        {
            // Only the file name is parsed, not the directory. The extension is removed as a whole
            // word, so "Show.S01E02.mkv" becomes "Show.S01E02.".
            var filename = RemovalsPattern.Replace(File.Name, "");
            var seriesMatches = Regex.Matches(filename, defaultSeriesPattern, RegexOptions.IgnoreCase);
            // With several candidates the middle one is taken: Count / 2 picks index 1 of 3 and
            // also index 1 of 2.
            var match = seriesMatches.Count > 0 ? seriesMatches[seriesMatches.Count / 2] : null;
            if (match?.Success == true)
            {
                MediaType = Type.Series;
                // Characters other than letters, digits, spaces, apostrophes and hyphens become
                // spaces, so "Show.Name." becomes "Show Name".
                Title = englishTitleCase.ToTitleCase(Regex.Replace(filename.Substring(0, match.Index), defaultTitleRemovals, " ", RegexOptions.IgnoreCase).Trim());
                // Parsed and manual values are written through fields, so no events fire and both
                // start equal; text that does not parse falls back to 0.
                seriesSeason = manualSeason = int.TryParse(match.Groups["season"].Value, out int season) ? season : 0;
                seriesEpisode = manualEpisode = int.TryParse(match.Groups["episode"].Value, out int episode) ? episode : 0;
                // Outside manual mode this stores the freshly formatted title, which now includes
                // the parsed season and episode.
                fullTitle = FullTitle;
            }
            else
            {
                MediaType = Type.Movie;
                Title = englishTitleCase.ToTitleCase(Regex.Replace(filename, defaultTitleRemovals, " ", RegexOptions.IgnoreCase).Trim());
                fullTitle = FullTitle;
            }
        }

        /// <summary>
        /// CallerMemberName supplies the calling setter's name, for example "Title" or
        /// "SeriesSeason".
        /// </summary>
        private void MediaInfoChanged([CallerMemberName] string property = null)
        {
            if (!triggeredUpdate)
            {
                OnMediaInfoChange?.Invoke(this, property);
            }
        }

        private static bool IsValidRegex(string pattern)
        {
            if (string.IsNullOrEmpty(pattern))
                return false;

            try
            {
                // Matching against an empty string is just a way to build the regex; a malformed
                // pattern throws ArgumentException during construction.
                Regex.Match("", pattern);
            }
            catch (ArgumentException)
            {
                return false;
            }

            return true;
        }

        public override string ToString()
        {
            // Reflects the current name on disk after a successful RenameFile.
            return File.Name;
        }
    }
}
