/*
 * Provides helpers that set HTTP Authorization headers and send form-urlencoded POSTs, with one
 * set for WebClient and another for HttpClient. UrlQuery builds the form body. The OAuth2 logon
 * methods fill it with a password grant and send it through PostFormURLEncoded or
 * PostFormURLEncodedAsync. The CItem variants also turn the returned token into a CItemSimple with
 * an expiry time. Both POST methods time the call, deserialize the JSON body into T and catch
 * exceptions. They record any failure in a SimpleHttpStatus and return a RestResult instead of
 * rethrowing.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Newtonsoft.Json;
using Com.JalteRix.Util.Windows.Crypto;
using Com.JalteRix.Util.Windows;
using System.Security;
using Newtonsoft.Json.Linq;
using System.Threading;


namespace Com.JalteRix.Util.RestClient
{
    public class RestClientAdds
    {
        /// <summary>
        /// Target for deserializing a token endpoint's JSON; the property names match the JSON
        /// field names, so renaming them breaks the mapping.
        /// </summary>
        public class OAuth2Response
        {
            public string access_token { get; set; }
            public string token_type { get; set; }
            public int expires_in { get; set; }
        }


        /// <summary>
        /// Name/value pairs for a query string or form body; as a Dictionary it rejects duplicate
        /// keys on Add.
        /// </summary>
        public class UrlQuery : Dictionary<string, string>
        {
            public UrlQuery()
            {


            }

            /// <summary>
            /// Joins the pairs in dictionary enumeration order. Only values pass through UrlEncode;
            /// keys are written as given. For example, {"a": "x y", "b": "1"} gives
            /// "a=x+y&amp;b=1", and an empty query gives "".
            /// </summary>
            public string ToUrlQueryString()
            {
                var vars = new List<string>();

                foreach (var key in this.Keys )
                {
                    var value = this[key];

                    var elem = string.Format("{0}={1}", key, System.Web.HttpUtility.UrlEncode(value));
                    vars.Add(elem);
                }

                var s = String.Join("&", vars);

                return s;
            }

            /// <summary>
            /// Length of the encoded string, rebuilt on every read, so it costs a full encode each
            /// time.
            /// </summary>
            public int Size
            {
                get
                {
                    return ToUrlQueryString().Length;
                }
            }

            public string AppendToUri( string uri )
            {
                var query = this.ToUrlQueryString();

                if (string.IsNullOrEmpty(query))
                    return uri;

                return string.Format("{0}?{1}", uri, query);
            }
        }

        #region WebClient

        public static void RemoveAuthHeader(WebClient client)
        {
        }


        public static void SetAuthHeader(WebClient client, string scheme, string auth)
        {
            // Replaces any existing Authorization value instead of adding a second one.
            client.Headers.Set(HttpRequestHeader.Authorization, scheme + " " + auth);
        }

        public static void SetAuthHeaderBasic(WebClient client, string username, string password)
        {
            // For example, "user" and "pass" give "user:pass", which encodes to "Basic
            // dXNlcjpwYXNz".
            string auth = string.Format("{0}:{1}", username, password);
            var baseString = Convert.ToBase64String(Encoding.UTF8.GetBytes(auth));
            SetAuthHeader(client, "Basic", baseString);
        }

        static public void SetAuthHeaderBasic(WebClient client, CItem access )
        {
            // Same as the plain-string overload, but the password is read out of the SecureString
            // into an ordinary string to build the header.
            string auth = string.Format("{0}:{1}", access.UserName, DPUtils.SecureStringToString(access.Password) );
            var baseString = Convert.ToBase64String(Encoding.UTF8.GetBytes(auth));
            SetAuthHeader(client, "Basic", baseString);
        }



        #endregion

        #region HttpClient


        public static void RemoveAuthHeader(HttpClient client)
        {
           // Changes the client's default headers, so this affects every later request sent
           // through this HttpClient.
           var headers = client.DefaultRequestHeaders;
            if ( headers.Contains("Authorization"))
                headers.Remove("Authorization");
        }


        /// <summary>
        /// Sets the typed Authorization property; the scheme and credential are kept as separate
        /// parts.
        /// </summary>
        public static void SetAuthHeader(HttpClient client, string scheme, string auth)
        {
            client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue(scheme, auth);
        }

        public static void SetAuthHeaderBasic(HttpClient client, string username, string password)
        {
            string auth = string.Format("{0}:{1}", username, password);
            var baseString = Convert.ToBase64String(Encoding.UTF8.GetBytes(auth));
            SetAuthHeader(client, "Basic", baseString);
        }

        static public void SetAuthHeaderBasic(HttpClient client, CItem access)
        {
            string auth = string.Format("{0}:{1}", access.UserName, DPUtils.SecureStringToString(access.Password));
            var baseString = Convert.ToBase64String(Encoding.UTF8.GetBytes(auth));
            SetAuthHeader(client, "Basic", baseString);
        }

        #endregion

        /// <summary>
        /// Sends a password grant ("grant_type=password") and returns the raw token response; the
        /// caller must build a header from token_type and access_token.
        /// </summary>
        public static SimpleRestClient.RestResult< OAuth2Response > OAuth2Logon(WebClient client, string authuri, string user, string password )
        {
            var query = new UrlQuery();
            query.Add("grant_type", "password");
            query.Add("username", user);
            query.Add("password", password);
            
            var resp = PostFormURLEncoded<OAuth2Response>(client, authuri, query);

            return resp;
        }

        /// <summary>
        /// Async form of the password-grant logon; the token is passed to the HTTP send, so
        /// cancelling surfaces as an error status in the result rather than as an exception.
        /// </summary>
        public static async Task<SimpleRestClient.RestResult<OAuth2Response>> OAuth2LogonAsync(HttpClient client, string authuri, string user, string password, 
            CancellationToken cancelToken = default )
        {
            var query = new UrlQuery();
            query.Add("grant_type", "password");
            query.Add("username", user);
            query.Add("password", password);

            var resp = await PostFormURLEncodedAsync<OAuth2Response>(client, authuri, query, cancelToken );

            return resp;
        }

        /// <summary>
        /// Wraps a successful token into a CItem that can be passed straight to SetAuthHeader. A
        /// missing or empty access_token counts as failure, even if the HTTP status was OK.
        /// </summary>
        public static SimpleRestClient.RestResult<CItem> OAuth2Logon(WebClient client, string authuri, CItem access )
        {
            var query = new UrlQuery();
            query.Add("grant_type", "password");
            query.Add("username", access.UserName);
            query.Add("password", DPUtils.SecureStringToString(access.Password) );

            var resp = PostFormURLEncoded<OAuth2Response>(client, authuri, query);
            if (resp == null || resp.IsError || resp.result == null || string.IsNullOrEmpty(resp.result.access_token))
                return new SimpleRestClient.RestResult<CItem>(null, resp.json, resp.status);

            // For example, token_type "Bearer" and access_token "abc" give "Bearer abc", the full
            // header value.
            var token_str = resp.result.token_type + " " + resp.result.access_token;

            // Expiry uses local time; expires_in 3600 gives ValidUntil one hour after this call.
            var item = new CItemSimple(authuri, "Authorization", DPUtils.StringToSecureString(token_str) )
            { ValidUntil = DateTime.Now + TimeSpan.FromSeconds(resp.result.expires_in) }; 

            return new SimpleRestClient.RestResult<CItem>(item, resp.json, resp.status);
        }

        /// <summary>
        /// Async twin of the CItem logon above, with the same success test, token string and expiry
        /// rule.
        /// </summary>
        public static async Task<SimpleRestClient.RestResult<CItem>> OAuth2LogonAsync(HttpClient client, string authuri, CItem access, CancellationToken cancelToken = default )
        {
            var query = new UrlQuery();
            query.Add("grant_type", "password");
            query.Add("username", access.UserName);
            query.Add("password", DPUtils.SecureStringToString(access.Password));

            var resp = await PostFormURLEncodedAsync<OAuth2Response>(client, authuri, query, cancelToken) ;
            if (resp == null || resp.IsError || resp.result == null || string.IsNullOrEmpty(resp.result.access_token))
                return new SimpleRestClient.RestResult<CItem>(null, resp.json, resp.status);

            var token_str = resp.result.token_type + " " + resp.result.access_token;

            var item = new CItemSimple(authuri, "Authorization", DPUtils.StringToSecureString(token_str))
            { ValidUntil = DateTime.Now + TimeSpan.FromSeconds(resp.result.expires_in) };

            return new SimpleRestClient.RestResult<CItem>(item, resp.json, resp.status);
        }

        /// <summary>
        /// Clears first, so calling with no value or an empty string leaves the request without an
        /// Authorization header.
        /// </summary>
        public static void SetAuthHeader(WebClient client, string headerval = "" )
        {
            RemoveAuthHeader(client);
            if (string.IsNullOrEmpty(headerval))
                return;

            client.Headers.Set(HttpRequestHeader.Authorization, headerval);
        }

        /// <summary>
        /// An empty SecureString is treated like an empty string: the header is cleared and nothing
        /// is set.
        /// </summary>
        public static void SetAuthHeader(WebClient client, SecureString headerval)
        {
            RemoveAuthHeader(client);
            if (headerval == null || headerval.Length == 0 )
                return;

            var val = DPUtils.SecureStringToString(headerval);
            client.Headers.Set(HttpRequestHeader.Authorization, val );
        }

        /// <summary>
        /// Adds the complete value as a raw string, for example "Bearer abc", unlike the scheme and
        /// credential overload above. It removes the old value first, because Add would otherwise
        /// append a second value.
        /// </summary>
        public static void SetAuthHeader(HttpClient client, string headerval = "")
        {
            RemoveAuthHeader(client);
            if (string.IsNullOrEmpty(headerval))
                return;

            client.DefaultRequestHeaders.Add("Authorization", headerval );
        }

        /// <summary>
        /// SecureString variant; the value is converted to a plain string only after the empty
        /// check passes.
        /// </summary>
        public static void SetAuthHeader(HttpClient client, SecureString headerval)
        {
            RemoveAuthHeader(client);
            if (headerval == null || headerval.Length == 0)
                return;

            var val = DPUtils.SecureStringToString(headerval);
            client.DefaultRequestHeaders.Add("Authorization", val);
        }

        /// <summary>
        /// Synchronous form POST. The returned RestResult carries the deserialized data, which can
        /// be null, along with the raw body and status. The status starts as OK and is overwritten
        /// only on error, so a caught failure still returns a result.
        /// </summary>
        public static SimpleRestClient.RestResult<T> PostFormURLEncoded<T>(WebClient client, string uri, UrlQuery urlbody) where T : class
        {
            T data = null;
            ASRuntime start = new ASRuntime();
            // Uri for logging is the string join of BaseAddress and uri; if BaseAddress is null,
            // only uri remains.
            SimpleRestClient.SimpleHttpStatus respStatus = new SimpleRestClient.SimpleHttpStatus((client.BaseAddress + uri), System.Net.HttpStatusCode.OK, "", 0, "");
            string respContent = null;

            try
            {
                // Headers are set on the client, so they stay in place for its later calls.
                client.Headers.Set(HttpRequestHeader.Accept, SimpleRestClient._MEDIA_TYPE_JSON_ACCEPT);
                client.Headers.Set("Content-Type", SimpleRestClient._MEDIA_TYPE_FORM_UTF8);

                string urlcontent = urlbody.ToUrlQueryString();

                SimpleRestClient._DO_CMDLOG_REQ("POST", respStatus.Uri, urlcontent.Length);

                // UploadString with no method argument sends a POST.
                respContent = client.UploadString(uri, urlcontent);

                respStatus.Duration = start.Elapsed;


                // An empty body is not an error: the status stays OK and data stays null.
                if (String.IsNullOrEmpty(respContent))
                {
                    Log.Util.DebugFormat("Empty response! ({0})", uri);
                }

                else
                {
                    respStatus.Size = respContent.Length;

                    Log.Util.DebugFormat("Deserializing... ({0})", uri);

                    // A body of "null" deserializes to null, and that is recorded as an error
                    // message.
                    data = JsonConvert.DeserializeObject<T>(respContent);
                    if (data == null)
                    {
                        respStatus.Error = "nothing received";
                    }

                    Log.Util.DebugFormat("...done. ({0})", uri);
                }
            }
            catch (Exception ex0)
            {
                // A WebException with a response (for example, an HTTP 4xx or 5xx) builds its
                // status from that response. Other failures, such as DNS errors, timeouts or bad
                // JSON, keep the original uri and store the exception chain text.
                var webex = ex0 as WebException;
                if (webex != null && webex.Response != null)
                {
                    respStatus = SimpleRestClient.CreateErrorMessage(webex);
                }
                else
                {
                    var banner = string.Format("Error in PostFormURLEncoded({0})", respStatus.Uri);

                    respStatus.Error = ILog.GetInnerExceptionsString(ex0, banner);
                    SimpleRestClient.CheckJSONResponse(banner, respContent);
                }

                respStatus.Duration = start.Elapsed;
                Log.Util.Error(ex0, respStatus.Error);
            }


            // Logs one response line per call, as an error or a success, based on the final
            // status.
            if (respStatus.IsError)
            {
                SimpleRestClient._DO_CMDLOG_RSPERR(respStatus.Uri, respStatus.StatusCode, respStatus.Error, respStatus.Size, respStatus.Duration);
            }
            else
            {
                SimpleRestClient._DO_CMDLOG_RSP(respStatus.Uri, respStatus.StatusCode, respStatus.Size, typeof(T).Name, respStatus.Duration);
            }



            return new SimpleRestClient.RestResult<T>(data, respContent, respStatus);
        }


        // Advanced and fast: HttpClient
        public static async Task<SimpleRestClient.RestResult<T>> PostFormURLEncodedAsync<T>(HttpClient client, string uri, UrlQuery urlbody,  
            CancellationToken cancelToken = default) where T : class
        {
            T data = null;
            var start = new ASRuntime();
            // Needs a non-null BaseAddress. This line is outside the try block, so a null throws
            // to the caller instead of becoming an error result.
            var respStatus = new SimpleRestClient.SimpleHttpStatus(client.BaseAddress.AbsoluteUri + uri, HttpStatusCode.OK, "", 0, "");
            string respContent = null;

            try
            {
                Log.Util.DebugFormat("Client.PostAsync... ({0})", uri);
                
                HttpResponseMessage response;

                // FormUrlEncodedContent encodes both keys and values itself, so ToUrlQueryString
                // is not used here.
                using ( var content = new FormUrlEncodedContent(urlbody) )
                {
                    // Replaces the default form content type with the one from SimpleRestClient.
                    content.Headers.Clear();
                    content.Headers.Add("Content-Type", SimpleRestClient._MEDIA_TYPE_FORM_UTF8);

                    var request = new HttpRequestMessage(HttpMethod.Post, uri);
                    request.Content = content;

                    // Size is logged as -1 because the encoded length isn't computed before
                    // sending.
                    SimpleRestClient._DO_CMDLOG_REQ("POST", respStatus.Uri, -1);
                    // ResponseContentRead buffers the whole body before returning, so reading the
                    // content later does not depend on the disposed request content.
                    response = await client.SendAsync(request, HttpCompletionOption.ResponseContentRead, cancelToken);
                }




                // On a non-success status the body is left unread, respContent stays null, and no
                // deserialization happens. The status comes from CreateErrorMessageAsync.
                if (response.IsSuccessStatusCode)
                {
                    Log.Util.DebugFormat("Response.Content.ReadAsStringAsync... ({0})", uri);
                    respContent = await response.Content.ReadAsStringAsync();
                }
                else
                {
                    var webSvcException = await SimpleRestClient.CreateErrorMessageAsync(response);
                    respStatus = webSvcException;
                }
                respStatus.Duration = start.Elapsed;

                if (string.IsNullOrEmpty(respContent))
                {
                    Log.Util.DebugFormat("Empty response! ({0})", uri);
                }
                else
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
            }
            catch (Exception ex0)
            {
                // Catches everything, including cancellation and JSON errors, and turns it into an
                // error status; the request is never retried.
                var banner = string.Format("Error in PostFormURLEncodedAsync({0})", respStatus.Uri);

                respStatus.Error = ILog.GetInnerExceptionsString(ex0, banner);
                respStatus.Duration = start.Elapsed;

                SimpleRestClient.CheckJSONResponse(banner, respContent);

                Log.Util.ErrorFormat(ex0, "PostFormURLEncodedAsync({0}) exception", respStatus.Uri);
            }



            // As in the synchronous version, logs one response line chosen by the final status,
            // then returns data, body and status together.
            if (respStatus.IsError)
            {
                SimpleRestClient._DO_CMDLOG_RSPERR(respStatus.Uri, respStatus.StatusCode, respStatus.Error, respStatus.Size, respStatus.Duration);
            }
            else
            {
                SimpleRestClient._DO_CMDLOG_RSP(respStatus.Uri, respStatus.StatusCode, respStatus.Size, typeof(T).Name, respStatus.Duration);
            }



            return new SimpleRestClient.RestResult<T>(data, respContent, respStatus);
        }

    }
}
