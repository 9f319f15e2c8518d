/*
 * Wraps a season number with a two-digit label, e.g. 3 shows as "Season 03" and 12 as "Season 12".
 */
using TVAPI.Classes;
using Newtonsoft.Json;
using NLog;

namespace TVAPI.Models
{
    public class SeasonInfo
    {
        public int Season { get; set; }
        public string SeasonDisplay => string.Format("Season {0}", Season.ToString().PadLeft(2, '0'));

        public SeasonInfo(int season)
        {
            Season = season;
        }
    }
}
