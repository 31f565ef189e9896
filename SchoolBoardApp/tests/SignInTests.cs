/*
 * Drives one client through a failed login, a successful login and a logout, checking after each
 * step whether /Admin is reachable.
 */
using System.Net;
using System.Threading.Tasks;
using Xunit;

namespace SchoolBoardApp.Tests
{
    public class SignInTests : IClassFixture<AppFactory>
    {
        private readonly AppFactory factory;

        public SignInTests(AppFactory factory)
        {
            this.factory = factory;
        }

        [Fact]
        public async Task SeededAdminSignsInAndOut_WrongPasswordStaysOnLogin()
        {
            var client = factory.Client();
            var wrong = await factory.SignIn(client, password: "Spatne123!");
            Assert.Equal(HttpStatusCode.OK, wrong.StatusCode);
            // Compared HTML-encoded, because the view writes non-ASCII characters as character
            // references.
            Assert.Contains("Neplatn&#xFD; email nebo heslo.", await wrong.Content.ReadAsStringAsync());
            Assert.Equal("/Account/Login", (await client.GetAsync("/Admin")).Headers.Location.AbsolutePath);

            var good = await factory.SignIn(client);
            // OriginalString is used because the redirect Location is relative.
            Assert.Equal("/Admin", good.Headers.Location.OriginalString);
            Assert.Equal(HttpStatusCode.OK, (await client.GetAsync("/Admin")).StatusCode);

            // Logout needs an antiforgery token, taken from a form on the home page.
            await AppFactory.PostForm(client, "/", "/Account/Logout", new());
            Assert.Equal("/Account/Login", (await client.GetAsync("/Admin")).Headers.Location.AbsolutePath);
        }
    }
}
