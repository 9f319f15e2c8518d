/*
 * Holds TV series keyed by SeriesID: Add, also used by the copying constructor, replaces any entry
 * with the same ID instead of appending, then raises OnAddItem.
 */
using TVAPI.Models;
using System;
using System.Collections.Generic;
using System.Linq;

namespace TVAPI.Classes
{
    public class TVSeriesCollection<T> : List<T> where T : ITVSeriesInfo<ITVSeriesEpisode>
    {
        public EventHandler OnAddItem;

        public TVSeriesCollection() : base()
        {
        }

        public TVSeriesCollection(IEnumerable<T> items) : this()
            => items.ToList().ForEach(x => Add(x));

        public T Add(T series)
        {
            if (series == null)
            {
                return series;
            }

            T value = Count <= 0 ? default(T) : this[series?.SeriesID ?? -1];
            if (value == null)
            {
                base.Add(series);
            }
            else
            {
                // IndexOf gives the position that the base indexer needs.
                base[IndexOf(value)] = series;
            }

            OnAddItem?.Invoke(this, EventArgs.Empty);
            return series;
        }

        /// <summary>
        /// Hides List's positional indexer: this[0] finds the series with SeriesID 0, which Add
        /// uses for its lookup.
        /// </summary>
        public T this[int seriesID] => this.FirstOrDefault(x => x?.SeriesID == seriesID);
        public T this[string name] => this.FirstOrDefault(x => x?.Name == name);
    }
}
