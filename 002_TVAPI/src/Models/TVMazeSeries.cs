/*
 * Maps TVMaze JSON onto the series interfaces through Json.NET: TVMazeSearch carries search
 * results, TVMazeSeriesInfo a full series whose nested externals, network and rating objects land
 * in private dictionaries, and TVMazeSeriesEpisode each episode. Episodes come from FullEpisodes,
 * which is filled separately, and the season members turn them into lists through the
 * TVSeriesExtensions methods.
 */
using TVAPI.Classes;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace TVAPI.Models
{
    public class TVMazeSearch : ITVBase
    {
        #region Base

        /// <summary>
        /// Fixed to TVMaze whatever the JSON holds.
        /// </summary>
        public API.Source InfoSource => API.Source.TVMaze;
        [JsonProperty("id")] public int SeriesID { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("summary")] public string Overview { get; set; }

        #endregion

        /// <summary>
        /// Date that the episodes first aired
        /// </summary>
        [JsonProperty("premiered")]
        public string FirstAired { get; set; }

        /// <summary>
        /// Ended, Running
        /// </summary>
        [JsonProperty("status")] public string SeriesStatus { get; set; }
    }

    public class TVMazeSeriesInfo : ITVSeriesInfo<ITVSeriesEpisode>
    {
        #region Overrides

        /// <summary>
        /// Raw nested JSON objects, filled only through the write-only properties below and read by
        /// IMDbID, Rating and Network.
        /// </summary>
        private Dictionary<string, object> externals;
        private Dictionary<string, object> networkSub;
        private Dictionary<string, object> ratings;

        #region Base

        public API.Source InfoSource => API.Source.TVMaze;

        #endregion

        [JsonProperty("id")] public int SeriesID { get; set; }
        /// <summary>
        /// Null when the "externals" object was not deserialized or its "imdb" key is missing or null.
        /// </summary>
        [JsonIgnore] public string IMDbID => externals?.ContainsKey("imdb") == true ? externals["imdb"]?.ToString() : null;
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("summary")] public string Overview { get; set; }
        /// <summary>
        /// Unlike IMDbID and Network, an absent rating gives an empty string rather than null.
        /// </summary>
        [JsonIgnore] public string Rating => ratings?.ContainsKey("average") != true ? "" : ratings["average"]?.ToString() ?? "";
        [JsonProperty("premiered")] public string FirstAired { get; set; }
        /// <summary>
        /// Null when no network object was deserialized or it lacks a "name" key.
        /// </summary>
        [JsonIgnore] public string Network => networkSub?.ContainsKey("name") == true ? networkSub["name"].ToString() : null;
        [JsonProperty("status")] public string Status { get; set; }
        /// <summary>
        /// Write-only, so Json.NET can fill the field but serialization does not write these
        /// objects back.
        /// </summary>
        [JsonProperty("externals")] public Dictionary<string, object> Externals { set => externals = value; }
        [JsonProperty("network")] public Dictionary<string, object> NetworkSub { set => networkSub = value; }
        /// <summary>
        /// Private, yet still set during deserialization because the JsonProperty attribute opts it
        /// in.
        /// </summary>
        [JsonProperty("rating")] private Dictionary<string, object> Ratings { set => ratings = value; }

        #endregion

        #region Additional

        /// <summary>
        /// Ignored by Json.NET, so it stays null until it is assigned separately, or when the
        /// episode request fails; Episodes and every season lookup read it as no episodes then.
        /// </summary>
        [JsonIgnore] public List<TVMazeSeriesEpisode> FullEpisodes { get; set; }

        #endregion

        #region Exts

        /// <summary>
        /// Recomputed from Episodes on every access.
        /// </summary>
        public List<SeasonInfo> Seasons => this.GetSeasons();
        /// <summary>
        /// Builds a new list each call, so adding to the result does not change FullEpisodes.
        /// </summary>
        public List<ITVSeriesEpisode> Episodes => FullEpisodes?.Cast<ITVSeriesEpisode>().ToList() ?? new List<ITVSeriesEpisode>();
        public string SearchTerm { get; set; }
        public ITVSeriesEpisode this[int season, int episode] => this.GetSeasonEpisode(season, episode);
        /// <summary>
        /// Null when no episode belongs to that season.
        /// </summary>
        public List<ITVSeriesEpisode> this[int season] => this.GetSeasonEpisodes(season);
        /// <summary>
        /// Highest episode number in the season, or 0 when it has none.
        /// </summary>
        public int SeasonEpisodeTotal(int season) => this.GetSeasonEpisodeTotal(season);

        #endregion
    }

    public class TVMazeSeriesEpisode : ITVSeriesEpisode
    {
        [JsonProperty("id")] public int EpisodeID { get; set; }

        /// <summary>
        /// Season Number
        /// </summary>
        [JsonProperty("season")]
        public int EpisodeSeason { get; set; }

        /// <summary>
        /// Episode Number
        /// </summary>
        [JsonProperty("number")]
        public int EpisodeNumber { get; set; }

        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("summary")] public string Overview { get; set; }

        /// <summary>
        /// Air date and time are kept as the raw JSON strings, unparsed.
        /// </summary>
        [JsonProperty("airdate")] public string AirDate { get; set; }
        [JsonProperty("airtime")] public string AirTime { get; set; }
    }
}
