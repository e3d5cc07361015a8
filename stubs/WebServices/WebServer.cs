// Stand-in for the game's web services (custom scenarios, bug reports, outbreak scores, multiplayer rank table): one HTTP server on this machine.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace WebServices
{
    /// <summary>
    /// Answers on http://127.0.0.1:PORT/HOST/PATH for the game's hosts (the engine's web request sends
    /// every request here, the host first in the path). Scenarios are the folders of the served folder
    /// (scenario.txt and the other files of the scenario editor's form), with the server's own records
    /// of them in its index.txt. What the game sends (votes, bug reports, scores) is kept in the state
    /// folder, one line each; the votes are answered from there. Each request is written to standard error.
    /// </summary>
    public sealed class WebServer : IDisposable
    {
        const string DateFormat = "MM/dd/yyyy HH:mm:ss";
        const string ScenarioHost = "s.scenarios.example";

        readonly HttpListener m_Listener = new HttpListener();
        readonly string m_Scenarios;
        readonly string m_State;
        readonly object m_Lock = new object();

        /// <summary>The address to give the game's GAME_WEB_SERVER setting.</summary>
        public string Address { get; }

        WebServer(string scenariosFolder, string stateFolder)
        {
            m_Scenarios = scenariosFolder;
            m_State = stateFolder;
            Directory.CreateDirectory(stateFolder);
            var probe = new TcpListener(IPAddress.Loopback, 0); // a free port, picked now
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Address = "http://127.0.0.1:" + port + "/";
            m_Listener.Prefixes.Add(Address);
        }

        /// <summary>Starts answering on a free local port.</summary>
        public static WebServer Start(string scenariosFolder, string stateFolder)
        {
            var server = new WebServer(scenariosFolder, stateFolder);
            server.m_Listener.Start();
            Task.Run(server.Serve);
            return server;
        }

        public void Dispose() => m_Listener.Close();

        async Task Serve()
        {
            while (m_Listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await m_Listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string[] parts = request.Url.AbsolutePath.TrimStart('/').Split('/', 2);
            string host = parts[0], path = "/" + (parts.Length > 1 ? parts[1] : "");
            NameValueCollection query = request.QueryString;
            string body = "";
            if (request.HasEntityBody)
                using (var reader = new StreamReader(request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
            Console.Error.WriteLine("web stand-in: " + request.HttpMethod + " " + host + path + request.Url.Query + (body.Length > 0 ? " " + body : ""));

            int status = 200;
            byte[] answer;
            try
            {
                lock (m_Lock) answer = Route(host, path, query, Form(body), ref status);
            }
            catch (Exception e)
            {
                status = 500;
                answer = Encoding.UTF8.GetBytes(e.Message);
            }
            context.Response.StatusCode = status;
            context.Response.ContentLength64 = answer.Length;
            context.Response.OutputStream.Write(answer, 0, answer.Length);
            context.Response.Close();
        }

        byte[] Route(string host, string path, NameValueCollection query, NameValueCollection form, ref int status)
        {
            switch (host + path)
            {
                case ScenarioHost + "/plague/scenarios": return Json(List(query));
                case ScenarioHost + "/plague/scenarios_download": return Json(Download(query["id"], null));
                case ScenarioHost + "/plague/scenarios_play": return Json(Download(query["id"], query["dateUpdated"]));
                case ScenarioHost + "/plague/scenarios_rate": return Json(Rate(query["id"], query["rating"]));
                case "www.support.example/gamesupport.php":
                    Keep("bug-reports.txt", string.Join(" | ", form.AllKeys.Select(k => k + "=" + form[k].Replace("\n", "\\n"))));
                    return Text("ok");
                case "scores.example/plague/scores/post":
                    Keep("scores.txt", string.Join("|", form["level_seed"], form["uid"], form["score"], form["level_name"]));
                    return Text("ok");
                case "rankings.example/plague/mpstats/ranktable": return Json(RankTable(query));
            }
            if (host == ScenarioHost && path.StartsWith("/plague/files/") && path.EndsWith(".zip"))
            {
                byte[] zip = Zip(path.Substring("/plague/files/".Length).Replace(".zip", ""));
                if (zip != null) return zip;
            }
            status = 404;
            return Text("not found");
        }

        // ---- Custom scenarios

        sealed class Record
        {
            public long Id;
            public string Title, Description, Author;
            public string[] Tags;
            public bool Featured;
            public DateTime Created, Updated;
        }

        /// <summary>The scenarios of the served folder that index.txt describes and that have a scenario.txt.</summary>
        List<Record> Records()
        {
            var records = new List<Record>();
            string index = Path.Combine(m_Scenarios, "index.txt");
            if (!File.Exists(index)) return records;
            foreach (string line in File.ReadAllLines(index))
            {
                string[] f = line.Split('|');
                if (line.StartsWith("#") || f.Length < 6 || !long.TryParse(f[0], out long id)) continue;
                string file = Path.Combine(m_Scenarios, f[0], "scenario.txt");
                if (!File.Exists(file)) continue;
                string[] text = File.ReadAllLines(file);
                records.Add(new Record
                {
                    Id = id,
                    Title = Value(text, "scen_title"),
                    Description = Value(text, "scen_description").Replace("*ret*", "\n"),
                    Author = f[1],
                    Tags = f[2].Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries),
                    Featured = f[3] == "1",
                    Created = DateTime.ParseExact(f[4], DateFormat, CultureInfo.InvariantCulture),
                    Updated = DateTime.ParseExact(f[5], DateFormat, CultureInfo.InvariantCulture),
                });
            }
            return records;
        }

        static string Value(string[] lines, string key)
        {
            string line = lines.Select(l => l.Trim()).FirstOrDefault(l => l.StartsWith(key + ":", StringComparison.Ordinal));
            return line == null ? "" : line.Substring(key.Length + 1).Trim();
        }

        /// <summary>A page of the scenarios matching the query: ids, search (title, description or
        /// author), tab (featured, new), category and language (tags); from and count.</summary>
        object List(NameValueCollection query)
        {
            IEnumerable<Record> found = Records();
            if (!string.IsNullOrEmpty(query["ids"]))
            {
                var ids = query["ids"].Split(',').Select(s => long.TryParse(s, out long v) ? v : -1).ToHashSet();
                found = found.Where(r => ids.Contains(r.Id));
            }
            string search = query["search"];
            if (!string.IsNullOrEmpty(search))
                found = found.Where(r => new[] { r.Title, r.Description, r.Author }.Any(s => s.Contains(search, StringComparison.OrdinalIgnoreCase)));
            foreach (string tag in new[] { query["category"], query["language"] })
                if (!string.IsNullOrEmpty(tag)) found = found.Where(r => r.Tags.Contains(tag, StringComparer.OrdinalIgnoreCase));
            if (query["tab"] == "featured") found = found.Where(r => r.Featured);
            found = query["tab"] == "new" ? found.OrderByDescending(r => r.Created) : found.OrderBy(r => r.Id);
            List<Record> all = found.ToList();
            ILookup<string, string[]> votes = Votes();
            int from = int.TryParse(query["from"], out int f) ? Math.Max(0, f) : 0;
            int count = int.TryParse(query["count"], out int c) ? Math.Max(1, c) : 10;
            return new Dictionary<string, object>
            {
                ["total"] = all.Count,
                ["from"] = from,
                ["scenarios"] = all.Skip(from).Take(count).Select(r => Metadata(r, votes)).ToList(),
            };
        }

        /// <summary>The votes sent, by scenario id.</summary>
        ILookup<string, string[]> Votes() => Kept("votes.txt").ToLookup(v => v[0]);

        Record Find(string id) => Records().FirstOrDefault(x => x.Id.ToString() == id);

        /// <summary>The fields the game reads for a scenario (CustomScenarioMetadata), votes from what was sent.</summary>
        Dictionary<string, object> Metadata(Record r, ILookup<string, string[]> votes)
        {
            int up = 0, down = 0;
            foreach (string[] vote in votes[r.Id.ToString()])
            {
                if (int.TryParse(vote[1], out int rating) && rating > 0) up++;
                else if (rating < 0) down++;
            }
            return new Dictionary<string, object>
            {
                ["uniqId"] = r.Id.ToString(),
                ["title"] = r.Title,
                ["description"] = r.Description,
                ["iconUrl"] = "",
                ["tags"] = r.Tags,
                ["author"] = r.Author,
                ["dateCreated"] = r.Created.ToString(DateFormat, CultureInfo.InvariantCulture),
                ["dateUpdated"] = r.Updated.ToString(DateFormat, CultureInfo.InvariantCulture),
                ["score"] = up + down == 0 ? 0f : (float)up / (up + down),
                ["voteUps"] = up,
                ["voteDowns"] = down,
                ["featured"] = r.Featured ? 1 : 0,
                ["uploadReason"] = "",
                ["visibility"] = 0,
            };
        }

        /// <summary>Where to fetch a scenario's files: downloadUrl for a first download, updateUrl when
        /// the copy the game holds (dateUpdated) is older than the served one.</summary>
        object Download(string id, string heldDate)
        {
            Record r = Find(id);
            if (r == null) return new Dictionary<string, object> { ["error"] = "no such scenario" };
            string updated = r.Updated.ToString(DateFormat, CultureInfo.InvariantCulture);
            var answer = new Dictionary<string, object> { ["dateUpdated"] = updated };
            string url = "http://" + ScenarioHost + "/plague/files/" + r.Id + ".zip";
            if (heldDate == null) answer["downloadUrl"] = url;
            else if (heldDate != updated) answer["updateUrl"] = url;
            return answer;
        }

        object Rate(string id, string rating)
        {
            Record r = Find(id);
            if (r == null || !int.TryParse(rating, out int vote)) return new Dictionary<string, object> { ["error"] = "no such scenario" };
            Keep("votes.txt", r.Id + "|" + vote);
            Dictionary<string, object> answer = Metadata(r, Votes());
            answer["vote"] = vote;
            return answer;
        }

        /// <summary>The scenario folder's files in a zip, by file name.</summary>
        byte[] Zip(string id)
        {
            string folder = Path.Combine(m_Scenarios, id);
            if (!long.TryParse(id, out _) || !Directory.Exists(folder)) return null;
            using var stream = new MemoryStream();
            using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
                foreach (string file in Directory.GetFiles(folder))
                    zip.CreateEntryFromFile(file, Path.GetFileName(file));
            return stream.ToArray();
        }

        // ---- Scores and the rank table

        /// <summary>A multiplayer table (versus, or co-op on a difficulty): the page asked for, its rows, and the rank
        /// and score of the player asked about (steamID). The game posts no multiplayer results (the outbreak scores
        /// are another mode's), so every table is empty: one page, no rows, the player unranked.</summary>
        object RankTable(NameValueCollection query)
        {
            var answer = new Dictionary<string, object>
            {
                ["page"] = int.TryParse(query["page"], out int p) ? p : 0,
                ["totalPages"] = 1,
                ["scores"] = new List<object[]>(),
            };
            if (!string.IsNullOrEmpty(query["steamID"]))
            {
                answer["rank"] = 0;
                answer["score"] = 0;
            }
            return answer;
        }

        // ---- Kept lines

        void Keep(string file, string line) => File.AppendAllText(Path.Combine(m_State, file), line + "\n");

        IEnumerable<string[]> Kept(string file)
        {
            string path = Path.Combine(m_State, file);
            return File.Exists(path) ? File.ReadAllLines(path).Select(l => l.Split('|')) : Enumerable.Empty<string[]>();
        }

        static NameValueCollection Form(string body) => System.Web.HttpUtility.ParseQueryString(body);

        static byte[] Json(object value) => JsonSerializer.SerializeToUtf8Bytes(value);

        static byte[] Text(string value) => Encoding.UTF8.GetBytes(value);
    }
}
