// Stands in for the commission engine maker's EVBERO.CommissionEngine.Core.Domain.EvaluationResult (not served by any registry):
// the backend's answer for one record of a batch.
namespace EVBERO.CommissionEngine.Core.Domain;

public class EvaluationResult
{
    public string? InstantCommissionType { get; set; }
    public int RecordIndex { get; set; }
    public bool Success { get; set; }
    public string? Message { get; set; }
}
