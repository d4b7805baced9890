// Stands in for the commission engine maker's EVBERO.Utilities.RESTAPIWrapper (not served by any registry):
// sends a JSON body to baseUrl/endpoint+query and gives the JSON answer back as T.
using System.Net.Http.Headers;
using System.Text;
using Newtonsoft.Json;

namespace EVBERO.Utilities;

public static class RESTAPIWrapper
{
    public enum RESTType { GET, POST, PUT, DELETE }

    private static readonly HttpClient Client = new();

    public static async Task<T?> Call<T>(string baseUrl, string endpoint, string token, string queryParams, object? body,
        RESTType type, Dictionary<string, string>? headers = null, string authScheme = "Bearer")
    {
        var url = baseUrl.TrimEnd('/') + "/" + endpoint.TrimStart('/') + queryParams;
        using var request = new HttpRequestMessage(new HttpMethod(type.ToString()), url);
        if (body != null && type != RESTType.GET)
            request.Content = new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");
        if (!string.IsNullOrEmpty(token))
            request.Headers.Authorization = new AuthenticationHeaderValue(authScheme, token);
        foreach (var header in headers ?? new())
            request.Headers.TryAddWithoutValidation(header.Key, header.Value);

        using var response = await Client.SendAsync(request);
        var text = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new HttpRequestException($"{(int)response.StatusCode} from {url}: {text}", null, response.StatusCode);
        return JsonConvert.DeserializeObject<T>(text);
    }
}
