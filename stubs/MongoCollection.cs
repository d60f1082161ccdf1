// Stand-in for the legacy MongoDB C# driver's collections: documents are stored as BsonDocuments
// in memory, serialized and read back with MongoDB.Bson as the real driver and server would.
using System;
using System.Collections.Generic;
using System.Linq;
using MongoDB.Bson;
using MongoDB.Bson.Serialization;

namespace MongoDB.Driver
{
    public abstract class MongoCollection
    {
        private readonly List<BsonDocument> documents;

        internal MongoCollection(List<BsonDocument> documents)
        {
            this.documents = documents;
        }

        /// <summary>
        /// Stores the document, first giving it a new id where its id is empty.
        /// </summary>
        public WriteConcernResult Insert<TNominalType>(TNominalType document)
        {
            var idProvider = BsonSerializer.LookupSerializer(document.GetType()) as IBsonIdProvider;
            object id;
            Type idNominalType;
            IIdGenerator idGenerator;
            if (idProvider != null && idProvider.GetDocumentId(document, out id, out idNominalType, out idGenerator)
                && idGenerator != null && idGenerator.IsEmpty(id))
            {
                idProvider.SetDocumentId(document, idGenerator.GenerateId(this, document));
            }

            lock (this.documents)
            {
                this.documents.Add(document.ToBsonDocument(document.GetType()));
            }

            return new WriteConcernResult(1);
        }

        public IEnumerable<WriteConcernResult> InsertBatch<TNominalType>(IEnumerable<TNominalType> documents)
        {
            return documents.Select(this.Insert).ToList();
        }

        /// <summary>
        /// Replaces the document with the same _id, or inserts it.
        /// </summary>
        public WriteConcernResult Save<TNominalType>(TNominalType document)
        {
            BsonDocument stored = document.ToBsonDocument(document.GetType());
            lock (this.documents)
            {
                int index = this.documents.FindIndex(d => d["_id"] == stored["_id"]);
                if (index < 0)
                    return this.Insert(document);

                this.documents[index] = stored;
            }

            return new WriteConcernResult(1);
        }

        /// <summary>
        /// Deletes the documents whose fields equal all of the query's.
        /// </summary>
        public WriteConcernResult Remove(BsonDocument query)
        {
            lock (this.documents)
            {
                return new WriteConcernResult(this.documents.RemoveAll(
                    d => query.All(e => d.Contains(e.Name) && d[e.Name] == e.Value)));
            }
        }

        public long Count()
        {
            lock (this.documents)
            {
                return this.documents.Count;
            }
        }

        internal List<T> FindAll<T>()
        {
            lock (this.documents)
            {
                return this.documents.Select(d => BsonSerializer.Deserialize<T>(d)).ToList();
            }
        }
    }

    public class MongoCollection<TDefaultDocument> : MongoCollection
    {
        internal MongoCollection(List<BsonDocument> documents)
            : base(documents)
        {
        }
    }

    public class WriteConcernResult
    {
        internal WriteConcernResult(long documentsAffected)
        {
            this.DocumentsAffected = documentsAffected;
        }

        public long DocumentsAffected { get; private set; }
    }
}
