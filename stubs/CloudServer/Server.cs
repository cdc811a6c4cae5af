// Stand-in for the maker's servers: the plugin catalogue, the version check, the sign-in and the
// announcements. It answers the requests the program makes (with "Advanced settings" > "Server
// address" pointing here) from the JSON files of a data folder, on 127.0.0.1 only:
//   .../core.php?function=dlCat&id=N           the category, its files and its child categories
//   .../core.php?function=dlFile|versionCheck&id=N   the file, with a fileURL on this server
//   /packages/<url_download>                   the package file, from the data folder's packages
//   POST .../core.php function=login           the sign-in, over users.json; it grants no paid level
//   .../ds4wCore.php?function=Announcements    the announcements
// Start: CloudServer <port> [<data folder>]; the data folder defaults to sample-data.
using System.Collections.Specialized;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using System.Web;

namespace CloudServer
{
    public sealed class Server : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        private readonly string data;

        public Server(int port, string dataFolder)
        {
            data = dataFolder;
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
        }

        public static void Main(string[] args)
        {
            using Server server = new Server(int.Parse(args[0]), args.Length > 1 ? args[1] : Path.Combine(AppContext.BaseDirectory, "sample-data"));
            server.Start();
            Console.WriteLine("Listening on http://127.0.0.1:" + args[0] + "/");
            Thread.Sleep(Timeout.Infinite);
        }

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    try
                    {
                        Answer(listener.GetContext());
                    }
                    catch (Exception e) when (e is HttpListenerException || e is ObjectDisposedException || e is InvalidOperationException)
                    {
                    }
                }
            }) { IsBackground = true }.Start();
        }

        public void Dispose()
        {
            listener.Close();
        }

        private void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            NameValueCollection query = request.HttpMethod == "POST"
                ? HttpUtility.ParseQueryString(new StreamReader(request.InputStream).ReadToEnd())
                : request.QueryString;
            string host = request.Url.GetLeftPart(UriPartial.Authority);
            string page = request.Url.Segments.Last();
            byte[] body = null;

            if (request.Url.Segments.Length == 3 && request.Url.Segments[1] == "packages/")
            {
                string file = Path.Combine(data, "packages", Path.GetFileName(Uri.UnescapeDataString(page)));
                body = File.Exists(file) ? File.ReadAllBytes(file) : null;
            }
            else
            {
                JsonNode answer = (page, query["function"]) switch
                {
                    ("core.php", "dlCat") => Category(query["id"], host),
                    ("core.php", "dlFile") or ("core.php", "versionCheck") => FileInfo(query["id"], host),
                    ("core.php", "login") => Login(query["username"], query["password"]),
                    ("ds4wCore.php", "Announcements") => Read("announcements.json"),
                    _ => null
                };
                body = answer == null ? null : Encoding.UTF8.GetBytes(answer.ToJsonString());
                context.Response.ContentType = "application/json; charset=utf-8";
            }

            context.Response.StatusCode = body == null ? 404 : 200;
            if (body != null)
                context.Response.OutputStream.Write(body);
            context.Response.Close();
        }

        private JsonArray Read(string name)
        {
            return JsonNode.Parse(File.ReadAllText(Path.Combine(data, name))).AsArray();
        }

        private static JsonNode Find(JsonArray list, string key, string value)
        {
            return list.FirstOrDefault(n => n[key]?.ToString() == value);
        }

        private JsonNode Category(string id, string host)
        {
            JsonArray categories = Read("categories.json");
            JsonNode category = Find(categories, "id", id);
            return category == null ? null : WithContents(category, categories, Read("files.json"), host);
        }

        private static JsonNode WithContents(JsonNode category, JsonArray categories, JsonArray files, string host)
        {
            string id = category["id"].ToString();
            JsonNode copy = category.DeepClone();
            copy["files"] = new JsonArray(files.Where(f => f["cat_id"]?.ToString() == id).Select(f => WithFileUrl(f, host)).ToArray());
            copy["children"] = new JsonArray(categories.Where(c => c["parent_id"]?.ToString() == id).Select(c => WithContents(c, categories, files, host)).ToArray());
            return copy;
        }

        private JsonNode FileInfo(string id, string host)
        {
            JsonNode file = Find(Read("files.json"), "file_id", id);
            return file == null ? null : WithFileUrl(file, host);
        }

        private static JsonNode WithFileUrl(JsonNode file, string host)
        {
            JsonNode copy = file.DeepClone();
            copy["fileURL"] = host + "/packages/" + Uri.EscapeDataString(file["url_download"].ToString());
            return copy;
        }

        private JsonNode Login(string username, string password)
        {
            JsonNode user = Find(Read("users.json"), "username", username);
            if (user == null)
                return new JsonObject { ["resultMessage"] = "invalid user" };
            string hash = Convert.ToHexStringLower(SHA256.HashData(Encoding.UTF8.GetBytes(password ?? "")));
            if (hash != user["password_sha256"].ToString())
                return new JsonObject { ["resultMessage"] = "invalid password" };
            return new JsonObject
            {
                ["resultMessage"] = "success",
                ["userInfo"] = new JsonObject { ["id"] = user["id"]?.DeepClone(), ["name"] = user["name"]?.DeepClone(), ["username"] = username, ["groups"] = new JsonObject() }
            };
        }
    }
}
