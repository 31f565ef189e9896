// Stand-in for a browser's push service: listens on 127.0.0.1, prints a subscription (endpoint and
// freshly made browser keys) to register with the site, then prints each Web Push POST it receives.
using System;
using System.Net;

var port = args.Length > 0 ? args[0] : "5100";
var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();

var keys = BrowserKeys.Create();
Console.WriteLine("Subscription to register, as the site's push script would:");
Console.WriteLine($"  curl -d PushEndPoint=http://127.0.0.1:{port}/push/{Guid.NewGuid():N} -d PushP256DH={keys.P256DH} -d PushAuth={keys.Auth} http://127.0.0.1:5000/Subscription/Register");

while (true)
{
    var context = listener.GetContext();
    var request = context.Request;
    Console.WriteLine($"{DateTime.Now:T} {request.HttpMethod} {request.Url.AbsolutePath}, {request.ContentLength64} bytes");
    foreach (var name in request.Headers.AllKeys)
        Console.WriteLine($"  {name}: {request.Headers[name]}");
    context.Response.StatusCode = 201;
    context.Response.Close();
}
