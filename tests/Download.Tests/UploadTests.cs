/*
 * Tests the upload and edit forms as different users through Browser. Db settings control the
 * upload roles, unmoderated roles, size limit and portal space. Each test checks the stored row,
 * the file on disk, what the list shows and the mails sent. The Upload helper always starts from
 * the list page and clicks its upload button before posting the form. Db.Reset at the start of
 * each test clears the state shared between tests.
 */
namespace Download.Tests;

public class UploadTests
{
    /// <summary>
    /// Uploaded files are kept in a folder per user under the module's portal folder.
    /// </summary>
    private static string ItemFolder(string user) => Path.Combine(Db.SiteDir, "Portals", "0", "DNNPortal-Download", user);

    /// <summary>Opens the upload form from the list's button and saves it with the given fields and files.</summary>
    private static string Upload(Browser browser, string name, params (string Field, string FileName, byte[] Bytes)[] files)
    {
        browser.Get("/Default.aspx");
        // There is no event target; the button's own name/value pair triggers the click, which
        // must land on ctl=UserUpload before the form fields exist.
        browser.PostBack(null, (browser.Module + "$btnUserUpload", "Upload"));
        Assert.Contains("ctl=UserUpload", browser.Url);
        // Field names and file inputs are prefixed with the module's control prefix, and the
        // description is always "about " plus the name.
        return browser.PostBack(browser.Module + "$cmdUpdate", [(browser.Module + "$txtName", name), (browser.Module + "$txtDescription", "about " + name)],
            files.Select(f => (browser.Module + "$" + f.Field, f.FileName, f.Bytes)).ToArray());
    }

    [Fact]
    public void AnUploadByARegisteredUserWaitsWithItsFileOnDiskAndMailsTheModerators()
    {
        Db.Reset();
        // Role lists are semicolon-terminated ids, and this one admits the "user" account.
        Db.Setting("uploadroles", "2;");
        var user = new Browser("user");
        Upload(user, "User file", ("ctlFile", "notes.txt", "some notes"u8.ToArray()));
        // No "ctl=" in the URL means the save returned to the list.
        Assert.DoesNotContain("ctl=", user.Url);
        // The item is not approved yet, so the list hides it.
        Assert.Empty(user.Titles());
        Assert.Equal("0|user|Registered User", Db.Scalar("SELECT approved || '|' || createdbyuser || '|' || author FROM ralterix_dnnportal_downloads"));
        string stored = (string)Db.Scalar("SELECT filename FROM ralterix_dnnportal_downloads");
        // The stored name is the original base name, a middle part, the extension and then
        // ".resources".
        Assert.Matches("^notes\\..+\\.txt\\.resources$", stored);
        Assert.Equal("some notes", File.ReadAllText(Path.Combine(ItemFolder("user"), stored)));
        Assert.True(File.Exists(Path.Combine(Db.SiteDir, "Portals", "0", "DNNPortal-Download", "noimage.jpg")));
        string mail = Assert.Single(Db.Mails());
        Assert.Contains("To: admin@portal.test", mail);
        Assert.Contains("waits for approval", mail);
    }

    [Fact]
    public void UnmoderatedAndModeratorUploadsAreListedAtOnceWithFilesFromTheComputerOrTheServer()
    {
        Db.Reset();
        Db.Setting("uploadroles", "2;");
        // With an unmoderated role the item is approved at once, so it is listed and the mail says
        // "uploaded" instead of asking for approval.
        Db.Setting("unmoderateduploadroles", "2;");
        var user = new Browser("user");
        Upload(user, "Pictured", ("ctlFile", "pdf-guide.pdf", "%PDF guide"u8.ToArray()), ("ctlImage", "cover.png", Convert.FromBase64String(Png)));
        Assert.Equal(["Pictured"], user.Titles());
        Assert.Matches("^pdf-guide\\..+\\.pdf\\.resources$", (string)Db.Scalar("SELECT filename FROM ralterix_dnnportal_downloads"));
        string image = (string)Db.Scalar("SELECT image FROM ralterix_dnnportal_downloads");
        Assert.Matches("^cover\\..+\\.png\\.resources$", image);
        Assert.True(File.Exists(Path.Combine(ItemFolder("user"), image)));
        Assert.Contains("uploaded", Assert.Single(Db.Mails()));

        File.WriteAllText(Path.Combine(Db.SiteDir, "Portals", "0", "shared.txt"), "from the server");
        var admin = new Browser("admin");
        admin.Get("/Default.aspx");
        admin.PostBack(null, (admin.Module + "$btnUserUpload", "Upload"));
        // Choosing cboFile copies a file already in the portal root into the uploader's folder
        // instead of taking a posted file.
        admin.PostBack(admin.Module + "$cmdUpdate", (admin.Module + "$txtName", "Server file"), (admin.Module + "$cboFile", "shared.txt"));
        // The newer item is listed first.
        Assert.Equal(["Server file", "Pictured"], admin.Titles());
        string copied = (string)Db.Scalar("SELECT filename FROM ralterix_dnnportal_downloads WHERE name = 'Server file'");
        Assert.Equal("from the server", File.ReadAllText(Path.Combine(ItemFolder("admin"), copied)));
        // Each upload adds one mail, giving two in total.
        Assert.Equal(2, Db.Mails().Length);
    }

    /// <summary>
    /// These bytes are sent as cover.png so that the image passes the type check.
    /// </summary>
    private const string Png = "iVBORw0KGgoAAAANSUhEUgAAAAQAAAACCAYAAAB/qH1jAAAABGdBTUEAALGPC/xhBQAAAAFzUkdCAK7OHOkAAAAgY0hSTQAAeiYAAICEAAD6AAAAgOgAAHUwAADqYAAAOpgAABdwnLpRPAAAABNJREFUCJlj/M/A8J8BCTAxoAEAPycCAnao/GAAAAAASUVORK5CYII=";

    [Fact]
    public void AForbiddenFileTypeOrAFileOverTheSizeLimitGivesItsMessageAndWritesNothing()
    {
        Db.Reset();
        // The size limit is small enough that a 2000-byte file exceeds it.
        Db.Setting("maxuploadsize", "1");
        Db.Setting("uploadroles", "1;");
        var admin = new Browser("admin");
        Assert.Contains("is of a type that may not be uploaded", Upload(admin, "Program", ("ctlFile", "tool.exe", [1, 2, 3])));
        Assert.Contains("is of a type that may not be uploaded", Upload(admin, "Page", ("ctlFile", "page.htm", "<p>hi</p>"u8.ToArray())));
        Assert.Contains("larger than this module allows", Upload(admin, "Big", ("ctlFile", "big.txt", new byte[2000])));
        // A single oversized image rejects the whole upload, even though the main file is small.
        Assert.Contains("larger than this module allows", Upload(admin, "Big picture", ("ctlFile", "small.txt", [1]), ("ctlImage", "big.png", new byte[2000])));
        Db.Setting("maxuploadsize", "4096");
        // Shrinking the portal's host space makes an upload that passes the raised size limit fail
        // on space, and the finally block restores it because the database is shared.
        Db.Scalar("UPDATE portals SET hostspace = 1 WHERE portalid = 0");
        try
        {
            Assert.Contains("no space left", Upload(admin, "Huge picture", ("ctlFile", "small.txt", [1]), ("ctlImage", "huge.png", new byte[2500000])));
        }
        finally
        {
            Db.Scalar("UPDATE portals SET hostspace = 0 WHERE portalid = 0");
        }
        // No rejected attempt may leave a row or a file behind.
        Assert.Equal(0L, Db.Scalar("SELECT count(*) FROM ralterix_dnnportal_downloads"));
        Assert.Empty(Directory.GetFiles(ItemFolder("admin")));
    }

    [Fact]
    public void AnEditChangesTheRecordReplacesOrKeepsTheFileAndSendsAnUnmoderatedEditBackToWaiting()
    {
        Db.Reset();
        Db.Setting("uploadroles", "2;");
        var user = new Browser("user");
        Upload(user, "Mine", ("ctlFile", "v1.txt", "one"u8.ToArray()));
        int item = (int)Db.Scalar("SELECT itemid FROM ralterix_dnnportal_downloads");
        string first = (string)Db.Scalar("SELECT filename FROM ralterix_dnnportal_downloads");
        // Approving directly through the database function makes the edit start from an approved
        // item.
        Db.Scalar("SELECT RALTERIX_DNNPortal_Downloads_ApproveDownloads(@p0)", item);

        user.Get("/Default.aspx");
        // The edit link is an image button, so the click is posted as .x/.y coordinates.
        user.PostBack(null, (user.TargetInItem("Mine", "hypEdit") + ".x", "1"), (user.TargetInItem("Mine", "hypEdit") + ".y", "1"));
        Assert.Contains("ctl=Edit", user.Url);
        Assert.Contains("value=\"Mine\"", user.Html);
        // a new file with an image that may not be used: nothing changes, the old file stays
        Assert.Contains("is of a type that may not be uploaded", user.PostBack(user.Module + "$cmdUpdate", [],
            [(user.Module + "$ctlFile", "v1b.txt", "one b"u8.ToArray()), (user.Module + "$ctlImage", "notes.txt", "not an image"u8.ToArray())]));
        Assert.Equal(first, Db.Scalar("SELECT filename FROM ralterix_dnnportal_downloads"));
        Assert.Equal("one", File.ReadAllText(Path.Combine(ItemFolder("user"), first)));
        // A successful replacement deletes the old file and sets approved back to 0, because this
        // user has no unmoderated role.
        user.PostBack(user.Module + "$cmdUpdate", [(user.Module + "$txtName", "Mine, renamed")], [(user.Module + "$ctlFile", "v2.txt", "two"u8.ToArray())]);
        string second = (string)Db.Scalar("SELECT filename FROM ralterix_dnnportal_downloads");
        Assert.Equal("Mine, renamed|0", Db.Scalar("SELECT name || '|' || approved FROM ralterix_dnnportal_downloads"));
        Assert.Equal("two", File.ReadAllText(Path.Combine(ItemFolder("user"), second)));
        Assert.False(File.Exists(Path.Combine(ItemFolder("user"), first)));

        var admin = new Browser("admin");
        // The admin opens the edit form directly by URL, and posting without a file keeps the
        // stored file name.
        admin.Get("/Default.aspx?tabid=1&ctl=Edit&mid=" + Db.ModuleId + "&ItemID=" + item);
        admin.PostBack(admin.Module + "$cmdUpdate", (admin.Module + "$txtDescription", "kept file"));
        Assert.Equal(second + "|kept file", Db.Scalar("SELECT filename || '|' || description FROM ralterix_dnnportal_downloads"));
    }
}
