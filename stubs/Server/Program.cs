// Stands in for the app's back end (loginserv.asmx, SafetyDocs.asmx, geoLocation.aspx, admin/AdminPopUpView.aspx), for the Microsoft
// sign-in addresses the app uses (common/oauth2/authorize, common/oauth2/token) and for outgoing mail (GET /outbox lists what was sent).
// Data lives in memory, seeded from seed.json at start; answers take the shapes the app's parsing code reads.
// Start: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System.Globalization;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;
using static Db;

var app = WebApplication.CreateBuilder(args).Build();
Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));

// A bearer token the server did not issue is refused; calls without one go through (the app sends many without).
app.Use(async (c, next) =>
{
    var a = c.Request.Headers.Authorization.ToString();
    bool known; lock (Root) known = !a.StartsWith("Bearer ") || Users.Any(u => Token(u) == a[7..].Trim());
    if (!known) { c.Response.StatusCode = 401; return; }
    await next();
});
app.MapPost("/loginserv.asmx/{op}", async (string op, HttpContext c) => { var f = await Read(c); lock (Root) return Api.Run(op.ToLowerInvariant(), f, c); });
app.MapGet("/loginserv.asmx/GetDefaultFlags", () => { lock (Root) return J(Root["flags"]); });
app.MapPost("/SafetyDocs.asmx/{op}", async (string op, HttpContext c) => { var f = await Read(c); lock (Root) return Api.Docs(f, op.Equals("GetActiveSafetyDocs", IC), Base(c)); });
app.MapMethods("/files/{name}", new[] { "GET", "HEAD" }, (string name) => { lock (Root) return Files.TryGetValue(name, out var b) ? Results.File(b, name.EndsWith(".png") ? "image/png" : "image/jpeg") : Results.NotFound(); });
app.MapGet("/wx/{name}", () => Results.File(Pages.Icon, "image/png"));
app.MapGet("/reports/{id}", (string id) => { lock (Root) return Pages.Report(id); });
// A safety document (the fn address of a document that SafetyDocs.asmx answers with).
app.MapGet("/docs/{id}", (string id) => { lock (Root) return Api.Flat(L("docs")).FirstOrDefault(d => d.S("sdid") == id) is JsonObject d ? Pages.Html(d.S("n"), "<p>" + E(d.S("fn")) + "</p>") : Results.NotFound(); });
// The user's history address (menu o=8): the reports the user sent.
app.MapGet("/history/{id}", (string id) => { lock (Root) return Pages.Html("Inspection history", "<ul>" + string.Concat(L("reports").Where(r => r.S("u") == id && r.S("preview") != "true")
    .Select(r => $"<li><a href=\"/reports/{r.S("id")}\">{E(Api.Job(r.S("j"))?.S("n"))}</a> {E(r.S("created"))}</li>")) + "</ul>"); });
app.MapGet("/geoLocation.aspx", (HttpContext c) => { lock (Root) return Pages.Geo(c.Request.Query); });
// The back office, where an administrator edits the account's lists: adds or changes a customer, category or sub-category
// (its fields as the list holds them; del=true archives it) at the next version, so the next incremental download fetches it.
app.MapPost("/admin/{list}", async (string list, HttpContext c) =>
{
    var f = await Read(c); var key = list switch { "customers" => "i", "cats" => "c", "subcats" => "s", _ => null };
    if (key == null || f[key] == "") return Results.NotFound();
    lock (Root)
    {
        var o = L(list).FirstOrDefault(x => x.S(key) == f[key]) ?? Add(list, new JsonObject { ["nr"] = "" });
        foreach (var kv in f) o[kv.Key] = kv.Value;
        o["v"] = ++Ver;
        return Results.Text(o.ToJsonString());
    }
});
app.MapGet("/admin/AdminPopUpView.aspx", () => { lock (Root) return Pages.Html("Notice", "<p>" + E(Root.S("popup")) + "</p>"); });
app.MapGet("/common/oauth2/authorize", (HttpContext c) => Pages.SignInForm(c.Request.Query["redirect_uri"], c.Request.Query["state"], ""));
app.MapPost("/common/oauth2/authorize", async (HttpContext c) => { var f = await Read(c); lock (Root) return Pages.SignIn(f); });
app.MapPost("/common/oauth2/token", async (HttpContext c) => { var f = await Read(c); lock (Root) return Pages.TokenGrant(f); });
app.MapGet("/outbox", (HttpContext c) =>
{
    string to = c.Request.Query["to"];
    lock (Root) return Results.Text(string.Join("\n\n", L("mail").Where(m => string.IsNullOrEmpty(to) || m.S("to").Equals(to, IC))
        .Select(m => $"To: {m.S("to")}\nDate: {m.S("at")}\nSubject: {m.S("subject")}\n\n{m.S("body")}")));
});
app.Run();

// Request fields, case-insensitive; a missing one reads as "".
class Form : Dictionary<string, string>
{
    public Form() : base(StringComparer.OrdinalIgnoreCase) { }
    public new string this[string k] { get => TryGetValue(k, out var v) ? v ?? "" : ""; set => base[k] = value; }
    public byte[] Upload;
}

static class Ext
{
    public static string S(this JsonNode o, string k) => o?[k] is JsonNode v ? v.ToString() : "";
    public static int I(this JsonNode o, string k) => int.TryParse(o.S(k), out var v) ? v : 0;
    public static double D(this JsonNode o, string k) => Db.Dbl(o.S(k));
    public static IEnumerable<JsonObject> A(this JsonNode o, string k) => (o[k] ??= new JsonArray()).AsArray().Select(x => x.AsObject());
}

// The in-memory store and the answer formats.
static class Db
{
    public static JsonObject Root;
    public static readonly Dictionary<string, byte[]> Files = new();
    public static int Ver, FileNo;
    public static readonly CultureInfo Inv = CultureInfo.InvariantCulture;
    public const StringComparison IC = StringComparison.OrdinalIgnoreCase;

    public static void Load(string path)
    {
        Root = JsonNode.Parse(File.ReadAllText(path)).AsObject();
        foreach (var n in new[] { "cats", "subcats", "customers" })
            foreach (var o in L(n)) { if (o.I("v") == 0) o["v"] = 1; Ver = Math.Max(Ver, o.I("v")); }
        foreach (var s in L("subcats")) s["nr"] ??= ""; // the app reads nr without a null check
        foreach (var j in L("jobs").ToList())
        {
            Api.Build(j);
            foreach (var a in j.A("answers"))
                if (Api.Rows(j).FirstOrDefault(r => r.S("s") == a.S("s")) is JsonObject r) { foreach (var kv in a) r[kv.Key] = kv.Value?.DeepClone(); Api.Fix(r); }
            j.Remove("answers");
            foreach (var c in Api.Cats(j)) Api.Grade(j, c.S("c"));
        }
    }

    public static IEnumerable<JsonObject> L(string n) => Root.A(n);
    // Rows of a list shared by all accounts (no acct) or owned by this one.
    public static IEnumerable<JsonObject> Of(string n, string acct) => L(n).Where(o => o.S("acct") == "" || o.S("acct") == acct);
    public static JsonObject Add(string n, JsonObject o) { ((JsonArray)(Root[n] ??= new JsonArray())).Add(o); return o; }
    public static int Next(string n, string k, int min) => Math.Max(min, L(n).Select(o => o.I(k)).DefaultIfEmpty(0).Max()) + 1;
    public static int N(string s) => int.TryParse(s, out var v) ? v : 0;
    public static double Dbl(string s) => double.TryParse((s ?? "").Replace(',', '.'), NumberStyles.Float, Inv, out var v) ? v : 0;
    public static JsonNode Parse(string s) { try { return JsonNode.Parse(s); } catch { return null; } }
    public static string E(string s) => WebUtility.HtmlEncode(s);
    public static string Rand() => Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    public static string Base(HttpContext c) => $"{c.Request.Scheme}://{c.Request.Host}";

    public static IEnumerable<JsonObject> Users => L("users").Where(u => u.S("del") != "true");
    public static JsonObject U(string id) => Users.FirstOrDefault(u => u.S("i") == (id ?? "").Split('~')[0].Trim());
    public static JsonObject UByEmail(string e) => Users.FirstOrDefault(u => u.S("email").Equals((e ?? "").Trim(), IC));
    public static JsonObject AcctById(string id) => L("accounts").FirstOrDefault(a => a.S("id") == id);
    public static JsonObject Acct(JsonObject u) => AcctById(u.S("acct"));
    public static bool Free(string acct) => AcctById(acct)?.S("free") == "true";
    public static string Name(JsonObject u) => (u.S("fn") + " " + u.S("ln")).Trim();
    static byte[] Sha(string s) => SHA256.HashData(Encoding.UTF8.GetBytes(s));
    // UUID and session token follow from the user's id and password: they survive a restart and end with a password change.
    public static string Uuid(JsonObject u) => new Guid(Sha("uuid|" + u.S("i") + "|" + u.S("pwd"))[..16]).ToString();
    public static string Token(JsonObject u) => Convert.ToHexString(Sha("token|" + u.S("i") + "|" + u.S("pwd"))).ToLowerInvariant();

    public static void Mail(string to, string subject, string body) => Add("mail", new JsonObject { ["to"] = to, ["subject"] = subject, ["body"] = body, ["at"] = DateTime.Now.ToString("o") });

    public static async Task<Form> Read(HttpContext c)
    {
        var f = new Form(); var r = c.Request;
        if (r.HasFormContentType)
        {
            var form = await r.ReadFormAsync();
            foreach (var kv in form) f[kv.Key] = kv.Value.ToString();
            if (form.Files.Count > 0) { using var ms = new MemoryStream(); await form.Files[0].CopyToAsync(ms); f.Upload = ms.ToArray(); }
        }
        else if (r.ContentType?.Contains("json") == true && Parse(await new StreamReader(r.Body).ReadToEndAsync()) is JsonObject o)
            foreach (var kv in o) f[kv.Key] = kv.Value?.ToString() ?? "";
        return f;
    }

    // ASMX answer: text in a string element; the app strips the tags (and HTML-decodes).
    public static IResult X(string t) => Results.Content("<?xml version=\"1.0\" encoding=\"utf-8\"?><string xmlns=\"http://tempuri.org/\">"
        + (t ?? "").Replace("&", "&amp;").Replace("<", "&lt;").Replace(">", "&gt;") + "</string>", "text/xml; charset=utf-8");
    public static IResult J(object o) => X(JsonSerializer.Serialize(o));
    // A JSON string answer, quotes included ("\"Success\"").
    public static IResult Q(string s) => X(JsonSerializer.Serialize(s));
    // A refusal whose reason phrase carries the message (the app reads ReasonPhrase).
    public static IResult Deny(HttpContext c, string phrase, string body)
    {
        c.Response.StatusCode = 403;
        c.Features.Get<IHttpResponseFeature>().ReasonPhrase = phrase;
        return X(body);
    }
}

// Pages the app opens in a web view or browser, the sign-in stand-in and the weather icons.
static class Pages
{
    static readonly Dictionary<string, string> Codes = new(), Refresh = new();

    public static IResult Html(string title, string body) => Results.Content($"<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width\">"
        + $"<title>{E(title)}</title></head><body style=\"font-family:sans-serif\"><h2>{E(title)}</h2>{body}</body></html>", "text/html; charset=utf-8");

    // A recorded report (the preview URL emailreport answers with).
    public static IResult Report(string id)
    {
        var r = L("reports").FirstOrDefault(x => x.S("id") == id); var j = L("jobs").FirstOrDefault(x => x.S("j") == r.S("j"));
        if (j == null) return Results.NotFound();
        string Li(IEnumerable<string> items) => "<ul>" + string.Concat(items.Select(t => "<li>" + t + "</li>")) + "</ul>";
        var sb = new StringBuilder($"<p>{E(L("customers").FirstOrDefault(c => c.S("i") == j.S("cu")).S("n"))} &middot; {E(j.S("l"))} &middot; {E(j.S("dd"))}<br/>Inspector: {E(Name(U(r.S("u"))))}</p>");
        if (r["x"].S("is") == "1") sb.Append($"<p><b>Safety score: {Api.Score(j)}%</b></p>");
        foreach (var cat in Api.Cats(j))
            sb.Append($"<h3>{E(cat.S("n"))} ({cat.S("i")})</h3>" + Li(Api.Rows(j).Where(w => w.S("c") == cat.S("c") && Api.Answered(w)).Select(w => E(w.S("n")) + ": "
                + (w.S("m") == "1" ? $"{w.S("p")} safe, {w.S("f")} unsafe" : w.S("i") == "P" ? "safe" : w.S("i") == "F" ? "unsafe" : "") + " " + E(w.S("ic").Split('~')[0]))));
        sb.Append("<h3>Observations</h3>" + Li(Api.Obs(j).Select(Api.ObsRow).Select(o => (o.S("pf") == "P" ? "Positive: " : "Negative: ") + E(o.S("obs")) + (o.S("rec") != "" ? " - " + E(o.S("rec")) : ""))));
        if (r["x"].S("p") == "1") sb.Append(string.Concat(Api.Photos(j).Select(p => $"<img src=\"{p.S("p")}\" width=\"240\" alt=\"{E(p.S("d"))}\"/> ")));
        sb.Append(string.Concat(new[] { j.S("sig1"), j.S("sig2") }.Where(s => s != "").Select(s => $"<p>Signature<br/><img src=\"{s}\" height=\"80\"/></p>")));
        return Html((r.S("preview") == "true" ? "Preview - " : "") + j.S("n"), sb + $"<p>{E(j.S("cc"))}</p>");
    }

    // Saves the position the app passes for the job; getjob then returns it.
    public static IResult Geo(IQueryCollection q)
    {
        var j = Api.Job(q["jobId"]); var u = U(q["userId"]); double lat = Dbl(q["lat"]), lon = Dbl(q["lon"]);
        if (j == null || u == null || u.S("acct") != j.S("acct")) return Html("Location", "<p>Inspection not found.</p>");
        if (lat == 0 && lon == 0 || Math.Abs(lat) > 90 || Math.Abs(lon) > 180) return Html("Location", "<p>No valid position was given.</p>");
        j["lat"] = lat.ToString(Inv); j["lon"] = lon.ToString(Inv);
        return Html("Location saved", $"<p>{E(j.S("n"))}: latitude {j.S("lat")}, longitude {j.S("lon")} is saved for this inspection.</p>"
            + $"<p><a href=\"https://www.openstreetmap.org/?mlat={j.S("lat")}&amp;mlon={j.S("lon")}\">View on a map</a></p>");
    }

    public static IResult SignInForm(string redirect, string state, string err) => Html("Sign in", $"<p style=\"color:red\">{E(err)}</p><form method=\"post\">"
        + $"<input type=\"hidden\" name=\"redirect_uri\" value=\"{E(redirect)}\"/><input type=\"hidden\" name=\"state\" value=\"{E(state)}\"/>"
        + "<p>Email <input name=\"email\"/></p><p>Password <input name=\"password\" type=\"password\"/></p><button>Sign in</button></form>");

    // Checks email and password and sends the browser back to the app with a one-time code.
    public static IResult SignIn(Form f)
    {
        var u = UByEmail(f["email"]);
        if (u == null || u.S("pwd") == "" || u.S("pwd") != f["password"]) return SignInForm(f["redirect_uri"], f["state"], "Wrong email or password.");
        var code = Rand(); Codes[code] = u.S("i");
        var back = f["redirect_uri"] == "" ? "obdarix://auth" : f["redirect_uri"];
        return Results.Redirect(back + (back.Contains('?') ? "&" : "?") + "code=" + code + "&state=" + Uri.EscapeDataString(f["state"]));
    }

    // Swaps a code or refresh token for tokens; the id_token is an unsigned JWT naming the user.
    public static IResult TokenGrant(Form f)
    {
        var refresh = f["grant_type"] == "refresh_token";
        if (!(refresh ? Refresh : Codes).Remove(refresh ? f["refresh_token"] : f["code"], out var id) || U(id) is not JsonObject u)
            return Results.Json(new { error = "invalid_grant" }, statusCode: 400);
        var rt = Rand(); Refresh[rt] = id; var now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
        static string B64(object o) => Convert.ToBase64String(JsonSerializer.SerializeToUtf8Bytes(o)).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        var idToken = B64(new { alg = "none", typ = "JWT" }) + "." + B64(new { aud = f["client_id"], iss = "stand-in", iat = now, exp = now + 3600, oid = u.S("i"),
            name = Name(u), email = u.S("email"), preferred_username = u.S("email") }) + ".";
        return Results.Json(new { token_type = "Bearer", expires_in = 3600, access_token = Rand(), refresh_token = rt, id_token = idToken });
    }

    // The weather icon the app loads from wxicon (one grey disc for every condition).
    public static readonly byte[] Icon = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAABAAAAAQCAIAAACQkWg2AAAAOklEQVR42mP4TyJgQON39c9EQ/g0YKrG1MNAUDWaHgZiVCPrYSBSNVzPiNVAcrCSE3HkJA1yEh8xAAC4zjNrVM7WMAAAAABJRU5ErkJggg==");
}
