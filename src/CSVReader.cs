/*
 * Parses CSV text in one pass, character by character. Two flags carry state between characters:
 * whether it is inside quotes, and whether the current line has produced anything yet. Cells
 * collect in a builder, rows in a list, and a row is closed at each unquoted line break and at the
 * end of the text.
 */
using System.Collections.Generic;
using System.Text;

public class CSVReader
{
    /// <summary>
    /// Splits CSV text into rows of cells. Quoted cells may hold commas, newlines and doubled
    /// quotes. Empty lines are skipped.
    /// </summary>
    public static string[][] SplitCsvGrid(string text)
    {
        var rows = new List<string[]>();
        var row = new List<string>();
        var cell = new StringBuilder();
        // While quoted, commas and line breaks are kept as cell text.
        bool quoted = false;
        // True once the current line has any character other than a line break. It decides whether
        // a row is emitted.
        bool lineHasData = false;

        for (int i = 0; i < text.Length; i++)
        {
            char c = text[i];
            if (quoted)
            {
                if (c != '"')
                    cell.Append(c);
                else if (i + 1 < text.Length && text[i + 1] == '"')
                    cell.Append(text[++i]);
                else
                    quoted = false;
                // Inside quotes, "" adds one quote, and any other quote ends the quoting. For
                // example, "b,""c""" gives b,"c".
                continue;
            }

            if (c == '\n' || c == '\r')
            {
                // \r\n counts as one line break, not two.
                if (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n')
                    i++;
                // An empty line adds no row, but a line holding only "," gives two empty cells.
                if (lineHasData)
                {
                    row.Add(cell.ToString());
                    rows.Add(row.ToArray());
                }
                row.Clear();
                cell.Clear();
                lineHasData = false;
                continue;
            }

            lineHasData = true;
            // A quote anywhere in an unquoted cell starts quoting. For example, a"b,c"d becomes
            // the single cell ab,cd.
            if (c == '"')
            {
                quoted = true;
            }
            else if (c == ',')
            {
                row.Add(cell.ToString());
                cell.Clear();
            }
            else
            {
                cell.Append(c);
            }
        }

        // Closes the last row when the text does not end with a line break.
        if (lineHasData)
        {
            row.Add(cell.ToString());
            rows.Add(row.ToArray());
        }
        return rows.ToArray();
    }
}
