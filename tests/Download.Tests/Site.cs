// Test helpers: a browser-like client of the running site (cookies, postbacks of the page's own
// form) and the database the site uses.
using System.Net;
using System.Text.RegularExpressions;
using Npgsql;

[assembly: Xunit.CollectionBehavior(DisableTestParallelization = true)]

namespace Download.Tests;

/// <summary>
/// Keeps one cookie session per instance. Each Get or PostBack replaces Html, Url, Response and
/// Body, and the helpers below read those fields, so they act on the last page loaded.
/// </summary>
public class Browser
{
    /// <summary>
    /// SITE_URL overrides the address of the running site.
    /// </summary>
    public static readonly string BaseUrl = Environment.GetEnvironmentVariable("SITE_URL") ?? "http://127.0.0.1:8080";
    private readonly HttpClient http;
    public string Html = "";
    public string Url = "";
    public HttpResponseMessage Response;
    public byte[] Body;

    /// <summary>
    /// A user name signs in at construction through the login page's username query, and null stays
    /// anonymous.
    /// </summary>
    public Browser(string user = null)
    {
        http = new HttpClient(new HttpClientHandler { CookieContainer = new CookieContainer() }) { BaseAddress = new Uri(BaseUrl) };
        if (user != null)
            Get("/Login.aspx?username=" + user);
    }

    private string Read(HttpResponseMessage response)
    {
        Response = response;
        // Holds the path and query of the final request after any redirect. Tests use it to see
        // where a postback landed, and PostBack resolves the form action against it.
        Url = response.RequestMessage.RequestUri.PathAndQuery;
        Body = response.Content.ReadAsByteArrayAsync().Result;
        Html = System.Text.Encoding.UTF8.GetString(Body);
        // A non-success status fails the test and shows the page text. Where an error status is
        // expected, Bytes is used instead.
        Assert.True(response.IsSuccessStatusCode, Url + " answered " + response.StatusCode + ": " + Html);
        return Html;
    }

    public string Get(string url) => Read(http.GetAsync(url).Result);

    /// <summary>
    /// Sets only Response and leaves Html, Url and Body from the last page, so links can still be
    /// read from it.
    /// </summary>
    public byte[] Bytes(string url)
    {
        Response = http.GetAsync(url).Result;
        return Response.Content.ReadAsByteArrayAsync().Result;
    }

    /// <summary>The form's fields as a browser sends them: inputs, checked boxes, selected options, text areas.</summary>
    public List<KeyValuePair<string, string>> FormFields()
    {
        var fields = new List<KeyValuePair<string, string>>();
        // Fields are found by regex over the raw HTML, so attributes are expected in double
        // quotes.
        foreach (Match input in Regex.Matches(Html, "<input[^>]*>"))
        {
            string type = Attr(input.Value, "type") ?? "text", name = Attr(input.Value, "name");
            // Buttons are skipped, because the caller supplies the clicked one among the values.
            if (name == null || type is "submit" or "image" or "button" or "file")
                continue;
            // Whether a box is ticked is decided by a plain substring match on the tag.
            if ((type is "checkbox" or "radio") && !input.Value.Contains("checked"))
                continue;
            // A box without a value sends "on", as browsers do.
            fields.Add(new(name, Attr(input.Value, "value") ?? (type is "checkbox" or "radio" ? "on" : "")));
        }
        foreach (Match select in Regex.Matches(Html, "<select[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</select>", RegexOptions.Singleline))
        {
            var options = Regex.Matches(select.Groups[2].Value, "<option[^>]*>");
            // A list with no selected option sends its first one, as a browser does.
            var chosen = options.FirstOrDefault(o => o.Value.Contains("selected")) ?? options.FirstOrDefault();
            if (chosen != null)
                fields.Add(new(WebUtility.HtmlDecode(select.Groups[1].Value), Attr(chosen.Value, "value")));
        }
        foreach (Match area in Regex.Matches(Html, "<textarea[^>]*name=\"([^\"]*)\"[^>]*>(.*?)</textarea>", RegexOptions.Singleline))
            fields.Add(new(WebUtility.HtmlDecode(area.Groups[1].Value), WebUtility.HtmlDecode(area.Groups[2].Value.TrimStart('\r', '\n'))));
        return fields;
    }

    private static string Attr(string tag, string name)
    {
        // The leading whitespace stops a name from matching the end of a longer attribute name.
        var m = Regex.Match(tag, "\\s" + name + "=\"([^\"]*)\"");
        return m.Success ? WebUtility.HtmlDecode(m.Groups[1].Value) : null;
    }

    /// <summary>Posts the page's form back, as a click on eventTarget (a link) or with the given button among the values.</summary>
    public string PostBack(string eventTarget, params (string Name, string Value)[] values) => PostBack(eventTarget, values, []);

    public string PostBack(string eventTarget, (string Name, string Value)[] values, (string Name, string FileName, byte[] Bytes)[] files)
    {
        var fields = FormFields();
        // Fields given in values replace the form's own. Any existing __EVENTTARGET is also
        // replaced, and the new one is empty when eventTarget is null.
        fields.RemoveAll(f => f.Key == "__EVENTTARGET" || values.Any(v => v.Name == f.Key));
        fields.Add(new("__EVENTTARGET", eventTarget ?? ""));
        var content = new MultipartFormDataContent();
        // a null value leaves the field out, as an unticked box
        foreach (var field in fields.Concat(values.Where(v => v.Value != null).Select(v => new KeyValuePair<string, string>(v.Name, v.Value))))
            content.Add(new StringContent(field.Value), field.Key);
        foreach (var file in files)
            content.Add(new ByteArrayContent(file.Bytes), file.Name, file.FileName);
        // The form action is resolved against the directory of the current URL. For example, Url
        // /Default.aspx?tabid=1 with action Default.aspx?tabid=1 posts to /Default.aspx?tabid=1.
        string action = Regex.Match(Html, "<form[^>]*action=\"([^\"]*)\"").Groups[1].Value;
        string path = Url.Substring(0, Url.LastIndexOf('/') + 1) + WebUtility.HtmlDecode(action);
        return Read(http.PostAsync(path, content).Result);
    }

    /// <summary>The control id prefix of the module on the page, e.g. "ctr1".</summary>
    public string Module => Regex.Match(Html, "id=\"(ctr\\d+)_").Groups[1].Value;

    /// <summary>The item titles of the list, in order.</summary>
    public string[] Titles() => Regex.Matches(Html, "<span class=\"Head\">(.*?)</span>").Select(m => WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();

    /// <summary>The postback target (name) of the control whose id starts with idPrefix in the row of the item titled title.</summary>
    public string TargetInItem(string title, string idPrefix)
    {
        // The title is HTML-encoded so it matches the rendered span.
        int at = Html.IndexOf("<span class=\"Head\">" + WebUtility.HtmlEncode(title) + "</span>");
        Assert.True(at >= 0, title + " is not on the page");
        // The item's row runs from its enclosing DownloadItem div to the next <hr />.
        int start = Html.LastIndexOf("<div class=\"DownloadItem\">", at), end = Html.IndexOf("<hr />", at);
        // Grid control ids look like module_dgItems_ctlNN_prefix, and the returned postback name
        // joins the same parts with $ instead.
        var m = Regex.Match(Html.Substring(start, end - start), "id=\"" + Module + "_dgItems_(ctl\\d+)_" + idPrefix + "[^\"]*\"");
        Assert.True(m.Success, idPrefix + " is not in the item " + title);
        return Module + "$dgItems$" + m.Groups[1].Value + "$" + idPrefix;
    }
}

/// <summary>
/// Works on the site's PostgreSQL database and site folder directly, to set up and inspect state.
/// Each Scalar call opens its own connection.
/// </summary>
public static class Db
{
    /// <summary>
    /// DB_NAME, DB_USER and DB_PASSWORD override the defaults, while the host and port stay fixed.
    /// </summary>
    private static readonly string ConnectionString = "Host=127.0.0.1;Port=5432;Database=" + (Environment.GetEnvironmentVariable("DB_NAME") ?? "dnnportal") +
        ";Username=" + (Environment.GetEnvironmentVariable("DB_USER") ?? "dnnportal") + ";Password=" + (Environment.GetEnvironmentVariable("DB_PASSWORD") ?? "dnnportal");

    /// <summary>
    /// SITE_DIR overrides the site folder. Otherwise .site under the repository root is used.
    /// </summary>
    public static string SiteDir = Environment.GetEnvironmentVariable("SITE_DIR") ?? Path.Combine(RepoRoot(), ".site");

    private static string RepoRoot()
    {
        // Walks up from the test binaries to the first folder that holds start.sh. If there is
        // none, dir becomes null and the loop throws.
        var dir = new DirectoryInfo(AppContext.BaseDirectory);
        while (!File.Exists(Path.Combine(dir.FullName, "start.sh")))
            dir = dir.Parent;
        return dir.FullName;
    }

    public static object Scalar(string sql, params object[] values)
    {
        using var connection = new NpgsqlConnection(ConnectionString);
        connection.Open();
        using var command = new NpgsqlCommand(sql, connection);
        // Parameters are named p0, p1 and so on by position, to match @p0 in the SQL, and null is
        // sent as DBNull.
        for (int i = 0; i < values.Length; i++)
            command.Parameters.AddWithValue("p" + i, values[i] ?? DBNull.Value);
        // Only the first value of the result is returned, so updates and deletes give no useful
        // value.
        return command.ExecuteScalar();
    }

    /// <summary>
    /// Takes the lowest module id of the download definition, so an added module with a higher id
    /// does not change it.
    /// </summary>
    public static int ModuleId => (int)Scalar("SELECT min(m.moduleid) FROM modules m JOIN moduledefinitions d ON d.moduledefid = m.moduledefid WHERE d.friendlyname = 'DNNPortal-Download'");

    /// <summary>Empties the module's items, settings and download folder, and the site's mail folder.</summary>
    public static void Reset()
    {
        Scalar("DELETE FROM ralterix_dnnportal_downloads; DELETE FROM modulesettings WHERE moduleid = @p0", ModuleId);
        // Deleting the mail folder lets Mails see only the current test's mails.
        foreach (string folder in new[] { Path.Combine(SiteDir, "App_Data", "Mail"), Path.Combine(SiteDir, "Portals", "0", "DNNPortal-Download") })
            if (Directory.Exists(folder))
                Directory.Delete(folder, true);
    }

    public static void Setting(string name, string value) =>
        Scalar("INSERT INTO modulesettings VALUES (@p0, @p1, @p2) ON CONFLICT (moduleid, settingname) DO UPDATE SET settingvalue = @p2", ModuleId, name, value);

    /// <summary>Adds an item through the module's own procedure; returns its id.</summary>
    public static int AddItem(string name, string description = "", int approved = 1, string fileName = "", string createdBy = "admin",
        string roles = "-1;", DateTime? publish = null, DateTime? expire = null, int log = 0, string authorEmail = "", string image = "")
    {
        // Arguments are positional: the creator is passed twice through @p1, and the publish and
        // expire dates may be null.
        int id = (int)Scalar("SELECT RALTERIX_DNNPortal_Downloads_AddDownloads(@p0, @p1, @p1, @p2, @p3, 'Author', @p4, '1 K', 0, NULL, @p5, @p6, 0, 0, 0, 0, @p7, 1, @p8, @p9, @p10, @p11)",
            ModuleId, createdBy, name, description, authorEmail, image, fileName, approved, roles, publish, expire, log);
        // one second apart, so that the updated dates order them as they were added
        Scalar("UPDATE ralterix_dnnportal_downloads SET updateddate = now() + make_interval(secs => @p0), createddate = now() - make_interval(secs => @p0) WHERE itemid = @p0", id);
        return id;
    }

    /// <summary>Puts a stored file into the user's folder of the download folder; returns its name.</summary>
    public static string Store(string user, string fileName, byte[] content)
    {
        // Files go under the portal's download folder in a subfolder named by user. The rejection
        // test expects the creator's files there.
        string folder = Path.Combine(SiteDir, "Portals", "0", "DNNPortal-Download", user);
        Directory.CreateDirectory(folder);
        File.WriteAllBytes(Path.Combine(folder, fileName), content);
        return fileName;
    }

    /// <summary>
    /// Each .eml file in the mail folder counts as one mail, and there are none while the folder
    /// does not exist.
    /// </summary>
    public static string[] Mails() => Directory.Exists(Path.Combine(SiteDir, "App_Data", "Mail"))
        ? Directory.GetFiles(Path.Combine(SiteDir, "App_Data", "Mail"), "*.eml").Select(File.ReadAllText).ToArray() : [];
}
