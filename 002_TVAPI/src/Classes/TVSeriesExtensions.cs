/*
 * Derives seasons and per-season episodes from Episodes; the total and single-episode lookups
 * build on GetSeasonEpisodes.
 */
using TVAPI.Models;
using System.Collections.Generic;
using System.Linq;

namespace TVAPI.Classes
{
    /// <summary>
    /// Extensions for the ITVSeriesInfo class (builds new lists/arrays based on the main object)
    /// </summary>
    public static class TVSeriesExtensions
    {
        /// <summary>
        /// Episodes in seasons 2, 1, 2 give SeasonInfo for 1 then 2.
        /// </summary>
        public static List<SeasonInfo> GetSeasons(this ITVSeriesInfo<ITVSeriesEpisode> series)
            => series.Episodes.Select(x => x.EpisodeSeason).Distinct().OrderBy(x => x).Select(x => new SeasonInfo(x)).ToList();

        /// <summary>
        /// Returns the highest episode number, not a count: numbers 1, 2, 5 give 5, and an absent
        /// season gives 0.
        /// </summary>
        public static int GetSeasonEpisodeTotal(this ITVSeriesInfo<ITVSeriesEpisode> series, int season)
            => series.GetSeasonEpisodes(season)?.Max(x => x.EpisodeNumber) ?? 0;

        /// <summary>
        /// Null when no episode has that season, not an empty list.
        /// </summary>
        public static List<ITVSeriesEpisode> GetSeasonEpisodes(this ITVSeriesInfo<ITVSeriesEpisode> series, int season)
            => series?.Episodes.GroupBy(x => x.EpisodeSeason).FirstOrDefault(x => x.Key == season)?.OrderBy(x => x.EpisodeNumber).ToList();

        public static ITVSeriesEpisode GetSeasonEpisode(this ITVSeriesInfo<ITVSeriesEpisode> series, int season, int episode)
            => series.GetSeasonEpisodes(season)?.FirstOrDefault(x => x.EpisodeNumber == episode);
    }
}
