/*
 * Checks how MediaInfo reads a file name: the type it picks, the title, season and episode it
 * pulls out, how the static settings IncludeYearCheck and OtherRemovalsPattern change that, and
 * how RenameFile moves the file on disk. Each test that changes a setting puts it back in a
 * finally block, since the other tests expect the year check on and no removal pattern.
 */
using System.IO;
using TVAPI.Models;
using Xunit;

// MediaInfo's settings are static, so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace TVAPI.Tests
{
    public class MediaInfoTests
    {
        [Fact]
        public void SeriesNameGivesTitleSeasonAndEpisode()
        {
            // No SeriesMatch is set, so FullTitle ends in "Not Found" where the episode name would
            // go.
            var info = new MediaInfo("Show.Name.S02E05.720p.mkv");

            Assert.Equal(MediaInfo.Type.Series, info.MediaType);
            Assert.Equal("Show Name", info.Title);
            Assert.Equal(2, info.SeriesSeason);
            Assert.Equal(5, info.SeriesEpisode);
            Assert.Equal("Show Name S02E05 - Not Found", info.FullTitle);
        }

        [Fact]
        public void YearIsStrippedFromMoviesOnlyWhileIncludeYearCheckIsOn()
        {
            var movie = new MediaInfo("Some.Movie.2019.1080p.mkv");
            Assert.Equal(MediaInfo.Type.Movie, movie.MediaType);
            Assert.Equal("Some Movie", movie.FullTitle);
            // A media extension inside a word stays: "avi" in "Gravity".
            Assert.Equal("Gravity", new MediaInfo("Gravity.2013.mkv").Title);

            // With the check off, the year no longer marks a movie but is read as season and
            // episode: 2019 gives season 201, episode 9, and the file counts as a series.
            MediaInfo.IncludeYearCheck = false;
            try
            {
                var series = new MediaInfo("Some.Movie.2019.1080p.mkv");
                Assert.Equal(MediaInfo.Type.Series, series.MediaType);
                Assert.Equal("Some Movie", series.Title);
                Assert.Equal(201, series.SeriesSeason);
                Assert.Equal(9, series.SeriesEpisode);
            }
            finally
            {
                MediaInfo.IncludeYearCheck = true;
            }
        }

        [Fact]
        public void OtherRemovalsPatternIsRemovedAndAnInvalidOneIsStoredAsEmpty()
        {
            try
            {
                MediaInfo.OtherRemovalsPattern = "Extended";
                Assert.Equal("Some Movie", new MediaInfo("Some.Movie.Extended.mkv").Title);

                // An invalid regular expression is not kept: the setting reads back as empty, and
                // nothing is removed from the title.
                MediaInfo.OtherRemovalsPattern = "(";
                Assert.Equal("", MediaInfo.OtherRemovalsPattern);
                Assert.Equal("Some Movie Extended", new MediaInfo("Some.Movie.Extended.mkv").Title);
            }
            finally
            {
                MediaInfo.OtherRemovalsPattern = "";
            }
        }

        [Fact]
        public void RenameFileKeepsTheExtensionAndLeavesTheFileWhenTheNameIsTaken()
        {
            // A fresh folder for each run keeps the rename away from real files; it is deleted
            // with all its contents in finally.
            var folder = Directory.CreateTempSubdirectory().FullName;
            try
            {
                var first = Path.Combine(folder, "Show.Name.S02E05.720p.mkv");
                var second = Path.Combine(folder, "Show_Name_S02E05.mkv");
                File.WriteAllText(first, "");
                File.WriteAllText(second, "");

                var renamed = new MediaInfo(first);
                // The new name is FullTitle with the original extension, and the File property
                // follows the file to its new path.
                Assert.True(renamed.RenameFile());
                Assert.True(File.Exists(Path.Combine(folder, "Show Name S02E05 - Not Found.mkv")));
                Assert.Equal(Path.Combine(folder, "Show Name S02E05 - Not Found.mkv"), renamed.File.FullName);
                Assert.False(File.Exists(first));

                // This name parses to the same FullTitle, which the first rename now holds, so
                // RenameFile returns false and leaves the file in place.
                Assert.False(new MediaInfo(second).RenameFile());
                Assert.True(File.Exists(second));
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}
