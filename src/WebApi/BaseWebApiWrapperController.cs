/*
 * Generic Web API controller base exposing list, get, add, update, delete, count, text-query and
 * cache-sync actions for an IDataClass type, handing all data access to a repository that a
 * subclass assigns. Write actions answer 202 Accepted with the stored entity or list and a
 * Location header built from the route named DalleNor. SyncCache compares client-held IDs and Vts
 * timestamps with the stored set and returns only what the client needs to refresh.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using System.Web.Http;
using System.Collections.Concurrent;
using DalleNor.Interface;

namespace DalleNor.WebApi
{
    public abstract class BaseWebApiWrapperController<T> : ApiController
        where T : IDataClass, new()
    {
        /// <summary>
        /// Not set in this class; a derived controller has to assign it, otherwise every action
        /// throws NullReferenceException.
        /// </summary>
        protected IBaseRepository<T> repository;

        /// <summary>
        /// Get: returns all items
        /// </summary>
        [HttpGet]
        public virtual IQueryable<T> Get()
        {
            // The query is not run here; it executes when the response is serialised.
            var result = this.repository.GetAll();
            return result;
        }

        /// <summary>
        /// Get: returns all items
        /// </summary>
        [HttpGet]
        public virtual IEnumerable<T> GetAll()
        {
            return this.repository.GetAll().AsEnumerable<T>();
        }

        /// <summary>
        /// Add: Adds an item
        /// </summary>
        [HttpPost]
        public virtual HttpResponseMessage Add(T entity)
        {
            if (entity == null)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            // AddNew replaces any client-supplied ID with a new ObjectId, and the response carries
            // that ID.
            T result = this.repository.AddNew(entity);

            var response = this.CreateResponse(HttpStatusCode.Accepted, result);
            return response;
        }

        /// <summary>
        /// AddRange: Add a list of items
        /// </summary>
        [HttpPost]
        public virtual HttpResponseMessage AddRange(IEnumerable<T> entity)
        {
            if (entity == null)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            // Each entity in the list gets a new ObjectId and Vts before the batch insert.
            var result = this.repository.AddRangeNew(entity);

            var response = this.CreateResponse(HttpStatusCode.Accepted, result);
            return response;
        }

        /// <summary>
        /// Get: by id 
        /// </summary>
        [HttpGet]
        public virtual T Get(string id)
        {
            // No match gives 404 below; more than one document with this ID makes GetBy throw.
            var result = this.repository.GetBy(v => v.ID == id);

            if (result == null)
                throw new HttpResponseException(HttpStatusCode.NotFound);

            return result;
        }

        /// <summary>
        /// Update: Updates an item
        /// </summary>
        [HttpPost]
        public virtual HttpResponseMessage Update(T entity)
        {
            if (entity == null)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            // Update upserts, so an entity with an unknown ID is inserted rather than rejected.
            var result = this.repository.Update(entity);

            var response = this.CreateResponse(HttpStatusCode.Accepted, result);
            return response;
        }

        /// <summary>
        /// Sync then cache gets updates for any entities older than the pass in list objects
        /// </summary>
        [HttpPost]
        public IEnumerable<T> SyncCache([FromBody] IEnumerable<dynamic> clientData)
        {
            if (clientData == null)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            // Concurrent collections are used because both loops below run on parallel threads.
            ConcurrentBag<T> resultList = new ConcurrentBag<T>();

            ConcurrentDictionary<dynamic, dynamic> fromClientList = new ConcurrentDictionary<dynamic, dynamic>();

            Parallel.ForEach(clientData, item =>
            {
                object value = item;
                // Client items are keyed by ID; when an ID appears twice, whichever copy is
                // processed last wins, and under Parallel.ForEach that order is not fixed.
                fromClientList.AddOrUpdate((string)item.ID, value, (key, old) => value);
            });

            clientData = null; //Release the memory 

            // Each stored entity is matched against the client map and removed from it, so
            // afterwards the map holds only IDs the server does not have.
            Parallel.ForEach(this.repository.GetAll(), item =>
            {
                // Update last modify time and not deleted object
                if (fromClientList.TryGetValue(item.ID, out dynamic outValue))
                {
                    // Returned only when newer than the client copy: server 10:05 against client
                    // 10:00 is sent, while server 10:00 against client 10:00 is skipped.
                    if (item.Vts > (DateTime)outValue.Vts)
                        resultList.Add(item);

                    fromClientList.TryRemove(item.ID, out outValue);
                }
                else
                {
                    // Entities the client does not hold are returned in full.
                    resultList.Add(item);
                    fromClientList.TryRemove(item.ID, out outValue);
                }
            });

            // Client IDs unknown to the server come back as stubs carrying only the ID and Vts
            // DateTime.MinValue, earlier than any stored timestamp.
            foreach (var i in fromClientList.Select(s => s.Value).AsEnumerable())
            {
                T insertItem = new T();
                insertItem.Vts = DateTime.MinValue;
                insertItem.ID = i.ID;

                resultList.Add(insertItem);
            }

            // Result order is not fixed because of the parallel loops and the bag.
            return resultList.ToList();
        }

        /// <summary>
        /// Delete: Deletes an item
        /// </summary>
        [HttpDelete]
        public virtual HttpResponseMessage Delete(string id)
        {
            // An unknown ID still gets 200 OK, so repeating a delete is not an error.
            var item = this.repository.GetBy(v => v.ID == id);
            if (item != null)
                this.repository.Delete(item);

            return new HttpResponseMessage(HttpStatusCode.OK);
        }

        /// <summary>
        /// Query: Custom query all items
        /// </summary>
        [HttpGet]
        public virtual object Query([FromUri] string exp)
        {
            if (exp == null)
                throw new HttpResponseException(HttpStatusCode.BadRequest);

            // Query text equal to the class name alone returns the whole collection without
            // parsing.
            if(exp == typeof(T).Name)
            {
                var resultsQ = this.repository.GetAll().ToList();
                var responseQ = CreateResponse(HttpStatusCode.Accepted, resultsQ);
                return responseQ;
            }

            // Word operators become C# symbols before parsing, so A AndAlso B OrElse C turns into
            // A && B || C.
            exp = exp.Replace("AndAlso", "&&");
            exp = exp.Replace("OrElse", "||");

            // The result is typed object, so the object overload of CreateResponse is chosen,
            // whereas the list above picks the IEnumerable<T> overload.
            var results = this.repository.DynamicLinq(exp);

            var response = CreateResponse(HttpStatusCode.Accepted, results);
            return response;
        }

        /// <summary>
        /// Count: returns the number of items
        /// </summary>
        [HttpGet]
        public virtual long Count()
        {
            return this.repository.Count();
        }

        [HttpGet]
        public virtual bool Contains(T item)
        {
            // Only the ID of the received item is compared; true when a stored entity has the same
            // ID.
            return this.repository.GetBy(v => v.ID == item.ID) != null;
        }

        protected virtual HttpResponseMessage CreateResponse(HttpStatusCode httpStatusCode, T entityToEmbed)
        {
            HttpResponseMessage response =
                this.Request.CreateResponse(httpStatusCode, entityToEmbed);

            // The route's id value is filled with this entity's ID, so the header points at the
            // stored item.
            var link = this.Url.Link("DalleNor", new { id = entityToEmbed.ID });

            response.Headers.Location = new Uri(link);

            return response;
        }

        protected virtual HttpResponseMessage CreateResponse(HttpStatusCode httpStatusCode, IEnumerable<T> entityToEmbed)
        {
            HttpResponseMessage response =
                this.Request.CreateResponse(httpStatusCode, entityToEmbed);

            // No route values are given, so the header points at the route without an id.
            var link = this.Url.Link("DalleNor", new { });

            response.Headers.Location = new Uri(link);

            return response;
        }

        protected virtual HttpResponseMessage CreateResponse(HttpStatusCode httpStatusCode, object entityToEmbed)
        {
            HttpResponseMessage response =
                this.Request.CreateResponse(httpStatusCode, entityToEmbed);

            // The id route value is the fixed number 1, not any returned entity's ID.
            var link = this.Url.Link("DalleNor", new { id = 1 });

            response.Headers.Location = new Uri(link);

            return response;
        }
    }
}
