/*
 * Turns a level's waves cell into an ordered list of chapters, each holding vermin id and count
 * pairs. For example, [1:5,2:3],[3:1] splits on "],[" into "[1:5,2:3" and "3:1]". After stripping
 * brackets this gives a chapter with groups (1,5) and (2,3), then a chapter with (3,1). Because
 * the row splitter cuts on unquoted commas, this cell must be quoted in the CSV.
 */
using System;
using System.Collections.Generic;

public class WaveChapter
{
    public ICollection<WaveVermineGroup> VermineGroups { get; set; }

    public static List<WaveChapter> FromCsvCell(string csvCell)
    {
        var result = new List<WaveChapter>();
        // Split entre capítulos: [ ... ],[ ... ]
        var chapters = csvCell.Split(new[] { "],[" }, StringSplitOptions.None);
        foreach (var chapter in chapters)
        {
            var cleanChapter = chapter.Trim(new[] { '[', ']' }).Trim();
            // Empty chapters such as [] are skipped and produce no WaveChapter.
            if (string.IsNullOrEmpty(cleanChapter)) continue;
            var groups = new List<WaveVermineGroup>();
            var groupSplit = cleanChapter.Split(',');
            foreach (var group in groupSplit)
            {
                var kv = group.Trim();
                if (string.IsNullOrEmpty(kv)) continue;
                var parts = kv.Split(':');
                // An entry without exactly one colon is dropped silently, while non-numeric ids or
                // counts make int.Parse throw.
                if (parts.Length == 2)
                {
                    int vermineId = int.Parse(parts[0].Trim());
                    int count = int.Parse(parts[1].Trim());
                    groups.Add(new WaveVermineGroup { VermineId = vermineId, Count = count });
                }
            }
            result.Add(new WaveChapter { VermineGroups = groups });
        }
        return result;
    }
}
