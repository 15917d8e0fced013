using System.Net;
using System.Text;
using Quararel.Maui.Models;
using SQLite;

namespace Quararel.Maui.Tests;

public class ListItemProviderTests
{
    static (HttpListener listener, string url) Serve(int status, string body)
    {
        for (int port = 18700; ; port++)
        {
            var listener = new HttpListener();
            var url = $"http://127.0.0.1:{port}/list/";
            listener.Prefixes.Add(url);
            try { listener.Start(); } catch (HttpListenerException) { continue; }
            _ = Task.Run(async () =>
            {
                var context = await listener.GetContextAsync();
                context.Response.StatusCode = status;
                var bytes = Encoding.UTF8.GetBytes(body);
                await context.Response.OutputStream.WriteAsync(bytes);
                context.Response.Close();
            });
            return (listener, url);
        }
    }

    [Fact]
    public async Task WebServiceProviderReadsTheJsonInsideTheXmlAnswer()
    {
        var (listener, url) = Serve(200, "<?xml version=\"1.0\"?><string xmlns=\"http://tempuri.org/\">[{\"id\":\"7\",\"n\":\"Ladders &amp; Stairs\"}]</string>");
        using (listener)
        {
            var provider = new WebServiceListItemProvider(url, new Dictionary<string, string> { ["a"] = "1" }, "id", "n");
            var items = await provider.GetAll();
            Assert.Equal("7", Assert.Single(items).Value);
            Assert.Equal("Ladders & Stairs", items[0].Text);
        }
    }

    [Fact]
    public async Task WebServiceProviderGivesNullOnAFailedAnswerAndAnEmptyListOnAnEmptyOne()
    {
        var (failing, failUrl) = Serve(500, "error");
        using (failing)
            Assert.Null(await new WebServiceListItemProvider(failUrl, new(), "id", "n").GetAll());
        var (empty, emptyUrl) = Serve(200, "<string xmlns=\"http://tempuri.org/\"></string>");
        using (empty)
            Assert.Empty(await new WebServiceListItemProvider(emptyUrl, new(), "id", "n").GetAll());
    }

    [Fact]
    public async Task SqliteProviderMapsQueryColumnsToItems()
    {
        var path = Path.Combine(Path.GetTempPath(), $"list-{Guid.NewGuid():N}.db");
        var connection = new SQLiteAsyncConnection(path);
        await connection.ExecuteAsync("CREATE TABLE jobTypes (id TEXT, name TEXT, active TEXT)");
        await connection.ExecuteAsync("INSERT INTO jobTypes VALUES ('1','Roofing','Y'),('2','Demolition','N')");
        var provider = new SqlLiteListItemProvider(connection, "SELECT id AS Value, name AS Text FROM jobTypes WHERE active = ?", new[] { "Y" });

        var item = Assert.Single(await provider.GetAll());
        Assert.Equal(("1", "Roofing"), (item.Value, item.Text));
        await connection.CloseAsync();
        File.Delete(path);
    }
}
