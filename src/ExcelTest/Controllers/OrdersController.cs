/*
 * Takes an uploaded order-history workbook, checks its header row and each data row, and then
 * either shows the rows with their errors or posts the whole clean batch to a commission service.
 * The POST Index saves the upload under a random name and hands the path to GetOrdersList. It
 * deletes the file, and calls ProcessOrders only when no row carries a message. GetOrdersList maps
 * header names to column indexes, then turns each row into an OrderHistoryResult. Both paths end
 * by rendering the GET Index view with the rows built so far, and GetFileById serves a sample
 * workbook to fill in.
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

public class OrdersController : Controller
{
    /// <summary>
    /// Header texts are matched exactly, case included, against the first row's cells, so a header
    /// spelled "OrderId" counts as missing.
    /// </summary>
    private const string _orderIdColName = "orderId";
    private const string _contractIdColName = "contractId";
    private const string _serviceTypeColName = "serviceType";
    private const string _servicePriceColName = "servicePrice";
    private const string _createdByColName = "createdBy";
    private const string _startDateColName = "startDate";
    private const string _soldToPartyColName = "soldToParty";


    /// <summary>
    /// Renders the upload page with the given rows. The POST action calls this method directly to
    /// show its results, and null becomes an empty list so the view always gets a list.
    /// </summary>
    [HttpGet]
    public IActionResult Index(List<OrderHistoryResult> orders = null)
    {
        orders = orders == null ? new List<OrderHistoryResult>() : orders;
        return View(orders);
    }
    /// <summary>
    /// Anything thrown while saving, parsing or sending lands in the catch, so the page still shows
    /// whatever rows were read before the failure.
    /// </summary>
    [HttpPost]
    public async Task<IActionResult> Index(IFormFile file, [FromServices] Microsoft.AspNetCore.Hosting.IHostingEnvironment hostingEnvironment)
    {
        List<OrderHistoryResult> orders = new();
        try
        {
            // The name is 32 hex digits with no hyphens, so the client's file name is never used
            // on disk. With WebRootPath null the path becomes the relative files/<name>, and a
            // missing files folder makes File.Create throw into the catch.
            string storedName = Guid.NewGuid().ToString("N");
            string path = Path.Combine(hostingEnvironment.WebRootPath ?? "", "files", storedName);

            // The stream is closed before parsing so the reader opens the complete file, which is
            // deleted once read.
            try
            {
                using (Stream stream = System.IO.File.Create(path))
                {
                    file.CopyTo(stream);
                    stream.Flush();
                }
                orders = GetOrdersList(path);
            }
            finally { System.IO.File.Delete(path); }

            // One bad row blocks the whole batch. For example, three rows where one has a
            // non-numeric orderId send nothing, and all three are shown, the bad one with its
            // message.
            var errorResult = orders.FindAll(x => !string.IsNullOrEmpty(x.Messages));
            if (errorResult.Any())
                return Index(orders);
            // Reached only when every row is clean; a sheet with headers and no data rows sends an
            // empty list.
            await ProcessOrders(orders);
        }
        catch (Exception ex)
        {
            // The page says why nothing was read or sent: no file, an unreadable sheet or a failed send.
            ViewData["Error"] = "The upload failed: " + ex.Message;
        }
        return Index(orders);
    }

    /// <summary>
    /// Sends all parsed orders in one POST as a list of flat string maps, with the order-history
    /// commission type in the query string.
    /// </summary>
    private async Task ProcessOrders(List<OrderHistoryResult> ordersResults)
    {
        List<OrderHistory> orders = ordersResults.Select(x => x.OrderHistory).ToList();

        // Round-tripping through JSON flattens each order into property name to string value,
        // keeping the C# property names as keys. For example, OrderId 1001 and ServicePrice 12.5
        // become "1001" and "12.5".
        string json = JsonConvert.SerializeObject(orders);

        List<Dictionary<string, string>> records = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json);

        string calculationEndPoint = "Commmission/ProcessData";
        // The variable is read on each call, and an unset or empty value throws before anything is
        // sent; the upload action then shows that message.
        string extendedServeceUrl = Environment.GetEnvironmentVariable("BackendAPIs_ServiceHost_URL");

        if (string.IsNullOrEmpty(extendedServeceUrl))
        {
            throw new Exception("ExtendedServicesURL Emvironment variable is NULL");
        }
        string queryParams = "?instantCommissionType=OrderHistory";
        await RESTAPIWrapper.Call<List<EvaluationResult>>(extendedServeceUrl, calculationEndPoint, "", queryParams, records, RESTAPIWrapper.RESTType.POST);
    }

    /// <summary>
    /// Reads only the first worksheet. It returns either a single result listing the missing
    /// columns, or one result per data row. Bad cell values become messages, not exceptions.
    /// </summary>
    private List<OrderHistoryResult> GetOrdersList(string filePath)
    {
        List<OrderHistory> orders = new();
        List<OrderHistoryResult> ordersResults = new();
        // Lets ExcelDataReader decode the legacy code pages used by older .xls files, which .NET
        // Core does not provide by default.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);

        using (var stream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read))
        {
            // CreateReader picks the binary or OpenXml reader from the file's content.
            using (var reader = ExcelDataReader.ExcelReaderFactory.CreateReader(stream))
            {
                // reading column headers
                int orderIdCol = -1;
                int contractIdCol = -1;
                int serviceTypeCol = -1;
                int servicePriceCol = -1;
                int createdByCol = -1;
                int startDateCol = -1;
                int soldToPartyCol = -1;

                // The first row is taken as the header row, whatever it holds.
                reader.Read();

                // If a header appears twice, the later column index wins, and unknown headers are
                // ignored. For example, headers contractId, orderId give orderIdCol = 1.
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    var col = reader.GetValue(i)?.ToString();
                    switch (col)
                    {
                        case _orderIdColName:
                            orderIdCol = i;
                            break;
                        case _contractIdColName:
                            contractIdCol = i;
                            break;
                        case _createdByColName:
                            createdByCol = i;
                            break;
                        case _servicePriceColName:
                            servicePriceCol = i;
                            break;
                        case _serviceTypeColName:
                            serviceTypeCol = i;
                            break;
                        case _soldToPartyColName:
                            soldToPartyCol = i;
                            break;
                        case _startDateColName:
                            startDateCol = i;
                            break;
                    }
                }
                var errorMsg = new List<string>();
                var orderResult = new OrderHistoryResult();
                // All missing columns are collected before returning, so the user sees every one
                // at once, e.g. "orderId column is not found , startDate column is not found".
                if (orderIdCol < 0)
                {
                    errorMsg.Add("orderId column is not found");
                }
                if (contractIdCol < 0)
                {
                    errorMsg.Add("contractId column is not found");
                }
                if (createdByCol < 0)
                {
                    errorMsg.Add("createdBy column is not found");
                }
                if (servicePriceCol < 0)
                {
                    errorMsg.Add("servicePrice column is not found");
                }
                if (serviceTypeCol < 0)
                {
                    errorMsg.Add("serviceType column is not found");
                }
                if (soldToPartyCol < 0)
                {
                    errorMsg.Add("soldToParty column is not found");
                }
                if (startDateCol < 0)
                {
                    errorMsg.Add("startDate column is not found");
                }
                if (errorMsg.Any())
                {
                    // Gives the single error row an OrderHistory that isn't null, while Messages
                    // carries the column errors.
                    ordersResults.Add(new OrderHistoryResult { Messages = string.Join(" , ", errorMsg), OrderHistory = new OrderHistory() });
                    return ordersResults;
                }

                // reading rows
                while (reader.Read() && reader.GetValue(orderIdCol) != null)
                {
                    // A new message list and result are made for each row, so one row's errors
                    // never carry into the next.
                    errorMsg = new List<string>();
                    orderResult = new OrderHistoryResult();

                    // Numeric cells come back as double, so 1001 gives "1001" and parses, while
                    // 1001.5 fails. A failed parse leaves orderId at 0 in the stored row.
                    if (!int.TryParse(reader.GetValue(orderIdCol).ToString(), out int orderId))
                        errorMsg.Add("orderId field should be number");

                    var serviceType = reader.GetValue(serviceTypeCol)?.ToString();
                    if (string.IsNullOrEmpty(serviceType))
                        errorMsg.Add("serviceType field should have value");

                    var contractId = reader.GetValue(contractIdCol)?.ToString();
                    if (string.IsNullOrEmpty(contractId))
                        errorMsg.Add("contractId field should have value");

                    // Parsed with the current culture. A null cell gives a null string, and
                    // TryParse then returns false rather than throwing.
                    if (!float.TryParse(reader.GetValue(servicePriceCol)?.ToString(), out float servicePrice))
                        errorMsg.Add("servicePrice field should be number");

                    var createdBy = reader.GetValue(createdByCol)?.ToString();
                    if (string.IsNullOrEmpty(createdBy))
                        errorMsg.Add("createdBy field should have value");

                    // Date cells arrive as DateTime and are turned into text, then parsed back
                    // under the current culture. On failure startDate stays DateTime.MinValue and
                    // is still formatted into the row.
                    if (!DateTime.TryParse(reader.GetValue(startDateCol)?.ToString(), out DateTime startDate))
                        errorMsg.Add("startDate field should be a valid date try dd/MM/YYYY format");

                    var soldToParty = reader.GetValue(soldToPartyCol)?.ToString();
                    if (string.IsNullOrEmpty(soldToParty))
                        errorMsg.Add("soldToParty field should have value");

                    // Each row is kept, valid or not, with failed fields at their defaults.
                    // StartDate is written in day/month/year order, and its separator comes from
                    // the current culture.
                    var order = new OrderHistory() { OrderId = orderId, ContractId = contractId, CreatedBy = createdBy, ServicePrice = servicePrice, ServiceType = serviceType, SoldToParty = soldToParty, StartDate = startDate.ToString("dd/MM/yyyy") };
                    orderResult.OrderHistory = order;
                    // The message is an empty string when the row is clean, which is the test the
                    // upload action uses.
                    orderResult.Messages = string.Join(" , ", errorMsg);
                    ordersResults.Add(orderResult);
                    if (errorMsg.Count <= 0)
                        orders.Add(order);
                }
            }
        }
        return ordersResults;
    }

    /// <summary>
    /// Downloads the sample workbook from wwwroot/samples under the current directory rather than
    /// WebRootPath. The file result disposes the opened stream after sending, and a missing file
    /// gives 404.
    /// </summary>
    [HttpGet]
    public async Task<IActionResult> GetFileById()
    {
        string fileName = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "samples", "OrderHistory.xlsx");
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
