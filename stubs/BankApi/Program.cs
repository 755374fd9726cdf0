// Stand-in for the bank verification API that Service1 posts to: not the real service. It looks accounts
// up in accounts.csv, and answers a cheque upload with what it received instead of reading the cheque.
using System.Text.Json;

var app = WebApplication.CreateBuilder(args).Build();

IResult Failure(int statusCode, string error) =>
    Results.Json(new { status = "failure", statusCode, error }, statusCode: statusCode);

app.MapPost("/v1/bankVerification", async (HttpRequest request) =>
{
    if (string.IsNullOrEmpty(request.Headers["transactionId"]))
        return Failure(400, "transactionId header is missing");

    if (request.HasFormContentType)
    {
        var form = await request.ReadFormAsync();
        var cheque = form.Files["cheque"];
        if (cheque == null)
            return Failure(400, "cheque file is missing");
        return Results.Json(new { status = "success", statusCode = 200,
            result = new { name = form["name"].ToString(), fileName = cheque.FileName, size = cheque.Length } });
    }

    var body = await JsonSerializer.DeserializeAsync<JsonElement>(request.Body);
    string? Field(string name) => body.TryGetProperty(name, out var value) && value.ValueKind == JsonValueKind.String ? value.GetString() : null;
    var (number, ifsc) = (Field("bankAccountNumber"), Field("ifsc"));
    var account = File.ReadLines(Path.Combine(AppContext.BaseDirectory, "accounts.csv")).Skip(1)
        .Select(line => line.Split(','))
        .FirstOrDefault(fields => fields[0] == number && fields[1] == ifsc);
    if (account == null)
        return Failure(422, "account not found");
    return Results.Json(new { status = "success", statusCode = 200,
        result = new {
            bankAccountVerification = new { accountName = account[2], bankTxnStatus = true },
            nameMatch = new { match = string.Equals(Field("name")?.Trim(), account[2], StringComparison.OrdinalIgnoreCase) } } });
});

app.Run();
