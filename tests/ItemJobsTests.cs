/*
 * Drives the controller over HTTP without a network: one shared HttpClient sends each request
 * straight into an HttpServer built from the app's own route registration, so routing, JSON
 * binding and status codes are exercised as the web app would. Send, Read and Add wrap that
 * client, so each test reads as a short series of calls. Because the store outlives single tests,
 * counts are compared before and after rather than expected exactly. The last test calls
 * MongoDBHelper directly, with no HTTP involved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using System.Web.Http;
using DalleNor.Config;
using DalleNor.Mongo;
using Example;
using MongoDB.Bson;
using Newtonsoft.Json;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Every job of the back end, through the example's ItemController as the web app routes it,
    /// and MongoDBHelper, over the in-memory store. Each test tells its own items apart by ID or name.
    /// </summary>
    public class ItemJobsTests
    {
        /// <summary>
        /// Static, so every test shares one client and one in-process server.
        /// </summary>
        private static readonly HttpClient Client = CreateClient();

        private static HttpClient CreateClient()
        {
            var config = new HttpConfiguration();
            // The same RegisterRoute that Global.asax runs at startup, so test routes match the
            // app's.
            WebApiConfig.RegisterRoute(config);
            // The trailing slash matters: a relative action such as "Get/abc" then resolves to
            // api/KSDW/Item/Get/abc, whereas without it the final "Item" segment would be
            // replaced.
            return new HttpClient(new HttpServer(config)) { BaseAddress = new Uri("http://localhost/api/KSDW/Item/") };
        }

        /// <summary>
        /// Sends the body as JSON text, as a client does: in memory an object would reach the action as it is.
        /// </summary>
        private static Task<HttpResponseMessage> Send(HttpMethod method, string action, object body)
        {
            // A body is attached even to GET requests, which the Contains test relies on to send
            // its ID.
            return Client.SendAsync(new HttpRequestMessage(method, action)
            {
                Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json")
            });
        }

        /// <summary>
        /// The status code is not checked here; tests that assert on it read the response
        /// themselves.
        /// </summary>
        private static async Task<TResult> Read<TResult>(Task<HttpResponseMessage> response)
        {
            return await (await response).Content.ReadAsAsync<TResult>();
        }

        /// <summary>
        /// Returns the server's copy of the new item, which carries the assigned ID.
        /// </summary>
        private static Task<Item> Add(string name, int price)
        {
            return Read<Item>(Send(HttpMethod.Post, "Add", new Item { Name = name, Price = price }));
        }

        [Fact]
        public async Task AddThenGetById()
        {
            HttpResponseMessage response = await Send(HttpMethod.Post, "Add", new Item { Name = "apple", Price = 3 });
            Item added = await response.Content.ReadAsAsync<Item>();

            // Add answers 202 Accepted, an ID of 24 lowercase hex digits (the string form of an
            // ObjectId) and a Location ending in /Add/{id}.
            Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
            Assert.Matches("^[0-9a-f]{24}$", added.ID);
            Assert.EndsWith("/Add/" + added.ID, response.Headers.Location.ToString());
            Item stored = await Read<Item>(Client.GetAsync("Get/" + added.ID));
            Assert.Equal("apple", stored.Name);
            Assert.Equal(3, stored.Price);
        }

        [Fact]
        public async Task MissingBodyAndUnknownIdAreRejected()
        {
            // A post with no content must give 400; a freshly generated ObjectId belongs to no
            // item, so Get gives 404.
            Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsync("Add", null)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("Get/" + ObjectId.GenerateNewId())).StatusCode);
        }

        [Fact]
        public async Task AddRangeThenListAndCount()
        {
            // Read first so the final check holds whatever else is already stored.
            long before = await Read<long>(Client.GetAsync("Count"));

            HttpResponseMessage response = await Send(HttpMethod.Post, "AddRange", new[] { new Item { Name = "fig" }, new Item { Name = "kiwi" } });
            List<Item> added = await response.Content.ReadAsAsync<List<Item>>();

            Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
            // Two distinct IDs show that each item in the batch got its own.
            Assert.Equal(2, added.Select(i => i.ID).Distinct().Count());
            // Get with no id and GetAll must both list the new items.
            foreach (string action in new[] { "Get", "GetAll" })
            {
                List<Item> all = await Read<List<Item>>(Client.GetAsync(action));
                Assert.All(added, a => Assert.Contains(all, i => i.ID == a.ID && i.Name == a.Name));
            }
            Assert.Equal(before + 2, await Read<long>(Client.GetAsync("Count")));
        }

        [Fact]
        public async Task UpdateStoresTheChangeWithANewerVts()
        {
            Item added = await Add("pear", 4);
            added.Price = 5;

            HttpResponseMessage response = await Send(HttpMethod.Post, "Update", added);
            Item updated = await response.Content.ReadAsAsync<Item>();

            Assert.Equal(HttpStatusCode.Accepted, response.StatusCode);
            // The update must move Vts past the value returned by the add; the price is then
            // re-read to confirm it was stored.
            Assert.True(updated.Vts > added.Vts);
            Item stored = await Read<Item>(Client.GetAsync("Get/" + added.ID));
            Assert.Equal(5, stored.Price);
        }

        [Fact]
        public async Task DeleteRemovesTheItem()
        {
            Item added = await Add("lime", 1);
            // Counted after the add, so the delete must lower the count by exactly one; delete
            // answers 200 rather than add's 202.
            long before = await Read<long>(Client.GetAsync("Count"));

            Assert.Equal(HttpStatusCode.OK, (await Client.DeleteAsync("Delete/" + added.ID)).StatusCode);

            Assert.Equal(HttpStatusCode.NotFound, (await Client.GetAsync("Get/" + added.ID)).StatusCode);
            Assert.Equal(before - 1, await Read<long>(Client.GetAsync("Count")));
        }

        [Fact]
        public async Task QueryAnswersTheExpressionOrAllForTheTypeName()
        {
            Item dear = await Add("plum", 7);
            Item cheap = await Add("plum", 2);

            // An exp holding only the type name returns every item, so its size equals Count.
            List<Item> all = await Read<List<Item>>(Client.GetAsync("Query?exp=Item"));
            // Written in the text form of a LINQ expression tree (AndAlso, full parentheses) and
            // escaped for the query string; plum at 7 passes Price > 5, plum at 2 fails it.
            string exp = Uri.EscapeDataString("Item.Where(x => ((x.Price > 5) AndAlso (x.Name == \"plum\")))");
            List<Item> found = await Read<List<Item>>(Client.GetAsync("Query?exp=" + exp));

            Assert.Equal(await Read<long>(Client.GetAsync("Count")), all.Count);
            Assert.Contains(found, i => i.ID == dear.ID);
            Assert.All(found, i => Assert.True(i.Price > 5 && i.Name == "plum"));
            Assert.DoesNotContain(found, i => i.ID == cheap.ID);
        }

        [Fact]
        public async Task SyncCacheAnswersWhatTheClientLacksOrHasOlder()
        {
            Item older = await Add("older", 1);
            Item current = await Add("current", 1);
            Item lacking = await Add("lacking", 1);
            // older is dated before its add, so the stored copy is newer; current is a day ahead,
            // so it is up to date; "gone" is not stored; lacking is left out, so the client lacks
            // it.
            var clientData = new object[]
            {
                new { ID = older.ID, Vts = new DateTime(2000, 1, 1, 0, 0, 0, DateTimeKind.Utc) },
                new { ID = current.ID, Vts = DateTime.UtcNow.AddDays(1) },
                new { ID = "gone", Vts = new DateTime(2020, 1, 1, 0, 0, 0, DateTimeKind.Utc) },
            };

            List<Item> result = await Read<List<Item>>(Send(HttpMethod.Post, "SyncCache", clientData));

            Assert.Contains(result, i => i.ID == older.ID);
            Assert.Contains(result, i => i.ID == lacking.ID);
            Assert.DoesNotContain(result, i => i.ID == current.ID);
            // An ID the client has but the store lacks comes back with Vts set to
            // DateTime.MinValue.
            Assert.Equal(DateTime.MinValue, result.Single(i => i.ID == "gone").Vts);
        }

        [Fact]
        public async Task ContainsAnswersWhetherTheIdIsStored()
        {
            Item added = await Add("cherry", 1);

            foreach (string id in new[] { added.ID, ObjectId.GenerateNewId().ToString() })
            {
                // The ID travels in a GET body, not the route; only the added ID answers true.
                bool contains = await Read<bool>(Send(HttpMethod.Get, "Contains", new { ID = id }));
                Assert.Equal(id == added.ID, contains);
            }
        }

        [Fact]
        public void HelperAddsSavesListsAndDeletes()
        {
            var db = MongoDBHelper.CreateDB();
            var item = new Item { Name = "helper", Price = 1 };
            // An ID of ObjectId.Empty checks that Add treats it as unset and assigns a new one.
            var empty = new Item { ID = ObjectId.Empty.ToString() };

            MongoDBHelper.Add<Item>(db, item);
            MongoDBHelper.Add<Item>(db, empty);
            item.Price = 2;
            // Save must replace the stored document with the same ID; a second copy would make
            // Single below throw.
            MongoDBHelper.Save<Item>(db, item);

            Assert.Matches("^[0-9a-f]{24}$", item.ID);
            Assert.NotEqual(ObjectId.Empty.ToString(), empty.ID);
            Assert.Equal(2, MongoDBHelper.GetCollection<Item>(db).Single(i => i.ID == item.ID).Price);
            // Delete answers true once it has removed the item.
            Assert.True(MongoDBHelper.Delete<Item>(db, item));
            Assert.DoesNotContain(MongoDBHelper.GetCollection<Item>(db), i => i.ID == item.ID);
        }
    }
}
