using System.Text.RegularExpressions;

namespace Download.Tests;

public class SettingsTests
{
    [Fact]
    public void SettingsSavedThroughThePageAreStoredShownAgainAndFollowedByTheList()
    {
        Db.Reset();
        foreach (string name in new[] { "Zulu", "Alpha", "Mike" })
            Db.AddItem(name);
        var admin = new Browser("admin");
        admin.Get("/Default.aspx");
        Assert.Equal(["Mike", "Alpha", "Zulu"], admin.Titles());
        admin.Get(System.Net.WebUtility.HtmlDecode(Regex.Match(admin.Html, "href=\"([^\"]*ctl=Module[^\"]*)\"").Groups[1].Value));
        string m = admin.Module;
        Assert.Contains("value=\"5\"", admin.Html);
        Assert.Contains("<option value=\"default\">default</option>", admin.Html.Replace(" selected=\"selected\"", ""));
        admin.PostBack("cmdUpdate", (m + "$txtPageSize", "2"), (m + "$cboDefaultSortOrder", "Title"),
            (m + "$ftbDesktopText$txtDesktopHTML", "<b>Our files</b>"), (m + "$chkRSS", "on"),
            (m + "$chkCommentRoles$0", null), (m + "$chkCommentRoles$2", "2"));
        Assert.DoesNotContain("ctl=", admin.Url);
        Assert.Equal(["Alpha", "Mike"], admin.Titles());
        Assert.Contains("<b>Our files</b>", admin.Html);
        Assert.Contains("btnRSS", admin.Html);
        Assert.Contains("Comments (0)", admin.Html);
        Assert.Equal("Title|2|True", Db.Scalar("SELECT string_agg(settingvalue, '|' ORDER BY settingname) FROM modulesettings WHERE moduleid = @p0 AND settingname IN ('pagesize', 'defaultsortorder', 'rss')", Db.ModuleId));

        Assert.DoesNotContain("Comments (", new Browser().Get("/Default.aspx"));
        Assert.Contains("Comments (0)", new Browser("user").Get("/Default.aspx"));

        admin.Get("/Default.aspx?tabid=1&ctl=Module&mid=" + Db.ModuleId);
        Assert.Contains("value=\"2\"", admin.Html);
        Assert.Contains("<option selected=\"selected\" value=\"Title\">", admin.Html);
        Assert.Contains("&lt;b&gt;Our files&lt;/b&gt;</textarea>", admin.Html);
        Assert.Matches("<input id=\"" + m + "_chkCommentRoles_2\" type=\"checkbox\" name=\"" + Regex.Escape(m + "$chkCommentRoles$2") + "\" checked=\"checked\"", admin.Html);
    }
}
