using MySqlConnector;

namespace DPHoldingView.Tests;

/// <summary>
/// The site's switchable settings, table tblSettings(sKey, sValue) in the database of env DP_DB_CONN.
/// The site reads them on every request. <c>using (Settings.Set("KEY", "VALUE")) { ... }</c> restores the old value.
/// </summary>
public static class Settings
{
    public static string ConnectionString =>
        Environment.GetEnvironmentVariable("DP_DB_CONN") is { Length: > 0 } s
            ? s : "Server=127.0.0.1;Port=3317;Database=dpgateway;User ID=dpuser;Password=dppass";

    /// <summary>The stored value, or null when the key is absent.</summary>
    public static string Get(string key)
    {
        using var conn = Open();
        using var cmd = new MySqlCommand("SELECT sValue FROM tblSettings WHERE sKey = @k", conn);
        cmd.Parameters.AddWithValue("@k", key);
        var value = cmd.ExecuteScalar();
        return value == null || value is DBNull ? null : Convert.ToString(value);
    }

    /// <summary>Sets (or, with null, deletes) a setting; disposing the result puts the previous state back.</summary>
    public static IDisposable Set(string key, string value)
    {
        var previous = Get(key);
        Write(key, value);
        return new Restorer(() => Write(key, previous));
    }

    static void Write(string key, string value)
    {
        using var conn = Open();
        using var cmd = new MySqlCommand(value == null
            ? "DELETE FROM tblSettings WHERE sKey = @k"
            : "INSERT INTO tblSettings (sKey, sValue) VALUES (@k, @v) ON DUPLICATE KEY UPDATE sValue = @v", conn);
        cmd.Parameters.AddWithValue("@k", key);
        if (value != null) cmd.Parameters.AddWithValue("@v", value);
        cmd.ExecuteNonQuery();
    }

    static MySqlConnection Open()
    {
        var conn = new MySqlConnection(ConnectionString);
        conn.Open();
        return conn;
    }

    sealed class Restorer(Action restore) : IDisposable
    {
        Action pending = restore;
        public void Dispose() { pending?.Invoke(); pending = null; }
    }
}

/// <summary>
/// The site's log (one text file per day under env DP_LOG_DIR, default web/App_Data/logs of the repository).
/// <c>var mark = SiteLog.Mark(); ...; mark.NewText()</c> gives what was written after the mark.
/// </summary>
public sealed class SiteLog
{
    public static string Dir =>
        Environment.GetEnvironmentVariable("DP_LOG_DIR") is { Length: > 0 } s ? s : Path.Combine(RepoRoot(), "web", "App_Data", "logs");

    /// <summary>The folder holding DPHoldingView.csproj, found by walking up from the test assembly.</summary>
    public static string RepoRoot()
    {
        for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
            if (File.Exists(Path.Combine(dir.FullName, "DPHoldingView.csproj"))) return dir.FullName;
        return "/work/main";
    }

    readonly Dictionary<string, long> lengths;
    SiteLog(Dictionary<string, long> lengths) => this.lengths = lengths;

    static IEnumerable<string> Files() =>
        Directory.Exists(Dir) ? Directory.EnumerateFiles(Dir, "*", SearchOption.AllDirectories) : Enumerable.Empty<string>();

    public static SiteLog Mark() => new SiteLog(Files().ToDictionary(f => f, f => new FileInfo(f).Length));

    /// <summary>Text appended to any log file since the mark.</summary>
    public string NewText()
    {
        var text = new System.Text.StringBuilder();
        foreach (var file in Files())
        {
            lengths.TryGetValue(file, out var from);
            using var stream = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
            if (stream.Length <= from) continue;
            stream.Seek(from, SeekOrigin.Begin);
            text.Append(new StreamReader(stream).ReadToEnd());
        }
        return text.ToString();
    }

    /// <summary>The first new line holding every one of the parts, waiting up to a few seconds for the site to write it; null if none.</summary>
    public string WaitForLine(params string[] parts)
    {
        for (var deadline = DateTime.UtcNow.AddSeconds(5); ; Thread.Sleep(200))
        {
            var line = NewText().Split('\n').FirstOrDefault(l => parts.All(p => l.Contains(p, StringComparison.Ordinal)));
            if (line != null || DateTime.UtcNow > deadline) return line;
        }
    }
}

/// <summary>Plain SQL against the site's database, for tests that set up or read stored rows.</summary>
public static class Db
{
    public static List<object[]> Query(string sql)
    {
        using var conn = new MySqlConnection(Settings.ConnectionString);
        conn.Open();
        using var reader = new MySqlCommand(sql, conn).ExecuteReader();
        var rows = new List<object[]>();
        while (reader.Read())
        {
            var row = new object[reader.FieldCount];
            reader.GetValues(row);
            rows.Add(row);
        }
        return rows;
    }

    public static void Sql(string sql) => Query(sql);

    /// <summary>Runs the action while the stored procedure is missing, so that every call of it fails, then puts it back as db/ creates it.</summary>
    public static void WithoutProcedure(string name, Action action)
    {
        var create = Directory.GetFiles(Path.Combine(SiteLog.RepoRoot(), "db"), "*.sql")
            .Select(f => System.Text.RegularExpressions.Regex.Match(File.ReadAllText(f), $@"CREATE PROCEDURE {name}\(.*?END(?= //)", System.Text.RegularExpressions.RegexOptions.Singleline))
            .Single(m => m.Success).Value;
        Sql($"DROP PROCEDURE {name}");
        try { action(); }
        finally { Sql(create); }
    }
}
