using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Web;
using Newtonsoft.Json;
using NLog;

namespace TVAPI
{
    /// <summary>
    /// A collection of API calls to retrieve information for TV Shows and Movies.<para/>
    /// What differentiates this API from similar ones is each time a function is used, along with returning the data,
    /// it will store the source of where the data came from, in case it needs to do further lookings in the future, or
    /// something else along those lines. O_O
    /// </summary>
    /// <remarks>
    /// Assisted using the TvDbLib library for an example of how to use the API (which is
    /// undocumented) since it was reverse engineered years ago on the original 'V1' API.
    /// </remarks>
    public static class API
    {
        /// <summary>
        /// The current instance of the logger to use.
        /// </summary>
        private static Logger logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Perform an HTTP GET request to the provided URL.
        /// </summary>
        /// <typeparam name="T">The type of object to deserialize from the response stream.</typeparam>
        /// <param name="client">The current instance of the web client.</param>
        /// <param name="path">The URL path to perform the GET request at.</param>
        /// <param name="parameters">An optional dictionary of query string values to include in the request.</param>
        /// <param name="headers">An optional dictionary of headers to include in the request.</param>
        /// <returns></returns>
        private static async Task<T> GetCall<T>(this HttpClient client,
            string path, Dictionary<string, string> parameters = null,
            Dictionary<string, string> headers = null)
        {
            // Any failure, including a non-success status (EnsureSuccessStatusCode throws rather
            // than returning false), lands in the catch below, so callers only ever see a null or
            // default result and must check for it. The headers argument is accepted but never
            // applied to the request.
            try
            {
                // format the URL to perform the GET request with
                var url = FormatPath(path, parameters);

                // ReSharper disable once UseAwaitUsing

                // perform the request and go through the response
                using (var response = await client.GetAsync(url))
                    // make sure the request was returned as successful
                    if (response.EnsureSuccessStatusCode().IsSuccessStatusCode)
                        // deserialize the JSON string into the proper object
                        return await response.Content.ReadAsStringAsync().ContinueWith(respStr =>
                            JsonConvert.DeserializeObject<T>(respStr.Result));
            }
            catch (Exception e)
            {
                // Errors are logged and swallowed so a single failed lookup does not take down the
                // caller; the price is that a network error and an empty answer look the same to
                // whoever called.
                logger.Error(e);
            }

            // something happened, output a null
            return default;
        }

        /// <summary>
        /// A paginated GET request that will loop and fetch all pages until there is no further page to retrieve.
        /// </summary>
        /// <typeparam name="T">The type of object to deserialized from the response paginated object.</typeparam>
        /// <param name="client">The current instance of the web client.</param>
        /// <param name="path">The URL path to perform the GET request at.</param>
        /// <param name="parameters">An optional dictionary of query string values to include in the request.</param>
        /// <param name="headers">An optional dictionary of headers to include in the request.</param>
        /// <returns></returns>
        private static async Task<List<T>> GetPagedCall<T>(this HttpClient client,
            string path, Dictionary<string, string> parameters = null,
            Dictionary<string, string> headers = null)
        {
            // Pages are requested one after another, and each request needs the previous page's
            // Next value, so they cannot run in parallel. If any page fails, the whole call
            // returns null rather than the pages already gathered.
            try
            {
                // keep track of the page information and the items retrieved
                PaginatedInfo info = null;
                // The items from every page go into this one list in page order. A page with no
                // items adds nothing, but the loop still follows its links.
                var items = new List<T>();

                // loop until there is no further page to retrieve
                do
                {
                    // copy the parameters and add the page to retrieve
                    var paramsCopy = new Dictionary<string, string>(parameters ?? new Dictionary<string, string>())
                    {
                        {"page", $"{info?.Next ?? 1}"}
                    };

                    // format the URL to perform the GET request with
                    var url = FormatPath(path, paramsCopy);

                    // ReSharper disable once UseAwaitUsing

                    // perform the request and go through the response
                    using (var response = await client.GetAsync(url))
                        // make sure the request was returned as successful
                        if (response.EnsureSuccessStatusCode().IsSuccessStatusCode)
                        {
                            // deserialize the JSON string into the proper object
                            await response.Content.ReadAsStringAsync().ContinueWith(respStr =>
                            {
                                // grab the response object
                                var apiResponse = JsonConvert.DeserializeObject<APIPaginated<T>>(respStr.Result);

                                // set the API page information
                                info = apiResponse.PageInfo;

                                // add the information retrieved from the 'data' object of the response
                                items.AddRange(apiResponse.Items);
                            });
                        }
                } while (info?.Next <= info?.Last);

                // return the collection of items
                return items;
            }
            catch (Exception e)
            {
                // Reaching here drops every page already collected. A partial episode list is
                // never returned; the result is null.
                logger.Error(e);
            }

            // return a null object
            return null;

        }

        /// <summary>
        /// Perform an HTTP POST request to the provided URL.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="client">The current instance of the web client.</param>
        /// <param name="path">The URL path to perform the POST request at.</param>
        /// <param name="bodyContent">The body content to deserialize from the provided object.</param>
        /// <param name="parameters">An optional dictionary of query string values to include in the request.</param>
        /// <param name="headers">An optional dictionary of headers to include in the request.</param>
        /// <returns></returns>
        private static async Task<T> PostCall<T>(this HttpClient client,
            string path, object bodyContent, Dictionary<string, string> parameters = null,
            Dictionary<string, string> headers = null)
        {
            // A non-success status or a JSON body that fails to deserialize is logged and turned
            // into default(T). Authenticate relies on this null to detect a failed login.
            try
            {
                // serialize the object to be a JSON body
                var requestBody = new StringContent(JsonConvert.SerializeObject(bodyContent), Encoding.UTF8,
                    "application/json");

                // ReSharper disable once UseAwaitUsing

                // make the request and get the response
                using (var response =
                    await client.PostAsync(FormatPath(path, parameters), requestBody))
                    // make sure the request was returned as successful
                    if (response.EnsureSuccessStatusCode().IsSuccessStatusCode)
                        // deserialize the JSON string into the proper object
                        return await response.Content.ReadAsStringAsync().ContinueWith(respStr =>
                            JsonConvert.DeserializeObject<T>(respStr.Result));
            }
            catch (Exception e)
            {
                logger.Error(e);
            }

            // This is reached only after a caught exception, because EnsureSuccessStatusCode
            // throws on failure instead of letting the if fall through.
            return default;
        }

        /// <summary>
        /// Formats the provided URL with any parameters that have been specified to be appended onto a query string.
        /// </summary>
        /// <param name="path">The path to format.</param>
        /// <param name="parameters">The parameters to append onto it, if defined.</param>
        /// <returns></returns>
        private static string FormatPath(string path, Dictionary<string, string> parameters) =>
            path.TrimEnd('/') + (parameters != null
                ? "?" + string.Join("&", parameters.Select(x => x.Key + "=" + HttpUtility.UrlEncode(x.Value)))
                : "");

        /// <summary>
        /// A collection of API calls related to The TVMaze API.
        /// </summary>
        /// <remarks>
        /// This entire API does not require authentication, so information can be accessed without issue, although
        /// reasonable request limitation still apply.
        /// </remarks>
        public static class TVMaze
        {
            /// <summary>
            /// One shared client serves every TVMaze call. The service needs no sign-in, so nothing
            /// is ever added to its headers. TVMAZE_URL, where it is set, gives the service's address.
            /// </summary>
            private static HttpClient client = new HttpClient {BaseAddress = new Uri(Environment.GetEnvironmentVariable("TVMAZE_URL") ?? "http://api.tvmaze.com")};

            /// <summary>
            /// singlesearch returns at most one best match for the query. When nothing matches the
            /// service answers with an error status, so GetCall logs it and returns null.
            /// </summary>
            public static async Task<Models.TVMazeSearch> SearchShow(string showName)
                => await client.GetCall<Models.TVMazeSearch>("/singlesearch/shows",
                    new Dictionary<string, string> {{"q", showName}});

            /// <summary>
            /// Get series information from the provided series ID, TVMaze ID.
            /// </summary>
            /// <param name="seriesID">The TVMaze API ID of the series to retrieve information for.</param>
            /// <param name="includeEpisodes">Should the entire series episode list be retrieved as part of the result.</param>
            /// <returns></returns>
            public static async Task<Models.TVMazeSeriesInfo> GetSeriesInfo(int seriesID,
                bool includeEpisodes = false) => await client.GetCall<Models.TVMazeSeriesInfo>(
                $"/shows/{seriesID}").ContinueWith(task =>
            {
                // grab the results from the retrieval
                var seriesInfo = task.Result;

                // should we include the episodes
                if (includeEpisodes && seriesInfo != null)
                    // hold up until it completes
                    GetSeriesEpisodes(seriesInfo).Wait();

                // output the series info data
                return seriesInfo;
            });

            /// <summary>
            /// Get series information from the provided series information, TVMaze API.
            /// </summary>
            /// <param name="series">The TVMaze API instance of the series.</param>
            /// <param name="includeEpisodes">Should the entire series episode list be retrieved as part of the result.</param>
            /// <returns></returns>
            public static async Task<Models.TVMazeSeriesInfo> GetSeriesInfo(Models.TVMazeSearch series,
                bool includeEpisodes = false) => await GetSeriesInfo(series.SeriesID, includeEpisodes);

            /// <summary>
            /// Retrieve a list of episodes from the provided series ID, TVMaze ID.
            /// </summary>
            /// <param name="seriesID">The TVMaze API ID of the series to retrieve information for.</param>
            /// <returns></returns>
            public static async Task<List<Models.TVMazeSeriesEpisode>> GetSeriesEpisodes(int seriesID) =>
                await client.GetCall<List<Models.TVMazeSeriesEpisode>>($"/shows/{seriesID}/episodes");

            /// <summary>
            /// Retrieve a list of episodes from the provided series information, TVMaze API.
            /// </summary>
            /// <param name="seriesInfo">The TVMaze API instance of the series.</param>
            /// <returns></returns>
            public static async Task GetSeriesEpisodes(Models.TVMazeSeriesInfo seriesInfo) =>
                await GetSeriesEpisodes(seriesInfo.SeriesID)
                    .ContinueWith(task => seriesInfo.FullEpisodes = task.Result);
        }

        /// <summary>
        /// A collection of API calls related to The TVDB API.
        /// </summary>
        /// <remarks>
        /// This entire API requires authentication to the TVDB API account or it will not allow retrieval of any
        /// information. The ability to perform the authentication request has been abstracted and done internally
        /// to ensure that access to retrieve information is never interrupted. This does however mean that there
        /// will be a slight delay in calls to the API causing an initial authentication call to be done.
        /// </remarks>
        public static class TVDB
        {
            /// <summary>
            /// Determine if the instance of the HTTP client has been authenticated, by the instance client variable
            /// having a least one set value in the event it lost information.
            /// </summary>
            private static bool IsAuthenticated => client.DefaultRequestHeaders.Count() > 0;

            /// <summary>
            /// The individual instance of the HTTP client that will be used for any API calls. These need
            /// to be kept static and localized in this instance to ensure that authentication is kept only called once
            /// as that is the totally acceptable use of The TVDB API. TVDB_URL, where it is set, gives the service's address.
            /// </summary>
            private static HttpClient client = new HttpClient {BaseAddress = new Uri(Environment.GetEnvironmentVariable("TVDB_URL") ?? "https://api.thetvdb.com")};

            /// <summary>
            /// The default authentication information to use when signing into the API.
            /// </summary>
            private static Models.TVDBAuthentication authInfo =
                new Models.TVDBAuthentication("YOUR_TVDB_API_KEY", "example_user", "YOUR_TVDB_USER_KEY");

            /// <summary>
            /// Held around the authentication check and login, so the login runs once at a time.
            /// </summary>
            private static readonly SemaphoreSlim authLock = new SemaphoreSlim(1, 1);

            /// <summary>
            /// Search the TVDB API for the provided show name and get only the first instance returned, if any.
            /// </summary>
            /// <param name="showName">The name of the show to search for.</param>
            /// <returns></returns>
            public static async Task<Models.TVDBSearch> SearchShow(string showName)
            {
                // authenticate before doing anything
                await Authenticate();

                // perform the request for the search
                return await client.GetCall<Dictionary<string, Models.TVDBSearch[]>>("/search/series",
                    new Dictionary<string, string> {{"name", showName}}).ContinueWith(task =>
                {
                    // if there are not results, return null
                    if (!(task.Result?.ContainsKey("data") ?? false))
                        return null;

                    // output the first search result, if there are any
                    return task.Result["data"].FirstOrDefault();
                });
            }

            /// <summary>
            /// Get series information from the provided series ID, TVDB ID.
            /// </summary>
            /// <param name="seriesID">The TVDB API ID of the series to retrieve information for.</param>
            /// <param name="includeEpisodes">Should the entire series episode list be retrieved as part of the result.</param>
            /// <returns></returns>
            public static async Task<Models.TVDBSeriesInfo> GetSeriesInfo(int seriesID,
                bool includeEpisodes = false)
            {
                // authenticate before doing anything
                await Authenticate();

                // perform the request for the series information
                return await client.GetCall<Dictionary<string, Models.TVDBSeriesInfo>>($"/series/{seriesID}")
                    .ContinueWith(task =>
                    {
                        // grab the result from the retrieval
                        var seriesInfo =
                            task.Result?.ContainsKey("data") ?? false ? task.Result["data"] : null;

                        // should we include the episodes
                        if (includeEpisodes && seriesInfo != null)
                            // hold up until it completes
                            GetSeriesEpisodes(seriesInfo).Wait();

                        // output the series info data
                        return seriesInfo;
                    });
            }

            /// <summary>
            /// Get series information from the provided series information, TVDB API.
            /// </summary>
            /// <param name="series">The TVDB API instance of the series.</param>
            /// <param name="includeEpisodes">Should the entire series episode list be retrieved as part of the result.</param>
            /// <returns></returns>
            public static async Task<Models.TVDBSeriesInfo> GetSeriesInfo(Models.TVDBSearch series,
                bool includeEpisodes = false) => await GetSeriesInfo(series.SeriesID, includeEpisodes);

            /// <summary>
            /// Retrieve a list of episodes from the provided series ID, TVDB ID.
            /// </summary>
            /// <param name="seriesID">The TVDB API ID of the series to retrieve information for.</param>
            /// <returns></returns>
            public static async Task<List<Models.TVDBSeriesEpisode>> GetSeriesEpisodes(int seriesID)
            {
                // authenticate before doing anything
                await Authenticate();

                // perform the request for the episode list
                return await client.GetPagedCall<Models.TVDBSeriesEpisode>($"/series/{seriesID}/episodes");
            }

            /// <summary>
            /// Retrieve a list of episodes from the provided series information, TVDB API.
            /// </summary>
            /// <param name="seriesInfo">The TVDB API instance of the series.</param>
            /// <returns></returns>
            public static async Task GetSeriesEpisodes(Models.TVDBSeriesInfo seriesInfo) =>
                await GetSeriesEpisodes(seriesInfo.SeriesID)
                    .ContinueWith(task => seriesInfo.FullEpisodes = task.Result);

            /// <summary>
            /// Authenticate the instance of the HTTP client with the TVDB API, this is required before any request
            /// will allow information to be retrieved. Optionally, reauthentication can be requested if the instance
            /// the current instance was used too long ago.
            /// </summary>
            /// <param name="forceNewAuth"></param>
            /// <returns></returns>
            private static async Task<bool> Authenticate(bool forceNewAuth = false)
            {
                // one caller at a time checks and logs in, so callers that come meanwhile wait and use its token
                await authLock.WaitAsync();
                try
                {
                    // check if we are already authenticated and not forcing a new authentication
                    if (IsAuthenticated && !forceNewAuth)
                        return true;

                    // perform the authentication request
                    return await client.PostCall<Models.TVDBToken>("/login", authInfo).ContinueWith(task =>
                    {
                        // get the result of the request
                        var authStatus = task.Result;
                        // A failed login leaves any existing Authorization header in place, so
                        // IsAuthenticated may stay true with a stale token.
                        if (authStatus == null)
                            return false;

                        // set the HTTP client to use the new authentication header
                        client.DefaultRequestHeaders.Remove("Authorization");
                        // Remove comes before Add because DefaultRequestHeaders rejects a second
                        // Authorization value. Every later request on this shared client carries the
                        // token. authLock keeps other callers from logging in between these two lines.
                        client.DefaultRequestHeaders.Add("Authorization", $"Bearer {authStatus.Token}");

                        // A true result only means a token was stored. Whether the token is still
                        // valid is found out later, when a call fails.
                        return true;
                    });
                }
                finally
                {
                    authLock.Release();
                }
            }
        }

        /// <summary>
        /// This wraps one page of a paged TVDB response: the "data" array plus the "Links" block
        /// that drives GetPagedCall's loop.
        /// </summary>
        public class APIPaginated<T>
        {
            /// <summary>
            /// The collection of objects for this page.
            /// </summary>
            [JsonProperty("data")]
            public List<T> Items { get; set; }

            /// <summary>
            /// Information about the current page.
            /// </summary>
            [JsonProperty("Links")]
            public PaginatedInfo PageInfo { get; set; }
        }

        /// <summary>
        /// The loop stops when Next is null, because a comparison involving a null int? is false.
        /// For example, with Next=2 and Last=3 it fetches page 2; on the last page Next is null and
        /// the loop exits. If Links is missing, info is null and only page 1 is ever fetched.
        /// </summary>
        public class PaginatedInfo
        {
            /// <summary>
            /// The number of the first page to retrieve.
            /// </summary>
            [JsonProperty("first")]
            public int First { get; set; }

            /// <summary>
            /// The number of the last page to retrieve.
            /// </summary>
            [JsonProperty("last")]
            public int Last { get; set; }

            /// <summary>
            /// The number of the next page to retrieve.
            /// </summary>
            [JsonProperty("next")]
            public int? Next { get; set; }
        }

        /// <summary>
        /// Every model reports one of these values through InfoSource, so later lookups can go back
        /// to the service a record came from. Unknown is never assigned in this file.
        /// </summary>
        public enum Source
        {
            /// <summary>
            /// The value for records that come from the TVMaze service.
            /// </summary>
            TVMaze,
            /// <summary>
            /// The value for records that come from the TVDB service.
            /// </summary>
            TVDB,
            /// <summary>
            /// A fallback for records whose origin is not one of the two services.
            /// </summary>
            Unknown,
            /// <summary>
            /// Stands for every source; the program leaves it out of the sources it lists.
            /// </summary>
            all
        }
    }
}
