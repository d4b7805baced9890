/*
 * Builds a minimal .xlsx in memory for the upload tests. Each row array becomes a worksheet row,
 * and that cell XML is wrapped in fixed package, workbook, relationship and style parts, then
 * zipped. Callers pass the header row first, then the data rows, and get the zip bytes back.
 */
using System.IO.Compression;
using System.Security;
using System.Text;

namespace ExcelTest.Tests;

/// <summary>Writes a one-sheet .xlsx: strings as inline strings, numbers as numbers, dates as date-formatted serials.</summary>
static class Sheet
{
    const string Main = "http://schemas.openxmlformats.org/spreadsheetml/2006/main";
    const string Rel = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
    const string PkgRel = "http://schemas.openxmlformats.org/package/2006/relationships";

    /// <summary>
    /// Each inner array is one row, numbered from 1, and cell c gets the column letter 'A' + c, so
    /// the third cell of the second row is C2. A null cell writes no element at all, so a reader
    /// sees that cell as empty.
    /// </summary>
    public static byte[] Xlsx(params object?[][] rows)
    {
        var data = new StringBuilder();
        for (int r = 0; r < rows.Length; r++)
        {
            data.Append($"<row r=\"{r + 1}\">");
            for (int c = 0; c < rows[r].Length; c++)
            {
                string cellRef = $"{(char)('A' + c)}{r + 1}";
                // A DateTime becomes the number of days since 1899-12-30, with style 1, the
                // date-formatted xf in styles.xml; 15 March 2024 gives 45366. Strings are written
                // inline with XML escaping. Anything else is written with invariant formatting, so
                // 12.5 keeps its dot.
                data.Append(rows[r][c] switch
                {
                    null => "",
                    DateTime d => $"<c r=\"{cellRef}\" s=\"1\"><v>{(d - new DateTime(1899, 12, 30)).TotalDays}</v></c>",
                    string s => $"<c r=\"{cellRef}\" t=\"inlineStr\"><is><t>{SecurityElement.Escape(s)}</t></is></c>",
                    var n => FormattableString.Invariant($"<c r=\"{cellRef}\"><v>{n}</v></c>"),
                });
            }
            data.Append("</row>");
        }
        // The relationship ids must match: the workbook's sheet points at rId1 in
        // workbook.xml.rels, and rId1 there targets worksheets/sheet1.xml.
        var parts = new Dictionary<string, string>
        {
            ["[Content_Types].xml"] = "<Types xmlns=\"http://schemas.openxmlformats.org/package/2006/content-types\"><Default Extension=\"rels\" ContentType=\"application/vnd.openxmlformats-package.relationships+xml\"/><Default Extension=\"xml\" ContentType=\"application/xml\"/><Override PartName=\"/xl/workbook.xml\" ContentType=\"application/vnd.openxmlformats-officedocument.spreadsheetml.sheet.main+xml\"/></Types>",
            ["_rels/.rels"] = $"<Relationships xmlns=\"{PkgRel}\"><Relationship Id=\"rId1\" Type=\"{Rel}/officeDocument\" Target=\"xl/workbook.xml\"/></Relationships>",
            ["xl/workbook.xml"] = $"<workbook xmlns=\"{Main}\" xmlns:r=\"{Rel}\"><sheets><sheet name=\"Sheet1\" sheetId=\"1\" r:id=\"rId1\"/></sheets></workbook>",
            ["xl/_rels/workbook.xml.rels"] = $"<Relationships xmlns=\"{PkgRel}\"><Relationship Id=\"rId1\" Type=\"{Rel}/worksheet\" Target=\"worksheets/sheet1.xml\"/><Relationship Id=\"rId2\" Type=\"{Rel}/styles\" Target=\"styles.xml\"/></Relationships>",
            ["xl/styles.xml"] = $"<styleSheet xmlns=\"{Main}\"><cellXfs count=\"2\"><xf numFmtId=\"0\"/><xf numFmtId=\"14\" applyNumberFormat=\"1\"/></cellXfs></styleSheet>",
            ["xl/worksheets/sheet1.xml"] = $"<worksheet xmlns=\"{Main}\"><sheetData>{data}</sheetData></worksheet>",
        };
        using var ms = new MemoryStream();
        // The archive is disposed before ToArray so that its central directory gets written. Each
        // entry's writer is disposed before the next CreateEntry, because Create mode allows only
        // one open entry at a time.
        using (var zip = new ZipArchive(ms, ZipArchiveMode.Create))
            foreach (var (name, xml) in parts)
            {
                using var w = new StreamWriter(zip.CreateEntry(name).Open());
                w.Write(xml);
            }
        return ms.ToArray();
    }
}
