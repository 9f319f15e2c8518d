/*
 * Runs TVSeriesVM and the TVAPI clients against the local TVServer that the fixture starts,
 * checking what a lookup returns, what it adds to the list and how a found series names a file.
 * Each test builds its own TVSeriesVM, so the counts of entries and added items belong to that
 * test alone.
 */
using System.Linq;
using System.Threading.Tasks;
using EpisodeRenamer7;
using TVAPI.Models;
using Xunit;

namespace TVAPI.Tests
{
    public class TVSeriesVMTests : IClassFixture<TVServerFixture>
    {
        [Fact]
        public async Task TVMazeLookupGivesTheSeriesWithItsEpisodesAndNamesTheFile()
        {
            var added = 0;
            // The handler counts OnAddItem calls, showing how many series the collection took in.
            var vm = new TVSeriesVM((sender, e) => added++);

            var series = await vm.GetTVMazeSeriesInfo("The Lighthouse Keepers");

            Assert.Equal(API.Source.TVMaze, series.InfoSource);
            Assert.Equal("The Lighthouse Keepers", series.SearchTerm);
            Assert.Equal(5, series.Episodes.Count);
            Assert.Equal(new[] { 1, 2 }, series.Seasons.Select(season => season.Season));
            Assert.Equal(3, series[1].Count);
            // A season the series lacks gives a total of 0 rather than an error.
            Assert.Equal(0, series.SeasonEpisodeTotal(3));
            Assert.Equal("8.1", ((TVMazeSeriesInfo)series).Rating);
            Assert.Equal(1, added);
            Assert.Same(series, Assert.Single(vm.TVSeries));

            var info = new MediaInfo("The.Lighthouse.Keepers.S01E02.720p.mkv") { SeriesMatch = series };
            Assert.Equal("The Lighthouse Keepers S01E02 - The Storm", info.FullTitle);
        }

        [Fact]
        public async Task TVDBLookupGathersTheEpisodesOfEveryPage()
        {
            // The fixture sets two episodes a page, so these five episodes span three pages, (5 +
            // 2 - 1) / 2 = 3, and all five only arrive if the client follows each next link.
            var vm = new TVSeriesVM(null);

            var series = await vm.GetTVDBSeriesInfo("The Lighthouse Keepers");

            Assert.Equal(API.Source.TVDB, series.InfoSource);
            Assert.Equal(70101, series.SeriesID);
            Assert.Equal(new[] { "First Light", "The Storm", "Supply Boat", "New Lens", "Last Watch" }, series.Episodes.Select(episode => episode.Name));
            Assert.Equal("Last Watch", series[2, 2].Name);
            // The server sends no genre, and the value reads as empty rather than null.
            Assert.Equal("", ((TVDBSeriesInfo)series).Genre);
        }

        [Fact]
        public async Task SeriesWithoutItsEpisodeListNamesTheEpisodeNotFound()
        {
            // Fetched without episodes, FullEpisodes stays null, as when the episode request fails.
            var series = await API.TVMaze.GetSeriesInfo(101);

            var info = new MediaInfo("The.Lighthouse.Keepers.S01E02.720p.mkv") { SeriesMatch = series };
            info.ReloadMediaInfo();

            Assert.Empty(series.Seasons);
            Assert.Equal("The Lighthouse Keepers S01E02 - Not Found", info.FullTitle);
        }

        [Fact]
        public async Task UnknownTermGivesNullAndAddsNothing()
        {
            var added = 0;
            var vm = new TVSeriesVM((sender, e) => added++);

            // Neither service finds the name, so AddSeries gets null, adds nothing and raises no
            // OnAddItem.
            Assert.Null(await vm.GetTVMazeSeriesInfo("No Such Show"));
            Assert.Null(await vm.GetTVDBSeriesInfo("No Such Show"));
            Assert.Empty(vm.TVSeries);
            Assert.Equal(0, added);
        }

        [Fact]
        public async Task SameSeriesLookedUpTwiceLeavesOneEntry()
        {
            var vm = new TVSeriesVM(null);

            await vm.GetTVMazeSeriesInfo("Northern Line");
            // The server ignores case, so the lower-case term finds the same show; the collection
            // keeps one entry per series ID, and the series returned is the one the list holds.
            var again = await vm.GetTVMazeSeriesInfo("northern line");

            Assert.Same(again, Assert.Single(vm.TVSeries));
            // Unrated and with no IMDb id: both values come back as JSON nulls.
            Assert.Equal("", ((TVMazeSeriesInfo)again).Rating);
            Assert.Null(((TVMazeSeriesInfo)again).IMDbID);
        }
    }
}
