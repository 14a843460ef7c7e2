/*
 * Checks how the item list renders and reacts to postbacks. It covers which approved, current
 * items are shown and in what order, searching, sorting, paging, the single-item view, and which
 * buttons each role sees. Db.AddItem offsets each item's dates by its id in seconds, so the
 * default order puts the last added item first. Several tests post back many times in a row, and
 * each step depends on the page state the one before left.
 */
namespace Download.Tests;

public class ListViewTests
{
    [Fact]
    public void ApprovedItemsShowThroughTheTemplateAndTheSearchFindsNameAndDescription()
    {
        Db.Reset();
        Db.AddItem("Alpha manual", "about the first");
        Db.AddItem("Beta tool", "mentions alpha too");
        Db.AddItem("Gamma guide", "third");
        // The unapproved item matches the search too, so the search results also show that it
        // stays hidden.
        Db.AddItem("Waiting item", "alpha", approved: 0);
        var browser = new Browser();
        browser.Get("/Default.aspx");
        Assert.Equal(["Gamma guide", "Beta tool", "Alpha manual"], browser.Titles());
        Assert.Contains("about the first", browser.Html);

        // The search is posted with the button's name among the values rather than as
        // __EVENTTARGET. The expected results show the match ignores case and covers descriptions.
        browser.PostBack(null, (browser.Module + "$txtSearch", "ALPHA"), (browser.Module + "$btnSearchButton", "Search"));
        Assert.Equal(["Beta tool", "Alpha manual"], browser.Titles());
        browser.PostBack(null, (browser.Module + "$txtSearch", "nothing like it"), (browser.Module + "$btnSearchButton", "Search"));
        Assert.Empty(browser.Titles());
    }

    [Fact]
    public void SortOrdersAndPaging()
    {
        Db.Reset();
        Db.Setting("pagesize", "2");
        int b = Db.AddItem("b second");
        Db.AddItem("c third");
        int a = Db.AddItem("a first");
        // Gives b the most downloads and a the highest average, so the Hits and Rating orders
        // differ from the order of adding.
        Db.Scalar("UPDATE ralterix_dnnportal_downloads SET downloads = 7 WHERE itemid = @p0; UPDATE ralterix_dnnportal_downloads SET ratingaverage = 9 WHERE itemid = @p1", b, a);
        var browser = new Browser();
        browser.Get("/Default.aspx");
        // With page size 2, the default order shows a and c on page one and b alone on page two.
        Assert.Equal(["a first", "c third"], browser.Titles());
        Assert.Contains("Page <b>1</b> of <b>2</b>", browser.Html);
        browser.PostBack(browser.Module + "$lnkNext");
        Assert.Equal(["b second"], browser.Titles());
        Assert.Contains("Page <b>2</b> of <b>2</b>", browser.Html);
        browser.PostBack(browser.Module + "$lnkPrev");
        Assert.Equal(["a first", "c third"], browser.Titles());

        string sort = browser.Module + "$cboSortOrder";
        // AddItem subtracts the item id in seconds from createddate. The first added item, b,
        // therefore has the latest creation date and leads this order.
        Assert.Equal(["b second", "c third"], Sorted(browser, sort, "CreatedDate"));
        Assert.Equal(["a first", "b second"], Sorted(browser, sort, "Title"));
        Assert.Equal(["b second", "a first"], Sorted(browser, sort, "Hits"));
        Assert.Equal(["a first", "c third"], Sorted(browser, sort, "Rating"));
    }

    private static string[] Sorted(Browser browser, string list, string order)
    {
        // Posts the drop-down as its own event target with the chosen value, as an auto-postback
        // list does.
        browser.PostBack(list, (list, order));
        return browser.Titles();
    }

    [Fact]
    public void EachVisitorKeepsTheirOwnSearchPageAndOpenComments()
    {
        Db.Reset();
        Db.Setting("pagesize", "2");
        // Opens comments to role -1, so the anonymous visitor can use the comment links.
        Db.Setting("commentroles", "-1;");
        int alpha = Db.AddItem("Alpha");
        int beta = Db.AddItem("Beta");
        Db.AddItem("Gamma");
        Db.Scalar("SELECT RALTERIX_DNNPortal_Downloads_AddComments(@p0, 'A', 'on alpha'); SELECT RALTERIX_DNNPortal_Downloads_AddComments(@p1, 'B', 'on beta')", alpha, beta);
        var visitor = new Browser();
        visitor.Get("/Default.aspx");
        Assert.Equal(["Gamma", "Beta"], visitor.Titles());

        var admin = new Browser("admin");
        admin.Get("/Default.aspx");
        // The admin searches and opens a comment panel in a separate session. The visitor's next
        // postbacks must still act on the visitor's own page, without the search, which shows that
        // the state is kept per visitor.
        admin.PostBack(null, (admin.Module + "$txtSearch", "beta"), (admin.Module + "$btnSearchButton", "Search"));
        admin.PostBack(admin.TargetInItem("Beta", "hypComments"));
        Assert.Contains("on beta", admin.Html);

        visitor.PostBack(visitor.Module + "$lnkNext");
        Assert.Equal(["Alpha"], visitor.Titles());
        visitor.PostBack(visitor.TargetInItem("Alpha", "hypComments"));
        Assert.Contains("on alpha", visitor.Html);
    }

    [Fact]
    public void OneItemAloneAndBackToAll()
    {
        Db.Reset();
        Db.AddItem("First");
        Db.AddItem("Second");
        var browser = new Browser();
        browser.Get("/Default.aspx");
        // hypView is an image button, so the click is sent as its .x and .y coordinates rather
        // than as an event target.
        browser.PostBack(null, (browser.TargetInItem("First", "hypView") + ".x", "1"), (browser.TargetInItem("First", "hypView") + ".y", "1"));
        Assert.Contains("ItemID=", browser.Url);
        Assert.Equal(["First"], browser.Titles());
        Assert.Contains("MultiPage.gif", browser.Html);
        // Clicking the same image again in the single-item view returns to the full list.
        browser.PostBack(null, (browser.TargetInItem("First", "hypView") + ".x", "1"), (browser.TargetInItem("First", "hypView") + ".y", "1"));
        Assert.DoesNotContain("ItemID=", browser.Url);
        Assert.Equal(["Second", "First"], browser.Titles());
    }

    [Fact]
    public void PublishDatesBindAllButAdministratorsAndEachRoleGetsItsButtons()
    {
        Db.Reset();
        Db.Setting("rss", "True");
        Db.Setting("uploadroles", "2;");
        Db.AddItem("Current", publish: DateTime.Now.AddDays(-1), expire: DateTime.Now.AddDays(1));
        Db.AddItem("Expired", expire: DateTime.Now.AddDays(-1));
        Db.AddItem("Future", publish: DateTime.Now.AddDays(1));
        Db.AddItem("Pending", approved: 0);

        var anonymous = new Browser();
        anonymous.Get("/Default.aspx");
        // Anonymous visitors see only the approved item inside its publish window. The expired,
        // future and pending items stay out.
        Assert.Equal(["Current"], anonymous.Titles());
        Assert.DoesNotContain("btnUserUpload", anonymous.Html);
        Assert.DoesNotContain("btnModerateUploads", anonymous.Html);
        Assert.Contains("btnRSS", anonymous.Html);

        var user = new Browser("user");
        user.Get("/Default.aspx");
        Assert.Contains("btnUserUpload", user.Html);
        Assert.DoesNotContain("btnModerateUploads", user.Html);

        var admin = new Browser("admin");
        admin.Get("/Default.aspx");
        // The administrator's list also includes the expired and future items, but not the pending
        // one. That one is counted on the moderate button instead.
        Assert.Equal(["Future", "Expired", "Current"], admin.Titles());
        Assert.Contains("Moderate uploads (1)", admin.Html);
        Assert.Contains("VISIBLE_OFF.gif", admin.Html);
    }
}
