/*
 * Exposes a chosen TV series to a bound view. Setting the series raises change notifications, and
 * each read then rebuilds the season tree and the summary text from the stored series.
 */
using System.Linq;
using TVAPI.Classes;
using TVAPI.Models;

namespace EpisodeRenamer7 {
  public sealed class SeriesSearchVM : System.ComponentModel.INotifyPropertyChanged {
    public ITVSeriesInfo<ITVSeriesEpisode> TVSeriesItem {
      private get { return tvSeriesItem; }
      set {
        tvSeriesItem = value;
        // The notifications name the derived properties, because the series getter is private and
        // bindings read only those.
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SeriesInfo"));
        PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs("SeriesSummary"));
      }
    }

    public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

    public SeriesSearchVMItem[] SeriesInfo {
      get {
        var series = TVSeriesItem;
        return series?.GetSeasons().Select(
          (seasonInfo => {
            // The counter restarts for each season, so numbering is per season. It is padded to
            // two digits, so the third episode shows as "03 - Name".
            int count = 1;
            var seasonNode = new SeriesSearchVMItem(seasonInfo.SeasonDisplay);
            TVSeriesItem[seasonInfo.Season].ForEach((episode => seasonNode.Items.Add(new SeriesSearchVMItem($"{(count++).ToString().PadLeft(2, '0')} - {episode.Name}"))));
            return seasonNode;
          })).ToArray() ?? new SeriesSearchVMItem[0];
      }
    }

    /// <summary>
    /// Removes anything between angle brackets, so "&lt;p&gt;Hi&lt;/p&gt;" becomes "Hi".
    /// </summary>
    public string SeriesSummary => System.Text.RegularExpressions.Regex.Replace(tvSeriesItem?.Overview ?? "No Summary Available.", "<[^>]*>", "");
    private ITVSeriesInfo<ITVSeriesEpisode> tvSeriesItem;
  }
}
