/*
 * Abstract MongoDB repository for entity type T, storing each type in a collection named after its
 * class. The constructor opens the database through MongoDBHelper.CreateDB and keeps it in
 * dataContext, from which every method fetches the collection on each call. Writes stamp Vts with
 * the current UTC time; inserts also assign a freshly generated ObjectId, overwriting any ID the
 * caller supplied. DynamicLinq parses query text against the collection and returns the resulting
 * list.
 */
using MongoDB.Bson;
using MongoDB.Bson.Serialization;
using MongoDB.Bson.Serialization.Attributes;
using MongoDB.Driver;
using MongoDB.Driver.Builders;
using MongoDB.Driver.Linq;
using DalleNor.Interface;
using DalleNor.Mongo;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using System.Linq.Expressions;
using System;

namespace DalleNor.Repository
{
    /// <summary>
    /// A MongoDB implementation of the IBaseRepository interface.
    /// Retrieves and saves data using MongoDB.
    /// </summary>
    /// <typeparam name="T">The entity type this repository is for.</typeparam>
    public abstract class BaseRepository<T> : IBaseRepository<T>
        where T : class, IDataClass, new()
    {
        /// <summary>
        /// Set once in the constructor; derived repositories can use it for their own queries.
        /// </summary>
        protected MongoDatabase dataContext;

        public BaseRepository()
        {
            this.dataContext = MongoDBHelper.CreateDB();
        }

        public virtual IQueryable<T> GetAll()
        {
            MongoCollection<T> collection = this.dataContext.GetCollection<T>(typeof(T).Name);
            return collection.AsQueryable<T>();
        }

        public virtual T GetBy(Expression<Func<T, bool>> filter)
        {
            if (filter == null)
                throw new ArgumentNullException("filter");

            // SingleOrDefault returns null when nothing matches and throws when more than one
            // document matches.
            var result = this.GetAll().SingleOrDefault(filter);

            if (result == null)
                return null;

            return result;
        }

        public virtual T AddNew(T entity)
        {
            MongoCollection<T> collection = this.dataContext.GetCollection<T>(typeof(T).Name);

            // Any ID already on the entity is overwritten, so this always creates a new document.
            ObjectId newId = ObjectId.GenerateNewId();
            entity.ID = newId.ToString();
            entity.Vts = DateTime.UtcNow;

            collection.Insert(entity);

            return entity;
        }

        public IEnumerable<T> AddRangeNew(IEnumerable<T> entityList)
        {
            MongoCollection<T> collection = this.dataContext.GetCollection<T>(typeof(T).Name);

            // The entities are enumerated here and again by InsertBatch, and the same sequence is
            // handed back to the caller.
            foreach (T entity in entityList)
            {
                ObjectId newId = ObjectId.GenerateNewId();
                entity.ID = newId.ToString();
                entity.Vts = DateTime.UtcNow;
            }

            collection.InsertBatch(entityList);
            return entityList;
        }

        public virtual T Update(T entity)
        {
            MongoCollection<T> collection = this.dataContext.GetCollection<T>(typeof(T).Name);

            entity.Vts = DateTime.UtcNow;
            // Save acts as an upsert on _id, so an entity with an unknown ID is inserted.
            collection.Save(entity);
            return entity;
        }

        public virtual bool Delete(T entity)
        {
            MongoCollection<T> collection = this.dataContext.GetCollection<T>(typeof(T).Name);

            var query = Query.EQ("_id", new ObjectId(entity.ID));
            var result = collection.Remove(query);
            return result.DocumentsAffected == 1;
        }

        public virtual object DynamicLinq(string linq)
        {
            MongoCollection<T> collection = this.dataContext.GetCollection<T>(typeof(T).Name);

            IQueryable<T> query = collection.AsQueryable<T>();

            Dictionary <string, object> dict = new Dictionary<string, object>();
            // The queryable is registered under the class name, so for a type named Item the text
            // can read Item.Where(x => x.Vts > ...).
            dict.Add(typeof(T).Name, query);

            // A parameterless lambda typed IQueryable<T> is parsed; its Body is the query tree
            // built over the collection.
            var expression = DynamicExpressionParser.ParseLambda(new ParameterExpression[0], typeof(IQueryable<T>), linq, new[] { dict }).Body;

            // The MongoDB LINQ provider translates the tree and ToList runs it, so the returned
            // object is a List<T>.
            var result = query.Provider.CreateQuery<T>(expression).ToList();

            return result;
        }

        public virtual Int64 Count()
        {
            MongoCollection<T> collection = this.dataContext.GetCollection<T>(typeof(T).Name);
            // Counts every document in the collection on the server.
            var result = collection.Count();
            return result;
        }
    }
}
