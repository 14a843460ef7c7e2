/*
 * Tests that requesting the install page migrates an older download module into this one. The test
 * builds legacy tables, a module on tab 3 with two items, two comments and three files in the old
 * folder, and then requests Install.aspx. It checks that the module definition is switched, the
 * legacy rows are removed and each file is moved with a ".resources" suffix. It then checks that
 * the migrated items list, show their comments and download. A second pass shows that an item
 * whose file is missing is left in place and the success text is withheld.
 */
namespace Download.Tests;

public class UpgradeTests
{
    /// <summary>
    /// The collection expression spreads the given segments after the fixed prefix, so
    /// Portal("DNNDownload", "user") gives SiteDir/Portals/0/DNNDownload/user.
    /// </summary>
    private static string Portal(params string[] path) => Path.Combine([Db.SiteDir, "Portals", "0", .. path]);

    [Fact]
    public void TheInstallStepMovesAnOlderInstanceWithItsItemsCommentsAndFiles()
    {
        Db.Reset();
        // The legacy tables are created only if absent, and tab 3's modules and old rows are
        // deleted first. Together with ON CONFLICT DO NOTHING, this lets the setup run again on a
        // database left by an earlier run.
        Db.Scalar(@"CREATE TABLE IF NOT EXISTS dnndownload_downloads (itemid serial PRIMARY KEY, moduleid int, createdbyuser text, createddate timestamp,
              updatedbyuser text, updateddate timestamp, name text, description text, author text, authoremail text, filesize text, downloads int,
              previewimage text, image text, filename text, clicks int, ratingvotes int, ratingtotal int, ratingaverage float, approved int,
              showemail int, downloadroles text);
            CREATE TABLE IF NOT EXISTS dnndownload_comments (commentid serial PRIMARY KEY, itemid int, createdbyuser text, createddate timestamp, comment text);
            DELETE FROM modules WHERE tabid = 3; DELETE FROM dnndownload_downloads;
            INSERT INTO tabs VALUES (3, 0, 'Old downloads', -1) ON CONFLICT DO NOTHING;
            INSERT INTO desktopmodules (modulename, friendlyname) VALUES ('DNNDownload', 'DNNDownload') ON CONFLICT DO NOTHING;
            INSERT INTO moduledefinitions (desktopmoduleid, friendlyname) SELECT desktopmoduleid, 'DNNDownload' FROM desktopmodules WHERE modulename = 'DNNDownload'
              ON CONFLICT DO NOTHING;");
        int module = (int)Db.Scalar("INSERT INTO modules (moduledefid, portalid, tabid, moduletitle) SELECT moduledefid, 0, 3, 'Old downloads' FROM moduledefinitions WHERE friendlyname = 'DNNDownload' RETURNING moduleid");
        // The insert template binds @p0 to the module, @p1 to the name, @p2 to the image and @p3
        // to the file name, and gives every item approved = 1 and roles '-1;'.
        string insert = "INSERT INTO dnndownload_downloads (moduleid, createdbyuser, createddate, updatedbyuser, updateddate, name, description, author, authoremail, filesize, " +
            "downloads, previewimage, image, filename, clicks, ratingvotes, ratingtotal, ratingaverage, approved, showemail, downloadroles) " +
            "VALUES (@p0, 'user', now(), 'user', now(), @p1, 'old', 'Old Author', '', '1 K', 3, '', @p2, @p3, 3, 1, 8, 8, 1, 0, '-1;') RETURNING itemid";
        int pictured = (int)Db.Scalar(insert, module, "Old pictured", "old.png", "old.pdf");
        // An empty image gives an item with no picture.
        Db.Scalar(insert, module, "Old plain", "", "plain.zip");
        Db.Scalar("INSERT INTO dnndownload_comments (itemid, createdbyuser, createddate, comment) VALUES (@p0, 'A', now(), 'first'), (@p0, 'B', now(), 'second')", pictured);
        Directory.CreateDirectory(Portal("DNNDownload", "user"));
        File.WriteAllText(Portal("DNNDownload", "user", "old.pdf"), "old pdf");
        File.WriteAllText(Portal("DNNDownload", "user", "old.png"), "old png");
        File.WriteAllText(Portal("DNNDownload", "user", "plain.zip"), "plain zip");

        var browser = new Browser();
        // This first request is what runs the migration.
        Assert.Contains("Custom Upgrade DNNDownload Modules successfuly", browser.Get("/Install.aspx"));

        Assert.Equal("DNNPortal-Download", Db.Scalar("SELECT d.friendlyname FROM modules m JOIN moduledefinitions d ON d.moduledefid = m.moduledefid WHERE m.moduleid = @p0", module));
        // Both legacy tables must be empty, so the summed counts come back as a bigint zero.
        Assert.Equal(0L, Db.Scalar("SELECT (SELECT count(*) FROM dnndownload_downloads) + (SELECT count(*) FROM dnndownload_comments)"));
        foreach (string file in new[] { "old.pdf", "old.png", "plain.zip" })
        {
            Assert.False(File.Exists(Portal("DNNDownload", "user", file)));
            // Each file keeps its user subfolder but moves under the new module folder with
            // ".resources" appended.
            Assert.True(File.Exists(Portal("DNNPortal-Download", "user", file + ".resources")));
        }
        Assert.True(File.Exists(Portal("DNNPortal-Download", "noimage.jpg")));

        // The setting is written for Db.ModuleId and then re-pointed at the migrated module so its
        // comment roles apply on tab 3.
        Db.Setting("commentroles", "-1;");
        Db.Scalar("UPDATE modulesettings SET moduleid = @p0 WHERE moduleid = @p1", module, Db.ModuleId);
        browser.Get("/Default.aspx?tabid=3");
        // Sorting descending makes the check independent of the listing's own order.
        Assert.Equal(["Old plain", "Old pictured"], browser.Titles().Order().Reverse());
        Assert.Contains("Comments (2)", browser.Html);
        browser.PostBack(browser.TargetInItem("Old pictured", "hypComments"));
        Assert.Contains("A said</b><br />first", browser.Html);
        browser.PostBack(browser.TargetInItem("Old plain", "hypDownload"));
        Assert.Equal("plain zip", browser.Html);
        // The download header carries the original name without the ".resources" suffix.
        Assert.Equal("plain.zip", browser.Response.Content.Headers.ContentDisposition.FileName.Trim('"'));
        // Removing the migrated module leaves the next legacy module as the only one on tab 3.
        Db.Scalar("DELETE FROM modules WHERE moduleid = @p0; DELETE FROM modulesettings WHERE moduleid = @p0", module);

        // an item whose file is gone stays behind, and the install step says so instead of success
        module = (int)Db.Scalar("INSERT INTO modules (moduledefid, portalid, tabid, moduletitle) SELECT moduledefid, 0, 3, 'Old downloads' FROM moduledefinitions WHERE friendlyname = 'DNNDownload' RETURNING moduleid");
        Db.Scalar(insert, module, "Old lost", "", "lost.zip");
        // lost.zip was never written to disk, so its item cannot be moved.
        Assert.DoesNotContain("successfuly", browser.Get("/Install.aspx"));
        Assert.Equal("Old lost", Db.Scalar("SELECT name FROM dnndownload_downloads"));
        Db.Scalar("DELETE FROM dnndownload_downloads; DELETE FROM modules WHERE moduleid = @p0", module);
    }
}
