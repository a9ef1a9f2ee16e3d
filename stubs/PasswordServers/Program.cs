// Stand-in of the password servers that the credential stores of 010 call: Thycotic Secret Server, Pleasant Password
// Server and CyberArk AIM (Central Credential Provider), one small HTTP server on loopback.
//
//   dotnet PasswordServers.dll <port> <secrets file>
//
// The secrets file (JSON) holds the accounts that may sign in with the OAuth2 password grant, the CyberArk application
// IDs, and the secrets:
//   { "users": { "connector": "password" }, "appIds": [ "VSR" ],
//     "secrets": [ { "id": "12", "username": "alice", "domain": "DOM", "password": "...", "safe": "Ops", "folder": "Root", "object": "alice" } ] }
// Endpoints: POST .../oauth2/token (Thycotic SecretServer/oauth2/token, Pleasant /OAuth2/Token) gives a bearer token that
// the secret calls then require: GET SecretServer/api/v1/secrets/{id}, POST SecretServer/api/v1/oauth-expiration,
// GET /api/v4/rest/credential/{id}, GET or POST /api/v4/rest/credential/{id}/password. CyberArk AIM:
// GET AIMWebService/api/Accounts?AppID&Safe&Folder&Object&Reason. Errors answer with the status and, in the body and the
// reason phrase, the server's message.
// Windows-integrated sign-in (Thycotic's winauthwebservices, the calling account that CyberArk AIM checks) can't be sent
// from this machine: the stand-in's own plain rule takes such requests from loopback without a token, and AIM requests
// must name a registered AppID.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Web;

namespace VSR.Stubs.PasswordServers
{
    /// <summary>
    /// Main answers requests one at a time, and Serve picks the endpoint from the lower-cased path.
    /// The token and accounts paths are handled before any bearer check, and winauthwebservices
    /// paths skip that check for loopback callers. Tokens sit in a shared map with a 20-minute
    /// expiry that only oauth-expiration ends early. Secrets come from the file read once at start
    /// and are matched field by field, ignoring case. An exception from Serve is answered as a 500
    /// carrying its message.
    /// </summary>
    public static class Program
    {
        static readonly ConcurrentDictionary<string, DateTime> Tokens = new ConcurrentDictionary<string, DateTime>();
        static JsonNode Secrets;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: PasswordServers <port> <secrets file>");
                return -1;
            }
            Secrets = JsonNode.Parse(File.ReadAllText(args[1]));
            var listener = new HttpListener();
            listener.Prefixes.Add("http://127.0.0.1:" + args[0] + "/");
            listener.Start();
            Console.WriteLine("listening on 127.0.0.1:" + args[0]);
            while (true)
            {
                var context = listener.GetContext();
                try
                {
                    Serve(context);
                }
                catch (Exception ex)
                {
                    Answer(context, 500, "\"" + ex.Message + "\"", ex.Message);
                }
            }
        }

        static void Serve(HttpListenerContext context)
        {
            var request = context.Request;
            string path = request.Url.AbsolutePath.TrimEnd('/');
            string lower = path.ToLowerInvariant();
            Console.WriteLine("{0} {1}", request.HttpMethod, request.Url.PathAndQuery);

            if (lower.EndsWith("/oauth2/token") && request.HttpMethod == "POST")
            {
                var form = HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd());
                string user = form["username"] ?? "", password = form["password"] ?? "";
                var users = Secrets["users"] as JsonObject;
                if (form["grant_type"] != "password" || users == null || !users.ContainsKey(user) || (string)users[user] != password)
                {
                    Answer(context, 400, Json(new JsonObject { ["error"] = "invalid_grant", ["error_description"] = "The user name or password is incorrect." }), "The user name or password is incorrect.");
                    return;
                }
                string token = Guid.NewGuid().ToString("N");
                Tokens[token] = DateTime.UtcNow.AddMinutes(20);
                Answer(context, 200, Json(new JsonObject { ["access_token"] = token, ["token_type"] = "bearer", ["expires_in"] = 1200 }));
                return;
            }

            if (lower.Contains("/aimwebservice/api/accounts"))
            {
                var query = request.QueryString;
                var appIds = (Secrets["appIds"] as JsonArray ?? new JsonArray()).Select(a => (string)a);
                if (!appIds.Contains(query["AppID"] ?? ""))
                {
                    Answer(context, 403, Json(new JsonObject { ["ErrorCode"] = "APPAP227E", ["ErrorMsg"] = "App failed on authentication of AppID " + query["AppID"] }), "App failed on authentication");
                    return;
                }
                var secret = Find(s => Same(s, "object", query["Object"]) && (query["Safe"] == null || Same(s, "safe", query["Safe"]))
                                       && (query["Folder"] == null || Same(s, "folder", query["Folder"]) || (query["Folder"] == "Root" && s["folder"] == null)));
                if (secret == null)
                {
                    string msg = string.Format("Password object matching query [Safe={0};Folder={1};Object={2}] was not found", query["Safe"], query["Folder"], query["Object"]);
                    Answer(context, 404, Json(new JsonObject { ["ErrorCode"] = "APPAP004E", ["ErrorMsg"] = msg }), msg);
                    return;
                }
                Answer(context, 200, Json(new JsonObject
                {
                    ["Content"] = (string)secret["password"], ["UserName"] = (string)secret["username"],
                    ["LogonDomain"] = (string)secret["domain"] ?? "", ["Safe"] = (string)secret["safe"] ?? "", ["Address"] = ""
                }));
                return;
            }

            bool winauth = lower.Contains("/winauthwebservices/");
            if (!winauth && !Authorized(request))
            {
                Answer(context, 401, Json(new JsonObject { ["message"] = "Authorization has been denied for this request." }), "Authorization has been denied for this request.");
                return;
            }
            if (winauth && !IPAddress.IsLoopback(request.RemoteEndPoint.Address))
            {
                Answer(context, 401, Json(new JsonObject { ["message"] = "Windows authentication required." }), "Windows authentication required.");
                return;
            }

            if (lower.EndsWith("/api/v1/oauth-expiration"))
            {
                Tokens.TryRemove(Bearer(request), out _);
                Answer(context, 200, "{}");
                return;
            }

            string id = null;
            int at = lower.IndexOf("/api/v1/secrets/");
            if (at >= 0)
            {
                id = path.Substring(at + "/api/v1/secrets/".Length);
                var secret = Find(s => Same(s, "id", id));
                if (secret == null)
                {
                    string msg = "Access Denied or secret " + id + " not found.";
                    Answer(context, 400, Json(new JsonObject { ["errorCode"] = "API_AccessDenied", ["message"] = msg }), msg);
                    return;
                }
                var items = new JsonArray
                {
                    new JsonObject { ["fieldName"] = "Domain", ["itemValue"] = (string)secret["domain"] ?? "", ["isPassword"] = false },
                    new JsonObject { ["fieldName"] = "Username", ["itemValue"] = (string)secret["username"], ["isPassword"] = false },
                    new JsonObject { ["fieldName"] = "Password", ["itemValue"] = (string)secret["password"], ["isPassword"] = true }
                };
                Answer(context, 200, Json(new JsonObject { ["id"] = int.Parse(id), ["name"] = (string)secret["object"] ?? id, ["active"] = true, ["items"] = items }));
                return;
            }

            at = lower.IndexOf("/api/v4/rest/credential/");
            if (at >= 0)
            {
                var rest = path.Substring(at + "/api/v4/rest/credential/".Length).Split('/');
                id = rest[0];
                var secret = Find(s => Same(s, "id", id));
                if (secret == null)
                {
                    string msg = "Credential " + id + " not found.";
                    Answer(context, 404, Json(new JsonObject { ["Message"] = msg }), msg);
                    return;
                }
                if (rest.Length > 1 && rest[1].Equals("password", StringComparison.OrdinalIgnoreCase))
                {
                    Answer(context, 200, JsonSerializer.Serialize((string)secret["password"]));
                    return;
                }
                string user = (string)secret["domain"] != null ? secret["domain"] + "\\" + secret["username"] : (string)secret["username"];
                Answer(context, 200, Json(new JsonObject
                {
                    ["Id"] = id, ["Name"] = (string)secret["object"] ?? id, ["Username"] = user,
                    ["CommentPrompts"] = new JsonObject { ["AskForCommentOnViewPassword"] = false }
                }));
                return;
            }

            Answer(context, 404, Json(new JsonObject { ["message"] = "No such endpoint: " + path }), "No such endpoint");
        }

        static string Bearer(HttpListenerRequest request)
        {
            var auth = request.Headers["Authorization"] ?? "";
            return auth.StartsWith("bearer ", StringComparison.OrdinalIgnoreCase) ? auth.Substring(7).Trim() : "";
        }

        static bool Authorized(HttpListenerRequest request)
        {
            DateTime until;
            return Tokens.TryGetValue(Bearer(request), out until) && until > DateTime.UtcNow;
        }

        static JsonNode Find(Func<JsonNode, bool> match)
        {
            return (Secrets["secrets"] as JsonArray ?? new JsonArray()).FirstOrDefault(s => s != null && match(s));
        }

        static bool Same(JsonNode secret, string field, string value)
        {
            return value != null && secret[field] != null && string.Equals(secret[field].ToString(), value, StringComparison.OrdinalIgnoreCase);
        }

        static string Json(JsonNode node)
        {
            return node.ToJsonString();
        }

        static void Answer(HttpListenerContext context, int status, string body, string reason = null)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            if (reason != null)
                context.Response.StatusDescription = reason;
            context.Response.ContentType = "application/json; charset=utf-8";
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }
    }
}
