// Stand-in for the disk API server and the notify server, which can't be had here: a small
// ASP.NET Core app on loopback that keeps real files per account in a folder and answers every
// action of the client's api.json with the reply shapes the client parses. Settings: appsettings.json
// (Urls, Disk:Root, Disk:Accounts, Disk:Oem, ...), each also given as --Key=value on the command line.
using System.Text;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();
var disk = new Disk(app.Configuration.GetSection("Disk"), app.Environment.ContentRootPath);

app.Map("/diskapi/{**action}", async (HttpContext http, string action) =>
{
    var form = http.Request.HasFormContentType ? await http.Request.ReadFormAsync() : null;
    string Param(string key) => form?[key].FirstOrDefault() ?? http.Request.Query[key].FirstOrDefault();
    if (action == "document/privacypolicy.html")
    {
        return disk.PrivacyPolicy == null ? Results.NotFound() : Results.File(disk.PrivacyPolicy, "text/html");
    }
    if (action == "service/getOemInfo")
    {
        return string.IsNullOrEmpty(Param("apikey")) ? Results.BadRequest() : Disk.Json(disk.OemInfo());
    }
    var account = disk.Authenticate(http.Request.Headers.Authorization.ToString());
    if (account == null)
    {
        return Results.Unauthorized();
    }
    lock (account)
    {
        return account.Handle(action, Param, form?.Files.GetFile("file"));
    }
});

app.MapPost("/notify/register", async (HttpContext http) =>
{
    var form = await http.Request.ReadFormAsync();
    var account = disk.Authenticate(http.Request.Headers.Authorization.ToString());
    if (account == null || form["user"] != account.Name)
    {
        return Results.Unauthorized();
    }
    lock (account)
    {
        return Results.Text(account.Register(form["oemid"], form["dev"], form["notify"] == "1", form["dt"]));
    }
});

app.Run();
