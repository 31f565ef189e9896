/*
 * Integration tests for the admin area. They send HTTP requests to a shared AppFactory host and
 * check the results against its database and image folder. Posts are sent as multipart forms with
 * an antiforgery token taken from the Create page, and ids are read from redirect Location
 * headers. All tests in the class share one factory and so one database; they use unique titles,
 * and the category count assumes no other test here adds categories.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using DataAccess.Models;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using SchoolBoardApp.Helpers;
using SkiaSharp;
using Xunit;

namespace SchoolBoardApp.Tests
{
    public class AdminTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory factory;

        public AdminTests(AppFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// Takes the last segment of the redirect, e.g. /Admin/Post/Edit/7 gives 7. A response
        /// without a Location header throws.
        /// </summary>
        private static int IdFrom(HttpResponseMessage response) => int.Parse(response.Headers.Location.OriginalString.Split('/').Last());

        /// <summary>
        /// Encodes a blank PNG of the given width and 10 pixels high, used to land on either side
        /// of the 400px limit.
        /// </summary>
        private static byte[] Png(int width)
        {
            using var bitmap = new SKBitmap(width, 10);
            return bitmap.Encode(SKEncodedImageFormat.Png, 100).ToArray();
        }

        private string ImagePath(string image) =>
            Path.Combine(factory.Services.GetRequiredService<IWebHostEnvironment>().WebRootPath, AppConstants.Image_Folder, image);

        /// <summary>
        /// The token is always read from the Create page, even for Update. The file part is always
        /// named obrazek.png, and only its declared content type varies, which is what the
        /// controller checks.
        /// </summary>
        private static async Task<HttpResponseMessage> SendPost(HttpClient client, string action, Dictionary<string, string> fields, byte[] image = null, string type = "image/png")
        {
            fields["__RequestVerificationToken"] = await AppFactory.Token(client, "/Admin/Post/Create");
            var form = new MultipartFormDataContent();
            foreach (var field in fields)
                form.Add(new StringContent(field.Value), field.Key);
            if (image != null)
            {
                var file = new ByteArrayContent(image);
                file.Headers.ContentType = new MediaTypeHeaderValue(type);
                form.Add(file, "ImageFile", "obrazek.png");
            }
            return await client.PostAsync(action, form);
        }

        [Fact]
        public async Task Categories_CreateFilterEditDelete()
        {
            var client = await factory.Admin();
            Task<HttpResponseMessage> Send(string action, Dictionary<string, string> fields) =>
                AppFactory.PostForm(client, "/Admin/Category/Create", action, fields);

            var skola = IdFrom(await Send("/Admin/Category/Create", new() { ["Title"] = "Skola" }));
            // A category's own edit page must not offer itself as a parent.
            Assert.DoesNotContain($"<option value=\"{skola}\"", await client.GetStringAsync($"/Admin/Category/Edit/{skola}"));
            var trida = IdFrom(await Send("/Admin/Category/Create", new() { ["Title"] = "Trida", ["ParentId"] = skola.ToString() }));
            // An empty title fails validation, so the form is redisplayed with 200 and nothing is
            // stored, leaving 2 categories.
            Assert.Equal(HttpStatusCode.OK, (await Send("/Admin/Category/Create", new() { ["Title"] = "" })).StatusCode);
            Assert.Equal(2, factory.Db(context => context.Categories.Count()));

            // The categoryLevel=10 listing shows the child and hides the top-level category.
            var children = await client.GetStringAsync("/Admin/Category?categoryLevel=10");
            Assert.Contains($"/Admin/Category/Edit/{trida}\"", children);
            Assert.DoesNotContain($"/Admin/Category/Edit/{skola}\"", children);
            var found = await client.GetStringAsync("/Admin/Category?search=Sko");
            Assert.Contains("Skola", found);
            Assert.DoesNotContain("Trida", found);

            await Send("/Admin/Category/Edit", new() { ["Id"] = trida.ToString(), ["Title"] = "Trida A", ["ParentId"] = skola.ToString() });
            Assert.Equal("Trida A", factory.Db(context => context.Categories.Find(trida).Title));

            // Deleting the parent redirects to the list, and the child survives with its ParentId
            // cleared.
            var deleted = await Send($"/Admin/Category/Delete/{skola}", new());
            Assert.Equal("/Admin/Category", deleted.Headers.Location.OriginalString);
            Assert.Null(factory.Db(context => context.Categories.Find(skola)));
            Assert.Null(factory.Db(context => context.Categories.Find(trida).ParentId));
        }

        [Fact]
        public async Task PostCreate_SavesAndServesWideImage_RefusesNarrowAndGif()
        {
            var client = await factory.Admin();
            // A width of 400 pixels is accepted: the file is on disk and served under
            // /content/images.
            var created = await SendPost(client, "/Admin/Post/Create", new() { ["Title"] = "S obrazkem" }, Png(400));
            var image = factory.Db(context => context.Posts.Find(IdFrom(created)).Image);
            Assert.True(File.Exists(ImagePath(image)));
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/content/images/{image}")).StatusCode);

            // A width of 399 pixels and a GIF content type are both refused, so neither title
            // reaches the database.
            await SendPost(client, "/Admin/Post/Create", new() { ["Title"] = "Uzky" }, Png(399));
            await SendPost(client, "/Admin/Post/Create", new() { ["Title"] = "Gif" }, Png(400), "image/gif");
            Assert.False(factory.Db(context => context.Posts.Any(it => it.Title == "Uzky" || it.Title == "Gif")));
        }

        [Fact]
        public async Task PostUpdate_ReplacesImage_DeleteRemovesPostAndImage()
        {
            var client = await factory.Admin();
            var id = IdFrom(await SendPost(client, "/Admin/Post/Create", new() { ["Title"] = "Puvodni" }, Png(500)));
            var oldImage = factory.Db(context => context.Posts.Find(id).Image);

            // Updating with a new image deletes the old file and stores the new one.
            await SendPost(client, "/Admin/Post/Update", new() { ["Id"] = id.ToString(), ["Title"] = "Zmeneny" }, Png(600));
            var post = factory.Db(context => context.Posts.Find(id));
            Assert.Equal("Zmeneny", post.Title);
            Assert.False(File.Exists(ImagePath(oldImage)));
            Assert.True(File.Exists(ImagePath(post.Image)));

            // Without a form and token the delete is refused with 400 before the action runs.
            Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync($"/Admin/Post/Delete/{id}", null)).StatusCode);
            // PostForm supplies the token; afterwards both the row and the image are gone.
            await AppFactory.PostForm(client, "/Admin/Post/Create", $"/Admin/Post/Delete/{id}", new());
            Assert.Null(factory.Db(context => context.Posts.Find(id)));
            Assert.False(File.Exists(ImagePath(post.Image)));
        }

        [Fact]
        public async Task PostCreate_PushesToStoredSubscriptions()
        {
            using var listener = new PushListener();
            // The subscription points at a local listener, so the push sent on create can be
            // observed.
            factory.Db(context => context.Add(new AppSubscription { PushEndPoint = listener.Endpoint, PushP256DH = listener.Keys.P256DH, PushAuth = listener.Keys.Auth }));
            await SendPost(await factory.Admin(), "/Admin/Post/Create", new() { ["Title"] = "Novinka" });
            Assert.True((await listener.Receive()).Size > 0);
        }

        [Fact]
        public async Task Subscriptions_ListedAndDeleted()
        {
            var sub = factory.Db(context => context.Add(new AppSubscription { PushEndPoint = "http://127.0.0.1:9/odber" }).Entity);
            // Anonymous requests are sent to the login page, while the admin client sees the
            // endpoint listed and can delete it.
            Assert.Equal("/Account/Login", (await factory.Client().GetAsync("/Admin/Subscription")).Headers.Location.AbsolutePath);
            var client = await factory.Admin();
            Assert.Contains("http://127.0.0.1:9/odber", await client.GetStringAsync("/Admin/Subscription"));
            await AppFactory.PostForm(client, "/Admin/Subscription", "/Admin/Subscription/Delete", new() { ["subId"] = sub.Id.ToString() });
            Assert.Null(factory.Db(context => context.Subscriptions.Find(sub.Id)));
        }
    }
}
