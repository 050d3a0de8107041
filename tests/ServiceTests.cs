/*
 * Integration tests that start a fresh Service per test and drive it over real HTTP, using the
 * stub route server and the folder-backed routes. The private helpers wrap the common requests:
 * LoginAsync and AuthoriseAsync get a token as Administrator and attach it to the client, Files
 * builds multipart uploads, and AddQueueAsync, AddItemAsync and ListItemNamesAsync call the
 * document queue endpoints. The admin and route listing tests first expect 401 without a token,
 * then authorise. Every test disposes its service with await using, and only
 * DatabaseIsCreatedAtStartAndKeptAcrossStarts starts a second service on the same folder.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Threading.Tasks;
using PriraTor.Server.Api.Contracts.Models;
using PriraTor.Server.Api.Contracts.Responses;
using Xunit;

namespace PriraTor.Server.Web.Tests
{
    public class ServiceTests
    {
        /// <summary>
        /// Returns the raw response, so callers can check the status and error body of a failed
        /// login as well as read a token.
        /// </summary>
        private static async Task<HttpResponseMessage> LoginAsync(HttpClient client, string password)
        {
            return await client.PostAsJsonAsync("api/users/login", new { username = "Administrator", password });
        }

        /// <summary>
        /// Setting DefaultRequestHeaders makes every later request from this client carry the
        /// token, including those made by the helpers below.
        /// </summary>
        private static async Task AuthoriseAsync(HttpClient client)
        {
            var login = await (await LoginAsync(client, Service.AdminPassword)).Content.ReadFromJsonAsync<LoginResponse>();
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.Token);
        }

        /// <summary>
        /// Each name becomes one part under the same field, with the name as the file name and the
        /// text "contents of " plus the name as its body. Files("files", "a.pdf", "b.pdf") gives
        /// two parts, and tests later compare stored files against that text.
        /// </summary>
        private static MultipartFormDataContent Files(string field, params string[] names)
        {
            var form = new MultipartFormDataContent();
            foreach (var name in names)
            {
                form.Add(new ByteArrayContent(System.Text.Encoding.UTF8.GetBytes("contents of " + name)), field, name);
            }
            return form;
        }

        private static async Task<DocumentQueue> AddQueueAsync(HttpClient client, string name = "scans")
        {
            return await (await client.PostAsJsonAsync("api/queues", new { name })).Content.ReadFromJsonAsync<DocumentQueue>();
        }

        /// <summary>
        /// The item's metadata goes as a plain string part named "item" holding JSON with only a
        /// Name, next to one file part named "file" (the name plus ".pdf"), so the item comes back
        /// with exactly one file.
        /// </summary>
        private static async Task<DocumentQueueItem> AddItemAsync(HttpClient client, Guid queue_id, string name)
        {
            var form = Files("file", name + ".pdf");
            form.Add(new StringContent($"{{\"Name\":\"{name}\"}}"), "item");
            return await (await client.PostAsync($"api/queues/{queue_id}/items", form)).Content.ReadFromJsonAsync<DocumentQueueItem>();
        }

        /// <summary>
        /// Returns names in the order the list endpoint gives them; tests compare whole arrays, so
        /// they depend on that order matching the order items were added.
        /// </summary>
        private static async Task<string[]> ListItemNamesAsync(HttpClient client, Guid queue_id)
        {
            var items = await client.GetFromJsonAsync<ApiCollectionResponse<DocumentQueueItem>>($"api/queues/{queue_id}/items");
            return items.Items.Select(i => i.Name).ToArray();
        }

        [Fact]
        public async Task VersionIsTheAssemblyVersion()
        {
            await using var service = await Service.StartAsync();
            var version = await service.Client.GetStringAsync("api/version");
            // The endpoint must answer, as plain text, with the full version of the assembly that
            // holds ServiceContext.
            Assert.Equal(typeof(ServiceContext).Assembly.GetName().Version.ToString(), version);
        }

        [Fact]
        public async Task IndexPageIsServedAtRoot()
        {
            await using var service = await Service.StartAsync();
            // Only checks that the root page contains a title tag, not what it says.
            Assert.Contains("<title>", await service.Client.GetStringAsync("/"));
        }

        [Fact]
        public async Task DatabaseIsCreatedAtStartAndKeptAcrossStarts()
        {
            // The first service is disposed before the second starts on the same folder, so the
            // second opens the database the first wrote. The file must already exist right after
            // start, before any queue is added.
            string directory;
            await using (var service = await Service.StartAsync())
            {
                directory = service.Directory;
                Assert.True(File.Exists(Path.Combine(directory, "queues.db")));
                await AddQueueAsync(service.Client, "kept");
            }

            await using (var service = await Service.StartAsync(directory))
            {
                var queues = await service.Client.GetFromJsonAsync<ApiCollectionResponse<DocumentQueue>>("api/queues");
                Assert.Equal("kept", Assert.Single(queues.Items).Name);
            }
        }

        [Fact]
        public async Task LoginGivesATokenThatIdentifiesTheUser()
        {
            await using var service = await Service.StartAsync();
            var client = service.Client;

            // A wrong password gives 401 with a fixed message, and with no token set /me also
            // gives 401.
            var wrong = await LoginAsync(client, "wrong");
            Assert.Equal(HttpStatusCode.Unauthorized, wrong.StatusCode);
            Assert.Equal("Invalid username or password.", (await wrong.Content.ReadFromJsonAsync<ApiError>()).Message);
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/users/me")).StatusCode);

            var login = await (await LoginAsync(client, Service.AdminPassword)).Content.ReadFromJsonAsync<LoginResponse>();
            Assert.Equal("Administrator", login.User.Username);
            client.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", login.Token);
            var me = await client.GetFromJsonAsync<UserInfo>("api/users/me");
            Assert.Equal(("Administrator", "Administrator"), (me.Username, me.Role));
        }

        [Fact]
        public async Task AdministratorStartsAndStopsTheRouteServer()
        {
            await using var service = await Service.StartAsync();
            var client = service.Client;
            // Without a token the start request is refused, so the stub's Status stays at its
            // initial Stopped, which the first authorised read confirms.
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.PostAsync("api/admin/server/start", null)).StatusCode);

            await AuthoriseAsync(client);
            Assert.Equal(ServerStatus.Stopped, await client.GetFromJsonAsync<ServerStatus>("api/admin/server/status"));
            Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync("api/admin/server/start", null)).StatusCode);
            Assert.Equal(ServerStatus.Started, await client.GetFromJsonAsync<ServerStatus>("api/admin/server/status"));
            Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync("api/admin/server/stop", null)).StatusCode);
            Assert.Equal(ServerStatus.Stopped, await client.GetFromJsonAsync<ServerStatus>("api/admin/server/status"));
        }

        [Fact]
        public async Task RoutesAreListedAndFoundByUid()
        {
            await using var service = await Service.StartAsync();
            var client = service.Client;
            // The stub repository lists the sub-folders of RoutesDirectory on every call, so a
            // folder made after start is a route whose Uid and Name are both "invoices". "letters"
            // has no folder and gives 404.
            Directory.CreateDirectory(Path.Combine(service.RoutesDirectory, "invoices"));
            Assert.Equal(HttpStatusCode.Unauthorized, (await client.GetAsync("api/routes")).StatusCode);

            await AuthoriseAsync(client);
            var routes = await client.GetFromJsonAsync<ApiCollectionResponse<Route>>("api/routes");
            Assert.Equal("invoices", Assert.Single(routes.Items).Uid);
            Assert.Equal("invoices", (await client.GetFromJsonAsync<Route>("api/routes/invoices")).Name);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("api/routes/letters")).StatusCode);
        }

        [Fact]
        public async Task FilesAreAddedToARoutesImportQueue()
        {
            await using var service = await Service.StartAsync();
            var client = service.Client;
            Directory.CreateDirectory(Path.Combine(service.RoutesDirectory, "invoices"));
            await AuthoriseAsync(client);

            // The stub writes each upload into the route's folder under its file name, and the
            // response lists the files in upload order.
            var response = await client.PostAsync("api/routes/invoices/queue/files", Files("files", "a.pdf", "b.pdf"));
            Assert.Equal(HttpStatusCode.OK, response.StatusCode);
            var added = await response.Content.ReadFromJsonAsync<ApiCollectionResponse<Api.Contracts.Models.FileInfo>>();
            Assert.Equal(new[] { "a.pdf", "b.pdf" }, added.Items.Select(f => f.Name));
            Assert.Equal("contents of a.pdf", File.ReadAllText(Path.Combine(service.RoutesDirectory, "invoices", "a.pdf")));

            // b.pdf is already in the folder, so the batch is refused with 409. A route with no
            // folder gives 404 before any file is looked at, and a form whose only part is not a
            // file gives 400.
            Assert.Equal(HttpStatusCode.Conflict, (await client.PostAsync("api/routes/invoices/queue/files", Files("files", "b.pdf"))).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("api/routes/letters/queue/files", Files("files", "c.pdf"))).StatusCode);
            var no_files = new MultipartFormDataContent { { new StringContent("x"), "note" } };
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("api/routes/invoices/queue/files", no_files)).StatusCode);
        }

        [Fact]
        public async Task QueuesAreAddedListedRenamedAndDeletedWithTheirItems()
        {
            await using var service = await Service.StartAsync();
            var client = service.Client;
            // The queue endpoints are used here without a token; a new queue gets a non-empty Id.
            var queue = await AddQueueAsync(client);
            Assert.NotEqual(Guid.Empty, queue.Id);
            var item = await AddItemAsync(client, queue.Id, "letter");

            // Renaming is a POST of the new name to the queue's URL; its response is not checked,
            // and the GET after it proves the change.
            await client.PostAsJsonAsync($"api/queues/{queue.Id}", new { name = "renamed" });
            Assert.Equal("renamed", (await client.GetFromJsonAsync<DocumentQueue>($"api/queues/{queue.Id}")).Name);
            var queues = await client.GetFromJsonAsync<ApiCollectionResponse<DocumentQueue>>("api/queues");
            Assert.Equal(queue.Id, Assert.Single(queues.Items).Id);

            // After deletion, a GET, a rename, a second delete and a request for its item all give
            // 404. The queue's folder, named by its Id under QueueFiles, is also gone from disk.
            Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"api/queues/{queue.Id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/queues/{queue.Id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsJsonAsync($"api/queues/{queue.Id}", new { name = "x" })).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/queues/{queue.Id}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/queues/{queue.Id}/items/{item.Id}")).StatusCode);
            Assert.False(Directory.Exists(Path.Combine(service.Directory, "QueueFiles", queue.Id.ToString())));
        }

        [Fact]
        public async Task ItemsAreAddedWithTheirFilesAndListed()
        {
            await using var service = await Service.StartAsync();
            var client = service.Client;
            var queue = await AddQueueAsync(client);

            var item = await AddItemAsync(client, queue.Id, "letter");
            Assert.Equal(queue.Id, item.QueueId);
            var file = Assert.Single(item.Files);
            // The file comes back with the same name in Content-Disposition and with the exact
            // bytes Files wrote.
            var content = await client.GetAsync($"api/queues/{queue.Id}/items/{item.Id}/files/{file.Id}");
            Assert.Equal("letter.pdf", content.Content.Headers.ContentDisposition.FileName);
            Assert.Equal("contents of letter.pdf", await content.Content.ReadAsStringAsync());
            Assert.Equal("letter", (await client.GetFromJsonAsync<DocumentQueueItem>($"api/queues/{queue.Id}/items/{item.Id}")).Name);

            // the legacy form: the item's JSON as a file part named "item"
            var form = Files("file", "scan.tif");
            // Giving a file name as the third argument makes the "item" part a file part; the
            // service must still read the item's JSON from it.
            form.Add(new StringContent("{\"Name\":\"scan\"}"), "item", "item.json");
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"api/queues/{queue.Id}/items", form)).StatusCode);
            Assert.Equal(new[] { "letter", "scan" }, await ListItemNamesAsync(client, queue.Id));

            // A file with no item part gives 400. An item for an unknown queue, a claim on an
            // unknown queue and an unknown file id each give 404.
            var missing = await client.PostAsync($"api/queues/{queue.Id}/items", Files("file", "c.pdf"));
            Assert.Equal(HttpStatusCode.BadRequest, missing.StatusCode);
            form = new MultipartFormDataContent { { new StringContent("{}"), "item" } };
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync($"api/queues/{Guid.NewGuid()}/items", form)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync($"api/queues/{Guid.NewGuid()}/claims", null)).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/queues/{queue.Id}/items/{item.Id}/files/{Guid.NewGuid()}")).StatusCode);
        }

        [Fact]
        public async Task ClaimsHideItemsUntilReleased()
        {
            await using var service = await Service.StartAsync();
            var client = service.Client;
            var queue = await AddQueueAsync(client);
            var first = await AddItemAsync(client, queue.Id, "first");
            var second = await AddItemAsync(client, queue.Id, "second");

            // A claim on the queue takes the earliest added item, here "first", and returns an
            // expiry in the future. The claimed item drops out of the list and cannot be claimed
            // again by its id, which gives 404.
            var claim = await (await client.PostAsync($"api/queues/{queue.Id}/claims", null)).Content.ReadFromJsonAsync<DocumentQueueItemAndClaim>();
            Assert.Equal(first.Id, claim.Item.Id);
            Assert.True(claim.Expires > DateTime.UtcNow);
            Assert.Equal(new[] { "second" }, await ListItemNamesAsync(client, queue.Id));
            Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync($"api/queues/{queue.Id}/items/{first.Id}/claim", null)).StatusCode);

            // Once "second" is claimed by its id no free item remains, so a queue claim gives 204
            // with no item.
            var claimed = await client.PostAsync($"api/queues/{queue.Id}/items/{second.Id}/claim", null);
            Assert.Equal(second.Id, (await claimed.Content.ReadFromJsonAsync<DocumentQueueItemAndClaim>()).Item.Id);
            Assert.Equal(HttpStatusCode.NoContent, (await client.PostAsync($"api/queues/{queue.Id}/claims", null)).StatusCode);

            // Releasing an unknown claim gives 404. Releasing the real one returns "first" to the
            // list and lets it be claimed by id again.
            Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/queues/{queue.Id}/claims/{Guid.NewGuid()}")).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"api/queues/{queue.Id}/claims/{claim.ClaimId}")).StatusCode);
            Assert.Equal(new[] { "first" }, await ListItemNamesAsync(client, queue.Id));
            Assert.Equal(HttpStatusCode.OK, (await client.PostAsync($"api/queues/{queue.Id}/items/{first.Id}/claim", null)).StatusCode);
        }

        [Fact]
        public async Task ItemIsDeletedOnlyWithItsCurrentClaim()
        {
            await using var service = await Service.StartAsync();
            var client = service.Client;
            var queue = await AddQueueAsync(client);
            var item = await AddItemAsync(client, queue.Id, "letter");
            // A random claim_id gives 404 both before any claim exists and after one does. Only
            // the current claim's id deletes the item, after which the item and its folder under
            // QueueFiles are gone.
            Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/queues/{queue.Id}/items/{item.Id}?claim_id={Guid.NewGuid()}")).StatusCode);

            var claim = await (await client.PostAsync($"api/queues/{queue.Id}/claims", null)).Content.ReadFromJsonAsync<DocumentQueueItemAndClaim>();
            Assert.Equal(HttpStatusCode.NotFound, (await client.DeleteAsync($"api/queues/{queue.Id}/items/{item.Id}?claim_id={Guid.NewGuid()}")).StatusCode);
            Assert.Equal(HttpStatusCode.NoContent, (await client.DeleteAsync($"api/queues/{queue.Id}/items/{item.Id}?claim_id={claim.ClaimId}")).StatusCode);
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync($"api/queues/{queue.Id}/items/{item.Id}")).StatusCode);
            Assert.False(Directory.Exists(Path.Combine(service.Directory, "QueueFiles", queue.Id.ToString(), item.Id.ToString())));
        }

        [Fact]
        public async Task ExpiredClaimsAreReleasedWithNoRequest()
        {
            // Claims last 300 ms here and Configuration sweeps every 200 ms, so the claim should
            // be released within about 500 ms. The 1500 ms wait leaves margin, and no request
            // releases the claim in between.
            await using var service = await Service.StartAsync(configure: c => c.DocumentQueues.ClaimDuration = TimeSpan.FromMilliseconds(300));
            var client = service.Client;
            var queue = await AddQueueAsync(client);
            await AddItemAsync(client, queue.Id, "letter");
            await client.PostAsync($"api/queues/{queue.Id}/claims", null);
            Assert.Empty(await ListItemNamesAsync(client, queue.Id));

            await Task.Delay(1500);
            Assert.Equal(new[] { "letter" }, await ListItemNamesAsync(client, queue.Id));
        }
    }
}
