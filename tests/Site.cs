/*
 * One shared HTTP client and two helpers. Get and Post fail the calling test unless the status is
 * 200, then parse the body as JSON. Post also requires that body to be a single JSON string, such
 * as "Game saved" or a "FAILED:" text.
 */
using System.Net.Http.Json;
using System.Text.Json.Nodes;

namespace NFLcito.Tests;

// The running site (started by ../start.sh), at NFLCITO_URL or http://127.0.0.1:8080/.
public static class Site
{
    public static readonly HttpClient Client = new()
    {
        BaseAddress = new Uri(Environment.GetEnvironmentVariable("NFLCITO_URL") ?? "http://127.0.0.1:8080/")
    };

    public static async Task<JsonNode> Get(string path)
    {
        var response = await Client.GetAsync(path);
        Assert.Equal(200, (int)response.StatusCode);
        return JsonNode.Parse(await response.Content.ReadAsStringAsync());
    }

    public static async Task<string> Post(string path, object body)
    {
        var response = await Client.PostAsJsonAsync(path, body);
        Assert.Equal(200, (int)response.StatusCode);
        return JsonNode.Parse(await response.Content.ReadAsStringAsync()).GetValue<string>();
    }
}
