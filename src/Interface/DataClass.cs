/*
 * Base entity whose string ID maps to the MongoDB ObjectId key, with a Vts write timestamp.
 */
using System;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Bson;

namespace DalleNor.Interface
{
	/// <summary>
	/// Base Class
	/// </summary>
    public class DataClass : IDataClass
    {
        [BsonId]
        [BsonRepresentation(BsonType.ObjectId)]
        public string ID { get; set; }

        public DateTime Vts { get; set; }
    }
}
