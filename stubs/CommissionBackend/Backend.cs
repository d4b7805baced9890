// Stands in for the commission backend server (BackendAPIs_ServiceHost_URL), which can't be had:
// POST Commmission/ProcessData?instantCommissionType=... keeps and prints the batch and answers one
// EvaluationResult per record; GET Commmission/Batches lists the batches kept so far.
using System.Text.Json;
using EVBERO.CommissionEngine.Core.Domain;

namespace CommissionBackend;

public record Batch(string? InstantCommissionType, List<Dictionary<string, string?>> Records);

public static class Backend
{
    public static WebApplication Build(string[] args)
    {
        var app = WebApplication.CreateBuilder(args).Build();
        var batches = new List<Batch>();

        app.MapPost("/Commmission/ProcessData", (string? instantCommissionType, List<Dictionary<string, string?>> records) =>
        {
            var batch = new Batch(instantCommissionType, records);
            lock (batches) batches.Add(batch);
            Console.WriteLine($"batch {instantCommissionType}: {JsonSerializer.Serialize(records)}");
            return records.Select((r, i) => new EvaluationResult
            {
                InstantCommissionType = instantCommissionType,
                RecordIndex = i,
                Success = r.Values.All(v => !string.IsNullOrEmpty(v)),
                Message = $"{r.Count} fields kept"
            }).ToList();
        });
        app.MapGet("/Commmission/Batches", () => { lock (batches) return batches.ToList(); });
        return app;
    }

    public static void Main(string[] args) => Build(args).Run();
}
