// Stands in for SQL Server's query engine: runs one statement on SQLite and gives back its rows (Session writes them as TDS tokens).
using Microsoft.Data.Sqlite;

static class Sql
{
    public static List<object?[]> Run(SqliteConnection db, string sql, IEnumerable<(string Name, object? Value)> args) =>
        Run(db, sql, args, out _, out _);

    // Rows of the first result set (none for a statement without columns), its column names and the rows changed.
    public static List<object?[]> Run(SqliteConnection db, string sql, IEnumerable<(string Name, object? Value)> args,
        out string[] columns, out int changed)
    {
        lock (db)
        {
            using var cmd = db.CreateCommand();
            cmd.CommandText = sql;
            foreach (var (name, value) in args) cmd.Parameters.AddWithValue(name, value ?? DBNull.Value);
            using var reader = cmd.ExecuteReader();
            columns = Enumerable.Range(0, reader.FieldCount).Select(reader.GetName).ToArray();
            var rows = new List<object?[]>();
            while (reader.Read())
                rows.Add(Enumerable.Range(0, reader.FieldCount).Select(i => reader.IsDBNull(i) ? null : reader.GetValue(i)).ToArray());
            reader.Close();
            changed = reader.RecordsAffected;
            return rows;
        }
    }
}
