using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Newtonsoft.Json;
using TVAPI.Classes;

// our models are acting as database models, thus properties may end like IDs, etc
// this should never cause the system an issue, but IDE's might complain
// ReSharper disable InconsistentNaming

namespace TVAPI.Models
{
    /// <summary>
    /// This is the body of the TVDB /login POST. Only the JsonProperty names are sent, so renaming
    /// the properties is safe but changing those attribute names breaks the login.
    /// </summary>
    public class TVDBAuthentication
    {
        /// <summary>
        /// The API key for the TheTVDB account.
        /// </summary>
        [JsonProperty("apikey")]
        public string APIKey { get; }

        /// <summary>
        /// The username of the TheTVDB account.
        /// </summary>
        [JsonProperty("username")]
        public string Username { get; }

        /// <summary>
        /// The user key of the TheTVDB account.
        /// </summary>
        [JsonProperty("userkey")]
        public string UserKey { get; }

        /// <summary>
        /// An empty constructor, kept so the class can be created without arguments. The properties
        /// are get-only, so an object made this way keeps them null.
        /// </summary>
        public TVDBAuthentication()
        {
        }

        /// <summary>
        /// The three-argument form chains to the empty constructor first and then sets the get-only
        /// credentials, which are fixed from then on.
        /// </summary>
        public TVDBAuthentication(string apiKey, string username, string userKey) : this()
        {
            // The key that identifies the calling application to TVDB.
            APIKey = apiKey;
            // The TVDB account's username.
            Username = username;
            // The account's user key, sent together with the username.
            UserKey = userKey;
        }
    }

    /// <summary>
    /// The token comes from the login response and is sent back as "Bearer {token}" on every later
    /// TVDB request.
    /// </summary>
    public class TVDBToken
    {
        /// <summary>
        /// The authentication token used to authenticate API requests.
        /// </summary>
        [JsonProperty("token")]
        public string Token { get; set; }
    }

    /// <summary>
    /// This is one entry of the "data" array from /search/series. SearchShow keeps only the first
    /// entry.
    /// </summary>
    public class TVDBSearch : ITVBase
    {
        /// <summary>
        /// The source of the provided information.
        /// </summary>
        public API.Source InfoSource => API.Source.TVDB;

        /// <summary>
        /// The TVDB API series ID.
        /// </summary>
        [JsonProperty("id")]
        public int SeriesID { get; set; }

        /// <summary>
        /// The name of the series.
        /// </summary>
        [JsonProperty("seriesName")]
        public string Name { get; set; }

        /// <summary>
        /// The current overview of the series.
        /// </summary>
        [JsonProperty("overview")]
        public string Overview { get; set; }

        /// <summary>
        /// Any aliases known for the series.
        /// </summary>
        [JsonProperty("aliases")]
        public List<string> Aliases { get; set; }

        /// <summary>
        /// The banner image for the series.
        /// </summary>
        [JsonProperty("banner")]
        public string Banner { get; set; }

        /// <summary>
        /// The date the series first aired.
        /// </summary>
        [JsonProperty("firstAired")]
        public string FirstAired { get; set; }

        /// <summary>
        /// The status of the series, such as if it is ended or currently running.
        /// </summary>
        [JsonProperty("status")]
        public string SeriesStatus { get; set; }
    }

    /// <summary>
    /// The series record from /series/{id}. Episodes are not part of that response; they are filled
    /// in separately through FullEpisodes.
    /// </summary>
    public class TVDBSeriesInfo : ITVSeriesInfo<ITVSeriesEpisode>, ITVBase
    {
        /// <summary>
        /// The base information source, TVDB.
        /// </summary>
        public API.Source InfoSource => API.Source.TVDB;

        /// <summary>
        /// The TVDB API series ID.
        /// </summary>
        [JsonProperty("id")]
        public int SeriesID { get; set; }

        /// <summary>
        /// The IMDB ID of the show.
        /// </summary>
        [JsonProperty("imdbId")]
        public string IMDbID { get; set; }

        /// <summary>
        /// The name of the TV Show.
        /// </summary>
        [JsonProperty("seriesName")]
        public string Name { get; set; }

        /// <summary>
        /// An overview of the show.
        /// </summary>
        [JsonProperty("overview")]
        public string Overview { get; set; }

        /// <summary>
        /// The rating of the show.
        /// </summary>
        [JsonProperty("rating")]
        public string Rating { get; set; }

        /// <summary>
        /// The date the series was added to the API.
        /// </summary>
        [JsonProperty("added")]
        public string Added { get; set; }

        /// <summary>
        /// Whatever day of the week that the TV show airs on.
        /// </summary>
        [JsonProperty("airsDayOfWeek")]
        public string AirsDayOfWeek { get; set; }

        /// <summary>
        /// Whatever time the TV show airs on.
        /// </summary>
        [JsonProperty("airsTime")]
        public string AirsTime { get; set; }

        /// <summary>
        /// A collection of any aliases used by the TV show.
        /// </summary>
        [JsonProperty("aliases")]
        public List<string> Aliases { get; set; }

        /// <summary>
        /// User defined information for an image banner for this show.
        /// </summary>
        [JsonProperty("banner")]
        public string Banner { get; set; }

        /// <summary>
        /// The genres of the show.
        /// </summary>
        [JsonIgnore]
        public string Genre => string.Join(", ", genres ?? new string[0]);
        /// <summary>
        /// genres stays null until the JSON carries "genre"; a record with no genre list, like one
        /// with an empty list, gives an empty string.
        /// </summary>
        private string[] genres;
        /// <summary>
        /// This property is write-only, so Json.NET can fill it during deserialization but it is
        /// never written back out. Readers use Genre, which joins the values, for example
        /// ["Drama","Crime"] becomes "Drama, Crime".
        /// </summary>
        [JsonProperty("genre")]
        public string[] Genres
        {
            // The incoming array is stored as given. Genre joins it afresh on every read.
            set => genres = value;
        }

        /// <summary>
        /// The date when the TV show first aired on TV.
        /// </summary>
        [JsonProperty("firstAired")]
        public string FirstAired { get; set; }

        /// <summary>
        /// The date time when the series information will stop caching for the API.
        /// </summary>
        [JsonProperty("lastUpdated")]
        public string LastUpdated { get; set; }

        /// <summary>
        /// The TV network of the show.
        /// </summary>
        [JsonProperty("network")]
        public string Network { get; set; }

        /// <summary>
        /// The current status of the show.
        /// </summary>
        [JsonProperty("status")]
        public string Status { get; set; }

        /// <summary>
        /// The full list of episodes for the TV show.
        /// </summary>
        [JsonIgnore]
        public List<TVDBSeriesEpisode> FullEpisodes { get; set; }

        /// <summary>
        /// The full list of episodes for the TV show, empty while FullEpisodes is null.
        /// </summary>
        [JsonIgnore]
        public List<ITVSeriesEpisode> Episodes => FullEpisodes?.Cast<ITVSeriesEpisode>().ToList() ?? new List<ITVSeriesEpisode>();

        /// <summary>
        /// The search term, that is normally used by the parser, to try and find this series.
        /// </summary>
        public string SearchTerm { get; set; }

        /// <summary>
        /// Retrieve all seasons for the provided TV show.
        /// </summary>
        public List<SeasonInfo> Seasons => this.GetSeasons();

        /// <summary>
        /// Get the total number of episodes for the provided season.
        /// </summary>
        /// <param name="season">The season to return the episode total for.</param>
        /// <returns></returns>
        public int SeasonEpisodeTotal(int season) => this.GetSeasonEpisodeTotal(season);

        /// <summary>
        /// Gets the episode list for the provided season.
        /// </summary>
        /// <param name="season">The season to return the episodes for.</param>
        /// <returns></returns>
        public List<ITVSeriesEpisode> this[int season] => this.GetSeasonEpisodes(season);

        /// <summary>
        /// Gets the information for the provided episode and season.
        /// </summary>
        /// <param name="season">The season to get information for.</param>
        /// <param name="episode">The episode to get information for (requires season to be defined).</param>
        /// <returns></returns>
        public ITVSeriesEpisode this[int season, int episode] => this.GetSeasonEpisode(season, episode);
    }

    /// <summary>
    /// One entry from a paged /series/{id}/episodes response. Season and episode numbers follow
    /// aired order, and DVDSeason is a separate numbering that may be absent.
    /// </summary>
    public class TVDBSeriesEpisode : ITVSeriesEpisode
    {
        /// <summary>
        /// The unique API ID for the particular episode.
        /// </summary>
        [JsonProperty("id")]
        public int EpisodeID { get; set; }

        /// <summary>
        /// The absolute number of the episode.
        /// </summary>
        [JsonProperty("absoluteNumber")]
        public int? AbsoluteNumber { get; set; }

        /// <summary>
        /// The season the episode.
        /// </summary>
        [JsonProperty("airedSeason")]
        public int EpisodeSeason { get; set; }

        /// <summary>
        /// The episode number of the episode.
        /// </summary>
        [JsonProperty("airedEpisodeNumber")]
        public int EpisodeNumber { get; set; }

        /// <summary>
        /// The name of the episode.
        /// </summary>
        [JsonProperty("episodeName")]
        public string Name { get; set; }

        /// <summary>
        /// An overview of the episode in question.
        /// </summary>
        [JsonProperty("overview")]
        public string Overview { get; set; }

        /// <summary>
        /// The date the episode first aired.
        /// </summary>
        [JsonProperty("firstAired")]
        public string FirstAired { get; set; }

        /// <summary>
        /// The date time when the API information will stop caching for the episode.
        /// </summary>
        [JsonProperty("lastUpdated")]
        public string LastUpdated { get; set; }

        /// <summary>
        /// The internal DVD season ID.
        /// </summary>
        [JsonProperty("dvdSeason")]
        public int? DVDSeason { get; set; }
    }
}
