using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using TVAPI;
using TVAPI.Classes;
using TVAPI.Models;

namespace EpisodeRenamer7
{
	/// <summary>
	/// Looks shows up on TVMaze and TVDB and keeps every series found, one entry per series ID.
	/// </summary>
	public class TVSeriesVM
	{
		private readonly TVSeriesCollection<ITVSeriesInfo<ITVSeriesEpisode>> tvSeries = new TVSeriesCollection<ITVSeriesInfo<ITVSeriesEpisode>>();

		/// <summary>
		/// A copy of the series found so far, so readers never see the collection change under them.
		/// </summary>
		public List<ITVSeriesInfo<ITVSeriesEpisode>> TVSeries
		{
			get
			{
				lock (this.tvSeries)
					return this.tvSeries.ToList();
			}
		}

		public TVSeriesVM(EventHandler onAddItem)
		{
			this.tvSeries.OnAddItem = onAddItem;
		}

		// Lookups run on the thread pool, so the UI thread never waits for the lock while an
		// OnAddItem handler that holds it waits for the UI thread.
		public Task<ITVSeriesInfo<ITVSeriesEpisode>> GetTVMazeSeriesInfo(string term) => Task.Run(async () =>
		{
			var search = await API.TVMaze.SearchShow(term);
			return this.AddSeries(term, search == null ? null : await API.TVMaze.GetSeriesInfo(search, includeEpisodes: true));
		});

		public Task<ITVSeriesInfo<ITVSeriesEpisode>> GetTVDBSeriesInfo(string term) => Task.Run(async () =>
		{
			var search = await API.TVDB.SearchShow(term);
			return this.AddSeries(term, search == null ? null : await API.TVDB.GetSeriesInfo(search, includeEpisodes: true));
		});

		/// <summary>
		/// Adds a found series with the term it was found by; a series not found adds nothing.
		/// Up to three lookups run at once, so adding takes the lock.
		/// </summary>
		private ITVSeriesInfo<ITVSeriesEpisode> AddSeries(string term, ITVSeriesInfo<ITVSeriesEpisode> series)
		{
			if (series == null)
				return null;

			series.SearchTerm = term;
			lock (this.tvSeries)
				return this.tvSeries.Add(series);
		}
	}
}
