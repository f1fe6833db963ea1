/*
 * Splits semicolon-separated text into rows and cells while keeping anything between double quotes
 * together, so newlines and semicolons inside a quoted cell do not split it. GetLines cuts the
 * whole text into row strings, GetLine cuts one row into cells, and StripQuotes removes each
 * cell's outer quotes and turns doubled quotes back into single ones. Call GetLines first, then
 * pass each row to GetLine.
 */
using System.Collections.Generic;
public static class CSVParser
{ 
    public static List<string> GetLines(string data)
    {
        List<string> lines = new List<string>();
        int start = 0;
        int c = 0;
        int last = 0;
        for (; start < data.Length; start++)
        {
            /* we use a state-based approach here because we don't know anything about the length of blocks enclosed in quotations -
             * they might span an entire line, or over multiple lines, we just don't know. So, we must know the state of the loop
             * itself to find the entire entry inside the quotations before we know where to consider a line finished.
             */
            if (data[start] == '\"')
            {
                // c is 1 inside a quoted block and 0 outside it; a doubled quote inside a cell
                // flips it twice, so the block stays open.
                if (c == 0)
                    c++;
                else
                    c--;
            }
            else if (data[start] == '\n' && c == 0)
            {
                // The row leaves out the newline itself, but a row ending in \r keeps that
                // character.
                lines.Add(data.Substring(last, start - last));
                last = start + 1;
            }

            /* note that we don't bother checking if the substring is length > 0, since if we encounter a blank line, we will want to 
             * include it in our returned values (this is, by the way, why we want to use Add instead of AddRange eventually.
             */
        }
        if (start > last)
            lines.Add(data.Substring(last, start - last));
        return lines;
    }

    public static List<string> GetLine(string line)
    {
        List<string> blocks = new List<string>();
        int start = 0;
        int c = 0;
        int last = 0;
        for (; start < line.Length; start++)
        {
            /* parsing a line in this manner is  similar to parsing the document as a whole, but we want to separate the cells, which means we want to find
             * the semicolon. Since it's inside quotations, we want to ignore it, so the state c is again used.
             */
            if (line[start] == '\"')
            {
                if (c == 0)
                    c++;
                else
                    c--;
            }
            else if (line[start] == ';' && c == 0)
            {
                // An empty cell between two semicolons is kept as an empty string, so column
                // positions stay stable.
                blocks.Add(StripQuotes(line.Substring(last, start - last)));
                last = start + 1;
            }
            

            /* note that we don't bother checking if the substring is length > 0, since if we encounter a blank line, we will want to 
             * include it in our returned values .
             */
        }
        //catch the last entry in the line.
        if (line.Length > last)
            blocks.Add(StripQuotes(line.Substring(last)));
        return blocks;
    }

    public static string StripQuotes(string input)
    {
        // Only cells that start with a quote are treated as quoted; anything else, including an
        // empty cell, comes back unchanged.
        if (input.Length < 1 || input[0] != '\"')
            return input;
        string output = string.Empty;
        int start = 1;
        bool isReplacement = false;
        // The loop skips the first and last characters, which are the outer quotes. For the cell
        // "a""b" the inner text a""b keeps a, drops the first quote of the pair, keeps the second,
        // and yields a"b.
        while (start < input.Length - 1)
        {
            var cc = input[start] + string.Empty;
            if (cc == "\"")
            {
                if (isReplacement)
                    output += cc;
                isReplacement = !isReplacement;
            }
            else
                output += cc;
            start++;
        }
        return output;
    }
}
