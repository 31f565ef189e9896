/*
 * Exercises the public pages: post list search, category filter, ordering and paging, the
 * announcement list, post detail, and push subscription registration. The constructor seeds
 * categories and five posts into the fixture's shared database, then looks up category ids by
 * title. The categories under "Oznámení" hold the posts that /Post/GetNotifications lists and the
 * main list leaves out. Later tests add a favourite, paging posts and a subscription, and these
 * stay in the database for tests that run afterwards.
 */
using System;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using DataAccess.Models;
using Xunit;

namespace SchoolBoardApp.Tests
{
    public class PublicTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory factory;
        private readonly int sport, akce, jidelna;

        public PublicTests(AppFactory factory)
        {
            this.factory = factory;
            (sport, akce, jidelna) = factory.Db(context =>
            {
                // xUnit constructs this class once per test but shares the fixture, so seeding
                // happens only on the first run. Without this guard, titles would duplicate and
                // Single would throw.
                if (!context.Categories.Any())
                {
                    var announcements = new Category { Title = "Oznámení" };
                    var sportCategory = new Category { Title = "Sport" };
                    var akceCategory = new Category { Title = "Akce", Parent = announcements };
                    var jidelnaCategory = new Category { Title = "Jidelna", Parent = announcements };
                    // "Fotbal trenink" has no category, and "Fotbal turnaj" is a day older than
                    // it, which the date ordering case relies on. Only "Beh" has an image.
                    context.AddRange(
                        new Post { Title = "Fotbal turnaj", Category = sportCategory, CreationDate = DateTime.Now.AddDays(-3) },
                        new Post { Title = "Fotbal trenink", CreationDate = DateTime.Now.AddDays(-2) },
                        new Post { Title = "Beh", Category = sportCategory, Image = "beh.png" },
                        new Post { Title = "Vylet do Prahy", Category = akceCategory },
                        new Post { Title = "Menu", Category = jidelnaCategory });
                    context.SaveChanges();
                }
                // Single throws if a title is missing or repeated, which the seed guard prevents.
                int Id(string title) => context.Categories.Single(it => it.Title == title).Id;
                return (Id("Sport"), Id("Akce"), Id("Jidelna"));
            });
        }

        private int PostId(string title) => factory.Db(context => context.Posts.Single(it => it.Title == title).Id);

        [Fact]
        public async Task PostsList_FiltersBySearchAndCategory_WithoutAnnouncements()
        {
            var client = factory.Client();
            // Only "Fotbal turnaj" matches both the search and the Sport category. "Fotbal
            // trenink" fails the category check and "Beh" fails the search.
            var page = await client.GetStringAsync($"/?search=Fotbal&category={sport}");
            Assert.Contains("Fotbal turnaj", page);
            Assert.DoesNotContain("Fotbal trenink", page);
            Assert.DoesNotContain("Beh", page);

            // The main list leaves out announcement posts even when the search matches them.
            Assert.DoesNotContain("Vylet do Prahy", await client.GetStringAsync("/?search=Vylet"));
        }

        [Fact]
        public async Task Announcements_ListOnlyAnnouncements_BySubcategory()
        {
            var client = factory.Client();
            var page = await client.GetStringAsync("/Post/GetNotifications");
            Assert.Contains("Vylet do Prahy", page);
            Assert.Contains("Menu", page);
            Assert.DoesNotContain("Fotbal", page);

            // The subcategory narrows the list to one child category, so "Menu" from Jidelna drops
            // out.
            page = await client.GetStringAsync($"/Post/GetNotifications?subcategory={akce}");
            Assert.Contains("Vylet do Prahy", page);
            Assert.DoesNotContain("Menu", page);
        }

        [Fact]
        public async Task Detail_LinksBackToItsList_AndShowsImageAndFavourite()
        {
            var client = factory.Client();
            var post = await client.GetStringAsync($"/Post/Detail/{PostId("Beh")}");
            // The back button points to "/" for a regular post and to /Post/GetNotifications for
            // an announcement. The image path is the post's Image value under /content/images/.
            Assert.Contains("class=\"btn btn-primary\" href=\"/\"", post);
            Assert.Contains("src=\"/content/images/beh.png\"", post);

            var announcement = await client.GetStringAsync($"/Post/Detail/{PostId("Vylet do Prahy")}");
            Assert.Contains("class=\"btn btn-primary\" href=\"/Post/GetNotifications\"", announcement);

            // A post without category opens too.
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/Post/Detail/{PostId("Fotbal trenink")}")).StatusCode);
            // No seeded post reaches id 999, so this request takes the not-found path.
            Assert.Equal(HttpStatusCode.NotFound, (await client.GetAsync("/Post/Detail/999")).StatusCode);

            // Relies on the admin user the application seeds. Db saves this favourite before the
            // client signs in.
            factory.Db(context => context.Add(new Favourite
            {
                User = context.Users.Single(it => it.Email == AppFactory.AdminEmail),
                Post = context.Posts.Single(it => it.Title == "Menu")
            }));
            // The client signs in on the same client, so later requests carry the cookie. The
            // badge marks only the signed-in user's favourites.
            await factory.SignIn(client);
            Assert.Contains("badge-warning", await client.GetStringAsync($"/Post/Detail/{PostId("Menu")}"));
            Assert.DoesNotContain("badge-warning", await client.GetStringAsync($"/Post/Detail/{PostId("Beh")}"));
        }

        /// <summary>
        /// Name ordering puts "trenink" before "turnaj" because r sorts before u, and name_desc
        /// reverses them. Date ordering puts the three-day-old "turnaj" first. An empty order gives
        /// the same result as name.
        /// </summary>
        [Theory]
        [InlineData("name", "Fotbal trenink", "Fotbal turnaj")]
        [InlineData("name_desc", "Fotbal turnaj", "Fotbal trenink")]
        [InlineData("date", "Fotbal turnaj", "Fotbal trenink")]
        [InlineData("", "Fotbal trenink", "Fotbal turnaj")]
        public async Task PostsList_Order(string order, string first, string second)
        {
            var page = await factory.Client().GetStringAsync($"/?search=Fotbal&order={order}");
            Assert.True(page.IndexOf(first) < page.IndexOf(second));
        }

        [Fact]
        public async Task PostsList_PagesByFive_KeepingTheFilter()
        {
            // Adds seven posts without a category so the search result spans two pages.
            factory.Db(context =>
            {
                for (var i = 1; i <= 7; i++)
                    context.Add(new Post { Title = $"Strana {i}" });
                return 0;
            });
            var client = factory.Client();
            var first = await client.GetStringAsync("/?search=Strana&order=name");
            // Splitting on the marker gives one more piece than there are cards. Seven matches
            // give five cards on page one and two on page two.
            Assert.Equal(5, first.Split("class=\"card-title\"").Length - 1);
            // The pager link keeps search and order, with & encoded as &amp; in the markup.
            Assert.Contains("href=\"/?search=Strana&amp;order=name&amp;page=2\"", first);
            var second = await client.GetStringAsync("/?search=Strana&order=name&page=2");
            // With name ordering, "Strana 1" to "Strana 5" fill page one, leaving 6 and 7 for page
            // two.
            Assert.Contains("Strana 6", second);
            Assert.Contains("Strana 7", second);
            Assert.DoesNotContain("Strana 5", second);
        }

        [Fact]
        public async Task Register_StoresSubscription_AndSendsTestPush()
        {
            using var listener = new PushListener();
            var client = factory.Client();
            // Posted without signing in and without an antiforgery token. The body is the JSON
            // string "Success".
            var response = await client.PostAsync("/Subscription/Register", new System.Net.Http.FormUrlEncodedContent(listener.Fields()));
            Assert.Equal("\"Success\"", await response.Content.ReadAsStringAsync());
            Assert.True(factory.Db(context => context.Subscriptions.Any(it => it.PushEndPoint == listener.Endpoint && it.PushAuth == listener.Keys.Auth)));

            // The app sends a test push to the stored endpoint. The assertions check it reached
            // that exact path, aesgcm encoded, with a non-empty body.
            var push = await listener.Receive();
            Assert.Equal(new Uri(listener.Endpoint).AbsolutePath, push.Path);
            Assert.Equal("aesgcm", push.Encoding);
            Assert.True(push.Size > 0);
        }
    }
}
