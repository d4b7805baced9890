/*
 * Starts the backend on an OS-chosen loopback port and passes its address to the site through the
 * BackendAPIs_ServiceHost_URL environment variable. It then prepares the content root and builds
 * the site with WebApplicationFactory. Tests upload through Client and read what the backend
 * received through Batches and NewBatches. Dispose undoes the setup in reverse order.
 */
using System.Globalization;
using System.Net.Http.Json;
using CommissionBackend;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;

namespace ExcelTest.Tests;

/// <summary>
/// The commission backend stand-in on a free 127.0.0.1 port, and the site as Program joins it, run from a
/// temporary folder holding wwwroot/files and a copy of wwwroot/samples (the controllers read the current directory).
/// </summary>
public sealed class Site : IDisposable
{
    readonly WebApplication _backend;
    readonly WebApplicationFactory<Program> _factory;
    readonly string _root, _oldDir = Directory.GetCurrentDirectory();
    readonly HttpClient _backendClient;
    public HttpClient Client { get; }

    public Site()
    {
        // Invariant culture for the whole run keeps number text such as 12.5 the same on any
        // machine.
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
        _backend = Backend.Build(["--urls", "http://127.0.0.1:0"]);
        _backend.StartAsync().GetAwaiter().GetResult();
        // Port 0 is only resolved once the server has started, so the real address is read from
        // Urls afterwards.
        string url = _backend.Urls.Single();
        Environment.SetEnvironmentVariable("BackendAPIs_ServiceHost_URL", url);
        _backendClient = new HttpClient { BaseAddress = new Uri(url) };

        // Walks up from the test output folder until it finds the folder that holds
        // src/ExcelTest/ExcelTest.csproj; the samples are copied from there.
        var siteDir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(siteDir.FullName, "src", "ExcelTest", "ExcelTest.csproj")))
            siteDir = siteDir.Parent!;
        _root = Directory.CreateTempSubdirectory("exceltest").FullName;
        Directory.CreateDirectory(Path.Combine(_root, "wwwroot", "files"));
        Directory.CreateDirectory(Path.Combine(_root, "wwwroot", "samples"));
        foreach (var f in Directory.GetFiles(Path.Combine(siteDir.FullName, "src", "ExcelTest", "wwwroot", "samples")))
            File.Copy(f, Path.Combine(_root, "wwwroot", "samples", Path.GetFileName(f)));
        Directory.SetCurrentDirectory(_root);

        _factory = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.UseContentRoot(_root));
        Client = _factory.CreateClient();
    }

    public async Task<string> Upload(string page, byte[] xlsx)
    {
        using var form = new MultipartFormDataContent { { new ByteArrayContent(xlsx), "file", "sheet.xlsx" } };
        var response = await Client.PostAsync("/" + page, form);
        response.EnsureSuccessStatusCode();
        return await response.Content.ReadAsStringAsync();
    }

    public async Task<List<Batch>> Batches() => (await _backendClient.GetFromJsonAsync<List<Batch>>("Commmission/Batches"))!;

    /// <summary>The batches the backend got after the first <paramref name="seen"/>, once there is at least one.</summary>
    public async Task<List<Batch>> NewBatches(int seen)
    {
        // Polls about every 100 ms, for up to 100 tries. With seen 3 and four batches on the
        // backend it returns only the fourth. On timeout it returns an empty list, so
        // Assert.Single fails.
        for (int i = 0; i < 100; i++)
        {
            var all = await Batches();
            if (all.Count > seen)
                return all.Skip(seen).ToList();
            await Task.Delay(100);
        }
        return [];
    }

    public void Dispose()
    {
        // The site is disposed first so nothing calls a stopped backend. The old directory is
        // restored before _root is deleted, so the process no longer works inside the folder it
        // removes.
        _factory.Dispose();
        _backend.StopAsync().GetAwaiter().GetResult();
        Directory.SetCurrentDirectory(_oldDir);
        Directory.Delete(_root, true);
    }
}
