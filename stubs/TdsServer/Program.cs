// Stands in for SQL Server, which can't be had here: answers SqlClient over TDS (login, stored procedures and
// parameterized SQL sent as RPC, SQL batches) and hands the SQL to SQLite.
// Usage: TdsServer <port> <database script> [database file]   (without a file the database lives in memory)
using System.Net;
using System.Net.Sockets;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

var db = new SqliteConnection("Data Source=:memory:");
db.Open();
var procs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
Sql.Run(db, "ATTACH DATABASE @f AS dbo", [("@f", args.Length > 2 ? args[2] : ":memory:")]);
foreach (var batch in Regex.Split(File.ReadAllText(args[1]), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
{
    var proc = Regex.Match(batch, @"CREATE\s+PROCEDURE\s+(?:dbo\.)?(\w+).*?\bAS\b(.*)", RegexOptions.Singleline | RegexOptions.IgnoreCase);
    if (proc.Success) procs[proc.Groups[1].Value] = proc.Groups[2].Value;
    else if (batch.Trim().Length > 0) // SQLite has no IDENTITY: an INTEGER PRIMARY KEY numbers its rows itself.
        Sql.Run(db, Regex.Replace(Regex.Replace(batch, @"\bint\s+IDENTITY\s*\(\s*\d+\s*,\s*\d+\s*\)", "INTEGER", RegexOptions.IgnoreCase),
            @"CREATE\s+TABLE\b", "CREATE TABLE IF NOT EXISTS", RegexOptions.IgnoreCase), []);
}
var listener = new TcpListener(IPAddress.Loopback, int.Parse(args[0]));
listener.Start();
Console.WriteLine($"TDS stand-in listening on 127.0.0.1:{args[0]}");
while (true)
{
    var client = await listener.AcceptTcpClientAsync();
    _ = Task.Run(() => new Session(client, db, procs).Serve());
}
