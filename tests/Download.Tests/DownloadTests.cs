/*
 * Exercises file delivery from the download list end to end against a running site. Items are
 * inserted straight into the database, with their files written into the download folder. A
 * Browser then clicks links by posting the page form back, and the test checks the response bodies
 * and headers, the counters and the log rows. Each test starts with Db.Reset, so items, settings,
 * stored files and mails from earlier tests cannot leak in.
 */
using System.Text.RegularExpressions;

namespace Download.Tests;

public class DownloadTests
{
    /// <summary>
    /// Loads the list again before posting back, because TargetInItem searches the current Html for
    /// the item's row. The raw response bytes are returned so binary files compare exactly.
    /// </summary>
    private static byte[] ClickDownload(Browser browser, string title)
    {
        browser.Get("/Default.aspx");
        browser.PostBack(browser.TargetInItem(title, "hypDownload"));
        return browser.Body;
    }

    [Fact]
    public void TheListsDownloadLinkSendsTheFileCountsItAndLogsItWhenAsked()
    {
        Db.Reset();
        // Stored names carry an extra middle part and a .resources suffix. The assertions expect
        // the download to be named without them, so report.1a2b.pdf.resources is sent as
        // report.pdf.
        int logged = Db.AddItem("Logged report", fileName: Db.Store("admin", "report.1a2b.pdf.resources", "%PDF report"u8.ToArray()), log: 1);
        int plain = Db.AddItem("Plain data", fileName: Db.Store("admin", "data.3c4d.dat.resources", [1, 2, 3]), log: 0);

        var anonymous = new Browser();
        Assert.Equal("%PDF report"u8.ToArray(), ClickDownload(anonymous, "Logged report"));
        Assert.Equal("application/pdf", anonymous.Response.Content.Headers.ContentType.MediaType);
        Assert.Equal("report.pdf", anonymous.Response.Content.Headers.ContentDisposition.FileName.Trim('"'));
        var admin = new Browser("admin");
        // The admin's click on the logged item is its second download. That brings both counters
        // to 2 and adds the admin's row to the log after the anonymous one.
        ClickDownload(admin, "Logged report");
        Assert.Equal([1, 2, 3], ClickDownload(admin, "Plain data"));
        Assert.Equal("application/octet-stream", admin.Response.Content.Headers.ContentType.MediaType);
        Assert.Equal("data.dat", admin.Response.Content.Headers.ContentDisposition.FileName.Trim('"'));

        // The plain item is downloaded as well, but with log 0 it must leave no log rows.
        Assert.Equal("2 2", Db.Scalar("SELECT downloads || ' ' || clicks FROM ralterix_dnnportal_downloads WHERE itemid = @p0", logged));
        // Log rows in logid order: the anonymous visitor is recorded as -1, then the admin as the
        // user id 1 the test expects.
        Assert.Equal("-1,1", Db.Scalar("SELECT string_agg(userid::text, ',' ORDER BY logid) FROM ralterix_dnnportal_downloads_logs WHERE itemid = @p0", logged));
        Assert.Equal(0L, Db.Scalar("SELECT count(*) FROM ralterix_dnnportal_downloads_logs WHERE itemid = @p0", plain));
        admin.Get("/Default.aspx");
        // Whitespace is collapsed so the lazy match can span the markup between the title and its
        // download count.
        Assert.Matches("Logged report</span>.*?Downloads: <span class=\"normal\">2</span>", Regex.Replace(admin.Html, "\\s+", " "));
    }

    [Fact]
    public void UsersOutsideTheDownloadRolesGetADisabledLink()
    {
        Db.Reset();
        // Roles "1;" limit downloading to a role the anonymous visitor lacks and the admin holds,
        // as the two assertions expect.
        Db.AddItem("Admins only", fileName: Db.Store("admin", "secret.1.txt.resources", [1]), roles: "1;");
        var anonymous = new Browser();
        anonymous.Get("/Default.aspx");
        Assert.Contains("aspNetDisabled SubHead\">Download (not allowed)", anonymous.Html);
        var admin = new Browser("admin");
        admin.Get("/Default.aspx");
        Assert.DoesNotContain("not allowed", admin.Html);
    }

    [Fact]
    public void TheLogQueriesReturnTheItemsRowsAllOrWithinTheDates()
    {
        Db.Reset();
        int item = Db.AddItem("Logged");
        int other = Db.AddItem("Other");
        // Each log row is added through the module's procedure, whose return value is used as the
        // new logid. The row is then back-dated by daysAgo days, so the date-range query has rows
        // both inside and outside its window.
        foreach (var (id, user, daysAgo) in new[] { (item, 1, 10), (item, -1, 5), (item, 2, 1), (other, 1, 5) })
            Db.Scalar("UPDATE ralterix_dnnportal_downloads_logs SET createddate = now() - make_interval(days => @p0) WHERE logid = @p1",
                daysAgo, Db.Scalar("SELECT RALTERIX_DNNPortal_Downloads_AddLogs(@p0, @p1)", id, user));
        // All three rows of the item come back, and the row of the other item is left out.
        Assert.Equal("1,-1,2", Db.Scalar("SELECT string_agg(userid::text, ',') FROM RALTERIX_DNNPortal_Downloads_GetLogsByItem(@p0)", item));
        // A window from six days ago until now keeps the rows 5 and 1 days old and drops the one
        // 10 days old, leaving users -1 and 2.
        Assert.Equal("-1,2", Db.Scalar("SELECT string_agg(userid::text, ',') FROM RALTERIX_DNNPortal_Downloads_GetLogsByItemDateRange(@p0, @p1, @p2)",
            item, DateTime.Now.AddDays(-6), DateTime.Now));
    }

    [Fact]
    public void ThumbnailsComeAtTheAskedWidthAndImagesAsStored()
    {
        Db.Reset();
        byte[] png = Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAYAAAB/qH1jAAAABGdBTUEAALGPC/xhBQAAAAFzUkdCAK7OHOkAAAAgY0hSTQAAeiYAAICEAAD6AAAAgOgAAHUwAADqYAAAOpgAABdwnLpRPAAAABNJREFUCJlj/M/A8J8BCTAxoAEAPycCAnao/GAAAAAASUVORK5CYII=");
        Db.AddItem("Pictured", image: Db.Store("admin", "pic.1.png.resources", png));
        Db.AddItem("Plain");
        var browser = new Browser();
        browser.Get("/Default.aspx");
        // Takes the thumbnail URL the page rendered for the stored picture and decodes its
        // entities. It then asks for width 40 instead of the 150 in the link.
        string thumbnail = WebUtility(Regex.Match(browser.Html, "src=\"([^\"]*MakeThumbnail[^\"]*pic[^\"]*)\"").Groups[1].Value).Replace("w=150", "w=40");
        byte[] scaled = browser.Bytes(thumbnail);
        Assert.Equal("image/png", browser.Response.Content.Headers.ContentType.MediaType);
        // In a PNG, bytes 16 to 19 hold the IHDR width and bytes 20 to 23 the height, each as a
        // big-endian 32-bit integer. The width must be the asked 40 and the height 20.
        Assert.Equal(40, (scaled[16] << 24) | (scaled[17] << 16) | (scaled[18] << 8) | scaled[19]);
        Assert.Equal(20, (scaled[20] << 24) | (scaled[21] << 16) | (scaled[22] << 8) | scaled[23]);
        // The ViewImage link must serve the stored bytes unchanged.
        Assert.Equal(png, browser.Bytes(WebUtility(Regex.Match(browser.Html, "href=\"([^\"]*ViewImage[^\"]*)\"").Groups[1].Value)));
        // The item without an image gets a thumbnail link to noimage.jpg, which must come back as
        // JPEG.
        string noImage = WebUtility(Regex.Match(browser.Html, "src=\"([^\"]*MakeThumbnail[^\"]*noimage.jpg)\"").Groups[1].Value);
        browser.Bytes(noImage);
        Assert.Equal("image/jpeg", browser.Response.Content.Headers.ContentType.MediaType);
    }

    /// <summary>
    /// Attribute values in the rendered HTML are entity-encoded, as in query strings, so they are
    /// decoded before being requested.
    /// </summary>
    private static string WebUtility(string attribute) => System.Net.WebUtility.HtmlDecode(attribute);
}
