/*
 * Tests user management through the admin forms: creating users with a role, validation refusals,
 * editing names and roles, and filtering the list. CreateUser fills the create form with a role id
 * looked up by name and uses the part of the email before @ as the last name. Tests share one
 * database through the fixture, so each test creates its own email address to avoid clashes.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using Xunit;

namespace SchoolBoardApp.Tests
{
    public class UserTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory factory;

        public UserTests(AppFactory factory)
        {
            this.factory = factory;
        }

        /// <summary>
        /// The role names used here must exist among the seeded roles, or Single throws.
        /// </summary>
        private int RoleId(string role) => factory.Db(context => context.Roles.Single(it => it.Name == role).Id);

        private Task<HttpResponseMessage> CreateUser(HttpClient client, string email, string role, string password = "Heslo123!", string confirmPassword = "Heslo123!")
        {
            return AppFactory.PostForm(client, "/Admin/User/NewUser", "/Admin/User/Create", new Dictionary<string, string>
            {
                ["FirstName"] = "Jan",
                ["LastName"] = email.Split('@')[0],
                ["Email"] = email,
                ["Password"] = password,
                ["ConfirmPassword"] = confirmPassword,
                ["RoleId"] = RoleId(role).ToString()
            });
        }

        [Fact]
        public async Task NewEditor_SignsIn_ReachesPosts_RefusedUsersAndCategories()
        {
            var created = await CreateUser(await factory.Admin(), "redaktor@skola.cz", "Editor");
            // A successful create redirects to the user list, while a refused one re-renders the
            // form.
            Assert.Equal("/Admin/User", created.Headers.Location.OriginalString);

            var editor = factory.Client();
            await factory.SignIn(editor, "redaktor@skola.cz", "Heslo123!");
            Assert.Equal(HttpStatusCode.OK, (await editor.GetAsync("/Admin/Post")).StatusCode);
            // The Editor role reaches posts only, and the user and category areas redirect to
            // AccessDenied.
            Assert.Equal("/Account/AccessDenied", (await editor.GetAsync("/Admin/User")).Headers.Location.AbsolutePath);
            Assert.Equal("/Account/AccessDenied", (await editor.GetAsync("/Admin/Category")).Headers.Location.AbsolutePath);
        }

        [Fact]
        public async Task Create_RefusesTakenEmail_DifferingPasswords_AndIdentityPasswordRule()
        {
            var client = await factory.Admin();
            // Counted before the three attempts, so an equal count afterwards shows none of them
            // was stored.
            var users = factory.Db(context => context.Users.Count());

            Assert.Contains("alert-warning", await (await CreateUser(client, AppFactory.AdminEmail, "Admin")).Content.ReadAsStringAsync());
            Assert.Contains("alert-warning", await (await CreateUser(client, "jiny@skola.cz", "Editor", confirmPassword: "Jine123!")).Content.ReadAsStringAsync());
            // "abc" is three characters, below the six that the Identity password rule requires,
            // which is reported with its own message.
            var weak = await (await CreateUser(client, "slabe@skola.cz", "Editor", "abc", "abc")).Content.ReadAsStringAsync();
            Assert.Contains("Heslo mus&#xED; m&#xED;t alespo&#x148; 6 znak&#x16F;.", weak);
            Assert.Equal(users, factory.Db(context => context.Users.Count()));
        }

        [Fact]
        public async Task Edit_ChangesNamesAndSwitchesRole_AlsoForUserWithoutRole()
        {
            var client = await factory.Admin();
            await CreateUser(client, "zmena@skola.cz", "Editor");
            var id = factory.Db(context => context.Users.Single(it => it.Email == "zmena@skola.cz").Id);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync($"/Admin/User/Edit/{id}")).StatusCode);
            // The edit form sends no email or password, only id, names and role, with its token
            // taken from the edit page itself.
            Task Update(string role) => AppFactory.PostForm(client, $"/Admin/User/Edit/{id}", "/Admin/User/UpdateUser", new Dictionary<string, string>
            {
                ["Id"] = id.ToString(), ["FirstName"] = "Petr", ["LastName"] = "Novak", ["RoleId"] = RoleId(role).ToString()
            });
            List<int> Roles() => factory.Db(context => context.UserRoles.Where(it => it.UserId == id).Select(it => it.RoleId).ToList());

            // The user starts as Editor, so after this update a single Admin row shows the role
            // was replaced rather than added.
            await Update("Admin");
            Assert.Equal(new[] { RoleId("Admin") }, Roles());
            Assert.Equal("Petr Novak", factory.Db(context => context.Users.Find(id).FullName));

            // ExecuteDelete runs straight in the database without tracked entities. The edit page
            // must then preselect Editor, and an update must still give the user one role.
            factory.Db(context => context.UserRoles.Where(it => it.UserId == id).ExecuteDelete());
            Assert.Contains($"<option selected=\"selected\" value=\"{RoleId("Editor")}\">", await client.GetStringAsync($"/Admin/User/Edit/{id}"));
            await Update("Editor");
            Assert.Equal(new[] { RoleId("Editor") }, Roles());
        }

        [Fact]
        public async Task List_SearchesNamesAndFiltersByRole()
        {
            var client = await factory.Admin();
            await CreateUser(client, "seznam@skola.cz", "Editor");

            var editors = await client.GetStringAsync("/Admin/User?role=Editor");
            Assert.Contains("seznam@skola.cz", editors);
            Assert.DoesNotContain(AppFactory.AdminEmail, editors);
            // The upper-case search still finds the lower-case last name, so matching ignores
            // case.
            var found = await client.GetStringAsync("/Admin/User?search=SEZNAM");
            Assert.Contains("seznam@skola.cz", found);
            Assert.DoesNotContain(AppFactory.AdminEmail, found);
        }
    }
}
