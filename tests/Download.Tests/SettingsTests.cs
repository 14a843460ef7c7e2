/*
 * Checks the round trip of the module settings page. Stored settings appear in the form, changes
 * posted through cmdUpdate are saved in modulesettings, and the list follows them at once.
 * Reopening the page then shows the saved values again.
 */
using System.Text.RegularExpressions;

namespace Download.Tests;

public class SettingsTests
{
    [Fact]
    public void SettingsSavedThroughThePageAreStoredShownAgainAndFollowedByTheList()
    {
        Db.Reset();
        // Role 12 is added so it can be chosen for downloads, and the delete at the end removes it
        // again.
        Db.Scalar("INSERT INTO roles VALUES (12, 0, 'Editors') ON CONFLICT DO NOTHING");
        Db.Setting("downloadroles", "12;");
        foreach (string name in new[] { "Zulu", "Alpha", "Mike" })
            Db.AddItem(name);
        var admin = new Browser("admin");
        admin.Get("/Default.aspx");
        Assert.Equal(["Mike", "Alpha", "Zulu"], admin.Titles());
        // Opens the settings page through the link rendered on the list.
        admin.Get(System.Net.WebUtility.HtmlDecode(Regex.Match(admin.Html, "href=\"([^\"]*ctl=Module[^\"]*)\"").Groups[1].Value));
        string m = admin.Module;
        // The page size box is expected to show 5 while no size is stored.
        Assert.Contains("value=\"5\"", admin.Html);
        // The stored download roles "12;" are expected to tick box index 3 and leave index 2
        // unticked.
        Assert.Matches(Box(m, "chkDownloadRoles", 3, true), admin.Html);
        Assert.Matches(Box(m, "chkDownloadRoles", 2, false), admin.Html);
        Assert.Contains("<option value=\"default\">default</option>", admin.Html.Replace(" selected=\"selected\"", ""));
        // Sending null unticks comment box 0, and box 2 is ticked. All other fields are posted as
        // the form shows them.
        admin.PostBack("cmdUpdate", (m + "$txtPageSize", "2"), (m + "$cboDefaultSortOrder", "Title"),
            (m + "$ftbDesktopText$txtDesktopHTML", "<b>Our files</b>"), (m + "$chkRSS", "on"),
            (m + "$chkCommentRoles$0", null), (m + "$chkCommentRoles$2", "2"));
        Assert.DoesNotContain("ctl=", admin.Url);
        // Page size 2 with title order gives the first two titles alphabetically.
        Assert.Equal(["Alpha", "Mike"], admin.Titles());
        Assert.Contains("<b>Our files</b>", admin.Html);
        Assert.Contains("btnRSS", admin.Html);
        Assert.Contains("Comments (0)", admin.Html);
        Assert.Equal("Title|2|True", Db.Scalar("SELECT string_agg(settingvalue, '|' ORDER BY settingname) FROM modulesettings WHERE moduleid = @p0 AND settingname IN ('pagesize', 'defaultsortorder', 'rss')", Db.ModuleId));

        // The new comment roles must show the comment count to the registered user but not to an
        // anonymous visitor.
        Assert.DoesNotContain("Comments (", new Browser().Get("/Default.aspx"));
        Assert.Contains("Comments (0)", new Browser("user").Get("/Default.aspx"));

        admin.Get("/Default.aspx?tabid=1&ctl=Module&mid=" + Db.ModuleId);
        Assert.Contains("value=\"2\"", admin.Html);
        Assert.Contains("<option selected=\"selected\" value=\"Title\">", admin.Html);
        Assert.Contains("&lt;b&gt;Our files&lt;/b&gt;</textarea>", admin.Html);
        Assert.Matches(Box(m, "chkCommentRoles", 2, true), admin.Html);
        Db.Scalar("DELETE FROM roles WHERE roleid = 12");
    }

    /// <summary>The role list's box at index, checked or not.</summary>
    private static string Box(string module, string list, int index, bool isChecked) =>
        "<input id=\"" + module + "_" + list + "_" + index + "\" type=\"checkbox\" name=\"" + Regex.Escape(module + "$" + list + "$" + index) + "\"" + (isChecked ? " checked=\"checked\"" : " value=");
}
