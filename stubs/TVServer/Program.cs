// Stand-in for the two web services that TVAPI calls, TVMaze and TVDB, which can't be reached from
// here. It loads the shows in shows.json beside it and computes every answer from them, under the
// routes and JSON names that TVAPI reads. The TVDB page size is the setting PageSize (100 unless set).
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.RegularExpressions;

var app = WebApplication.CreateBuilder(args).Build();
var pageSize = app.Configuration.GetValue("PageSize", 100);
var shows = JsonSerializer.Deserialize<ShowData>(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "shows.json")),
    new JsonSerializerOptions(JsonSerializerDefaults.Web))!.Shows;
var tokens = new ConcurrentDictionary<string, bool>();

// Case and punctuation are ignored when names are compared.
string Normalize(string? text) => Regex.Replace(Regex.Replace((text ?? "").ToLowerInvariant(), @"[^\w\s]", ""), @"\s+", " ").Trim();
List<Show> Matching(string? query) => shows.Where(show => Normalize(show.Name).Contains(Normalize(query))).ToList();

// TVMaze: no sign-in.
object TVMazeShow(Show show) => new { id = show.TVMazeId, name = show.Name, summary = show.Summary, premiered = show.FirstAired, status = show.Status,
    rating = new { average = show.Rating }, externals = new { imdb = show.Imdb } };

app.MapGet("/singlesearch/shows", (string? q) =>
{
    // The best match is the show of that very name, else the first whose name holds the query.
    var matches = Matching(q);
    var best = matches.FirstOrDefault(show => Normalize(show.Name) == Normalize(q)) ?? matches.FirstOrDefault();
    return best == null ? Results.NotFound() : Results.Ok(TVMazeShow(best));
});
app.MapGet("/shows/{id:int}", (int id) =>
    shows.FirstOrDefault(show => show.TVMazeId == id) is Show show ? Results.Ok(TVMazeShow(show)) : Results.NotFound());
app.MapGet("/shows/{id:int}/episodes", (int id) =>
    shows.FirstOrDefault(show => show.TVMazeId == id) is Show show
        ? Results.Ok(show.Episodes.Select((episode, index) => new
        {
            id = show.TVMazeId * 1000 + index + 1, season = episode.Season, number = episode.Number,
            name = episode.Name, summary = episode.Summary, airdate = episode.AirDate
        }))
        : Results.NotFound());

// TVDB: every route but /login needs "Authorization: Bearer <a token issued here>".
object TVDBShow(Show show) => new { id = show.TVDBId, seriesName = show.Name, overview = show.Summary, firstAired = show.FirstAired, status = show.Status };

app.MapPost("/login", (Login login) =>
{
    if (string.IsNullOrEmpty(login.ApiKey))
        return Results.Unauthorized();
    var token = Guid.NewGuid().ToString("N");
    tokens[token] = true;
    return Results.Ok(new { token });
});

var tvdb = app.MapGroup("/").AddEndpointFilter(async (context, next) =>
{
    var header = context.HttpContext.Request.Headers.Authorization.ToString();
    return header.StartsWith("Bearer ") && tokens.ContainsKey(header["Bearer ".Length..])
        ? await next(context)
        : Results.Unauthorized();
});
tvdb.MapGet("/search/series", (string? name) =>
    Matching(name) is { Count: > 0 } matches ? Results.Ok(new { data = matches.Select(TVDBShow) }) : Results.NotFound());
tvdb.MapGet("/series/{id:int}", (int id) =>
    shows.FirstOrDefault(show => show.TVDBId == id) is Show show ? Results.Ok(new { data = TVDBShow(show) }) : Results.NotFound());
tvdb.MapGet("/series/{id:int}/episodes", (int id, int? page) =>
{
    if (shows.FirstOrDefault(show => show.TVDBId == id) is not Show show)
        return Results.NotFound();
    var last = Math.Max(1, (show.Episodes.Count + pageSize - 1) / pageSize);
    var number = page ?? 1;
    if (number < 1 || number > last)
        return Results.NotFound();
    return Results.Ok(new
    {
        data = show.Episodes.Select((episode, index) => new
        {
            id = show.TVDBId * 1000 + index + 1, airedSeason = episode.Season, airedEpisodeNumber = episode.Number,
            episodeName = episode.Name, overview = episode.Summary, firstAired = episode.AirDate
        }).Skip((number - 1) * pageSize).Take(pageSize),
        links = new { first = 1, last, next = number < last ? number + 1 : (int?)null }
    });
});

app.Run();

record ShowData(List<Show> Shows);
record Show(int TVMazeId, int TVDBId, string Name, string Summary, string FirstAired, string Status, List<Episode> Episodes, double? Rating, string? Imdb);
record Episode(int Season, int Number, string Name, string Summary, string AirDate);
record Login(string? ApiKey, string? Username, string? UserKey);
