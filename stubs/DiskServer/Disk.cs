// Part of the disk server stand-in: its settings, its accounts and the reply helpers.
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

public class Disk
{
    private readonly IConfigurationSection _settings;
    private readonly string _accountsFile;
    private readonly string _privacyPolicy;
    private readonly Dictionary<string, DiskAccount> _accounts = new Dictionary<string, DiskAccount>();

    public Disk(IConfigurationSection settings, string contentRoot)
    {
        _settings = settings;
        Root = Path.GetFullPath(Path.Combine(contentRoot, settings["Root"] ?? "disk-data"));
        MaxSize = long.Parse(settings["MaxSize"] ?? "10737418240");
        var policy = settings["PrivacyPolicy"];
        _privacyPolicy = string.IsNullOrEmpty(policy) ? null : Path.GetFullPath(Path.Combine(contentRoot, policy));
        Directory.CreateDirectory(Root);

        // Passwords live in accounts.json in the root, so a changed one stays changed; the
        // settings add the accounts that the file lacks.
        _accountsFile = Path.Combine(Root, "accounts.json");
        var passwords = File.Exists(_accountsFile)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(_accountsFile))
            : new Dictionary<string, string>();
        foreach (var entry in settings.GetSection("Accounts").GetChildren())
        {
            passwords.TryAdd(entry.Key, entry.Value);
        }
        foreach (var (name, password) in passwords)
        {
            _accounts[name] = new DiskAccount(this, name, password);
        }
        SaveAccounts();
    }

    public string Root { get; }
    public long MaxSize { get; }
    /// <summary>
    /// The privacy policy document, or null (404) while there is none.
    /// </summary>
    public string PrivacyPolicy => File.Exists(_privacyPolicy) ? _privacyPolicy : null;
    public string Version => _settings["Version"] ?? "1.0.0";
    public string PublicUrl => (_settings["PublicUrl"] ?? "http://127.0.0.1:5080").TrimEnd('/');

    public DiskAccount Authenticate(string authorization)
    {
        if (!authorization.StartsWith("Basic ")) return null;
        string credentials;
        try { credentials = Encoding.ASCII.GetString(Convert.FromBase64String(authorization.Substring(6))); }
        catch (FormatException) { return null; }
        var colon = credentials.IndexOf(':');
        if (colon < 0) return null;
        return _accounts.TryGetValue(credentials.Substring(0, colon), out var account)
            && account.Password == credentials.Substring(colon + 1) ? account : null;
    }

    public void SaveAccounts()
    {
        lock (_accounts)
        {
            File.WriteAllText(_accountsFile, JsonSerializer.Serialize(_accounts.Values.ToDictionary(a => a.Name, a => a.Password)));
        }
    }

    /// <summary>
    /// The OEM section of the settings, as the client's GetOemInfo reads it.
    /// </summary>
    public JsonObject OemInfo()
    {
        var oem = _settings.GetSection("Oem");
        var extensions = new JsonArray();
        foreach (var extension in oem.GetSection("extensions").GetChildren())
        {
            extensions.Add(new JsonObject { ["title"] = extension["title"], ["url"] = extension["url"] });
        }
        return Ok(new JsonObject
        {
            ["uielements"] = new JsonObject
            {
                ["showResetPassLink"] = oem["showResetPassLink"] == "true" || oem["showResetPassLink"] == "True",
                ["urlResetPass"] = oem["urlResetPass"],
                ["extensions"] = extensions,
            }
        });
    }

    public static JsonObject Ok(JsonObject body, int resultCode = 100)
    {
        body["resultCode"] = resultCode;
        body["status"] = new JsonObject { ["statusCode"] = 200, ["resultCode"] = resultCode };
        return body;
    }

    public static IResult Json(JsonObject body) => Results.Text(body.ToJsonString(), "application/json");
}
