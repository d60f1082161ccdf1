/*
 * Static helpers that open the configured MongoDB database and insert, save or delete IDataClass
 * items in a collection named after the type argument T. Callers first get a MongoDatabase from
 * CreateDB and pass it to each other method. Every write stamps Vts with the current UTC time, and
 * a null item is ignored rather than rejected.
 */
using MongoDB.Bson;
using DalleNor;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Driver.Linq;
using DalleNor.Interface;
using System.Web.Configuration;

namespace DalleNor.Mongo
{
    public class MongoDBHelper
    {
        public static MongoDatabase CreateDB()
        {
            string connectString = WebConfigurationManager.AppSettings["MongoDBConnection"];
            string databaseName = WebConfigurationManager.AppSettings["MongoDBDataBase"];

            var client = new MongoClient(new MongoUrl(connectString));
            // The legacy driver API goes through a MongoServer object to open the database by
            // name.
            var server = client.GetServer();
            return server.GetDatabase(databaseName);
        }

        public static IQueryable<T> GetCollection<T>(MongoDatabase db)
        {
            return db.GetCollection(typeof(T).Name).AsQueryable<T>();
        }

        public static void Add<T>(MongoDatabase db, IDataClass item)
        {
            if (item == null)
                return;

            MongoCollection<T> collection = db.GetCollection<T>(typeof(T).Name);
            // An ID equal to the ObjectId.Empty string is replaced with a fresh one; any other ID
            // is kept as given.
            if (item.ID == ObjectId.Empty.ToString())
                item.ID = ObjectId.GenerateNewId().ToString();

            item.Vts = DateTime.UtcNow;

            collection.Insert<IDataClass>(item);
        }

        public static void Save<T>(MongoDatabase db, IDataClass item)
        {
            if (item == null)
                return;

            MongoCollection<T> collection = db.GetCollection<T>(typeof(T).Name);

            item.Vts = DateTime.UtcNow;
            // Save replaces the document with this _id, or inserts it when none exists.
            collection.Save(item);
        }

        public static bool Delete<T>(MongoDatabase db, IDataClass item)
        {
            if (item == null)
                return false;

            var collection = db.GetCollection<T>(typeof(T).Name);

            // The ObjectId constructor parses the string ID and throws if it is not a valid
            // ObjectId.
            var query = Query.EQ("_id", new ObjectId(item.ID));
            var result = collection.Remove(query);

            // True only when exactly one document was removed; no match gives false.
            return result.DocumentsAffected == 1;
        }


    }
}
