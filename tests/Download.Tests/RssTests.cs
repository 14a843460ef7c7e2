/*
 * Checks the RSS feed control. The feed reached from the list's RSS image button is parsed as XML,
 * and its channel and items are compared with the approved items and their comment counts. A
 * request that names another module's id is expected to be answered with 403 Forbidden and without
 * that module's items.
 */
using System.Xml.Linq;

namespace Download.Tests;

public class RssTests
{
    [Fact]
    public void TheFeedListsTheApprovedItemsWithTheirCommentCounts()
    {
        Db.Reset();
        Db.Setting("rss", "True");
        int discussed = Db.AddItem("Discussed", "talked about");
        Db.AddItem("Quiet", "nothing said");
        Db.AddItem("Waiting", approved: 0);
        Db.Scalar("SELECT RALTERIX_DNNPortal_Downloads_AddComments(@p0, 'A', 'one'); SELECT RALTERIX_DNNPortal_Downloads_AddComments(@p0, 'B', 'two')", discussed);
        var browser = new Browser();
        browser.Get("/Default.aspx");
        browser.PostBack(null, (browser.Module + "$btnRSS.x", "1"), (browser.Module + "$btnRSS.y", "1"));
        Assert.Contains("ctl=RssFeed", browser.Url);

        XNamespace slash = "http://purl.org/rss/1.0/modules/slash/";
        // A leading byte order mark is trimmed before the text is parsed.
        var rss = XDocument.Parse(browser.Html.TrimStart('\uFEFF')).Root;
        Assert.Equal("2.0", rss.Attribute("version").Value);
        var channel = rss.Element("channel");
        Assert.Equal("DNNPortal-Download", channel.Element("title").Value);
        Assert.Equal("en-US", channel.Element("language").Value);
        var items = channel.Elements("item").ToDictionary(i => i.Element("title").Value);
        Assert.Equal(["Discussed", "Quiet"], items.Keys.Order());
        // Comment counts are read from the comments element in the slash namespace.
        Assert.Equal("2", items["Discussed"].Element(slash + "comments").Value);
        Assert.Equal("0", items["Quiet"].Element(slash + "comments").Value);
        Assert.Equal("talked about", items["Discussed"].Element("description").Value);
        Assert.EndsWith("ItemID=" + discussed, items["Discussed"].Element("link").Value);
        Assert.Equal("true", items["Discussed"].Element("guid").Attribute("isPermaLink").Value);
        // The guid must repeat the item's link as its permalink.
        Assert.Equal(items["Discussed"].Element("link").Value, items["Discussed"].Element("guid").Value);
    }

    [Fact]
    public void TheFeedServesOnlyTheModuleThePortalOpenedItFor()
    {
        Db.Reset();
        // Clones the download module's row onto the same tab and definition, so that an item can
        // belong to a second module.
        int other = (int)Db.Scalar("INSERT INTO modules (moduledefid, portalid, tabid, moduletitle) SELECT moduledefid, portalid, tabid, 'Staff files' FROM modules WHERE moduleid = @p0 RETURNING moduleid", Db.ModuleId);
        try
        {
            Db.Scalar("UPDATE ralterix_dnnportal_downloads SET moduleid = @p0 WHERE itemid = @p1", other, Db.AddItem("Staff only"));
            var browser = new Browser();
            // The URL names one module in mid and the other in moduleID. Bytes is used because Get
            // would fail the test on the error status.
            string feed = System.Text.Encoding.UTF8.GetString(browser.Bytes("/Default.aspx?tabid=1&ctl=RssFeed&mid=" + Db.ModuleId + "&moduleID=" + other));
            Assert.Equal(System.Net.HttpStatusCode.Forbidden, browser.Response.StatusCode);
            Assert.DoesNotContain("Staff only", feed);
        }
        finally
        {
            // The extra module is removed even when an assertion fails.
            Db.Scalar("DELETE FROM modules WHERE moduleid = @p0", other);
        }
    }
}
