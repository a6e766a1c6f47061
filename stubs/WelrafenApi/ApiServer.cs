// Stand-in for the Welrafen API (sign-in and project storage), which can't be had here.
// Serves POST login and GET project under the loopback URL given as its argument, for the accounts in accounts.json beside it.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;

namespace WelrafenApi;

public static class ApiServer
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    public static void Main(string[] args)
    {
        var prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:5080/api/";
        Start(prefix);
        Console.WriteLine($"Welrafen API stand-in listening on {prefix}");
        Thread.Sleep(Timeout.Infinite);
    }

    public static HttpListener Start(string prefix)
    {
        var file = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "accounts.json");
        var accounts = JsonSerializer.Deserialize<Account[]>(File.ReadAllText(file), Json)!;
        var sessions = new ConcurrentDictionary<string, Account>();
        var listener = new HttpListener();
        listener.Prefixes.Add(prefix);
        listener.Start();
        new Thread(() =>
        {
            while (listener.IsListening) Handle(listener.GetContext(), accounts, sessions);
        }) { IsBackground = true }.Start();
        return listener;
    }

    private static void Handle(HttpListenerContext context, Account[] accounts, ConcurrentDictionary<string, Account> sessions)
    {
        var request = context.Request;
        var path = request.Url.AbsolutePath.TrimEnd('/');
        object reply = new { message = "Not signed in." };
        var status = 401;
        if (request.HttpMethod == "POST" && path.EndsWith("/login"))
        {
            var given = JsonSerializer.Deserialize<Account>(new StreamReader(request.InputStream).ReadToEnd(), Json);
            var account = accounts.FirstOrDefault(a => string.Equals(a.Email, given?.Email, StringComparison.OrdinalIgnoreCase) && a.Password == given?.Password);
            reply = new { message = "Wrong e-mail or password." };
            if (account != null)
            {
                var token = Convert.ToBase64String(RandomBytes());
                sessions[token] = account;
                (reply, status) = (new { token }, 200);
            }
        }
        else if (request.HttpMethod == "GET" && path.EndsWith("/project")
            && sessions.TryGetValue((request.Headers["Authorization"] ?? string.Empty).Replace("Bearer ", string.Empty), out var owner))
        {
            (reply, status) = (owner.Project, 200);
        }

        var body = Encoding.UTF8.GetBytes(JsonSerializer.Serialize(reply, Json));
        context.Response.StatusCode = status;
        context.Response.ContentType = "application/json";
        context.Response.OutputStream.Write(body, 0, body.Length);
        context.Response.Close();
    }

    private static byte[] RandomBytes()
    {
        var bytes = new byte[24];
        using var random = RandomNumberGenerator.Create();
        random.GetBytes(bytes);
        return bytes;
    }

    private sealed class Account
    {
        public string Email { get; set; } = string.Empty;
        public string Password { get; set; } = string.Empty;
        public JsonElement Project { get; set; }
    }
}
