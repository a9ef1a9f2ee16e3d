/*
 * Static helpers that send JSON GET and POST requests, either synchronously through WebClient or
 * asynchronously through HttpClient, and return a RestResult holding the deserialized value, the
 * raw response text and a SimpleHttpStatus. Every operation follows the same path: create a status
 * with the concatenated URI, log the request, send it, fill in size, duration and error,
 * deserialize with Newtonsoft when there is content, then log one response or error line. Failures
 * inside the request block are written into status.Error rather than thrown, so callers must check
 * IsError. The async variants first wait for free thread-pool threads, and their factory overloads
 * create and dispose a handler and client for each call. All log output is routed by the shared
 * static _DO_CMDLOG flag.
 */
using System;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;

namespace Com.JalteRix.Util.RestClient
{
    public class SimpleRestClient
    {
        /// <summary>
        /// Process-wide switch read by the _DO_CMDLOG_* helpers: when true, messages go to
        /// RuntimeFeedback under its shared lock; when false, they go to Log.Util. Because it is a
        /// plain static field, changing it affects every caller and thread at once.
        /// </summary>
        public static bool _DO_CMDLOG = false;

        /// <summary>
        /// Accept value for the WebClient calls: JSON is preferred at q=0.9, but any other type is
        /// still accepted at q=0.1, so an HTML or XML body can come back; CheckJSONResponse logs
        /// such bodies when deserialization fails.
        /// </summary>
        internal static readonly string _MEDIA_TYPE_JSON_ACCEPT = "application/json;q=0.9,*/*;q=0.1";
        internal static readonly string _MEDIA_TYPE_JSON = "application/json";
        /// <summary>
        /// Content-Type set by the synchronous POST, matching the UTF-8 encoding that
        /// CreateWebClient sets for UploadString.
        /// </summary>
        internal static readonly string _MEDIA_TYPE_JSON_UTF8 = "application/json;charset=utf-8";
        internal static readonly string _MEDIA_TYPE_FORM_UTF8 = "application/x-www-form-urlencoded;charset=utf-8";

        #region RESTResult types
        /// <summary>
        /// Outcome record filled by every request. Only a non-empty Error marks a failure.
        /// StatusCode can stay OK on a failure, for example after "nothing received" or an
        /// exception without a server response, so check IsError rather than the code.
        /// </summary>
        public class SimpleHttpStatus
        {
            public string Uri { get; set; }

            public HttpStatusCode StatusCode { get; set; }
            public string StatusDescription { get; set; }

            public string Error { get; set; }
            /// <summary>
            /// On success this is the character count of the response text, not bytes;
            /// CreateErrorMessage stores ContentLength here, which is -1 when the server did not
            /// send it.
            /// </summary>
            public int Size { get; set; }
            public TimeSpan Duration { get; set; }

            public SimpleHttpStatus(string uri, HttpStatusCode statuscode = HttpStatusCode.OK, string statusdescr = "", int size = 0, string error = "")
            {
                Uri = uri;
                StatusCode = statuscode;
                StatusDescription = statusdescr;
                Error = error;
                Size = size;
                Duration = TimeSpan.Zero;
            }

            /// <summary>
            /// Failure is decided only by the Error text; a 4xx code with an empty Error would
            /// count as success.
            /// </summary>
            public bool IsError => !String.IsNullOrEmpty(Error);
        }

        /// <summary>
        /// Envelope for OData JSON where the payload sits under "value" and the metadata link under
        /// "odata.metadata"; pass ODataWrapper&lt;List&lt;X&gt;&gt; as T to unwrap a collection.
        /// </summary>
        public class ODataWrapper<T>
        {
            [JsonProperty(PropertyName = "odata.metadata")]
            public string MetaData { get; set; }

            [JsonProperty(PropertyName = "value")]
            public T Value { get; set; }
        }

        public class ODataWrapperV4<T>
        {
            [JsonProperty(PropertyName = "@odata.context")]
            public string MetaData { get; set; }

            [JsonProperty(PropertyName = "value")]
            public T Value { get; set; }
        }

        /// <summary>
        /// result stays default(T) when nothing was deserialized: an empty or "{}" body, a failure,
        /// or T being Empty_Body. json keeps the raw text even when deserialization threw, which
        /// helps diagnose a bad payload.
        /// </summary>
        public class RestResult<T>
        {
            public T result { get; set; }
            public string json { get; set; }
            public SimpleHttpStatus status { get; set; }
            public bool IsError => status != null && status.IsError;
            /// <summary>
            /// Returns "" rather than null when there is no error, so callers can concatenate it
            /// directly.
            /// </summary>
            public string errormsg => !IsError ? "" : status.Error;
            public RestResult(T res, string rawjson, SimpleHttpStatus httpstatus)
            {
                result = res;
                json = rawjson;
                status = httpstatus;
            }
        }

        /// <summary>
        /// Marker type: passed as T to the POST methods, it skips deserializing any response body,
        /// so result stays null while the status remains successful.
        /// </summary>
        public class Empty_Body
        {
        }
        #endregion

        #region Commandline feedback
        /// <summary>
        /// Both sinks take string.Format-style {0} placeholders. The lock serializes feedback
        /// output across concurrent requests, and the switcher object is disposed before the lock
        /// is released.
        /// </summary>
        internal static void _DO_CMDLOG_INFO(string format, params object[] args)
        {
            if (_DO_CMDLOG)
            {
                lock (RuntimeFeedback._LOCKOBJ_) { using (new RuntimeLogSwitcher(Log.Util)) { RuntimeFeedback.InfoEvent(format, args); } }
            }
            else
            {
                Log.Util.InfoFormat(format, args);
            }
        }

        internal static void _DO_CMDLOG_SUCC(string format, params object[] args)
        {
            if (_DO_CMDLOG)
            {
                lock (RuntimeFeedback._LOCKOBJ_) { using (new RuntimeLogSwitcher(Log.Util)) { RuntimeFeedback.SuccessEvent(format, args); } }
            }
            else
            {
                Log.Util.InfoFormat(format, args);
            }
        }

        internal static void _DO_CMDLOG_ERR(string format, params object[] args)
        {
            if (_DO_CMDLOG)
            {
                lock (RuntimeFeedback._LOCKOBJ_) { using (new RuntimeLogSwitcher(Log.Util)) { RuntimeFeedback.ErrorEvent(format, args); } }
            }
            else
            {
                Log.Util.ErrorFormat(format, args);
            }
        }

        /// <summary>
        /// bytes is the request body length in characters; GETs pass 0, and the async POST passes
        /// -1 because PostAsJsonAsync serializes the body internally, so its length is not known
        /// here.
        /// </summary>
        internal static void _DO_CMDLOG_REQ(string method, string uri, int bytes)
        {
            _DO_CMDLOG_INFO("[RESTClient] <- {0} {1} (size={2})...", method, uri, bytes);
        }

        internal static void _DO_CMDLOG_RSP(string uri, HttpStatusCode statuscode, int bytes, string type, TimeSpan elapsed)
        {
            // Prints the code both as a number and as a name, for example "200 OK", followed by
            // the result type name, size and elapsed milliseconds.
            _DO_CMDLOG_SUCC("[RESTClient] -> RSP {0}: {1} {2} {3} (size={4} {5}ms)", uri, (int)statuscode, statuscode, type, bytes, elapsed.TotalMilliseconds);
        }

        internal static void _DO_CMDLOG_RSPERR(string uri, HttpStatusCode statuscode, string error, int bytes, TimeSpan elapsed)
        {
            _DO_CMDLOG_ERR("[RESTClient] -> RSP {0}: {1} {2} (size={3} ({4}ms): {5}", uri, (int)statuscode, statuscode, bytes, elapsed.TotalMilliseconds, error);
        }
        #endregion

        #region Base
        /// <summary>
        /// The caller owns and disposes the returned client. Relative URIs passed to DownloadString
        /// or UploadString are resolved against BaseAddress.
        /// </summary>
        public static WebClient CreateWebClient(string baseuri)
        {
            WebClient client = new WebClient();
            try
            {
                // The BaseAddress setter rejects a malformed or non-absolute URI; the exception is
                // logged, then rethrown as a plain Exception that carries the message, the base
                // URI and the HResult.
                client.BaseAddress = baseuri;
            }
            catch (Exception ex)
            {
                Log.Util.ErrorFormat(ex, "{0} during client.BaseAddress = '{1}': {2}", ex.GetType(), baseuri, ex.HResult);
                throw new Exception($"{ex.Message} ({baseuri}, {ex.HResult})");
            }
            // Makes DownloadString and UploadString decode and encode text as UTF-8.
            client.Encoding = Encoding.UTF8;
            return client;
        }

        public static HttpClientHandler CreateClientHandler()
        {
            // UseDefaultCredentials makes the handler answer authentication challenges with the
            // running process's Windows identity.
            return new HttpClientHandler // with basic support for negotiate/ntlm authentication
            {
                UseDefaultCredentials = true // used for NTLM/Negotiate (and equivalent) authentication
            };
        }

        public static HttpClient CreateClient(string baseuri)
        {
            // Each call creates a new handler. Because HttpClient(handler) disposes its handler by
            // default, disposing the returned client releases both.
            return CreateClient(CreateClientHandler(), baseuri, _MEDIA_TYPE_JSON);
        }

        public static HttpClient CreateClient(HttpClientHandler clientHandler, string baseuri, string mediatype = "application/json")
        {
            HttpClient client = new HttpClient(clientHandler);
            try
            {
                client.BaseAddress = new Uri(baseuri);
            }
            catch (Exception ex)
            {
                Log.Util.ErrorFormat(ex, "{0} during client.BaseAddress = '{1}': {2}", ex.GetType(), baseuri, ex.HResult);
                throw new Exception($"{ex.Message} ({baseuri}, {ex.HResult})");
            }

            // Clears any Accept values and then sets only mediatype; a null or empty mediatype
            // leaves the client with no Accept header at all.
            client.DefaultRequestHeaders.Accept.Clear();
            if (!string.IsNullOrEmpty(mediatype))
            {
                client.DefaultRequestHeaders.Accept.Add(new System.Net.Http.Headers.MediaTypeWithQualityHeaderValue(mediatype));
            }
            return client;
        }

        public static bool CheckJSONResponse(string msg, string respContent)
        {
            // Treats any body whose first character is '<' as HTML or XML. Null, empty and "{...}"
            // return false, and so does " <html>" with a leading space. On true, the whole raw
            // body is logged at Info level.
            if (string.IsNullOrEmpty(respContent) || !respContent.StartsWith("<"))
            {
                // valid json response, bypass
                return false;
            }

            Log.Util.Error($"{msg}: Unexpected non-JSON response!");
            Log.Util.Info($"Raw response data: {respContent}");

            return true;
        }

        public static SimpleHttpStatus CreateErrorMessage(WebException wex)
        {
            // Precondition: wex.Response is non-null; every caller checks this before calling.
            var resp = wex.Response;
            string uri = resp.ResponseUri.AbsoluteUri;
            // Starts as OK; a non-HTTP response (for example a file or FTP response) keeps OK and
            // reports only wex.Status.
            var httpstatus = new SimpleHttpStatus(uri, HttpStatusCode.OK, "", 0, "");
            string ecode;
            var http = resp as HttpWebResponse;
            if (http != null)
            {
                httpstatus.StatusCode = http.StatusCode; 
                httpstatus.StatusDescription = http.StatusDescription;
                // Builds codes such as "ProtocolError NotFound (Not Found)".
                ecode = $"{wex.Status} {http.StatusCode} ({http.StatusDescription})";
            }
            else
            {
                ecode = wex.Status.ToString();
            }
            // ContentLength is -1 when unknown, so Size can be negative here.
            httpstatus.Size = (int)resp.ContentLength;
            string error = ILog.GetInnerExceptionsString(wex, $"HttpRequestError: {ecode} ({uri})");

            var details = "";
            try
            {
                if (resp.ContentLength > 0) // NOTE: value is -1 if not set by 3rd party eg. in case of chunked encoding!
                {
                    Log.Util.InfoFormat("{0}: Reading {1} content bytes '{2}'...", ecode, resp.ContentLength, resp.ContentType);
                    // Copies the body into a MemoryStream because the network stream has no usable
                    // Length; CopyTo leaves the position at the end, which is why Seek follows.
                    var stream = new System.IO.MemoryStream(); resp.GetResponseStream().CopyTo(stream); // .NET hands a stream without Length
                    if (stream != null && stream.CanRead && stream.Length > 0)
                    {
                        try
                        {
                            var bytes = new byte[stream.Length];
                            stream.Seek(0, System.IO.SeekOrigin.Begin);
                            int totalread = stream.Read(bytes, 0, (int)bytes.Length);
                            resp.Close();
                            // Decodes as UTF-8 whatever charset ContentType declares; an empty
                            // body adds no details.
                            var respdata = Encoding.UTF8.GetString(bytes, 0, totalread);
                            if (!string.IsNullOrEmpty(respdata))
                            {
                                details = " (Details: " + respdata + ")";
                            }
                        }
                        catch (Exception ex)
                        {
                            details = ILog.GetInnerExceptionsString(ex, "Error reading response content");
                        }
                    }
                }
            }
            finally
            {
                // The finally block closes the response whether or not the body was read or
                // reading failed.
                resp.Close();
            }

            httpstatus.Error = error + details;
            return httpstatus;
        }

        // ODATA/HTTP status response reader
        public static async Task<SimpleHttpStatus> CreateErrorMessageAsync(HttpResponseMessage response)
        {
            // Used for non-success HttpResponseMessages, which HttpClient returns rather than
            // throws. The URI comes from the request message, so it is the resolved absolute URI
            // and can differ from the concatenated one the caller logged.
            string uri = response.RequestMessage.RequestUri.AbsoluteUri;
            var httpstatus = new SimpleHttpStatus(uri, response.StatusCode, response.ReasonPhrase, 0, "");
            var details = "";
            // The body is read only when Content is a StreamContent; otherwise Size stays 0 and no
            // details are added. Size counts characters of the decoded text.
            if (response.Content is StreamContent stream)
            {
                var responseText = await stream.ReadAsStringAsync();
                httpstatus.Size = responseText.Length;
                if (!string.IsNullOrEmpty(responseText))
                {
                    details = " (Details: " + responseText + ")";
                }
            }
            httpstatus.Error = $"HttpRequestError: {response.StatusCode} ({response.ReasonPhrase}). RequestUri: {uri}.{details}";
            return httpstatus;
        }

        // domain-specific JSON parsing (as fallback for structural JSON .NET issues)...
        public static string ParseJSONNextString(string rawdata, int idx)
        {
            // Returns the text between the first double quote at or after idx and the next one.
            // For {"name":"x"}, idx 0 gives pos1=1, pos2=6, so the result is "name"; idx 7 gives
            // pos1=8, pos2=10, so the result is "x". Escaped quotes are not handled. If no pair is
            // found, the result is empty, and an idx past the end of the string throws.
            int pos1 = rawdata.IndexOf('\"', idx);
            if (pos1 < 0)
                return string.Empty;
            int pos2 = rawdata.IndexOf('\"', pos1 + 1);
            if (pos2 < 0)
                return string.Empty;
            if (pos2 <= pos1)
                return string.Empty;
            return rawdata.Substring(pos1 + 1, pos2 - pos1 - 1);
        }
        #endregion

        #region REST operations
        #region GET requests
        /// <summary>
        /// Synchronous GET that returns the body as both result and json. Unlike GetRESTType, an
        /// empty body here counts as an error ("nothing received").
        /// </summary>
        public static RestResult<string> GetRESTRaw(WebClient client, string uri)
        {
            var start = new ASRuntime();
            // The logged URI is a plain string join of BaseAddress and uri, not the resolved
            // request URI.
            var respStatus = new SimpleHttpStatus(client.BaseAddress + uri, HttpStatusCode.OK, "", 0, "");
            string respContent = null;
            try
            {
                client.Headers.Add(HttpRequestHeader.Accept, _MEDIA_TYPE_JSON_ACCEPT);

                _DO_CMDLOG_REQ("GET", respStatus.Uri, 0);

                // DownloadString throws a WebException for non-success status codes as well as
                // transport failures.
                respContent = client.DownloadString(uri);

                respStatus.Duration = start.Elapsed;
                if (!string.IsNullOrEmpty(respContent))
                {
                    respStatus.Size = respContent.Length;
                }
                else
                {
                    respStatus.Error = "nothing received";
                }
            }
            catch (Exception ex)
            {
                // With a server response, the status is rebuilt from it (code, description, body).
                // Without one (DNS failure, refused connection), StatusCode stays OK and only
                // Error is set.
                if (ex is WebException wex && wex.Response != null)
                {
                    respStatus = CreateErrorMessage(wex);
                }
                else
                {
                    respStatus.Error = ILog.GetInnerExceptionsString(ex, $"Error in GetRESTRaw({respStatus.Uri})");
                }
                respStatus.Duration = start.Elapsed;
                Log.Util.Error(ex, respStatus.Error);
            }

            // Every path ends in exactly one response or error log line.
            if (respStatus.IsError)
            {
                _DO_CMDLOG_RSPERR(respStatus.Uri, respStatus.StatusCode, respStatus.Error, respStatus.Size, respStatus.Duration);
            }
            else
            {
                _DO_CMDLOG_RSP(respStatus.Uri, respStatus.StatusCode, respStatus.Size, "string", respStatus.Duration);
            }

            return new RestResult<string>(respContent, respContent, respStatus);
        }

        #region async versions...
        public static async Task<RestResult<string>> GetRESTRawAsync(HttpClient client, string uri, CancellationToken cancelToken = default)
        {
            var start = new ASRuntime();
            var respStatus = new SimpleHttpStatus(client.BaseAddress.AbsoluteUri + uri, HttpStatusCode.OK, "", 0, "");
            string respContent = null;
            try
            {
                // Blocks the calling thread, up to about 4.9 s with the defaults, before sending;
                // a cancellation during this wait throws inside the try block and is recorded in
                // Error.
                WaitForAvailableThreads(cancelToken);

                _DO_CMDLOG_REQ("GET", respStatus.Uri, 0);

                // ResponseContentRead buffers the whole body before returning. A non-success
                // status does not throw, and CreateErrorMessageAsync replaces respStatus,
                // including its URI.
                HttpResponseMessage response = await client.GetAsync(uri, HttpCompletionOption.ResponseContentRead, cancelToken);
                if (response.IsSuccessStatusCode)
                {
                    respContent = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    respStatus = await CreateErrorMessageAsync(response);
                }

                respStatus.Duration = start.Elapsed;
                // An error response leaves respContent null, so the else-if keeps the server's
                // error instead of overwriting it with "nothing received".
                if (!string.IsNullOrEmpty(respContent))
                {
                    respStatus.Size = respContent.Length;
                }
                else if (!respStatus.IsError)
                {
                    respStatus.Error = "nothing received";
                }
            }
            catch (Exception ex)
            {
                // StatusCode is left as it was: OK, or the code set by an earlier error response.
                respStatus.Error = ILog.GetInnerExceptionsString(ex, $"Error in GetRESTRawAsync({respStatus.Uri})");
                respStatus.Duration = start.Elapsed;
                Log.Util.ErrorFormat(ex, "GetRESTRawAsync({0}) exception", respStatus.Uri);
            }

            if (respStatus.IsError)
            {
                _DO_CMDLOG_RSPERR(respStatus.Uri, respStatus.StatusCode, respStatus.Error, respStatus.Size, respStatus.Duration);
            }
            else
            {
                _DO_CMDLOG_RSP(respStatus.Uri, respStatus.StatusCode, respStatus.Size, "string", respStatus.Duration);
            }

            return new RestResult<string>(respContent, respContent, respStatus);
        }

        /// <summary>
        /// Creates a new handler and client for each call and disposes them once the awaited
        /// request finishes, so no connection is reused across calls. An invalid baseuri throws
        /// from CreateClient instead of being returned as an error result.
        /// </summary>
        public static async Task<RestResult<string>> GetRESTRawAsync(string baseuri, string uri, CancellationToken cancelToken = default)
        {
            // factory version, with automatic http client creation and disposal after completion...
            using (HttpClientHandler clientHandler = CreateClientHandler()) // disposed automatically
            {
                using (HttpClient client = CreateClient(clientHandler, baseuri, _MEDIA_TYPE_JSON)) // disposed automatically
                {
                    return await GetRESTRawAsync(client, uri, cancelToken);
                }
            }
        }
        #endregion

        /// <summary>
        /// A null or "{}" body is a success with a null result, not an error. A body of JSON null
        /// deserializes to null and is flagged "nothing received". A deserialization exception goes
        /// to the catch, where CheckJSONResponse logs the raw body if it starts with '&lt;', for
        /// example an HTML login page.
        /// </summary>
        public static RestResult<T> GetRESTType<T>(WebClient client, string uri) where T : class
        {
            var start = new ASRuntime();
            var data = default(T);
            var respStatus = new SimpleHttpStatus(client.BaseAddress + uri, HttpStatusCode.OK, "", 0, "");
            string respContent = null;
            try
            {
                client.Headers.Add(HttpRequestHeader.Accept, _MEDIA_TYPE_JSON_ACCEPT);

                _DO_CMDLOG_REQ("GET", respStatus.Uri, 0);

                respContent = client.DownloadString(uri); // only does a GET-request (for POST we need to use UploadString), request handling is synchronous here

                respStatus.Duration = start.Elapsed;
                if (!string.IsNullOrEmpty(respContent) && !respContent.Equals("{}", StringComparison.Ordinal))
                {
                    respStatus.Size = respContent.Length;

                    Log.Util.DebugFormat("Deserializing... ({0})", uri);
                    data = JsonConvert.DeserializeObject<T>(respContent);
                    if (data == null)
                    {
                        respStatus.Error = "nothing received";
                    }
                    Log.Util.DebugFormat("...done. ({0})", uri);
                }
                else
                {
                    Log.Util.DebugFormat("Empty response! ({0})", uri);
                }
            }
            catch (Exception ex)
            {
                // Same split as in GetRESTRaw. A JsonException has no response, so it takes the
                // else branch with respContent already set.
                if (ex is WebException wex && wex.Response != null)
                {
                    respStatus = CreateErrorMessage(wex);
                }
                else
                {
                    var msg = $"Error in GetRESTType({respStatus.Uri})";
                    respStatus.Error = ILog.GetInnerExceptionsString(ex, msg);
                    CheckJSONResponse(msg, respContent);
                }
                respStatus.Duration = start.Elapsed;
                Log.Util.Error(ex, respStatus.Error);
            }

            if (respStatus.IsError)
            {
                _DO_CMDLOG_RSPERR(respStatus.Uri, respStatus.StatusCode, respStatus.Error, respStatus.Size, respStatus.Duration);
            }
            else
            {
                _DO_CMDLOG_RSP(respStatus.Uri, respStatus.StatusCode, respStatus.Size, typeof(T).Name, respStatus.Duration);
            }

            return new RestResult<T>(data, respContent, respStatus);
        }

        #region async versions...
        /// <summary>
        /// Same empty, "{}" and null rules as the synchronous version. The catch cannot tell a
        /// transport failure from a deserialization failure; both only set Error, and StatusCode
        /// keeps its current value.
        /// </summary>
        public static async Task<RestResult<T>> GetRESTTypeAsync<T>(HttpClient client, string uri, CancellationToken cancelToken = default) where T : class
        {
            var start = new ASRuntime();
            var data = default(T);
            var respStatus = new SimpleHttpStatus(client.BaseAddress.AbsoluteUri + uri, HttpStatusCode.OK, "", 0, "");
            string respContent = null;
            try
            {
                WaitForAvailableThreads(cancelToken);

                _DO_CMDLOG_REQ("GET", respStatus.Uri, 0);

                HttpResponseMessage response = await client.GetAsync(uri, HttpCompletionOption.ResponseContentRead, cancelToken);
                if (response.IsSuccessStatusCode)
                {
                    respContent = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    // After an error response, respContent stays null, so control reaches the
                    // "Empty response!" branch with data null and the server error kept.
                    respStatus = await CreateErrorMessageAsync(response);
                }

                respStatus.Duration = start.Elapsed;
                if (!string.IsNullOrEmpty(respContent) && !respContent.Equals("{}", StringComparison.Ordinal))
                {
                    respStatus.Size = respContent.Length;

                    Log.Util.DebugFormat("Deserializing... ({0})", uri);
                    data = JsonConvert.DeserializeObject<T>(respContent);
                    if (data == null)
                    {
                        respStatus.Error = "nothing received";
                    }
                    Log.Util.DebugFormat("...done. ({0})", uri);
                }
                else
                {
                    Log.Util.DebugFormat("Empty response! ({0})", uri);
                }
            }
            catch (Exception ex)
            {
                var msg = $"Error in GetRESTTypeAsync({respStatus.Uri})";
                respStatus.Error = ILog.GetInnerExceptionsString(ex, msg);
                respStatus.Duration = start.Elapsed;
                CheckJSONResponse(msg, respContent);
                Log.Util.ErrorFormat(ex, "GetRESTTypeAsync({0}) exception", respStatus.Uri);
            }

            if (respStatus.IsError)
            {
                _DO_CMDLOG_RSPERR(respStatus.Uri, respStatus.StatusCode, respStatus.Error, respStatus.Size, respStatus.Duration);
            }
            else
            {
                _DO_CMDLOG_RSP(respStatus.Uri, respStatus.StatusCode, respStatus.Size, typeof(T).Name, respStatus.Duration);
            }

            return new RestResult<T>(data, respContent, respStatus);
        }

        // limit thread count in Task usages to prevent threadpool thread exhaustion during network/processor-heavy loads, wait until sufficient worker/completionport threads become available:
        private static void WaitForAvailableThreads(CancellationToken cancelToken = default, int minWorkerThreads = 3, int minCompletionPortThreads = 3, int maxWaitCount = 50)
        {
            // Polls ThreadPool.GetAvailableThreads until both available counts reach their
            // minimums (raised to at least 3) or maxWaitCount polls have run, then returns either
            // way; a thread shortage never fails the request. Both counts start at 0, so at least
            // one poll always happens. Cancellation is checked before each poll and once more at
            // the end, throwing OperationCanceledException.
            int workerThreads = 0, completePortThreads = 0;
            if (minWorkerThreads < 3) { minWorkerThreads = 3; }
            if (minCompletionPortThreads < 3) { minCompletionPortThreads = 3; }
            if (maxWaitCount < 1) { maxWaitCount = 1; }

            int waitForAvailThreadsCount = 0;
            while (waitForAvailThreadsCount < maxWaitCount && (completePortThreads < minCompletionPortThreads || workerThreads < minWorkerThreads))
            {
                cancelToken.ThrowIfCancellationRequested();

                // The post-increment skips the sleep only on the first pass; with maxWaitCount 50
                // that means at most 49 sleeps of 100 ms, about 4.9 s.
                if (waitForAvailThreadsCount++ > 0) Thread.Sleep(100);// 10 max x/seconds

                ThreadPool.GetAvailableThreads(out workerThreads, out completePortThreads);
                Log.Util.DebugFormat("Available WorkerThreads: {0}, Available CompletionPortThreads: {1}", workerThreads, completePortThreads);
            }

            cancelToken.ThrowIfCancellationRequested();
        }

        /// <summary>
        /// Factory overload that creates and disposes its own client per call, like the raw
        /// variant.
        /// </summary>
        public static async Task<RestResult<T>> GetRESTTypeAsync<T>(string baseuri, string uri, CancellationToken cancelToken = default) where T : class
        {
            // factory version, with automatic http client creation and disposal after completion...
            using (HttpClientHandler clientHandler = CreateClientHandler()) // disposed automatically
            {
                using (HttpClient client = CreateClient(clientHandler, baseuri, _MEDIA_TYPE_JSON)) // disposed automatically
                {
                    return await GetRESTTypeAsync<T>(client, uri, cancelToken);
                }
            }
        }
        #endregion
        #endregion

        #region POST requests
        /// <summary>
        /// Synchronous POST. The body is serialized with Newtonsoft's default settings. An empty
        /// response is a success with a null result, and T = Empty_Body skips deserialization of
        /// any body.
        /// </summary>
        public static RestResult<T> PostRESTType<T, B>(WebClient client, string uri, B body) where T : class
        {
            var start = new ASRuntime();
            var data = default(T);
            var respStatus = new SimpleHttpStatus(client.BaseAddress + uri, HttpStatusCode.OK, "", 0, "");
            string respContent = null;
            try
            {
                var bodyjson = JsonConvert.SerializeObject(body);
                // Set replaces existing values instead of appending, so repeated calls on the same
                // WebClient do not stack duplicate headers.
                client.Headers.Set(HttpRequestHeader.Accept, _MEDIA_TYPE_JSON_ACCEPT);
                client.Headers.Set(HttpRequestHeader.ContentType, _MEDIA_TYPE_JSON_UTF8);

                // Logs the JSON length in characters, which is smaller than the UTF-8 byte count
                // when the body has non-ASCII text.
                _DO_CMDLOG_REQ("POST", respStatus.Uri, bodyjson.Length);

                // UploadString(string, string) sends a POST and encodes the body with
                // client.Encoding; it throws a WebException for non-success codes, as
                // DownloadString does.
                respContent = client.UploadString(uri, bodyjson);

                respStatus.Duration = start.Elapsed;
                if (!string.IsNullOrEmpty(respContent))
                {
                    respStatus.Size = respContent.Length;

                    if (typeof(T) == typeof(Empty_Body))
                    {
                        Log.Util.DebugFormat("Empty_Body: ignoring {0} byte response body ({1})", respContent.Length, uri);
                    }
                    else
                    {
                        Log.Util.DebugFormat("Deserializing... ({0})", uri);
                        data = JsonConvert.DeserializeObject<T>(respContent);
                        if (data == null)
                        {
                            respStatus.Error = "nothing received";
                        }
                        Log.Util.DebugFormat("...done. ({0})", uri);
                    }
                }
                else
                {
                    Log.Util.DebugFormat("Empty response! ({0})", uri);
                }
            }
            catch (Exception ex)
            {
                if (ex is WebException wex && wex.Response != null)
                {
                    respStatus = CreateErrorMessage(wex);
                }
                else
                {
                    var msg = $"Error in PostRESTType({respStatus.Uri})";
                    respStatus.Error = ILog.GetInnerExceptionsString(ex, msg);
                    CheckJSONResponse(msg, respContent);
                }
                respStatus.Duration = start.Elapsed;
                Log.Util.Error(ex, respStatus.Error);
            }

            if (respStatus.IsError)
            {
                _DO_CMDLOG_RSPERR(respStatus.Uri, respStatus.StatusCode, respStatus.Error, respStatus.Size, respStatus.Duration);
            }
            else
            {
                _DO_CMDLOG_RSP(respStatus.Uri, respStatus.StatusCode, respStatus.Size, typeof(T).Name, respStatus.Duration);
            }

            return new RestResult<T>(data, respContent, respStatus);
        }

        #region async versions...
        /// <summary>
        /// Async POST. Non-success responses are turned into an error status rather than thrown,
        /// and the empty-body and Empty_Body rules match the synchronous version.
        /// </summary>
        public static async Task<RestResult<T>> PostRESTTypeAsync<T, B>(HttpClient client, string uri, B body, CancellationToken cancelToken = default) where T : class
        {
            var start = new ASRuntime();
            var data = default(T);
            var respStatus = new SimpleHttpStatus(client.BaseAddress.AbsoluteUri + uri, HttpStatusCode.OK, "", 0, "");
            string respContent = null;
            try
            {
                WaitForAvailableThreads(cancelToken);

                _DO_CMDLOG_REQ("POST", respStatus.Uri, -1);

                // PostAsJsonAsync serializes body and sets the JSON content type itself, so the
                // client's Accept header from CreateClient is the only other header applied.
                HttpResponseMessage response = await client.PostAsJsonAsync(uri, body, cancelToken);
                if (response.IsSuccessStatusCode)
                {
                    respContent = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    respStatus = await CreateErrorMessageAsync(response);
                }

                respStatus.Duration = start.Elapsed;
                // After an error response, respContent is null, so deserialization is skipped and
                // the server error stays in respStatus.
                if (!string.IsNullOrEmpty(respContent))
                {
                    respStatus.Size = respContent.Length;

                    if (typeof(T) == typeof(Empty_Body))
                    {
                        Log.Util.DebugFormat("Empty_Body: ignoring {0} byte response body ({1})", respContent.Length, uri);
                    }
                    else
                    {
                        Log.Util.DebugFormat("Deserializing... ({0})", uri);
                        data = JsonConvert.DeserializeObject<T>(respContent);
                        if (data == null)
                        {
                            respStatus.Error = "nothing received";
                        }
                        Log.Util.DebugFormat("...done. ({0})", uri);
                    }
                }
                else
                {
                    Log.Util.DebugFormat("Empty response! ({0})", uri);
                }
            }
            catch (Exception ex)
            {
                var msg = $"Error in PostRESTTypeAsync({respStatus.Uri})";
                respStatus.Error = ILog.GetInnerExceptionsString(ex, msg);
                respStatus.Duration = start.Elapsed;
                CheckJSONResponse(msg, respContent);
                Log.Util.ErrorFormat(ex, "PostRESTTypeAsync({0}) exception", respStatus.Uri);
            }

            if (respStatus.IsError)
            {
                _DO_CMDLOG_RSPERR(respStatus.Uri, respStatus.StatusCode, respStatus.Error, respStatus.Size, respStatus.Duration);
            }
            else
            {
                _DO_CMDLOG_RSP(respStatus.Uri, respStatus.StatusCode, respStatus.Size, typeof(T).Name, respStatus.Duration);
            }

            return new RestResult<T>(data, respContent, respStatus);
        }

        /// <summary>
        /// Factory overload: a new handler and client for each POST, disposed after the awaited
        /// response; a bad baseuri throws instead of being returned as an error result.
        /// </summary>
        public static async Task<RestResult<T>> PostRESTTypeAsync<T, B>(string baseuri, string uri, B body, CancellationToken cancelToken = default) where T : class
        {
            // factory version, with automatic http client creation and disposal after completion...
            using (HttpClientHandler clientHandler = CreateClientHandler()) // disposed automatically
            {
                using (HttpClient client = CreateClient(clientHandler, baseuri, _MEDIA_TYPE_JSON)) // disposed automatically
                {
                    return await PostRESTTypeAsync<T, B>(client, uri, body, cancelToken);
                }
            }
        }
        #endregion
        #endregion
        #endregion
    }
}
