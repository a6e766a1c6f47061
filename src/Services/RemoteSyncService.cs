/*
 * Signs in to the server and fetches the account's project in one blocking call: a POST to login
 * with e-mail and password, then a GET of project with the returned token as a bearer header.
 * Refusals come back as a LoginResult carrying the server's message or the status code, while
 * transport errors, such as an unreachable server, surface as exceptions.
 */
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Welrafen.WinForms.Models;

namespace Welrafen.WinForms.Services;

public sealed class LoginResult
{
    public bool Ok { get; set; }
    public string Message { get; set; } = string.Empty;
    public AppProject? Project { get; set; }
}

public sealed class RemoteSyncService : IDisposable
{
    /// <summary>
    /// Web defaults match property names case-insensitively and in camel case, so token and message
    /// fill Token and Message.
    /// </summary>
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);
    private readonly HttpClient _http;

    public RemoteSyncService(string baseUrl, bool ignoreInvalidSsl)
    {
        var handler = new HttpClientHandler();
        if (ignoreInvalidSsl) handler.ServerCertificateCustomValidationCallback = (_, _, _, _) => true;
        // The base address gets exactly one trailing slash so that the relative paths login and
        // project resolve under it, e.g. .../api becomes .../api/ and project goes to
        // .../api/project.
        _http = new HttpClient(handler) { BaseAddress = new Uri(baseUrl.TrimEnd('/') + "/") };
    }

    public LoginResult TryLoginAndLoadProject(string email, string password)
    {
        var body = new StringContent(JsonSerializer.Serialize(new { email, password }, Json), Encoding.UTF8, "application/json");
        using var login = _http.PostAsync("login", body).GetAwaiter().GetResult();
        var reply = Read<ApiReply>(login);
        if (!login.IsSuccessStatusCode) return Refused(login, reply);

        using var request = new HttpRequestMessage(HttpMethod.Get, "project");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", reply?.Token);
        using var response = _http.SendAsync(request).GetAwaiter().GetResult();
        if (!response.IsSuccessStatusCode) return Refused(response, Read<ApiReply>(response));
        return new LoginResult { Ok = true, Message = "Logged in.", Project = Read<AppProject>(response) };
    }

    public void Dispose() => _http.Dispose();

    private static LoginResult Refused(HttpResponseMessage response, ApiReply? reply) =>
        new() { Message = reply?.Message ?? $"The server answered {(int)response.StatusCode} {response.ReasonPhrase}." };

    private static T? Read<T>(HttpResponseMessage response) =>
        JsonSerializer.Deserialize<T>(response.Content.ReadAsStringAsync().GetAwaiter().GetResult(), Json);

    private sealed class ApiReply
    {
        public string? Token { get; set; }
        public string? Message { get; set; }
    }
}
