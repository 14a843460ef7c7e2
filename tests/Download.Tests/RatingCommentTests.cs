/*
 * Covers rating and commenting from the item list. A panel is opened with a click in the item's
 * row, and its Post button is sent with its sibling inputs. Their names are built by swapping the
 * id suffix of the Post button's name. Results are checked in the downloads and comments tables,
 * in the rendered list and in the mails written to the site's mail folder. Each helper reloads the
 * list first, so it works from any page state.
 */
using System.Text.RegularExpressions;

namespace Download.Tests;

public class RatingCommentTests
{
    /// <summary>
    /// Image buttons post as name.x and name.y coordinates, and both are sent so the server sees a
    /// click.
    /// </summary>
    private static void Click(Browser browser, string title, string image) =>
        browser.PostBack(null, (browser.TargetInItem(title, image) + ".x", "1"), (browser.TargetInItem(title, image) + ".y", "1"));

    private static void Rate(Browser browser, string title, string rating)
    {
        browser.Get("/Default.aspx");
        Click(browser, title, "hypRating");
        string post = browser.TargetInItem(title, "hypPostRating");
        var values = new List<(string, string)> { (post, "Post") };
        // A null rating leaves the radio list unset, as a Post without a choice.
        if (rating != null)
            values.Add((post.Replace("hypPostRating", "rbRating"), rating));
        browser.PostBack(null, values.ToArray());
    }

    private static void Comment(Browser browser, string title, string name, string text)
    {
        browser.Get("/Default.aspx");
        browser.PostBack(browser.TargetInItem(title, "hypComments"));
        string post = browser.TargetInItem(title, "hypPostComment");
        var values = new List<(string, string)> { (post, "Post"), (post.Replace("hypPostComment", "txtComment"), text) };
        // A null name leaves the field out, so the name must come from the signed-in account.
        if (name != null)
            values.Add((post.Replace("hypPostComment", "txtUserName"), name));
        browser.PostBack(null, values.ToArray());
    }

    [Fact]
    public void RatingsAddVotesAndMailTheAuthorAndPostWithoutAChoiceChangesNothing()
    {
        Db.Reset();
        Db.Setting("ratingroles", "-1;");
        int item = Db.AddItem("Rated", authorEmail: "author@portal.test");
        var browser = new Browser();
        Rate(browser, "Rated", "7");
        Rate(browser, "Rated", "2");
        // The votes 7 and 2 give 2 votes, a total of 9 and an average of 4.5, which is expected as
        // 5. The third Post has no choice and must change nothing.
        Rate(browser, "Rated", null);
        Assert.Equal("2 9 5", Db.Scalar("SELECT ratingvotes || ' ' || ratingtotal || ' ' || ratingaverage FROM ralterix_dnnportal_downloads WHERE itemid = @p0", item));
        browser.Get("/Default.aspx");
        // The average selects the image default5.gif, which must exist in the module's images
        // folder.
        Assert.Contains("ratings/default/default5.gif", browser.Html);
        Assert.True(File.Exists(Path.Combine(Db.SiteDir, "DesktopModules", "DNNPortal-Download", "images", "ratings", "default", "default5.gif")));
        string[] mails = Db.Mails();
        // Only the two real votes mail the author.
        Assert.Equal(2, mails.Length);
        Assert.All(mails, mail => Assert.Contains("To: author@portal.test", mail));
        Assert.Contains(mails, mail => mail.Contains("rated 7 of 10") && mail.Contains("Subject: My Portal: new rating for Rated"));
    }

    [Fact]
    public void CommentsAreListedAddedWithoutTagsAndCountedAndEmptyOnesAreNot()
    {
        Db.Reset();
        Db.Setting("commentroles", "-1;");
        int item = Db.AddItem("Discussed", authorEmail: "author@portal.test");
        Db.AddItem("Quiet");
        var browser = new Browser();
        // Tags must be stripped while their inner text is kept. The comment with an empty name and
        // the empty comment are both expected to be refused, leaving one row.
        Comment(browser, "Discussed", "Visitor", "Nice <script>alert(1)</script>file");
        Comment(browser, "Discussed", "", "no name");
        Comment(browser, "Discussed", "Visitor", "");
        Assert.Equal("Visitor|Nice alert(1)file", Db.Scalar("SELECT string_agg(createdbyuser || '|' || comment, ',') FROM ralterix_dnnportal_downloads_comments WHERE itemid = @p0", item));
        var user = new Browser("user");
        Comment(user, "Discussed", null, "Second");
        // The signed-in user's comment is expected to carry the account's name, "Registered User".
        Assert.Equal("Registered User|Second", Db.Scalar("SELECT createdbyuser || '|' || comment FROM ralterix_dnnportal_downloads_comments WHERE itemid = @p0 ORDER BY commentid DESC LIMIT 1", item));
        // Get returns the page HTML, so the count is checked on it directly.
        Assert.Contains("Comments (2)", browser.Get("/Default.aspx"));

        browser.PostBack(browser.TargetInItem("Discussed", "hypComments"));
        Assert.Matches("On [^<]* Visitor said</b><br />Nice alert\\(1\\)file", browser.Html);
        string[] mails = Db.Mails();
        // Two mails, one for each stored comment.
        Assert.Equal(2, mails.Length);
        Assert.Contains(mails, mail => mail.Contains("Visitor commented on") && mail.Contains("To: author@portal.test"));
    }

    [Fact]
    public void EditorsEditAndDeleteACommentFromTheGridsEditLink()
    {
        Db.Reset();
        Db.Setting("commentroles", "-1;");
        int item = Db.AddItem("Discussed");
        Db.Scalar("SELECT RALTERIX_DNNPortal_Downloads_AddComments(@p0, 'Visitor', 'Frist'); SELECT RALTERIX_DNNPortal_Downloads_AddComments(@p0, 'Other', 'Keep me')", item);
        var visitor = new Browser();
        visitor.Get("/Default.aspx");
        visitor.PostBack(visitor.TargetInItem("Discussed", "hypComments"));
        // Visitors without edit rights get no EditComment links.
        Assert.DoesNotContain("ctl=EditComment", visitor.Html);

        var admin = new Browser("admin");
        admin.Get("/Default.aspx");
        admin.PostBack(admin.TargetInItem("Discussed", "hypComments"));
        // The edit links are read from the grid and decoded. The first is expected to belong to
        // the first comment added.
        var links = Regex.Matches(admin.Html, "href=\"([^\"]*ctl=EditComment[^\"]*)\"").Select(m => System.Net.WebUtility.HtmlDecode(m.Groups[1].Value)).ToArray();
        Assert.Equal(2, links.Length);
        admin.Get(links[0]);
        Assert.Contains(">Frist</textarea>", Regex.Replace(admin.Html, ">\\s+", ">"));
        admin.PostBack(admin.Module + "$cmdUpdate", (admin.Module + "$txtComment", "First"));
        Assert.Equal("Visitor|First,Other|Keep me", Db.Scalar("SELECT string_agg(createdbyuser || '|' || comment, ',' ORDER BY commentid) FROM ralterix_dnnportal_downloads_comments"));
        // The same link now deletes the edited comment and leaves the other.
        admin.Get(links[0]);
        admin.PostBack(admin.Module + "$cmdDelete");
        Assert.Equal("Other|Keep me", Db.Scalar("SELECT string_agg(createdbyuser || '|' || comment, ',') FROM ralterix_dnnportal_downloads_comments"));
        admin.Get(links[1]);
        // Cancel returns to the list without changing anything.
        admin.PostBack(admin.Module + "$cmdCancel");
        Assert.Equal(["Discussed"], admin.Titles());
        // A registered user who opens an edit link directly is refused.
        Assert.Contains("Only editors and administrators", new Browser("user").Get(links[1]));
    }
}
