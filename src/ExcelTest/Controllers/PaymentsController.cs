/*
 * Accepts an uploaded payment-history workbook, validates it and, if every row is clean, posts the
 * rows to a commission service as payment-history data. The POST Index writes the upload to a
 * randomly named file, parses it with GetPaymentsList, then deletes the file. Only when no result
 * carries a message does it call ProcessPayments. In every case the page is rendered through the
 * GET Index with the parsed rows, so the user sees per-row errors. GetFileById offers a blank
 * sample sheet to download.
 */
using ExcelTest.Models;
using EVBERO.CommissionEngine.Core.Domain;
using EVBERO.Utilities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System.Data;
using System.IO;
using System.Text;
using static EVBERO.Utilities.RESTAPIWrapper;

namespace ExcelTest.Controllers;

public class PaymentsController : Controller
{
    /// <summary>
    /// Header texts must match the first row's cells exactly, including case; any other header is
    /// ignored.
    /// </summary>
    private const string _paymentIdColName = "paymentId";
    private const string _totalColName = "total";
    private const string _paymentDateColName = "paymentDate";
    private const string _vatColName = "vat";
    private const string _activationIdColName = "activationId";
    private const string _userIdColName = "userId";


    /// <summary>
    /// Shared render path for GET and for the POST action's results; a null model is replaced with
    /// an empty list.
    /// </summary>
    [HttpGet]
    public IActionResult Index(List<PaymentHistoryResult> orders = null)
    {
        orders = orders == null ? new List<PaymentHistoryResult>() : orders;
        return View(orders);
    }
    /// <summary>
    /// Any exception from saving, reading or sending is turned into the error text shown above the
    /// rows read so far.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Index(IFormFile file, [FromServices] Microsoft.AspNetCore.Hosting.IHostingEnvironment hostingEnvironment)
    {
        List<PaymentHistoryResult> payments = new();
        try
        {
            // The random 32-hex-digit name keeps uploads apart. A null WebRootPath makes the path
            // relative to the current directory, and a missing files folder throws into the catch.
            string storedName = Guid.NewGuid().ToString("N");
            string path = Path.Combine(hostingEnvironment.WebRootPath ?? "", "files", storedName);

            // The upload is deleted once read.
            try
            {
                using (Stream stream = System.IO.File.Create(path))
                {
                    file.CopyTo(stream);
                    stream.Flush();
                }
                payments = GetPaymentsList(path);
            }
            finally { System.IO.File.Delete(path); }

            // If even one row has a message, nothing is sent and every row is shown back.
            var errorResult = payments.FindAll(x => !string.IsNullOrEmpty(x.Messages));
            if (errorResult.Any())
                return Index(payments);
            // An upload with headers but no data rows reaches here and sends an empty list.
            await ProcessPayments(payments);
        }
        catch (Exception ex)
        {
            // The page says why nothing was read or sent: no file, an unreadable sheet or a failed send.
            ViewData["Error"] = "The upload failed: " + ex.Message;
        }
        return Index(payments);
    }

    /// <summary>
    /// Posts all payments in one request, with the payment-history commission type in the query
    /// string.
    /// </summary>
    private async Task ProcessPayments(List<PaymentHistoryResult> paymentsResults)
    {
        List<PaymentHistory> payments = paymentsResults.Select(x => x.PaymentHistory).ToList();

        // Serializing and reading back as string maps gives each payment's property names as keys
        // and its values as text, e.g. Vat 15 becomes "15".
        string json = JsonConvert.SerializeObject(payments);

        List<Dictionary<string, string>> records = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json);

        string calculationEndPoint = "Commmission/ProcessData";
        // The host is read from the environment on each call; if it is unset or empty, this throws
        // before sending, and the message reaches the page.
        string extendedServeceUrl = Environment.GetEnvironmentVariable("BackendAPIs_ServiceHost_URL");

        if (string.IsNullOrEmpty(extendedServeceUrl))
        {
            throw new Exception("ExtendedServicesURL Emvironment variable is NULL");
        }
        string queryParams = "?instantCommissionType=PaymentHistory";
        await RESTAPIWrapper.Call<List<EvaluationResult>>(extendedServeceUrl, calculationEndPoint, "", queryParams, records, RESTAPIWrapper.RESTType.POST);
    }

    /// <summary>
    /// Parses the first worksheet into one result per data row, or into a single result naming
    /// every missing column.
    /// </summary>
    private List<PaymentHistoryResult> GetPaymentsList(string filePath)
    {
        List<PaymentHistory> payments = new();
        List<PaymentHistoryResult> paymentsResults = new();
        // Needed so ExcelDataReader can read the code pages of older .xls files on .NET Core.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        using (var stream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream))
            {
                // reading column headers
                int paymentIdCol = -1;
                int totalCol = -1;
                int paymentDateCol = -1;
                int vatCol = -1;
                int activationIdCol = -1;
                int userIdCol = -1;

                // The first row read is always treated as the header row.
                reader.Read();

                // A repeated header keeps its last column index; e.g. headers userId, total, total
                // give totalCol = 2.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var col = reader.GetValue(i)?.ToString();
                    switch (col)
                    {
                        case _paymentIdColName:
                            paymentIdCol = i;
                            break;
                        case _totalColName:
                            totalCol = i;
                            break;
                        case _paymentDateColName:
                            paymentDateCol = i;
                            break;
                        case _vatColName:
                            vatCol = i;
                            break;
                        case _activationIdColName:
                            activationIdCol = i;
                            break;
                        case _userIdColName:
                            userIdCol = i;
                            break;

                    }
                }
                var errorMsg = new List<string>();
                var paymentResult = new PaymentHistoryResult();
                // Every missing column is reported together, joined with " , ".
                if (paymentIdCol < 0)
                {
                    errorMsg.Add("paymentId column is not found");
                }
                if (totalCol < 0)
                {
                    errorMsg.Add("total column is not found");
                }
                if (paymentDateCol < 0)
                {
                    errorMsg.Add("paymentDate column is not found");
                }
                if (vatCol < 0)
                {
                    errorMsg.Add("vat column is not found");
                }
                if (activationIdCol < 0)
                {
                    errorMsg.Add("activationId column is not found");
                }
                if (userIdCol < 0)
                {
                    errorMsg.Add("userId column is not found");
                }

                if (errorMsg.Any())
                {
                    // A placeholder PaymentHistory keeps the row model non-null for the one error
                    // entry.
                    paymentsResults.Add(new PaymentHistoryResult { Messages = string.Join(" , ", errorMsg), PaymentHistory = new PaymentHistory() });
                    return paymentsResults;
                }

                // reading rows
                while (reader.Read() && reader.GetValue(paymentIdCol) != null)
                {
                    errorMsg = new List<string>();
                    paymentResult = new PaymentHistoryResult();

                    // A numeric cell arrives as double, so 42 reads as "42" and parses, while 42.5
                    // fails and leaves paymentId 0.
                    if (!int.TryParse(reader.GetValue(paymentIdCol).ToString(), out int paymentId))
                        errorMsg.Add("paymentId field should be number");

                    // A null total cell gives a null string; TryParse returns false, total stays
                    // 0, and a message is added.
                    if (!float.TryParse(reader.GetValue(totalCol)?.ToString(), out float total))
                        errorMsg.Add("total field should be number");

                    // A date cell is turned into text and parsed back with the current culture;
                    // failure leaves DateTime.MinValue, which is still formatted.
                    if (!DateTime.TryParse(reader.GetValue(paymentDateCol)?.ToString(), out DateTime date))
                        errorMsg.Add("paymentDate field should be a valid date try dd/MM/YYYY format");

                    // vat must be a whole number: 15 passes, while 7.5 or "15%" fails and leaves
                    // 0.
                    if (!int.TryParse(reader.GetValue(vatCol)?.ToString(), out int vat))
                        errorMsg.Add("vat field should be number");

                    var activationId = reader.GetValue(activationIdCol)?.ToString();
                    if (string.IsNullOrEmpty(activationId))
                        errorMsg.Add("activationId field should have value");

                    var userId = reader.GetValue(userIdCol)?.ToString();
                    if (string.IsNullOrEmpty(userId))
                        errorMsg.Add("userId field should have value");


                    // Rows are stored even when invalid so the page can show them; Date is written
                    // as day/month/year with the culture's date separator.
                    var payment = new PaymentHistory() { PaymentId = paymentId, Total = total, Date = date.ToString("dd/MM/yyyy"), Vat = vat, ActivationId = activationId, UserId = userId };
                    paymentResult.PaymentHistory = payment;
                    // Empty when all checks pass; the upload action sends only if every row's
                    // message is empty.
                    paymentResult.Messages = string.Join(" , ", errorMsg);
                    paymentsResults.Add(paymentResult);
                    if (errorMsg.Count <= 0)
                        payments.Add(payment);
                }
            }
        }
        return paymentsResults;
    }

    /// <summary>
    /// Sends the sample sheet from wwwroot/samples under the current directory as a download, or
    /// 404 if it is absent.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetFileById()
    {
        string fileName = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "samples", "PaymentHistory.xlsx");
        if (System.IO.File.Exists(fileName))
        {
            return File(System.IO.File.OpenRead(fileName), "application/octet-stream", Path.GetFileName(fileName));
        }
        else
        {
            return NotFound();
        }
    }


}
