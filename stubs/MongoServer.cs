// Stand-in for the legacy MongoDB C# driver's client, server and database, and for the server
// itself: each database's collections are kept in memory for the life of the process.
using System.Collections.Concurrent;
using System.Collections.Generic;
using MongoDB.Bson;

namespace MongoDB.Driver
{
    /// <summary>
    /// The address of a server, e.g. mongodb://127.0.0.1:27017.
    /// </summary>
    public class MongoUrl
    {
        public MongoUrl(string url)
        {
            this.Url = url;
        }

        internal string Url { get; private set; }
    }

    public class MongoClient
    {
        private readonly MongoUrl url;

        public MongoClient(MongoUrl url)
        {
            this.url = url;
        }

        public MongoServer GetServer()
        {
            return new MongoServer(this.url.Url);
        }
    }

    public class MongoServer
    {
        private static readonly ConcurrentDictionary<string, MongoDatabase> Databases =
            new ConcurrentDictionary<string, MongoDatabase>();

        private readonly string url;

        internal MongoServer(string url)
        {
            this.url = url;
        }

        /// <summary>
        /// Every call for the same server and name sees the same collections.
        /// </summary>
        public MongoDatabase GetDatabase(string name)
        {
            return Databases.GetOrAdd(this.url + "/" + name, key => new MongoDatabase());
        }
    }

    public class MongoDatabase
    {
        private readonly ConcurrentDictionary<string, List<BsonDocument>> collections =
            new ConcurrentDictionary<string, List<BsonDocument>>();

        internal MongoDatabase()
        {
        }

        public MongoCollection<BsonDocument> GetCollection(string name)
        {
            return this.GetCollection<BsonDocument>(name);
        }

        public MongoCollection<T> GetCollection<T>(string name)
        {
            return new MongoCollection<T>(this.collections.GetOrAdd(name, key => new List<BsonDocument>()));
        }
    }
}
