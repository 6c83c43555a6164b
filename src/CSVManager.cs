using System.Collections.Generic;
using System.IO;

/// <summary>
/// Reads and writes the plain CSV files of the game: the build info and the answer logs.
/// </summary>
public class CSVManager
{
    /// <summary>
    /// Reads dir/file and returns one array per non-empty line, split on delim.
    /// </summary>
    public List<string[]> CSVRead(string dir, string file, string delim)
    {
        var rows = new List<string[]>();
        foreach (var line in File.ReadAllLines(Path.Combine(dir, file)))
        {
            if (line.Length > 0)
            {
                rows.Add(line.Split(delim));
            }
        }
        return rows;
    }

    /// <summary>
    /// Writes one comma-joined line per row, appending or starting the file anew.
    /// </summary>
    public void CSVWrite(List<string[]> rows, string path, bool append = false)
    {
        using (var writer = new StreamWriter(path, append))
        {
            foreach (var row in rows)
            {
                writer.WriteLine(string.Join(",", row));
            }
        }
    }
}
