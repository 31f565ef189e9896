/*
 * Hosts the real application in memory for integration tests, pointing its connection string at a
 * SQLite file and its web root at a fresh temporary folder that is deleted when the factory is
 * disposed. Db runs a callback against a scoped AppDbContext and then saves, so tests can seed or
 * inspect data directly. Clients do not follow redirects by default, so tests can read Location
 * headers. SignIn and Admin go through PostForm, which first loads a form page on the same client
 * to take its antiforgery token. PushListener stands in for a web push endpoint on loopback and
 * reports the first request it receives.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Hosting;
using DataAccess;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;

namespace SchoolBoardApp.Tests
{
    /// <summary>The real Program on its own SQLite file, with helpers for signed-in form posts.</summary>
    public class AppFactory : WebApplicationFactory<Program>
    {
        public const string AdminEmail = "admin@skola.cz";
        public const string AdminPassword = "Admin123!";
        /// <summary>
        /// Each factory instance gets its own folder, so test classes with separate fixtures never
        /// share a database or web root.
        /// </summary>
        private readonly string folder = Directory.CreateTempSubdirectory("schoolboard-test").FullName;

        protected override void ConfigureWebHost(IWebHostBuilder builder)
        {
            // Tests in one class share this database through the class fixture, so rows added by
            // one test stay visible to later ones.
            builder.UseSetting("ConnectionStrings:DefaultConnection", $"Data Source={Path.Combine(folder, "test.db")}");
            // Anything the app resolves under its web root lands inside the temporary folder and
            // goes away with it.
            builder.UseWebRoot(folder);
        }

        protected override void Dispose(bool disposing)
        {
            // The host is disposed before the folder is removed, so the app is stopped before its
            // database file is deleted.
            base.Dispose(disposing);
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
        }

        /// <summary>
        /// The result is computed before SaveChanges, so values read inside work do not reflect
        /// entities added in the same call. A callback that only adds entities still returns a
        /// value, as the tests' return 0 shows.
        /// </summary>
        public T Db<T>(Func<AppDbContext, T> work)
        {
            using var scope = Services.CreateScope();
            var context = scope.ServiceProvider.GetRequiredService<AppDbContext>();
            var result = work(context);
            context.SaveChanges();
            return result;
        }

        public HttpClient Client(bool followRedirects = false)
        {
            // Redirects stay unfollowed by default so assertions can check 302 responses and their
            // Location.
            return CreateClient(new WebApplicationFactoryClientOptions { AllowAutoRedirect = followRedirects });
        }

        public async Task<HttpResponseMessage> SignIn(HttpClient client, string email = AdminEmail, string password = AdminPassword)
        {
            // The login page is both the token source and the post target. A good login comes back
            // as an unfollowed redirect, while a bad one re-renders the page.
            return await PostForm(client, "/Account/Login", "/Account/Login", new Dictionary<string, string> { ["Email"] = email, ["Password"] = password });
        }

        public async Task<HttpClient> Admin()
        {
            var client = Client();
            // The sign-in response is ignored, but the auth cookie it sets stays in this client.
            await SignIn(client);
            return client;
        }

        /// <summary>Opens the form page for its antiforgery token, then posts the fields.</summary>
        public static async Task<HttpResponseMessage> PostForm(HttpClient client, string formPage, string action, Dictionary<string, string> fields)
        {
            // Adds the token to the caller's dictionary. The GET must use the same client so the
            // antiforgery cookie matches the token.
            fields["__RequestVerificationToken"] = await Token(client, formPage);
            return await client.PostAsync(action, new FormUrlEncodedContent(fields));
        }

        public static async Task<string> Token(HttpClient client, string formPage)
        {
            var page = await client.GetStringAsync(formPage);
            // Relies on the name, type and value attributes appearing in this order. With no
            // match, Groups[1].Value is an empty string and the post goes out with an empty token.
            return Regex.Match(page, "name=\"__RequestVerificationToken\" type=\"hidden\" value=\"([^\"]+)\"").Groups[1].Value;
        }
    }

    /// <summary>A push service on 127.0.0.1 that takes one push, with a subscription's browser keys.</summary>
    public class PushListener : IDisposable
    {
        private readonly HttpListener listener = new HttpListener();
        public string Endpoint { get; }
        public (string P256DH, string Auth) Keys { get; } = BrowserKeys.Create();

        public PushListener()
        {
            // Random.Next excludes the upper bound, giving ports 20000 to 39999. A port already in
            // use makes Start fail.
            var port = new Random().Next(20000, 40000);
            // The prefix accepts every path under /push/, so only the test checks the unique GUID
            // segment, which "N" formats as 32 hex digits without hyphens.
            Endpoint = $"http://127.0.0.1:{port}/push/{Guid.NewGuid():N}";
            listener.Prefixes.Add($"http://127.0.0.1:{port}/push/");
            listener.Start();
        }

        /// <summary>The next push's path, encoding and body size; fails after ten seconds.</summary>
        public async Task<(string Path, string Encoding, long Size)> Receive()
        {
            // WaitAsync throws a TimeoutException if no request arrives within ten seconds. The
            // sender gets 201 before the values are returned.
            var context = await listener.GetContextAsync().WaitAsync(TimeSpan.FromSeconds(10));
            var request = context.Request;
            context.Response.StatusCode = 201;
            context.Response.Close();
            return (request.Url.AbsolutePath, request.Headers["Content-Encoding"], request.ContentLength64);
        }

        /// <summary>
        /// These keys are the form fields that /Subscription/Register binds.
        /// </summary>
        public Dictionary<string, string> Fields() => new Dictionary<string, string> { ["PushEndPoint"] = Endpoint, ["PushP256DH"] = Keys.P256DH, ["PushAuth"] = Keys.Auth };

        public void Dispose() => listener.Close();
    }
}
