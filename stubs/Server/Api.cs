// The loginserv.asmx and SafetyDocs.asmx operations the app calls (part of the back-end stand-in, see Program.cs).
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;
using static Db;

static class Api
{
    // Limits of a free account: fixed here and counted from the account's own data.
    const int InspLimit = 5, ObsLimit = 10, PhotoLimit = 5, PreviewLimit = 10, SubmitLimit = 3;
    static string Today => DateTime.Today.ToString("MM-dd-yyyy", Inv);
    // The request being answered; Program.cs runs one at a time under its lock.
    static Form f; static HttpContext c; static JsonObject u, job, pic; static string aid, op;

    // Operations answering with a seed list (shared rows and the caller's account's rows).
    static readonly Dictionary<string, string> Lists = new() { ["getcategorytypes"] = "catTypes", ["getjobtypesbyuser"] = "jobTypes", ["selectseverityratings"] = "severity",
        ["selectcontributingfactors"] = "factors", ["getrespparty"] = "parties", ["getresppartycompanyexcludes"] = "partyExcludes", ["getresppartycompanyincludes"] = "partyIncludes", ["getjobbankgroups"] = "bankGroups",
        ["getjobsjobbankgroupxref"] = "bankXref", ["getservicegroups"] = "serviceGroups", ["getreportforms"] = "reportForms" };

    public static IResult Run(string name, Form form, HttpContext ctx)
    {
        op = name; f = form; c = ctx; u = U(f["userid"]); aid = u?.S("acct") ?? f["accountid"];
        job = Job(f["jobid"]);
        if (job != null && u != null && job.S("acct") != aid) job = null;
        pic = L("photos").FirstOrDefault(p => f["picRecId"] != "" && p.S("r") == f["picRecId"] && p.S("del") != "1" && Job(p.S("j"))?.S("acct") == aid);
        if (Lists.TryGetValue(op, out var list)) return J(Of(list, aid));
        return Ops.TryGetValue(op, out var h) ? h() : Results.NotFound();
    }

    // An operation on the job named by jobid, which the caller's account must own.
    static Func<IResult> Jb(Func<IResult> h) => () => job != null ? h() : op == "fileupload" ? Results.BadRequest() : op.StartsWith("get") || op.StartsWith("select") ? J(new JsonArray()) : X("Error");

    static readonly Dictionary<string, Func<IResult>> Ops = new()
    {
        // sign-in and accounts
        ["getuseruuid"] = () => Login(false),
        ["logininspectionuser"] = () => Login(true),
        ["processlogintoken"] = TokenLogin,
        ["checkuseruuid"] = () => Q(u == null || Uuid(u) != f["uuid"] ? "Invalid UUID" : Acct(u).S("status") == "expired" ? "Expired" : "Valid"),
        ["getlogininspectionuserdetail"] = () => X(Acct(UByEmail(f["username"])).S("name")),
        ["getphotocontrolflag"] = () => X(AcctById(f["accountid"]).S("photoControl") == "true" ? "Valid" : "Invalid"),
        ["getsrflags"] = () => X(AcctById(f["accountid"])?["flags"].S(f["flagName"]) == "true" ? "true" : "false"),
        ["getmenu"] = () => J(new[] { new { t = "Safety Docs", a = "", au = 0, o = 7, oo = 0 }, new { t = "Inspection History", a = Base(c) + "/history/" + u?.S("i"), au = 0, o = 8, oo = 0 } }),
        ["resetpassword"] = () => { if (UByEmail(f["username"]) is JsonObject r) Mail(r.S("email"), "Your password", "Your password is: " + r.S("pwd")); return X(""); },
        ["loginhelp"] = LoginHelp,
        ["deleteaccount"] = DeleteAccount,
        // A user may work for several accounts (masters); the active one is the user's acct.
        ["getmasteruseraccounts"] = () => J(L("accounts").Where(a => u != null && Masters().Contains(a.S("id"))).Select(a => new { a = a.S("id"), n = a.S("name"), act = a.S("id") == aid ? "Y" : "N" })),
        ["updatemasteruseraccount"] = () => { if (u == null || !Masters().Contains(f["accountid"])) return X("Error"); u["acct"] = f["accountid"]; return X("OK"); },
        ["createuseraccount"] = CreateUserAccount,
        ["completeinspectionuserprofile"] = CompleteProfile,
        ["updatesafetychecklist"] = SafetyChecklist,
        ["createinspectionuserstepone"] = StepOne,
        ["createinspectionusersteptwo"] = StepTwo,
        // limits of free accounts
        ["checkappmodesetting"] = () => X(u == null ? "Invalid" : Setting(f["setting"])),
        ["checkappmodestats"] = Stats,
        // inspections
        // The active account's jobs: the user's own and its job bank.
        ["getjobs"] = () => J(Jobs(j => j.S("acct") == aid && (u != null && j.S("user") == u.S("i") || j.S("t") == "5"), false)),
        ["getjobsforrepeat"] = () => J(Jobs(j => j.S("acct") == aid && u != null && j.S("user") == u.S("i") && j.S("t") != "5", false)),
        ["getjobbankjobs"] = () =>
        {
            string g = f["jobbankgroupid"], id = f["jobid"]; var one = id is not ("" or "0");
            return J(Jobs(j => j.S("t") == "5" && j.S("acct") == aid && (!one || j.S("j") == id) && (g is "" or "0" || L("bankXref").Any(x => x.S("j") == j.S("j") && x.S("g") == g)), one));
        },
        ["getjob"] = Jb(() => J(new[] { Row(job, true) })),
        ["getjobsummary"] = Jb(() => J(new[] { new { s = Score(job) } })),
        ["getusersettings"] = () => J(u == null ? new object[0] : new[] { new { dm = u.S("dm"), dr = u.S("dr") } }),
        ["updatejob"] = () => SaveJob(false),
        ["addjobperpetual"] = () => SaveJob(true),
        ["createjobfromjobbankjob"] = FromBank,
        ["deletejob"] = Jb(() => Set("del", "true")),
        ["updatejobcomments"] = Jb(JobComments),
        ["updaterespparty"] = Jb(() => Set("scl", string.Join("^", Of("parties", aid).Where(p => Ids(f["rpList"]).Contains(p.S("i"))).Select(p => p.S("i") + "~" + p.S("n"))))),
        ["getplangridadmins"] = () => J(Of("integrations", aid).Select(a => new { usePlanGrid = a.S("usePlanGrid"), useProcore = a.S("useProcore"), n = a.S("n"), i = a.S("i") })),
        ["getplangridprojects"] = () => J(Integration()?["projects"] ?? new JsonArray()),
        ["getprocorecompanies"] = () => J(Integration()?["companies"] ?? new JsonArray()),
        ["getprocoreprojects"] = () => J(Integration()?.A("companies").FirstOrDefault(x => x.S("i") == f["companyId"])?["projects"] ?? new JsonArray()),
        ["getwxbylatandlon"] = Weather,
        ["updatejobwx"] = Jb(() => Set("wx", f["jsonWx"])),
        ["submitsyncerror"] = () =>
        {
            Add("syncErrors", new JsonObject { ["userid"] = f["userid"], ["jobid"] = f["jobid"], ["message"] = WebUtility.HtmlDecode(f["errorMessage"]), ["at"] = DateTime.Now.ToString("o") });
            return X("OK");
        },
        // checklist answers and observations
        ["getjobcategory"] = Jb(() => J(Cats(job))),
        ["getjobsubcategory"] = Jb(() => J(Rows(job).Where(r => r.S("c") == f["catid"]).OrderBy(r => r.I("t")).ThenBy(r => r.I("ii")).Select(Sub))),
        ["getjobsubcategorysearch"] = Jb(() => J(Rows(job).Where(r => r.S("n").Contains(f["searchText"].Trim(), IC) && Cat(r.S("c")) != null)
            .Select(r => new { s = r.S("s"), c = r.S("c"), jc = r.S("c"), jcid = r.S("c"), n = r.S("n"), cn = Cat(r.S("c")).S("n"), m = r.S("m"), i = r.S("i"), cc = "" }))),
        ["getjobcategoryandsubcategories"] = Jb(() => J(Cats(job).Select(k => With(k, Rows(job).Where(r => r.S("c") == k.S("c")).Select(Sub))))),
        ["updatesubcatsjobtype"] = Jb(UpdateSubcats),
        ["cleanupsubcatsjobtype"] = Jb(() =>
        {
            foreach (var x in Arr(f["jsonObj"]))
                if (FindRow(x.S("s"), x.S("ii")) is JsonObject r && r.I("ii") > 0 && !Answered(r) && !Photos(job).Any(p => p.S("s") == r.S("s") && p.S("ii") == r.S("ii")))
                    ((JsonArray)job["rows"]).Remove(r);
            return X("OK");
        }),
        ["createsubcatinstance"] = Jb(() => AddInstance(f["subcatid"], "") is JsonObject r ? X(r.S("ii")) : X("Error")),
        ["getjobobs"] = Jb(() => J(Obs(job).OrderByDescending(r => r.I("ii")).Select(ObsRow))),
        ["updateobs"] = Jb(UpdateObs),
        ["deleteobs"] = Jb(() =>
        {
            if (FindRow(f["scid"], f["ii"]) is not JsonObject r) return X("OK");
            if (r.I("ii") > 0 || Cat(r.S("c")) == null) ((JsonArray)job["rows"]).Remove(r);
            else { foreach (var k in new[] { "i", "ic", "iv", "ip", "udfOne" }) r[k] = ""; Fix(r); }
            Grade(job, r.S("c"));
            return X("OK");
        }),
        // photos and signatures
        ["fileupload"] = Jb(FileUpload),
        ["getpictures"] = Jb(() => J(Photos(job))),
        ["getpicturessubcatidv2"] = Jb(() => J(Photos(job).Where(p => p.S("s") == f["subCatId"] && p.S("ii") == N(f["itemInstance"]).ToString()))),
        ["updatepicture"] = () => Pic(p => p["d"] = f["desc"]),
        ["updatepicturesubcatidv2"] = () => Pic(p => { p["s"] = N(f["subcatid"]).ToString(); p["ii"] = N(f["itemInstance"]).ToString(); p["c"] = CatOf(Job(p.S("j")), p.S("s")); }),
        ["deletepicture"] = () => Pic(p => p["del"] = "1"),
        ["selectsignature"] = Jb(() => J(new[] { new { siURL = job.S("sig1"), siURLt = job.S("sig2") } })),
        ["deletesignature"] = Jb(() => f["uuid"] is "1" or "2" ? Set("sig" + f["uuid"], "") : X("Error")),
        // report
        ["getjobreportdefaultsforuser"] = ReportDefaults,
        ["getreportemailsforjob"] = Jb(ReportEmails),
        ["saveemailccsforjob"] = Jb(() => Set("ccs", f["cclist"])),
        ["emailreport"] = Jb(EmailReport),
        // default databases and incremental sync: cats, subcats and customers carry a version v (SyncId); del marks archived rows
        ["getcatsandsubs"] = () => J(MCats(f["reporttype"]).Where(k => f["catid"] is "" or "0" || k.S("c") == f["catid"]).Select(k => With(k, Subs(k)))),
        ["getinspectionlistsinc"] = () => f["catid"] is "" or "0"
            ? J(MCats(f["reporttype"]).Where(k => k.I("v") > N(f["syncId"]) || Subs(k).Any(s => s.I("v") > N(f["syncId"]))))
            : J(L("subcats").Where(s => s.S("c") == f["catid"] && s.S("del") != "true" && s.I("v") > N(f["syncId"]))),
        ["getcategoryarchive"] = () => J(L("cats").Where(k => k.S("r") == f["reportType"] && Gone(k)).Select(k => new { CatId = k.S("c") })),
        ["getsubcategoryarchive"] = () => J(L("subcats").Where(s => Gone(s) && L("cats").Any(k => k.S("c") == s.S("c") && k.S("r") == f["reportType"])).Select(s => new { SubCatId = s.S("s") })),
        ["getcustomers"] = Customers,
        ["getcustomersinc"] = Customers,
        ["getcustomerarchive"] = () => J(L("customers").Where(k => k.S("acct") == aid && Gone(k)).Select(k => new { CustomerId = k.S("i") })),
        ["getsynctable"] = SyncTable,
        ["getaccountsettings"] = () => J(new[] { Settings(aid) }),
    };

    // ---- sign-in and accounts
    static IResult Login(bool checkProfile)
    {
        var lu = UByEmail(f["username"]);
        if (lu == null || lu.S("pwd") == "" || lu.S("pwd") != f["password"]) return J(new[] { new { u = "Invalid UUID" } });
        if (checkProfile && lu.S("done") != "true") return J(Wsr(400, "x~" + lu.S("i"), "Incomplete Registration", "Please complete your profile."));
        return J(new[] { InspUser(lu) });
    }

    // token: the middle part of the id_token, base64url JSON naming the user.
    static IResult TokenLogin()
    {
        var t = f["token"].Replace('-', '+').Replace('_', '/'); string email = "";
        try { var o = JsonNode.Parse(Encoding.UTF8.GetString(Convert.FromBase64String(t.PadRight(t.Length + (4 - t.Length % 4) % 4, '=')))); email = o.S("preferred_username") is var p && p != "" ? p : o.S("email"); } catch { }
        return UByEmail(email) is JsonObject tu ? J(new[] { InspUser(tu) }) : J(new[] { new { u = "Invalid UUID" } });
    }

    static object InspUser(JsonObject u)
    {
        var a = Acct(u); var st = a.S("status");
        return new { u = st == "hold" ? "Account On Hold" : st == "expired" ? "Expired" : Uuid(u), i = u.S("i"), j = "0", t = u.S("t"), a = a.S("id"), n = Name(u),
            m = a.S("mode"), ssl = "Y", ssls = "Y", ap = "0", isFree = a.S("free") == "true", sessionToken = Token(u) };
    }

    static IResult LoginHelp()
    {
        var h = UByEmail(f["email"]);
        if (h == null) return Q("error");
        if (h.S("done") != "true") { Mail(h.S("email"), "Verify your account", "Sign in with the app and complete your profile to finish the registration."); return Q("Success-Verification"); }
        Mail(h.S("email"), "Your login details", $"User name: {h.S("email")}\nPassword: {h.S("pwd")}");
        return Q("Sent");
    }

    static IResult DeleteAccount()
    {
        if (u == null) return Q("Failed");
        u["del"] = "true";
        if (!Users.Any(x => x.S("acct") == aid) && AcctById(aid) is JsonObject a) a["status"] = "closed";
        return Q("Success");
    }

    static object Wsr(int code, string data, string head = "", string msg = "") => new { ResponseCode = code, ResponseData = data, MessageHeader = head, ResponseMessage = msg };
    static IResult Bad(string head, string msg) => J(Wsr(400, "", head, msg));
    static string Exists(string e) => $"An account already exists for {e}. Please log in.";

    static IResult CreateUserAccount()
    {
        var e = f["email"].Trim();
        if (UByEmail(e) is JsonObject ex)
            return ex.S("done") == "true" ? Bad("Account Exists", Exists(e)) : J(Wsr(400, "x~" + ex.S("i"), "Incomplete Registration", "Please complete your profile."));
        if (!e.Contains('@') || f["pwd"].Length < 6 || f["companyName"].Trim() == "") return Bad("Invalid Information", "Enter a company, a valid email and a password of 6 or more characters.");
        return J(Wsr(200, NewUser(NewAccount(f["companyName"].Trim(), f["mode"] == "F" ? "F" : "B"), e, f["pwd"]).S("i")));
    }

    static IResult CompleteProfile()
    {
        if (u == null) return Bad("Unknown User", "The user could not be found.");
        if (f["firstName"].Trim() == "" || f["lastName"].Trim() == "") return Bad("Missing Name", "Enter your first and last name.");
        u["fn"] = f["firstName"].Trim(); u["ln"] = f["lastName"].Trim(); u["phone"] = f["workPhone"]; u["done"] = true;
        return J(Wsr(200, u.S("i")));
    }

    static IResult SafetyChecklist()
    {
        var ids = Ids(f["checkList"]);
        if (u == null || ids.Length is 0 or > 2 || ids.Any(i => !L("serviceGroups").Any(g => g.S("i") == i))) return Bad("Checklists", "Choose one or two checklists.");
        u["checklist"] = string.Join(",", ids);
        return J(Wsr(200, u.S("i")));
    }

    static IResult StepOne()
    {
        var e = f["email"].Trim();
        if (UByEmail(e) != null) return Bad("Account Exists", Exists(e));
        if (!e.Contains('@') || f["firstName"].Trim() == "" || f["lastName"].Trim() == "") return Bad("Invalid Information", "Enter your name and a valid email.");
        var nu = NewUser(null, e, "");
        nu["fn"] = f["firstName"].Trim(); nu["ln"] = f["lastName"].Trim(); nu["title"] = f["title"]; nu["heard"] = f["servlist"];
        return J(Wsr(200, nu.S("i")));
    }

    // Makes the free account for a step-one user and mails the user a password.
    static IResult StepTwo()
    {
        if (u == null || u.S("acct") != "0") return Bad("Registration", "Please start the registration again.");
        if (f["companyname"].Trim() == "") return Bad("Missing Company", "Enter a company name.");
        var e = f["email"].Trim();
        if (e != "" && !e.Equals(u.S("email"), IC)) { if (UByEmail(e) != null) return Bad("Account Exists", Exists(e)); u["email"] = e; }
        var t = f["title"].Split('~');
        var a = NewAccount(f["companyname"].Trim(), t[^1] == "F" ? "F" : "B");
        foreach (var k in "address1 address2 city state zipCode".Split(' ')) a[k] = f[k];
        u["acct"] = a.S("id"); u["fn"] = f["firstName"].Trim(); u["ln"] = f["lastName"].Trim(); u["title"] = t[0]; u["phone"] = f["workPhone"]; u["cell"] = f["cellPhone"];
        u["checklist"] = f["servlist"]; u["done"] = true; u["pwd"] = RandomNumberGenerator.GetString("ABCDEFGHJKLMNPQRSTUVWXYZabcdefghijkmnopqrstuvwxyz23456789", 10);
        Mail(u.S("email"), "Your inspection account", $"Welcome {Name(u)}.\nThe account for {a.S("name")} is ready.\nUser name: {u.S("email")}\nPassword: {u.S("pwd")}");
        return J(new { ResponseCode = 200, MessageHeader = "", ResponseMessage = "", ResponseData = new { fn = u.S("fn"), ln = u.S("ln"), t = t[0], e = u.S("email"), co = a.S("name") } });
    }

    static JsonObject NewAccount(string name, string mode)
    {
        var a = Add("accounts", new JsonObject { ["id"] = Next("accounts", "id", 100000).ToString(), ["name"] = name, ["free"] = true, ["mode"] = mode, ["status"] = "active",
            ["photoControl"] = true, ["flags"] = new JsonObject() });
        Add("customers", new JsonObject { ["acct"] = a.S("id"), ["i"] = Next("customers", "i", 0).ToString(), ["n"] = name, ["u"] = "0", ["email"] = "", ["v"] = ++Ver });
        return a;
    }

    static JsonObject NewUser(JsonObject a, string email, string pwd) => Add("users", new JsonObject { ["i"] = Next("users", "i", 100).ToString(), ["acct"] = a?.S("id") ?? "0",
        ["email"] = email, ["pwd"] = pwd, ["fn"] = "", ["ln"] = "", ["t"] = "f", ["done"] = false, ["dm"] = "0", ["dr"] = L("catTypes").FirstOrDefault().S("r") });

    // ---- limits of free accounts
    static string Setting(string s)
    {
        if (!Free(aid)) return "Valid";
        return s switch
        {
            "InspectionsPerMonth" => Month() < InspLimit ? "Valid" : "Upgrade",
            "PreviewsPerMonth" => Reports(true) < PreviewLimit ? "Valid" : "Upgrade",
            "SubmissionsPerMonth" => Reports(false) < SubmitLimit ? "Valid" : "Upgrade",
            "OfflineMode" => "Upgrade",
            _ => "Invalid"
        };
    }

    static IResult Stats()
    {
        var s = f["setting"];
        if (u == null) return X("");
        if (s == "ReportStats") return X(Free(aid) ? $"Previews: {Reports(true)} of {PreviewLimit} used~Submissions: {Reports(false)} of {SubmitLimit} used" : "~");
        if (!Free(aid)) return X("");
        return X(s == "InspectionStats" ? $"Inspections: {Month()} of {InspLimit} used this month" : job == null ? ""
            : s == "ObservationStats" ? $"Observations: {Obs(job).Count()} of {ObsLimit} used" : s == "PhotoStats" ? $"Photos: {Math.Min(Photos(job).Count(), PhotoLimit)} of {PhotoLimit} used" : "");
    }

    static bool ThisMonth(JsonObject o) => DateTime.TryParse(o.S("created"), Inv, System.Globalization.DateTimeStyles.RoundtripKind, out var d) && d.Year == DateTime.Now.Year && d.Month == DateTime.Now.Month;
    // Inspections the account made this month, deleted ones included.
    static int Month() => L("jobs").Count(j => j.S("acct") == aid && j.S("t") != "5" && ThisMonth(j));
    static int Reports(bool preview) => L("reports").Count(r => r.S("acct") == aid && (r.S("preview") == "true") == preview && ThisMonth(r));

    // ---- inspections
    public static JsonObject Job(string id) => L("jobs").FirstOrDefault(j => j.S("j") == (id ?? "").Split('~').Last().Trim() && j.S("del") != "true");
    public static IEnumerable<JsonObject> Rows(JsonObject j) => j.A("rows");
    public static IEnumerable<JsonObject> Cats(JsonObject j) => j.A("cats");
    static JsonObject Cat(string c) => Cats(job).FirstOrDefault(k => k.S("c") == c);
    public static IEnumerable<JsonObject> Photos(JsonObject j) => L("photos").Where(p => p.S("j") == j.S("j") && p.S("del") != "1");
    static List<JsonObject> Jobs(Func<JsonObject, bool> which, bool single) => L("jobs").Where(j => j.S("del") != "true" && which(j)).OrderByDescending(j => j.I("j")).Select(j => Row(j, single)).ToList();
    static JsonNode Integration() => Of("integrations", aid).FirstOrDefault(a => a.S("i") == f["adminId"]);

    static IResult SaveJob(bool repeat)
    {
        var x = Arr(f["jsonObj"]).FirstOrDefault();
        if (u == null || x == null) return X("Error");
        var jb = Job(f["jobid"]) ?? Job(x.S("j"));
        if (jb != null && jb.I("j") > 0) { if (jb.S("acct") != aid) return X("Error"); Apply(jb, x, false); return X(jb.S("j")); }
        if (Free(aid) && Month() >= InspLimit) return X("Limited");
        jb = NewJob(x);
        if (repeat) CopyFrom(jb, Job(x.S("o")));
        return X(jb.S("j"));
    }

    static IResult FromBank()
    {
        var b = Job(f["jobbankjobid"]);
        if (u == null || b == null || b.S("t") != "5" || b.S("acct") != aid) return X("Error");
        if (Free(aid) && Month() >= InspLimit) return X("Limited");
        var x = new JsonObject { ["d"] = b.S("desc"), ["jt"] = "1", ["r"] = b.S("r"), ["i"] = b.S("i"), ["jbjid"] = b.S("j"), ["dd"] = Today };
        foreach (var k in new[] { "n", "l", "c", "cu", "p", "g", "dv", "pgp" }) x[k] = b.S(k);
        var jb = NewJob(x); CopyFrom(jb, b);
        return X(jb.S("j"));
    }

    static IResult JobComments()
    {
        if (Arr(f["jsonObj"]).FirstOrDefault() is not JsonObject x) return X("Error");
        job["cc"] = x.S("c").Replace("''", "'"); job["dm"] = x.S("dm"); job["pm"] = x.S("pm"); job["cm"] = x.S("cm");
        job["ne"] = Num(x.S("ne")); job["nc"] = Num(x.S("nc")); job["m1"] = x.S("m"); job["m2"] = x.S("mm");
        return X("OK");
    }

    static JsonObject NewJob(JsonObject x)
    {
        var j = Add("jobs", new JsonObject { ["j"] = Next("jobs", "j", 1000).ToString(), ["acct"] = aid, ["user"] = u.S("i"), ["created"] = DateTime.Now.ToString("o") });
        Apply(j, x, true); Build(j);
        return j;
    }

    // Copies an UpdateJob onto a job; checklist, mode and origin only when the job is made.
    static void Apply(JsonObject j, JsonObject x, bool isNew)
    {
        foreach (var (k, to) in new[] { ("n", "n"), ("d", "desc"), ("l", "l"), ("jt", "t"), ("c", "c"), ("cu", "cu"), ("s", "s"), ("p", "p"), ("g", "g"), ("dv", "dv"), ("pgp", "pgp"), ("ic", "ic") })
            if (x[k] != null) j[to] = x.S(k);
        if (isNew) foreach (var k in new[] { "m", "r", "i", "o", "jbjid" }) j[k] = x.S(k);
        var s = x.S("dd");
        if (DateTime.TryParseExact(s, "MM-dd-yyyy", Inv, 0, out var d) || DateTime.TryParse(s, Inv, 0, out d) || DateTime.TryParse(s, out d)) j["dd"] = d.ToString("MM-dd-yyyy", Inv);
        if (!int.TryParse(j.S("t"), out _)) j["t"] = "1";
        if (!int.TryParse(j.S("cu"), out _)) j["cu"] = "0";
    }

    static void CopyFrom(JsonObject j, JsonObject from)
    {
        if (from != null && from.S("acct") == j.S("acct")) foreach (var k in new[] { "scl", "dm", "pm", "cm", "m1", "m2", "ccs" }) j[k] = from.S(k);
    }

    // Fills a job's missing fields and, once, its category and sub-category rows from its checklist (r).
    public static void Build(JsonObject j)
    {
        foreach (var k in "n desc l c p g dv pgp cc dm pm cm ne nc m1 m2 wx scl sig1 sig2 ccs f r created".Split(' ')) j[k] ??= "";
        foreach (var (k, v) in new[] { ("t", "1"), ("cu", "0"), ("m", "0"), ("i", "0"), ("o", "0"), ("jbjid", "0") }) if (!int.TryParse(j.S(k), out _)) j[k] = v;
        j["s"] ??= "A"; j["pe"] ??= "N"; j["ic"] ??= "1"; j["lat"] ??= "0"; j["lon"] ??= "0"; j["dd"] ??= Today;
        if (j["cats"] != null) return;
        var cats = new JsonArray(); var rows = new JsonArray(); var t = 0;
        foreach (var k in MCats(j.S("r")))
        {
            cats.Add(new JsonObject { ["mj"] = j.S("j"), ["jc"] = k.S("c"), ["n"] = k.S("cn"), ["r"] = k.S("r"), ["j"] = j.S("j"), ["c"] = k.S("c"), ["m"] = "", ["i"] = "N", ["t"] = (++t).ToString() });
            var st = 0;
            foreach (var s in Subs(k)) rows.Add(NewRow(s.S("s"), k.S("c"), s.S("sn"), j.S("i"), (++st).ToString(), "0"));
        }
        j["cats"] = cats; j["rows"] = rows;
    }

    // A job as getjobs sends it (c company name, d due date) or getjob (c site contact, d description): the callers read them so.
    static JsonObject Row(JsonObject j, bool single)
    {
        var o = new JsonObject();
        foreach (var k in "j n dd desc l t cu s p g dv cc dm pm cm ne nc m1 m2 pe lat lon scl pgp f".Split(' ')) o[k] = j.S(k);
        o["c"] = single ? j.S("c") : L("customers").FirstOrDefault(k => k.S("i") == j.S("cu")).S("n");
        o["d"] = single ? j.S("desc") : j.S("dd");
        o["jc"] = j.S("c"); o["e"] = ""; o["rt"] = j.S("r"); o["m"] = j.S("i"); o["mo"] = j.S("i"); o["mj"] = j.S("m"); o["ss"] = Score(j);
        o["sa"] = Rows(j).Any(Answered) ? "Y" : "N"; o["sinp"] = ""; o["siURL"] = j.S("sig1"); o["sid"] = j.S("sig1") + j.S("sig2") == "" ? "" : "1";
        var w = Parse(j.S("wx")); o["wx"] = j.S("wx") == "" ? "" : w == null ? "saved" : $"{w.S("city")} {w.S("desc")} {w.S("temp")}".Trim();
        o["joborigid"] = j.S("o"); o["pn"] = ""; o["pnvm"] = "";
        return o;
    }

    // The nearest station's conditions (seeded in the answer's keys), the three nearest stations and the weather saved on the job.
    static IResult Weather()
    {
        double lat = Dbl(f["lat"]), lon = Dbl(f["lon"]);
        var st = L("stations").OrderBy(s => Math.Pow(s.D("lat") - lat, 2) + Math.Pow((s.D("lon") - lon) * Math.Cos(lat * Math.PI / 180), 2)).ToList();
        if (st.Count == 0) return J(new JsonArray());
        var o = st[0].DeepClone().AsObject(); double t = o.D("wxtemp"), v = o.D("wxwindspeed"), h = o.D("wxhumidity");
        o["wxwindchill"] = t <= 50 && v > 3 ? Math.Round(35.74 + 0.6215 * t - 35.75 * Math.Pow(v, 0.16) + 0.4275 * t * Math.Pow(v, 0.16)).ToString(Inv) + " F" : "";
        o["wxheatindex"] = t >= 80 ? Math.Round(-42.379 + 2.04901523 * t + 10.14333127 * h - 0.22475541 * t * h - 0.00683783 * t * t - 0.05481717 * h * h
            + 0.00122874 * t * t * h + 0.00085282 * t * h * h - 0.00000199 * t * t * h * h).ToString(Inv) + " F" : "";
        var now = DateTime.Now.ToString("MM/dd/yyyy h:mm tt", Inv); o["wxtime"] = now; o["saveddatetime"] = now;
        o["wxicon"] = Base(c) + "/wx/" + o.S("wxicon") + ".png"; o["wxtemp"] = t.ToString(Inv) + " F"; o["wxhumidity"] = h.ToString(Inv) + "%"; o["wxbarometer"] = o.S("wxpressure");
        if (o.I("wxwindgust") == 0) o["wxwindgust"] = "";
        for (int k = 0; k < 3; k++) o[new[] { "sone", "stwo", "sthree" }[k]] = st.ElementAtOrDefault(k).S("id");
        var w = Parse(job?.S("wx") ?? "");
        foreach (var k in "city state time:timestamp desc icon temp windgust barometer:- pressure:- humidity dewpoint:- heatindex windchill".Split(' '))
            o["savedwx" + k.Split(':')[0]] = w.S(k.Split(':')[^1]);
        // The app saves the wind as one "direction speed mph" string.
        var wind = w.S("wind").Split(' '); o["savedwxwinddir"] = wind[0]; o["savedwxwindspeed"] = wind.ElementAtOrDefault(1) ?? "";
        return J(new[] { o });
    }

    // ---- checklist answers and observations
    static JsonObject NewRow(string s, string c, string n, string m, string t, string ii) => new() { ["s"] = s, ["c"] = c, ["n"] = n, ["i"] = "N", ["p"] = "0", ["f"] = "0", ["op"] = "0",
        ["of"] = "0", ["m"] = m, ["t"] = t, ["u"] = "N", ["ic"] = "", ["iv"] = "", ["ip"] = "", ["scl"] = "", ["udfOne"] = "", ["udfTwo"] = "", ["ii"] = ii, ["im"] = "0" };
    static JsonObject FindRow(string s, string ii) => Rows(job).FirstOrDefault(r => r.S("s") == s && r.I("ii") == N(ii));
    static string CatOf(JsonObject j, string s) => j == null ? "0" : Rows(j).FirstOrDefault(r => r.S("s") == s)?.S("c") ?? "0";
    public static bool Answered(JsonObject r) => r.S("i") is "P" or "F" || r.I("p") > 0 || r.I("f") > 0 || r.S("ic") != "";
    public static IEnumerable<JsonObject> Obs(JsonObject j) => Rows(j).Where(r => r.S("ic") != "" || r.S("i") == "F");

    static JsonObject Sub(JsonObject r)
    {
        var o = r.DeepClone().AsObject(); var m = L("subcats").FirstOrDefault(x => x.S("s") == r.S("s"));
        o["mj"] = job.S("j"); o["j"] = job.S("j"); o["jc"] = r.S("c"); o["jcid"] = r.S("c"); o["pi"] = r.S("i");
        o["yb"] = r.S("i") == "P" ? "on" : "off"; o["nb"] = r.S("i") == "F" ? "on" : "off";
        o["pc"] = r.S("p"); o["fc"] = r.S("f"); o["opc"] = r.S("op"); o["ofc"] = r.S("of"); o["cc"] = ""; o["cm"] = "";
        o["hp"] = Photos(job).Any(p => p.S("s") == r.S("s") && p.S("ii") == r.S("ii")) ? "Y" : "N";
        if (m.S("ref").Contains('~')) o["r"] = m.S("ref");
        if (m.S("nr") != "") o["rec"] = m.S("nr");
        return o;
    }

    public static JsonObject ObsRow(JsonObject r)
    {
        var t = r.S("ic").Split('~', 2);
        return new JsonObject { ["jcid"] = r.S("c"), ["cid"] = r.S("c"), ["scid"] = r.S("s"), ["ii"] = r.S("ii"), ["obsd"] = t[0], ["obs"] = t[0], ["rec"] = t.Length > 1 ? t[1] : "",
            ["pf"] = r.S("i"), ["ic"] = r.S("iv"), ["sr"] = r.S("ip"), ["cf"] = r.S("udfOne"), ["scl"] = r.S("scl") };
    }

    // A new instance of a sub-category on the job: number ii, or the next one when ii is "".
    static JsonObject AddInstance(string s, string ii, JsonObject master = null)
    {
        var first = Rows(job).FirstOrDefault(r => r.S("s") == s);
        master ??= L("subcats").FirstOrDefault(m => m.S("s") == s);
        if (master == null || first == null && !L("cats").Any(k => k.S("c") == master.S("c") && k.S("r") == "Adhoc")) return null;
        var n = ii == "" ? Rows(job).Where(r => r.S("s") == s).Select(r => r.I("ii")).DefaultIfEmpty(0).Max() + 1 : N(ii);
        var row = NewRow(s, master.S("c"), master.S("sn"), job.S("i"), first?.S("t") ?? "0", n.ToString());
        ((JsonArray)job["rows"]).Add(row);
        return row;
    }

    // Pass/fail rows count 1 for their answer; the counts become the saved ones (op/of).
    public static void Fix(JsonObject r)
    {
        if (r.S("m") != "1") { r["p"] = r.S("i") == "P" ? "1" : "0"; r["f"] = r.S("i") == "F" ? "1" : "0"; }
        r["op"] = r.S("p"); r["of"] = r.S("f");
    }

    // Applies a change to the job's rows unless it takes a free account over its observation limit.
    static IResult Guarded(Func<IResult> change)
    {
        var before = Obs(job).Count(); var saved = job["rows"].DeepClone();
        var res = change(); var after = Obs(job).Count();
        if (Free(job.S("acct")) && after > ObsLimit && after > before)
        {
            job["rows"] = saved;
            return Deny(c, "Observation limit", $"Free accounts can record {ObsLimit} observations per inspection. Upgrade to record more.");
        }
        foreach (var k in Cats(job)) Grade(job, k.S("c"));
        return res;
    }

    static IResult UpdateSubcats() => Guarded(() =>
    {
        foreach (var x in Arr(f["jsonObj"]))
        {
            if ((FindRow(x.S("s"), x.S("ii")) ?? AddInstance(x.S("s"), x.S("ii"))) is not JsonObject r) continue;
            r["i"] = x.S("yb") == "on" ? "P" : x.S("nb") == "on" ? "F" : "";
            r["p"] = Math.Max(0, N(x["pc"] != null ? x.S("pc") : x.S("p"))).ToString(); r["f"] = Math.Max(0, N(x["fc"] != null ? x.S("fc") : x.S("f"))).ToString();
            foreach (var k in new[] { "ic", "iv", "ip", "scl", "udfOne", "udfTwo", "im" }) if (x[k] != null) r[k] = x.S(k);
            Fix(r);
        }
        // The category comment comes as comments, or (an offline sync sends comments empty) in each row's cm.
        if (Cat(f["catid"]) is JsonObject cat && f.ContainsKey("comments")) cat["m"] = f["comments"] != "" ? f["comments"] : Arr(f["jsonObj"]).FirstOrDefault()?.S("cm") ?? "";
        return X("OK");
    });

    // A new observation (ii -1) goes on the Adhoc category for its kind unless it names a sub-category.
    static IResult UpdateObs() => Guarded(() =>
    {
        var res = new List<JsonObject>();
        foreach (var x in Arr(f["obj"]))
        {
            var pf = x.S("pf") == "P" ? "P" : "F";
            var r = x.S("ii") != "-1" ? FindRow(x.S("scid"), x.S("ii")) : null;
            if (r == null)
            {
                var adhoc = L("cats").FirstOrDefault(k => k.S("r") == "Adhoc" && k.S("cs") == (pf == "P" ? "1" : "2"));
                var sc = L("subcats").FirstOrDefault(s => x.S("scid") is "" or "0" ? s.S("c") == adhoc.S("c") : s.S("s") == x.S("scid"));
                if (sc == null || (r = AddInstance(sc.S("s"), "", sc)) == null) continue;
            }
            r["i"] = pf; r["ic"] = x.S("obs") + "~" + x.S("rec"); r["iv"] = x.S("ic"); r["ip"] = x.S("sr"); r["scl"] = x.S("scl"); r["udfOne"] = x.S("cf"); r["udfTwo"] = ""; r["im"] = "0";
            Fix(r); res.Add(ObsRow(r));
        }
        return J(res);
    });

    static (double pass, double fail, double na, double imm) Tally(IEnumerable<JsonObject> rows)
    {
        double pass = 0, fail = 0, na = 0, imm = 0;
        foreach (var r in rows)
        {
            if (r.S("m") == "1") { pass += Math.Max(0, r.I("p")); fail += Math.Max(0, r.I("f")); }
            else if (r.S("i") == "P") pass++;
            else if (r.S("i") == "F") fail++;
            if (r.S("ip") == "4") na++; else if (r.S("ip") == "5") imm++;
        }
        return (pass, fail, na, imm);
    }

    // Safety score: percent safe, less 5 per N/A and 10 per immediate-danger rating; 100 when nothing is answered.
    public static string Score(JsonObject j)
    {
        var (pass, fail, na, imm) = Tally(Rows(j));
        return pass + fail == 0 ? "100" : Math.Max(0, Math.Round(pass / (pass + fail) * 100 - na * 5 - imm * 10)).ToString(Inv);
    }

    // Category grade as the app computes it: E all safe, G at least 70% safe, P below, N nothing answered.
    public static void Grade(JsonObject j, string c)
    {
        var (pass, fail, _, _) = Tally(Rows(j).Where(r => r.S("c") == c));
        if (Cats(j).FirstOrDefault(k => k.S("c") == c) is JsonObject cat) cat["i"] = pass + fail == 0 ? "N" : pass / (pass + fail) >= 1 ? "E" : pass / (pass + fail) >= 0.7 ? "G" : "P";
    }

    // ---- photos and signatures
    // sig 1/2 (11/22 from an offline sync) is a signature slot; otherwise a photo, new or (picRecId) replaced.
    static IResult FileUpload()
    {
        if (f.Upload is not { Length: > 0 } || f["sig"] is not ("" or "0" or "1" or "2" or "11" or "22")) return Results.BadRequest();
        if (f["sig"] is not ("" or "0")) { job["sig" + f["sig"][0]] = Save(f.Upload); return X("OK"); }
        var p = pic?.S("j") == job.S("j") ? pic : null;
        if (p == null)
        {
            if (Free(job.S("acct")) && Photos(job).Count() >= PhotoLimit) return Deny(c, $"!Free accounts can add {PhotoLimit} photos to an inspection. Upgrade to add more photos.*", "");
            p = Add("photos", new JsonObject { ["r"] = Next("photos", "r", 0).ToString(), ["j"] = job.S("j"), ["u"] = u?.S("i") ?? "0", ["f"] = "Y", ["del"] = "0" });
        }
        p["p"] = Save(f.Upload); p["n"] = p.S("p").Split('/').Last(); p["d"] = f["desc"];
        p["s"] = N(f["subcatid"]).ToString(); p["ii"] = N(f["itemInstance"]).ToString(); p["c"] = CatOf(job, p.S("s"));
        return X(p.S("r"));
    }

    static string Save(byte[] b)
    {
        var name = ++FileNo + (b.Length > 3 && b[0] == 0x89 && b[1] == 'P' ? ".png" : ".jpg");
        Files[name] = b;
        return "/files/" + name;
    }

    static IResult Pic(Action<JsonObject> change) { if (pic == null) return Results.NotFound(); change(pic); return X("OK"); }

    // ---- report
    static IResult ReportDefaults()
    {
        var x = L("reports").LastOrDefault(r => r.S("u") == u.S("i") && r.S("preview") != "true")?["x"];
        static string TF(bool v) => v ? "True" : "False";
        return J(new[] { new { custom = "N", tId = x == null ? "1" : L("reportForms").FirstOrDefault(m => m.S("i") == x.S("ti")).S("t"), dt = x.S("w") == "1" ? "WORD" : "PDF",
            cl = TF(x == null || x.S("l") == "1"), p = TF(x == null || x.S("p") == "1"), r = TF(x == null || x.S("r") == "1"), s = x == null || x.S("is") == "1" ? "Y" : "N" } });
    }

    static IResult ReportEmails()
    {
        var e = U(job.S("user")).S("email"); var co = L("customers").FirstOrDefault(k => k.S("i") == job.S("cu")).S("email"); var ccs = job.S("ccs").Split(',');
        var rows = Of("contacts", job.S("acct")).Select(k => new { c = co, e, f = "", cc = k.S("email"), ccn = k.S("name"), id = k.S("id"), j = ccs.Contains(k.S("id")) ? job.S("j") : "0" }).ToList();
        if (rows.Count == 0) rows.Add(new { c = co, e, f = "", cc = "", ccn = "", id = "0", j = "0" });
        return J(rows);
    }

    // Checks required fields and limits, records the report, answers "OK~url" (preview) or "OK" (sent).
    static IResult EmailReport()
    {
        var x = Arr(f["jsonObj"]).FirstOrDefault();
        if (x == null || u == null) return X("Error");
        var preview = x.S("ec").EndsWith("~preview");
        var set = Settings(job.S("acct"));
        var missing = "Division:dv Location:l Site Contact:c Position/Title:p Contractor:g Description:desc Number Of Employees:ne Number of Contractors:nc Closing Comments:cc".Split(' ')
            .Select(t => t.Split(':')).Zip("Division Location SiteContact PositionTitle GenContractor Description Employees Contractors ClosingComments".Split(' '))
            .Where(t => set.S("Require" + t.Second) == "True" && job.S(t.First[1]).Trim() == "").Select(t => t.First[0] + " is required").ToList();
        if (missing.Count > 0) return X("Error~" + string.Join(";", missing));
        if (Setting(preview ? "PreviewsPerMonth" : "SubmissionsPerMonth") != "Valid") return X("Limited");
        var rep = Add("reports", new JsonObject { ["id"] = Next("reports", "id", 0).ToString(), ["j"] = job.S("j"), ["u"] = u.S("i"), ["acct"] = job.S("acct"),
            ["preview"] = preview, ["created"] = DateTime.Now.ToString("o"), ["x"] = x.DeepClone() });
        var url = Base(c) + "/reports/" + rep.S("id");
        if (preview) return X("OK~" + url);
        job["f"] = Today;
        foreach (var to in new[] { x.S("e"), x.S("co") }.Concat(x.S("icc").Split('~').Select(t => t.Split(':').Last().Trim())).Where(t => t.Contains('@')).Distinct())
            Mail(to, "Inspection report: " + job.S("n"), $"{Name(u)} submitted the inspection report for \"{job.S("n")}\" ({job.S("dd")}).\n{x.S("ec")}\n\nReport: {url}"
                + (x.S("sd") != "" ? "\nAttached: " + x.S("sd").Replace("~", ", ") : ""));
        return X("OK");
    }

    // ---- default databases and incremental sync
    static IEnumerable<JsonObject> MCats(string r) => L("cats").Where(k => k.S("r") == r && k.S("del") != "true").OrderBy(k => k.I("cs"));
    static IEnumerable<JsonObject> Subs(JsonObject k) => L("subcats").Where(s => s.S("c") == k.S("c") && s.S("del") != "true").OrderBy(s => s.I("ss"));
    static bool Gone(JsonObject o) => o.S("del") == "true" && o.I("v") > N(f["syncId"]);
    static IResult Customers() => J(L("customers").Where(k => k.S("acct") == aid && k.S("del") != "true" && k.I("v") > N(f["syncId"])).Select(k => new { i = k.S("i"), n = k.S("n"), u = k.S("u") }));

    static IResult SyncTable()
    {
        var rows = new List<object>();
        foreach (var t in Of("catTypes", aid))
        {
            var v = L("cats").Where(k => k.S("r") == t.S("r")).SelectMany(k => L("subcats").Where(s => s.S("c") == k.S("c")).Select(s => s.I("v")).Append(k.I("v"))).DefaultIfEmpty(0).Max();
            foreach (var table in new[] { "Category", "SubCategory" }) rows.Add(new { SyncTable = table, SyncId = v, AccountId = N(aid), KeyValue = t.S("r") });
        }
        rows.Add(new { SyncTable = "Customer", SyncId = L("customers").Where(k => k.S("acct") == aid).Select(k => k.I("v")).DefaultIfEmpty(0).Max(), AccountId = N(aid), KeyValue = "" });
        return J(rows);
    }

    // ---- SafetyDocs.asmx
    public static IResult Docs(Form form, bool activeOnly, string root) => J(Of("docs", form["accountId"]).Select(d => Doc(d, form["searchText"].Trim(), activeOnly, root)).Where(d => d != null));
    public static IEnumerable<JsonObject> Flat(IEnumerable<JsonObject> docs) => docs.SelectMany(d => Flat(d.A("children")).Prepend(d));

    // A document or folder, kept when it or something under it matches the search.
    // A document's fn is the address the app opens (and names in a report's sd); a folder's is its path.
    static JsonObject Doc(JsonObject d, string q, bool activeOnly, string root)
    {
        if (activeOnly && d.S("active") == "false") return null;
        var hit = q == "" || d.S("n").Contains(q, IC);
        var kids = d.A("children").Select(k => Doc(k, hit ? "" : q, activeOnly, root)).Where(k => k != null).ToArray();
        return !hit && kids.Length == 0 ? null : new JsonObject { ["sdid"] = d.S("sdid"), ["dt"] = d.I("dt"), ["odid"] = d.S("odid"), ["n"] = d.S("n"), ["fn"] = d.I("dt") == 2 ? root + "/docs/" + d.S("sdid") : d.S("fn"), ["children"] = new JsonArray(kids) };
    }

    // ---- small helpers
    static string[] Masters() => u.A("masters").Any() ? u["masters"].AsArray().Select(x => x.ToString()).ToArray() : new[] { aid };
    static JsonObject Settings(string acct)
    {
        var o = Root["defaultSettings"]?.DeepClone().AsObject() ?? new();
        foreach (var kv in AcctById(acct)?["settings"]?.AsObject() ?? new()) o[kv.Key] = kv.Value?.DeepClone();
        return o;
    }
    static IEnumerable<JsonObject> Arr(string json) => Parse(json) is JsonArray a ? a.OfType<JsonObject>() : Enumerable.Empty<JsonObject>();
    static JsonObject With(JsonObject cat, IEnumerable<JsonObject> subs) { var o = cat.DeepClone().AsObject(); o["subCats"] = new JsonArray(subs.Select(x => x.DeepClone()).ToArray()); return o; }
    static IResult Set(string key, string value) { job[key] = value; return X("OK"); }
    static string[] Ids(string s) => s.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
    static string Num(string s) => int.TryParse(s, out var n) ? n.ToString() : "";
}
