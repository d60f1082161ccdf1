// Stand-in for the legacy MongoDB C# driver's query builder and LINQ entry point.
using System.Linq;
using MongoDB.Bson;

namespace MongoDB.Driver.Builders
{
    public static class Query
    {
        /// <summary>
        /// A query that matches the documents whose field name equals value.
        /// </summary>
        public static BsonDocument EQ(string name, BsonValue value)
        {
            return new BsonDocument(name, value);
        }
    }
}

namespace MongoDB.Driver.Linq
{
    public static class LinqExtensionMethods
    {
        /// <summary>
        /// Reads the collection's documents as T and answers LINQ over them.
        /// </summary>
        public static IQueryable<T> AsQueryable<T>(this MongoCollection collection)
        {
            return collection.FindAll<T>().AsQueryable();
        }
    }
}
