/*
 * Drives the moderation page, where waiting uploads are approved, rejected with a reason, or
 * opened. It checks the resulting database rows, the deleted files and the mails written to the
 * site's mail folder. Rows are found by their title span, and their command links are postback
 * targets read from the __doPostBack calls in the HTML. Further tests cover staying usable when
 * items vanish, and the messages for non-moderators and for an empty list.
 */
using System.Text.RegularExpressions;

namespace Download.Tests;

public class ModerateTests
{
    /// <summary>
    /// Stores files in the folder of "user", since the items below are created by that user.
    /// </summary>
    private static string Store(string fileName, string content) => Db.Store("user", fileName, System.Text.Encoding.UTF8.GetBytes(content));

    private static void Open(Browser admin)
    {
        admin.Get("/Default.aspx");
        // The moderate button is sent as a named value, and the request is expected to land on the
        // Moderate control.
        admin.PostBack(null, (admin.Module + "$btnModerateUploads", "Moderate uploads"));
        Assert.Contains("ctl=Moderate", admin.Url);
    }

    /// <summary>The postback target of a command link in the moderation row of the item named title.</summary>
    private static string Command(Browser browser, string title, string id)
    {
        // Searches only from the item's title onwards. If the title is absent, IndexOf gives -1
        // and Substring throws.
        string row = browser.Html.Substring(browser.Html.IndexOf("<span class=\"Head\">" + title + "</span>"));
        // The argument is wrapped in the encoded quote &#39;, which is why the pattern stops at
        // the first ampersand. The group keeps the full control name ending in $id.
        return Regex.Match(row, "__doPostBack\\(&#39;([^&]*\\$" + id + ")&#39;").Groups[1].Value;
    }

    [Fact]
    public void ModeratorsApproveRejectAndViewWaitingItems()
    {
        Db.Reset();
        Db.AddItem("To approve", approved: 0, createdBy: "user", authorEmail: "user@portal.test", fileName: Store("a.1.txt.resources", "a"));
        Db.AddItem("To reject", approved: 0, createdBy: "user", authorEmail: "user@portal.test", fileName: Store("r.1.txt.resources", "r"), image: Store("r.1.png.resources", "img"));
        Db.AddItem("To view", approved: 0, createdBy: "user", fileName: Store("v.1.txt.resources", "view me"));
        var admin = new Browser("admin");
        Open(admin);
        Assert.Equal(3, Regex.Matches(admin.Html, ">Approve</a>").Count);

        admin.PostBack(Command(admin, "To approve", "btnApprove"));
        Assert.DoesNotContain("To approve", admin.Html);
        // Approving sends exactly one mail, to the author's address.
        string approved = Assert.Single(Db.Mails());
        Assert.Contains("Subject: My Portal: your upload was approved", approved);
        Assert.Contains("To: user@portal.test", approved);

        admin.PostBack(Command(admin, "To reject", "btnReject"));
        // Reject opens a reason box in the row. The send button is then posted with the sibling
        // txtReason field filled in, named by swapping the id suffix.
        string send = Command(admin, "To reject", "btnSendRejection");
        admin.PostBack(send, (send.Replace("btnSendRejection", "txtReason"), "Not a real file"));
        // Of the two items, only the approved one remains. The rejected row is gone, and so are
        // its stored file and image.
        Assert.Equal("To approve", Db.Scalar("SELECT string_agg(name, ',') FROM ralterix_dnnportal_downloads WHERE name LIKE 'To a%' OR name LIKE 'To r%'"));
        Assert.False(File.Exists(Path.Combine(Db.SiteDir, "Portals", "0", "DNNPortal-Download", "user", "r.1.txt.resources")));
        Assert.False(File.Exists(Path.Combine(Db.SiteDir, "Portals", "0", "DNNPortal-Download", "user", "r.1.png.resources")));
        Assert.Contains(Db.Mails(), mail => mail.Contains("your upload was rejected") && mail.Contains("Not a real file"));

        admin.PostBack(Command(admin, "To view", "btnViewFile"));
        // Viewing the file answers with the file's content as the whole response body.
        Assert.Equal("view me", admin.Html);
        admin.Get("/Default.aspx");
        // The list shows only the approved item, since "To view" is still waiting.
        Assert.Equal(["To approve"], admin.Titles());
    }

    [Fact]
    public void TheListStaysUsableWhenItsLastPageEmptiesOrAnotherModeratorRemovedAnItem()
    {
        Db.Reset();
        Db.Setting("pagesize", "2");
        Db.AddItem("Oldest", approved: 0, createdBy: "user");
        int middle = Db.AddItem("Middle", approved: 0, createdBy: "user");
        int newest = Db.AddItem("Newest", approved: 0, createdBy: "user");
        var admin = new Browser("admin");
        Open(admin);
        // Page two shows only Oldest. Approving it empties that page, so the list must fall back
        // to page one.
        admin.PostBack(admin.Module + "$lnkbNext");
        admin.PostBack(Command(admin, "Oldest", "btnApprove"));
        Assert.Contains("Page <b>1</b> of <b>1</b>", admin.Html);
        Assert.Contains("Newest", admin.Html);

        // Deleting Newest straight from the table stands in for another moderator. Approving it
        // from its stale link must drop it without an error.
        Db.Scalar("DELETE FROM ralterix_dnnportal_downloads WHERE itemid = @p0", newest);
        admin.PostBack(Command(admin, "Newest", "btnApprove"));
        Assert.DoesNotContain("Newest", admin.Html);
        admin.PostBack(Command(admin, "Middle", "btnReject"));
        // The rejection is started, and the item is deleted before the reason is sent, so sending
        // must cope with a missing row.
        Db.Scalar("DELETE FROM ralterix_dnnportal_downloads WHERE itemid = @p0", middle);
        string send = Command(admin, "Middle", "btnSendRejection");
        admin.PostBack(send, (send.Replace("btnSendRejection", "txtReason"), "Twice"));
        Assert.Contains("There is nothing to moderate.", admin.Html);
        Assert.DoesNotContain("Error:", admin.Html);
    }

    [Fact]
    public void OthersAreRefusedAndAnEmptyListSaysSo()
    {
        Db.Reset();
        Db.AddItem("Waiting", approved: 0, createdBy: "user");
        var user = new Browser("user");
        // The user requests the Moderate control URL directly, since that user is never shown the
        // button.
        user.Get("/Default.aspx?tabid=1&ctl=Moderate&mid=" + Db.ModuleId);
        Assert.Contains("Only moderators and administrators may moderate uploads.", user.Html);
        Assert.DoesNotContain("Waiting", user.Html);

        // A second reset leaves no waiting items, which is what brings up the empty-list message.
        Db.Reset();
        var admin = new Browser("admin");
        Open(admin);
        Assert.Contains("There is nothing to moderate.", admin.Html);
        admin.PostBack(admin.Module + "$lnkbReturn");
        // The return link leads back to the plain list, with no control in the URL.
        Assert.DoesNotContain("ctl=", admin.Url);
    }
}
