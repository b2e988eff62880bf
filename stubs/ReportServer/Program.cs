// Replacement of the report service that DataService calls (https://reports.example, which cannot be
// had here). GET /api/gartenbahn/getJeton.php?password=P&date=YYYY-MM-DD answers 403 for a password
// other than the setting Password; else the day's counts, summed per field from the sales file
// (setting Sales, by default sales.csv beside the program), one line a sale:
// YYYY-MM-DD HH:MM,FIELD,COUNT.
WebApplication app = WebApplication.Create(args);
string[] fields = { "jeton_count", "sold_blocks", "child_under_three" };

app.MapGet("/api/gartenbahn/getJeton.php", (string password, string date) =>
{
    if (password != app.Configuration["Password"])
    {
        return Results.StatusCode(StatusCodes.Status403Forbidden);
    }
    Dictionary<string, int> sums = fields.ToDictionary(field => field, field => 0);
    foreach (string line in File.ReadLines(app.Configuration["Sales"] ?? Path.Combine(AppContext.BaseDirectory, "sales.csv")))
    {
        string[] sale = line.Split(',');
        if (sale[0].StartsWith(date + " ") && sums.ContainsKey(sale[1]))
        {
            sums[sale[1]] += int.Parse(sale[2]);
        }
    }
    return Results.Json(sums);
});

app.Run();
