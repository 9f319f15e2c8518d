/*
 * Declares the shared contracts for series search results, episodes and full series with season
 * lookups.
 */
namespace TVAPI.Models
{
    public interface ITVBase
    {
        API.Source InfoSource { get; }
        int SeriesID { get; set; }
        string Name { get; set; }
        string Overview { get; set; }
    }

    public interface ITVSeriesEpisode
    {
        int EpisodeID { get; set; }
        int EpisodeSeason { get; set; }
        int EpisodeNumber { get; set; }
        string Name { get; set; }
        string Overview { get; set; }
    }

    /// <summary>
    /// The type parameter is named ITVSeriesEpisode, so within this interface that name means the
    /// type argument, not the episode interface above.
    /// </summary>
    public interface ITVSeriesInfo<ITVSeriesEpisode> : ITVBase
    {
        string SearchTerm { get; set; }

        System.Collections.Generic.List<ITVSeriesEpisode> Episodes { get; }
        System.Collections.Generic.List<SeasonInfo> Seasons { get; }
        System.Collections.Generic.List<ITVSeriesEpisode> this[int season] { get; }
        ITVSeriesEpisode this[int season, int episode] { get; }
        int SeasonEpisodeTotal(int season);
    }
}
