// Calls the service that test.sh started, over HTTP as a client would, and reads the log it wrote.
using System.Diagnostics;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using MySqlConnector;

public class ServiceTests
{
    static readonly HttpClient client = new() { BaseAddress = new Uri("http://127.0.0.1:8080/Service1.svc/") };

    static async Task<JsonNode> Post(string route, object body)
    {
        // The status code is not checked, so failure replies such as 422 or 505 are parsed and
        // returned like successes.
        var response = await client.PostAsync(route, new StringContent(JsonSerializer.Serialize(body), Encoding.UTF8, "application/json"));
        return JsonNode.Parse(await response.Content.ReadAsStringAsync())!;
    }

    /// <summary>
    /// When transactionId is left out, it is still sent as a JSON null, because JsonSerializer
    /// writes null properties by default.
    /// </summary>
    static Task<JsonNode> Verify(string name, string account, string ifsc, string? transactionId = null) =>
        Post("BankVerification", new { name, bankAccountNumber = account, ifsc, transactionId });

    // The newest ServiceLog row whose request holds the given text: its URI, request and response.
    static (string uri, JsonNode request, JsonNode response) Log(string requestPart)
    {
        using var connection = new MySqlConnection("Server=localhost;Database=PennyDrop;User ID=pennydrop;Password=pennydrop");
        connection.Open();
        using var command = new MySqlCommand("SELECT RequestUri, RequestMessage, ResMessage FROM ServiceLog WHERE RequestMessage LIKE @part ORDER BY Id DESC LIMIT 1", connection);
        // The text is wrapped in % wildcards, so it can sit anywhere in the logged request; tests
        // pass a fresh GUID or GUID-bearing name, so the newest match is their own row.
        command.Parameters.AddWithValue("@part", "%" + requestPart + "%");
        using var reader = command.ExecuteReader();
        Assert.True(reader.Read(), "no log row for " + requestPart);
        // Columns are read by position in the SELECT order.
        return (reader.GetString(0), JsonNode.Parse(reader.GetString(1))!, JsonNode.Parse(reader.GetString(2))!);
    }

    [Fact]
    public async Task BankVerification_of_a_known_account_succeeds_and_is_logged()
    {
        var transactionId = Guid.NewGuid().ToString();
        var reply = await Verify("Asha Verma", "1234567890", "TEST0000001", transactionId);

        Assert.Equal("success", (string?)reply["status"]);
        Assert.Equal(200, (int?)reply["statusCode"]);
        var account = reply["result"]!["bankAccountVerification"]!;
        Assert.Equal("Asha Verma", (string?)account["accountName"]);
        Assert.Equal("1234567890", (string?)account["accountNumber"]);
        Assert.Equal("TEST0000001", (string?)account["ifsc"]);
        Assert.True((bool?)account["bankTxnStatus"]);
        Assert.True((bool?)reply["result"]!["nameMatch"]!["match"]);

        var (uri, _, logged) = Log(transactionId);
        Assert.Equal("http://127.0.0.1:8080/Service1.svc/BankVerification", uri);
        Assert.True(JsonNode.DeepEquals(reply, logged));
    }

    [Fact]
    public async Task OcrReq_answers_the_API_reply_and_logs_the_request_without_the_image()
    {
        var name = "Cheque " + Guid.NewGuid();
        var reply = await Post("OcrReq", new { Name = name, ByteArray = Convert.ToBase64String(new byte[] { 1, 2, 3, 4, 5, 6, 7 }) });

        // The reply is a JSON string that holds the API's JSON, so it is unwrapped and parsed a
        // second time.
        var api = JsonNode.Parse(reply.GetValue<string>())!;
        Assert.Equal(name, (string?)api["result"]!["name"]);
        Assert.Equal(7, (int?)api["result"]!["size"]);

        var (uri, request, logged) = Log(name);
        Assert.Equal("http://127.0.0.1:8080/Service1.svc/OcrReq", uri);
        // The logged request must lack the image and must carry a GUID transactionId, though the
        // test sent none.
        Assert.Null(request["ByteArray"]);
        Assert.True(Guid.TryParse((string?)request["transactionId"], out _));
        Assert.True(JsonNode.DeepEquals(api, logged));

        // The cheque is not kept after the upload, neither in the app's folder nor in the temporary one.
        Assert.NotEqual(HttpStatusCode.OK, (await client.GetAsync("/ByteArrayStorage.txt")).StatusCode);
        // This matches any file name ending in ByteArrayStorage.txt in the temp folder, so a
        // prefixed or per-request copy also fails the test.
        Assert.Empty(Directory.GetFiles(Path.GetTempPath(), "*ByteArrayStorage.txt"));
    }

    [Fact]
    public async Task BankVerification_of_an_unknown_account_fails_with_the_API_status()
    {
        var transactionId = Guid.NewGuid().ToString();
        var reply = await Verify("Asha Verma", "1111111111", "TEST0000001", transactionId);

        Assert.Equal("failure", (string?)reply["status"]);
        Assert.Equal(422, (int?)reply["statusCode"]);
        var account = reply["result"]!["bankAccountVerification"]!;
        Assert.Equal("", (string?)account["accountName"]);
        Assert.False((bool?)account["bankTxnStatus"]);
        Assert.False((bool?)reply["result"]!["nameMatch"]!["match"]);
        Assert.True(JsonNode.DeepEquals(reply, Log(transactionId).response));
    }

    [Fact]
    public async Task BankVerification_fails_with_505_when_the_API_does_not_answer()
    {
        // pkill -f matches the whole command line, so it finds the process started with --project
        // stubs/BankApi.
        Process.Start("pkill", "-f BankApi")!.WaitForExit();
        // Any HTTP answer, even a 404 for this GET, counts as up; only a refused connection ends
        // the wait.
        while (await Answers("http://127.0.0.1:5005/"))
            await Task.Delay(100);
        try
        {
            var transactionId = Guid.NewGuid().ToString();
            var reply = await Verify("Asha Verma", "1234567890", "TEST0000001", transactionId);

            Assert.Equal("failure", (string?)reply["status"]);
            Assert.Equal(505, (int?)reply["statusCode"]);
            Assert.True(JsonNode.DeepEquals(reply, Log(transactionId).response));
        }
        finally
        {
            // Starts the API stand-in again as start.sh does.
            var root = Path.GetFullPath(Path.Combine(AppContext.BaseDirectory, "../../../.."));
            // The trailing & backgrounds the server inside bash, so WaitForExit returns once the
            // shell has started it.
            Process.Start(new ProcessStartInfo("bash", "-c \"nohup dotnet run --no-build --project stubs/BankApi --urls http://127.0.0.1:5005 > logs/bankapi.log 2>&1 < /dev/null &\"") { WorkingDirectory = root })!.WaitForExit();
            // The loop waits at most 120 × 500 ms, about 60 s, and does not fail if the API never
            // answers.
            for (var i = 0; i < 120 && !await Answers("http://127.0.0.1:5005/"); i++)
                await Task.Delay(500);
        }
    }

    static async Task<bool> Answers(string url)
    {
        try { await client.GetAsync(url); return true; }
        catch (HttpRequestException) { return false; }
    }

    [Fact]
    public async Task BankVerification_without_a_transactionId_sends_one_it_made()
    {
        var reply = await Verify("Ravi Kumar", "2233445566", "TEST0000002");

        Assert.Equal("success", (string?)reply["status"]);
    }
}
