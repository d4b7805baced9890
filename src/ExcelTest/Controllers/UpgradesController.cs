/*
 * Takes an uploaded Excel workbook of plan upgrades and saves it under a random name in the web
 * root's files folder. It finds seven named columns in the header row, checks every data row, then
 * deletes the copy. If any row or the header fails a check, the rows are shown with their messages
 * and nothing is sent. Otherwise all rows go to the backend commission service as a list of string
 * dictionaries. A GET action also serves a sample workbook.
 */
using ExcelDataReader;
using ExcelTest.Models;
using EVBERO.CommissionEngine.Core.Domain;
using EVBERO.Utilities;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;

namespace ExcelTest.Controllers
{
    public class UpgradesController : Controller
    {
        #region contants
        /// <summary>
        /// Header cells must equal these texts exactly, including case, because they are matched by
        /// a switch; the columns can appear in any order.
        /// </summary>
        const string _upgradeIdColName = "upgradeId";
        const string _oldPlanColName = "oldPlan";
        const string _newPlanColName = "newPlan";
        const string _newPriceColName = "newPrice";
        const string _upgradeByColName = "upgradeBy";
        const string _upgradeDateColName = "upgradeDate";
        const string _soldToPartyColName = "soldToParty";
        #endregion
        [HttpGet]
        public IActionResult Index(List<UpgradeHistoryResult> orders = null)
        {
            // A null list becomes an empty one so the view always gets a model; the POST action
            // calls this overload to render its results.
            orders = orders == null ? new List<UpgradeHistoryResult>() : orders;
            return View(orders);
        }

        [HttpPost]
        public async Task<IActionResult> Index(IFormFile file, [FromServices] IHostingEnvironment hostingEnvironment)
        {
            var upgrades = new List<UpgradeHistoryResult>();
            try
            {
                // The "N" format gives 32 hex digits with no hyphens, so two uploads at once never
                // share a file.
                string uploadedName = Guid.NewGuid().ToString("N") + ".xlsx";
                // A null web root becomes a path relative to the current directory; the files
                // folder must already exist, since File.Create throws when it does not.
                string path = Path.Combine(hostingEnvironment.WebRootPath ?? "", "files", uploadedName);
                // The upload is deleted once read.
                try
                {
                    using (FileStream fileStream = System.IO.File.Create(path))
                    {
                        file.CopyTo(fileStream);
                        fileStream.Flush();
                    }
                    upgrades = GetUpgradesList(path);
                }
                finally { System.IO.File.Delete(path); }

                // One bad row, or the single header-error result, rejects the whole batch, so a
                // partial set is never sent.
                var errors = upgrades.FindAll(x => !string.IsNullOrEmpty(x.Messages));
                if (errors.Any())
                    return Index(upgrades);

                // This runs only when every row passed; a sheet with a header but no data rows
                // sends an empty list.
                await ProcessUpgrades(upgrades);
            }
            catch (Exception ex)
            {
                // The page says why nothing was read or sent: no file, an unreadable sheet or a failed send.
                ViewData["Error"] = "The upload failed: " + ex.Message;
            }
            // After a failed send the parsed rows are still shown, together with the error text.
            return Index(upgrades);
        }

        private async Task ProcessUpgrades(List<UpgradeHistoryResult> upgradesResults)
        {
            var upgrades = upgradesResults.Select(x => x.UpgradeHistory).ToList();
            string json = JsonConvert.SerializeObject(upgrades);
            // The JSON round trip turns each upgrade into a map from property name to text, so
            // 12.5 becomes "12.5".
            var records = JsonConvert.DeserializeObject<List<Dictionary<string, string>>>(json);
            string calculationEndPoint = "Commmission/ProcessData";
            // The host is read on every send; if it is missing or empty, the exception reaches the
            // POST action's catch.
            string extendedServeceUrl = Environment.GetEnvironmentVariable("BackendAPIs_ServiceHost_URL");
            if (string.IsNullOrEmpty(extendedServeceUrl))
                throw new Exception("ExtendedServicesURL Emvironment variable is NULL");
            string queryParams = "?instantCommissionType=UpgradeHistory";
            // The records list becomes the POST body, and the call is awaited, so it finishes or
            // fails before the page is rendered.
            List<EvaluationResult> requestEvaluationResult = await RESTAPIWrapper.Call<List<EvaluationResult>>(extendedServeceUrl, calculationEndPoint, "", queryParams, records, RESTAPIWrapper.RESTType.POST, null, "Basic");
        }

        private List<UpgradeHistoryResult> GetUpgradesList(string filePath)
        {
            var upgrades = new List<UpgradeHistory>();
            var upgradesResults = new List<UpgradeHistoryResult>();
            // ExcelDataReader needs the code-page encodings registered on .NET Core, and
            // registering again is harmless.
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
            using (var stream = System.IO.File.Open(filePath, FileMode.Open, FileAccess.Read))
            {
                // The reader detects the workbook format from the stream, and only the first sheet
                // is read.
                using var reader = ExcelReaderFactory.CreateReader(stream);

                // A value of -1 means the header has no such column.
                int upgradeIdCol = -1;
                int oldPlanCol = -1;
                int newPlanCol = -1;
                int newPriceCol = -1;
                int upgradeByCol = -1;
                int upgradeDateCol = -1;
                int soldToPartyCol = -1;

                reader.Read(); //header row
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Unknown headers are ignored, and if a name appears twice the later column
                    // wins.
                    string col = reader.GetValue(i)?.ToString();
                    switch (col)
                    {
                        case _upgradeIdColName:
                            upgradeIdCol = i;
                            break;
                        case _oldPlanColName:
                            oldPlanCol = i;
                            break;
                        case _newPlanColName:
                            newPlanCol = i;
                            break;
                        case _newPriceColName:
                            newPriceCol = i;
                            break;
                        case _upgradeByColName:
                            upgradeByCol = i;
                            break;
                        case _upgradeDateColName:
                            upgradeDateCol = i;
                            break;
                        case _soldToPartyColName:
                            soldToPartyCol = i;
                            break;
                    }
                }
                var messages = new List<string>();
                var upgradeResult = new UpgradeHistoryResult();
                // Every missing column is collected, not just the first, so one upload reports
                // them all.
                if (upgradeIdCol < 0) { messages.Add("upgradeId column is not found"); }
                if (oldPlanCol < 0) { messages.Add("oldPlan column is not found"); }
                if (newPlanCol < 0) { messages.Add("newPlan column is not found"); }
                if (newPriceCol < 0) { messages.Add("newPrice column is not found"); }
                if (upgradeByCol < 0) { messages.Add("upgradeBy column is not found"); }
                if (upgradeDateCol < 0) { messages.Add("upgradeDate column is not found"); }
                if (soldToPartyCol < 0) { messages.Add("soldToParty column is not found"); }

                if (messages.Any())
                {
                    // If newPrice and soldToParty are missing, the message is "newPrice column is
                    // not found , soldToParty column is not found". The empty upgrade gives the
                    // view an object to show.
                    upgradesResults.Add(new UpgradeHistoryResult() { Messages = string.Join(" , ", messages), UpgradeHistory = new UpgradeHistory() });
                    return upgradesResults;
                }

                while (reader.Read())
                {
                    // The first row with an empty upgradeId ends reading, so any later filled rows
                    // are ignored.
                    if (reader.GetValue(upgradeIdCol) == null)
                        break;

                    //validation
                    messages = new List<string>();
                    upgradeResult = new UpgradeHistoryResult();

                    // Numeric cells arrive as double, so a cell holding 42 becomes "42" and
                    // parses, but 42.5 fails.
                    if (!int.TryParse(reader.GetValue(upgradeIdCol).ToString(), out int upgradeId))
                        messages.Add("upgradeId field should be number");

                    string oldPlan = reader.GetValue(oldPlanCol)?.ToString();
                    if (string.IsNullOrEmpty(oldPlan))
                        messages.Add("oldPlan field should be number");

                    string newPlan = reader.GetValue(newPlanCol)?.ToString();
                    if (string.IsNullOrEmpty(newPlan))
                        messages.Add("newPlan field should be number");

                    // Parsing uses the current culture, so the decimal separator depends on the
                    // server settings.
                    if (!float.TryParse(reader.GetValue(newPriceCol)?.ToString(), out float newPrice))
                        messages.Add("newPrice field should be number");

                    string upgradeBy = reader.GetValue(upgradeByCol)?.ToString();
                    if (string.IsNullOrEmpty(upgradeBy))
                        messages.Add("upgradeBy field should be number");

                    // Date cells come back as DateTime and round-trip through text in the current
                    // culture; text cells must parse in that culture.
                    if (!DateTime.TryParse(reader.GetValue(upgradeDateCol)?.ToString(), out DateTime upgradeDate))
                        messages.Add("upgradeDate field should be a valid date try dd/MM/YYYY format");

                    string soldToParty = reader.GetValue(soldToPartyCol)?.ToString();
                    if (string.IsNullOrEmpty(soldToParty))
                        messages.Add("soldToParty field should have value");

                    // The upgrade is built even for invalid rows so the page can still show them;
                    // failed parses leave defaults such as 0 or DateTime.MinValue in those fields.
                    var upgrade = new UpgradeHistory() { UpgradeId = upgradeId, OldPlan = oldPlan, NewPlan = newPlan, NewPrice = newPrice, UpgradeBy = upgradeBy, UpgradeDate = upgradeDate.ToString("dd/MM/yyyy"), SoldToParty = soldToParty };

                    upgradeResult.UpgradeHistory = upgrade;
                    // A valid row gets an empty string here, which the POST check treats as no
                    // error.
                    upgradeResult.Messages = string.Join(" , ", messages);
                    upgradesResults.Add(upgradeResult);

                    if (messages.Count > 0)
                        continue;

                    upgrades.Add(upgrade);
                }
            }
            // There is one result per data row, in sheet order.
            return upgradesResults;
        }

        [HttpGet]
        public async Task<IActionResult> GetFileById()
        {

            // This path is based on the current directory, not on WebRootPath as the upload path
            // is.
            string fileName = Path.Combine(Directory.GetCurrentDirectory(), "wwwroot", "samples", "UpgradeHistory.xlsx");
            if (System.IO.File.Exists(fileName))
            {
                // The stream is handed to the result, which disposes it after sending;
                // octet-stream makes the browser download the file as UpgradeHistory.xlsx.
                return File(System.IO.File.OpenRead(fileName), "application/octet-stream", Path.GetFileName(fileName));
            }

            // If the sample workbook is missing, the action returns 404.
            return NotFound();
        }
    }
}
