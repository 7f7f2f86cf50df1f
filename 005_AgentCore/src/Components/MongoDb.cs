/*
 * Reads MongoDB through the official driver. Connection builds client settings from the Port,
 * Timeout and Password that DataBase supplies, plus this class's Url, Username and DatabaseName.
 * Run pings the database. Select parses Command into a collection, filter and limit, then stores
 * the matching documents in Result as Json.NET objects.
 */
using MongoDB.Bson;
using MongoDB.Bson.IO;
using MongoDB.Driver;
using Newtonsoft.Json.Linq;
using System.Text.RegularExpressions;

namespace AgentCore.Components
{
    public class MongoDb : DataBase, IDataBase
    {
        public string DatabaseName { get; set; }
        public string Url { get; set; }
        public string Username { get; set; }

        JArray IDataBase.Result => (JArray)Result;

        private IMongoDatabase Connection()
        {
            // An empty or null Port falls back to 27017, and a non-numeric Port makes int.Parse
            // throw. Timeout is read in seconds for both connecting and choosing a server.
            var settings = new MongoClientSettings
            {
                Server = new MongoServerAddress(Url, string.IsNullOrEmpty(Port) ? 27017 : int.Parse(Port)),
                ConnectTimeout = TimeSpan.FromSeconds(Timeout),
                ServerSelectionTimeout = TimeSpan.FromSeconds(Timeout)
            };
            // Without a username the client connects with no credentials; with one, it
            // authenticates against the admin database.
            if (!string.IsNullOrEmpty(Username))
                settings.Credential = MongoCredential.CreateCredential("admin", Username, Password);
            return new MongoClient(settings).GetDatabase(DatabaseName);
        }

        public void Run() => Connection().RunCommand<BsonDocument>(new BsonDocument("ping", 1));

        /// <summary>
        /// Runs the form the agent writes: db.&lt;collection&gt;.find(&lt;filter JSON&gt;).limit(&lt;n&gt;).
        /// </summary>
        public void Select()
        {
            // For db.users.find({"age": 3}).limit(5), collection is users, filter is {"age": 3}
            // and limit is 5. Singleline lets the filter span lines.
            var match = Regex.Match(Command.Trim(), @"^db\.(?<collection>[^(]+?)\.find\((?<filter>.*)\)\.limit\((?<limit>\d+)\)$", RegexOptions.Singleline);
            if (!match.Success)
                throw new ArgumentException("Unsupported MongoDB command: " + Command);

            // An empty filter, as in find(), becomes {} and matches every document.
            string filter = match.Groups["filter"].Value.Trim();
            var documents = Connection().GetCollection<BsonDocument>(match.Groups["collection"].Value)
                .Find(BsonDocument.Parse(filter.Length == 0 ? "{}" : filter))
                .Limit(int.Parse(match.Groups["limit"].Value))
                .ToList();

            // Relaxed extended JSON writes plain numbers where it can, which Json.NET then parses
            // per document.
            var settings = new JsonWriterSettings { OutputMode = JsonOutputMode.RelaxedExtendedJson };
            Result = new JArray(documents.Select(document => JObject.Parse(document.ToJson(settings))));
        }
    }
}
