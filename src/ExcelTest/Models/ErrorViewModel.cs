/*
 * Carries the error page's request id, which is shown only when non-empty.
 */
namespace ExcelTest.Models;

public class ErrorViewModel
{
    public string? RequestId { get; set; }

    public bool ShowRequestId => !string.IsNullOrEmpty(RequestId);
}
