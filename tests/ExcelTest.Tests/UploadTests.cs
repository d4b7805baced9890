/*
 * Drives each upload page (Orders, Payments, Upgrades) through the shared Site: a sheet is built
 * with Sheet.Xlsx from that page's Kind, posted, and then the returned HTML and the backend's
 * batches are checked. The backend keeps every batch for the whole class, so each test first
 * counts the batches already there and only looks at newer ones.
 */
using System.Text;
using ExcelDataReader;

namespace ExcelTest.Tests;

/// <summary>
/// IClassFixture gives every test in the class the same Site, and xUnit runs the tests of one class
/// one at a time. Both the batch counting and the swapped environment variable rely on that.
/// </summary>
public class UploadTests(Site site) : IClassFixture<Site>
{
    /// <summary>
    /// Type is the batch's InstantCommissionType. FirstSent is the first good row as the backend
    /// should receive it, with every value a string and dates as dd/MM/yyyy. BadRow holds one
    /// invalid cell, which BadMessage names.
    /// </summary>
    record Kind(string Type, string[] Header, object?[][] Good, Dictionary<string, string?> FirstSent, object?[] BadRow, string BadMessage);

    static readonly DateTime March15 = new(2024, 3, 15), April1 = new(2024, 4, 1);

    /// <summary>
    /// The invalid cells are text in a number column (servicePrice "cheap"), a fractional vat of
    /// 7.5 where the good rows hold whole numbers, and text in a date column (upgradeDate
    /// "someday").
    /// </summary>
    static readonly Dictionary<string, Kind> Kinds = new()
    {
        ["Orders"] = new("OrderHistory",
            ["orderId", "contractId", "serviceType", "servicePrice", "createdBy", "startDate", "soldToParty"],
            [[7, "C-1", "internet", 12.5, "ann", March15, "ACME"], [8, "C-2", "tv", 20, "bob", April1, "Globex"]],
            new() { ["OrderId"] = "7", ["ContractId"] = "C-1", ["ServiceType"] = "internet", ["ServicePrice"] = "12.5", ["CreatedBy"] = "ann", ["StartDate"] = "15/03/2024", ["SoldToParty"] = "ACME" },
            [9, "C-3", "tv", "cheap", "bob", April1, "Globex"], "servicePrice field should be number"),
        ["Payments"] = new("PaymentHistory",
            ["paymentId", "total", "paymentDate", "vat", "activationId", "userId"],
            [[3, 99.5, March15, 20, "A-1", "U-1"], [4, 10, April1, 7, "A-2", "U-2"]],
            new() { ["PaymentId"] = "3", ["Total"] = "99.5", ["Date"] = "15/03/2024", ["Vat"] = "20", ["ActivationId"] = "A-1", ["UserId"] = "U-1" },
            [5, 10, April1, 7.5, "A-3", "U-3"], "vat field should be number"),
        ["Upgrades"] = new("UpgradeHistory",
            ["upgradeId", "oldPlan", "newPlan", "newPrice", "upgradeBy", "upgradeDate", "soldToParty"],
            [[42, "basic", "pro", 30.5, "eve", March15, "ACME"], [43, "pro", "max", 50, "eve", April1, "Initech"]],
            new() { ["UpgradeId"] = "42", ["OldPlan"] = "basic", ["NewPlan"] = "pro", ["NewPrice"] = "30.5", ["UpgradeBy"] = "eve", ["UpgradeDate"] = "15/03/2024", ["SoldToParty"] = "ACME" },
            [44, "pro", "max", 50, "eve", "someday", "Initech"], "upgradeDate field should be a valid date try dd/MM/YYYY format"),
    };

    static byte[] GoodSheet(Kind k) => Sheet.Xlsx([k.Header, .. k.Good]);

    [Theory]
    [InlineData("Orders")]
    [InlineData("Payments")]
    [InlineData("Upgrades")]
    public async Task GoodSheetReachesBackendAsOneBatch(string page)
    {
        var k = Kinds[page];
        int seen = (await site.Batches()).Count;

        string html = await site.Upload(page, GoodSheet(k));

        // The last value of FirstSent, such as ACME or U-1, must appear as a table cell on the
        // result page. Every validation message contains "should", so its absence means no row was
        // rejected.
        Assert.Contains($"<td>{k.FirstSent.Values.Last()}</td>", html);
        Assert.DoesNotContain("should", html);
        var batch = Assert.Single(await site.NewBatches(seen));
        Assert.Equal(k.Type, batch.InstantCommissionType);
        Assert.Equal(2, batch.Records.Count);
        Assert.Equal(k.FirstSent, batch.Records[0]);
    }

    [Theory]
    [InlineData("Orders")]
    [InlineData("Payments")]
    [InlineData("Upgrades")]
    public async Task BadCellOrMissingColumnShowsMessagesAndSendsNothing(string page)
    {
        var k = Kinds[page];
        int seen = (await site.Batches()).Count;

        string badCell = await site.Upload(page, Sheet.Xlsx(k.Header, k.Good[0], k.BadRow));
        // Dropping the last column from both the header and the row (soldToParty for Orders,
        // userId for Payments) must produce the not-found message for that column.
        string missingColumn = await site.Upload(page, Sheet.Xlsx(k.Header[..^1], k.Good[0][..^1]));

        Assert.Contains(k.BadMessage, badCell);
        Assert.Contains($"{k.Header[^1]} column is not found", missingColumn);
        // A good sheet sent after them is the only batch the backend gets.
        await site.Upload(page, GoodSheet(k));
        // Had either bad upload sent anything, there would be more than one new batch and
        // Assert.Single would fail.
        var batch = Assert.Single(await site.NewBatches(seen));
        Assert.Equal(2, batch.Records.Count);
    }

    [Theory]
    [InlineData("Orders")]
    [InlineData("Payments")]
    [InlineData("Upgrades")]
    public async Task FailedSendIsShownOnThePage(string page)
    {
        string url = Environment.GetEnvironmentVariable("BackendAPIs_ServiceHost_URL")!;
        // Nothing listens on loopback port 1, so the send fails. The finally block puts the real
        // address back for the tests that follow.
        Environment.SetEnvironmentVariable("BackendAPIs_ServiceHost_URL", "http://127.0.0.1:1");
        try
        {
            // The failure must come back inside a normal page, since Upload throws on a
            // non-success status.
            Assert.Contains("The upload failed: ", await site.Upload(page, GoodSheet(Kinds[page])));
        }
        finally { Environment.SetEnvironmentVariable("BackendAPIs_ServiceHost_URL", url); }
    }

    [Theory]
    [InlineData("Orders")]
    [InlineData("Payments")]
    [InlineData("Upgrades")]
    public async Task UploadIsReadFromWhereItWasSavedWhateverTheWorkingDirectory(string page)
    {
        var k = Kinds[page];
        string dir = Directory.GetCurrentDirectory(), elsewhere = Directory.CreateTempSubdirectory("exceltest-cwd").FullName;
        // The fixture made _root the current directory. Moving away from it during the upload
        // shows the saved file is still found.
        Directory.SetCurrentDirectory(elsewhere);
        try
        {
            string html = await site.Upload(page, GoodSheet(k));
            Assert.Contains($"<td>{k.FirstSent.Values.Last()}</td>", html);
            Assert.DoesNotContain("The upload failed", html);
        }
        finally { Directory.SetCurrentDirectory(dir); Directory.Delete(elsewhere, true); }
    }

    [Theory]
    [InlineData("Orders")]
    [InlineData("Payments")]
    [InlineData("Upgrades")]
    public async Task TemplateDownloadsWithTheHeaderRow(string page)
    {
        var response = await site.Client.GetAsync($"/{page}/GetFileById");

        response.EnsureSuccessStatusCode();
        Assert.Equal($"{Kinds[page].Type}.xlsx", response.Content.Headers.ContentDisposition?.FileName);
        // ExcelDataReader needs the code-page encodings registered on .NET; registering them again
        // in later cases does no harm.
        Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        using var reader = ExcelReaderFactory.CreateReader(new MemoryStream(await response.Content.ReadAsByteArrayAsync()));
        Assert.True(reader.Read());
        // The template must hold exactly that page's header row, read back as strings, with no
        // data rows after it.
        Assert.Equal(Kinds[page].Header, Enumerable.Range(0, reader.FieldCount).Select(i => reader.GetValue(i)?.ToString()));
        Assert.False(reader.Read());
    }

    [Theory]
    [InlineData("/", "href=\"/Upgrades\"")]
    [InlineData("/Home/Privacy", "Privacy Policy")]
    [InlineData("/Home/Error", "Request ID")]
    public async Task HomePagesRender(string path, string expected)
    {
        string html = await site.Client.GetStringAsync(path);

        Assert.Contains(expected, html);
    }
}
