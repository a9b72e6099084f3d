// Stand-in for the game's server: holds one player's state, answers the API calls and serves the game-data files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json.Nodes;
using System.Threading;
using System.Xml.Linq;

namespace GameServer
{
    /// <summary>
    /// Each API call is a method of this class named as the call (lower case first, as the calls
    /// are), taking a Call and returning the reply's fields; the handlers of each area stand in
    /// their own file.
    /// </summary>
    public partial class Server
    {
        readonly HttpListener listener = new HttpListener();
        readonly string dataFolder = Path.Combine(AppContext.BaseDirectory, "data");
        readonly Dictionary<string, MethodInfo> handlers;
        readonly Dictionary<string, XElement> gameData = new Dictionary<string, XElement>();

        public Server(int port)
        {
            Port = port;
            State = new JsonObject();
            foreach (string file in Directory.GetFiles(dataFolder, "player*.json").OrderBy(f => Path.GetFileName(f) != "player.json").ThenBy(f => f))
                foreach (var part in JsonNode.Parse(File.ReadAllText(file)).AsObject())
                    State[part.Key] = part.Value?.DeepClone();
            handlers = typeof(Server).GetMethods(BindingFlags.Instance | BindingFlags.NonPublic)
                .Where(m => char.IsLower(m.Name[0]) && m.ReturnType == typeof(JsonObject) && m.GetParameters().Length == 1 && m.GetParameters()[0].ParameterType == typeof(Call))
                .ToDictionary(m => m.Name);
            listener.Prefixes.Add(Url);
        }

        public int Port { get; private set; }
        public string Url { get { return "http://127.0.0.1:" + Port + "/"; } }

        /// <summary>
        /// The player's state, seeded from data/player.json and the data/player.*.json files beside
        /// it (one per area); lock it to read it while the server runs.
        /// </summary>
        public JsonObject State { get; private set; }

        /// <summary>The names of the API calls received, in order.</summary>
        public List<string> Calls { get; } = new List<string>();

        public void Start()
        {
            listener.Start();
            new Thread(() =>
            {
                while (listener.IsListening)
                {
                    HttpListenerContext context;
                    try { context = listener.GetContext(); }
                    catch (Exception) { return; }
                    ThreadPool.QueueUserWorkItem(_ =>
                    {
                        try { Handle(context); }
                        catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException) { }
                    });
                }
            }) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            if (listener.IsListening) listener.Stop();
            listener.Close();
        }

        void Handle(HttpListenerContext context)
        {
            HttpListenerRequest request = context.Request;
            string path = request.Url.AbsolutePath.TrimStart('/');
            byte[] body;
            int status = 200;
            if (path == "api.php")
            {
                string form = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                Call call = new Call(request.QueryString["message"], form);
                lock (State) body = Encoding.UTF8.GetBytes(Dispatch(call).ToJsonString());
            }
            else if (path.Length == 0)
            {
                body = Encoding.UTF8.GetBytes("OK");
            }
            else
            {
                string file = Path.GetFullPath(Path.Combine(dataFolder, path));
                if (file.StartsWith(Path.GetFullPath(dataFolder)) && File.Exists(file))
                {
                    body = File.ReadAllBytes(file);
                }
                else
                {
                    status = 404;
                    body = Encoding.UTF8.GetBytes("Not found");
                }
            }
            try
            {
                context.Response.StatusCode = status;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.Close();
            }
            catch (Exception e) when (e is ObjectDisposedException || e is HttpListenerException)
            {
                // The server was stopped while this request was handled: the reply has nowhere to go.
            }
        }

        JsonObject Dispatch(Call call)
        {
            Calls.Add(call.Name);
            JsonObject reply;
            if (call.Name == null || !handlers.TryGetValue(call.Name, out MethodInfo handler))
            {
                reply = Fail("Unknown call " + call.Name);
            }
            else if (call.Name != "getUserAccount" && !SignsIn(call))
            {
                reply = Refused();
            }
            else
            {
                RankEvents();
                reply = (JsonObject)handler.Invoke(this, new object[] { call }) ?? new JsonObject();
            }
            if (!reply.ContainsKey("result")) reply["result"] = true;
            // The mailbox reads every message's reward, so one without a reward carries an empty one.
            foreach (JsonNode mail in reply["user_mail"]?.AsArray() ?? new JsonArray())
                mail["reward"] ??= new JsonObject();
            reply["time"] = Now;
            reply["version"] = State["version"]?.DeepClone();
            return reply;
        }

        static long Now { get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); } }

        /// <summary>A failed result with the message the game shows.</summary>
        static JsonObject Fail(string message)
        {
            return new JsonObject { ["result"] = false, ["result_message"] = new JsonArray(message) };
        }

        /// <summary>The reply to credentials the server doesn't know, with the message the game shows.</summary>
        static JsonObject Refused()
        {
            JsonObject reply = Fail("Your sign-in was refused.");
            reply["invalid_credentials"] = 1;
            return reply;
        }

        JsonObject User { get { return State["user_data"].AsObject(); } }

        /// <summary>Takes an amount of a user_data currency; false when the player has less.</summary>
        bool Pay(string currency, int amount)
        {
            if (N(User[currency]) < amount) return false;
            User[currency] = N(User[currency]) - amount;
            return true;
        }

        /// <summary>A copy of a part of the state, to put in a reply.</summary>
        JsonNode Copy(string key)
        {
            return State[key]?.DeepClone();
        }

        /// <summary>A reply with copies of these parts of the state.</summary>
        JsonObject Reply(params string[] keys)
        {
            JsonObject reply = new JsonObject();
            foreach (string key in keys) reply[key] = Copy(key);
            return reply;
        }

        /// <summary>A JSON number as an int; 0 for none.</summary>
        static int N(JsonNode node)
        {
            return (int)L(node);
        }

        /// <summary>A JSON number, whether the seed or a handler put it there; 0 for none.</summary>
        static long L(JsonNode node)
        {
            return node == null ? 0 : long.Parse(node.ToJsonString());
        }

        /// <summary>The entry of a list (null for none) whose field holds the id, or null.</summary>
        static JsonObject Find(JsonNode list, string field, long id)
        {
            return list?.AsArray().FirstOrDefault(e => L(e[field]) == id)?.AsObject();
        }

        /// <summary>One more than the highest value of the field in a list; 1 for an empty one.</summary>
        static int Next(JsonNode list, string field)
        {
            return list.AsArray().Select(e => N(e[field])).DefaultIfEmpty(0).Max() + 1;
        }

        JsonObject ActiveDeck { get { return Find(State["user_decks"], "deck_id", N(User["active_deck"])); } }

        /// <summary>The player's task of a type (research, training) whose field holds the value, or null.</summary>
        JsonObject Task(int type, string field, int value)
        {
            return State["user_tasks"].AsArray().FirstOrDefault(t => N(t["task_type"]) == type && N(t[field]) == value)?.AsObject();
        }

        /// <summary>The elements of a game-data file (data/assets).</summary>
        XElement[] GameData(string file, string element)
        {
            if (!gameData.TryGetValue(file, out XElement root))
                gameData[file] = root = XDocument.Load(Path.Combine(dataFolder, "assets", file)).Root;
            return root.Elements(element).ToArray();
        }

        /// <summary>The element of a game-data file with this id, or null.</summary>
        XElement GameData(string file, string element, int id)
        {
            return GameData(file, element).FirstOrDefault(e => (int)e.Element("id") == id);
        }

        /// <summary>Gives gems, gold and salvage.</summary>
        void Give(int gems, int gold, int salvage)
        {
            User["tokens"] = N(User["tokens"]) + gems;
            User["money"] = N(User["money"]) + gold;
            User["salvage"] = N(User["salvage"]) + salvage;
        }

        /// <summary>Adds a number of an item to the player's items (a negative number takes them); none left drops the item.</summary>
        void AddItem(int itemID, int number)
        {
            JsonArray all = State["user_items"].AsArray();
            JsonNode owned = Find(all, "id", itemID);
            if (owned == null) all.Add(owned = new JsonObject { ["id"] = itemID, ["number"] = 0 });
            owned["number"] = N(owned["number"]) + number;
            if (N(owned["number"]) <= 0) all.Remove(owned);
        }

        /// <summary>Gives a card as a new unit (level 1 at least) and returns it.</summary>
        JsonObject AddUnit(int cardID, int level = 1)
        {
            JsonArray all = State["user_units"].AsArray();
            JsonObject unit = new JsonObject
            {
                ["unit_index"] = Next(all, "unit_index"),
                ["unit_id"] = cardID,
                ["level"] = Math.Max(level, 1)
            };
            all.Add(unit);
            return unit;
        }
    }

    /// <summary>One API call: its name and the form fields the game posted.</summary>
    public class Call
    {
        readonly Dictionary<string, string> fields = new Dictionary<string, string>();

        public Call(string name, string form)
        {
            Name = name;
            foreach (string pair in form.Split('&', StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split('=', 2);
                fields[WebUtility.UrlDecode(kv[0])] = kv.Length > 1 ? WebUtility.UrlDecode(kv[1]) : "";
            }
        }

        public string Name { get; private set; }

        public string Str(string key) { return fields.TryGetValue(key, out string v) ? v : ""; }

        public int Int(string key) { return int.TryParse(Str(key), out int v) ? v : 0; }
    }
}
