// Stand-in for the RSS library the module was built against, which cannot be had here: the types
// DownloadRssFeed uses, writing a real RSS 2.0 document with the slash module's comment counts.
using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Xml;

namespace Rss
{
    public enum RssVersion { RSS20 }

    public enum DBBool { False, True, Null }

    public class RssGuid
    {
        public string Name;
        public DBBool PermaLink = DBBool.Null;
    }

    public class RssItem
    {
        public string Title, Description, Author;
        public Uri Link;
        public RssGuid Guid;
        public DateTime PubDate = DateTime.MinValue;
    }

    public class RssChannel
    {
        public string Title, Description, Language, Generator, Docs, ManagingEditor, WebMaster;
        public Uri Link;
        public DateTime PubDate = DateTime.MinValue, LastBuildDate = DateTime.MinValue;
        public ArrayList Items = new ArrayList();
    }

    /// <summary>The slash:comments count of the item it is bound to.</summary>
    public class RssSlashComment
    {
        public RssSlashComment(int comments) { Comments = comments; }
        public int Comments;
        public int BoundTo;
        public void BindTo(int itemHashCode) { BoundTo = itemHashCode; }
    }

    public class RssSlashComments : CollectionBase
    {
        public int Add(RssSlashComment comment) { return List.Add(comment); }
    }

    /// <summary>The slash module (http://purl.org/rss/1.0/modules/slash/) of the channel it is bound to.</summary>
    public class RssSlashModule
    {
        public const string NamespaceUri = "http://purl.org/rss/1.0/modules/slash/";
        public RssSlashModule(RssSlashComments comments) { Comments = comments; }
        public RssSlashComments Comments;
        public int BoundTo;
        public void BindTo(int channelHashCode) { BoundTo = channelHashCode; }
    }

    public class RssFeed
    {
        public RssVersion Version = RssVersion.RSS20;
        public Encoding Encoding = Encoding.UTF8;
        public ArrayList Channels = new ArrayList();
        public ArrayList Modules = new ArrayList();

        /// <summary>
        /// Version is not read and every document says RSS 2.0, unlike the library, which can also
        /// write the older RSS versions.
        /// </summary>
        public void Write(Stream stream)
        {
            var settings = new XmlWriterSettings { Encoding = Encoding, Indent = true };
            using (XmlWriter w = XmlWriter.Create(stream, settings))
            {
                w.WriteStartDocument();
                w.WriteStartElement("rss");
                w.WriteAttributeString("version", "2.0");
                if (Modules.Count > 0)
                    w.WriteAttributeString("xmlns", "slash", null, RssSlashModule.NamespaceUri);
                foreach (RssChannel channel in Channels)
                {
                    w.WriteStartElement("channel");
                    Element(w, "title", channel.Title);
                    Element(w, "link", channel.Link == null ? null : channel.Link.ToString());
                    Element(w, "description", channel.Description);
                    Element(w, "language", channel.Language);
                    Element(w, "managingEditor", channel.ManagingEditor);
                    Element(w, "webMaster", channel.WebMaster);
                    Date(w, "pubDate", channel.PubDate);
                    Date(w, "lastBuildDate", channel.LastBuildDate);
                    Element(w, "generator", channel.Generator);
                    Element(w, "docs", channel.Docs);
                    foreach (RssItem item in channel.Items)
                    {
                        w.WriteStartElement("item");
                        Element(w, "title", item.Title);
                        Element(w, "link", item.Link == null ? null : item.Link.ToString());
                        Element(w, "description", item.Description);
                        Element(w, "author", item.Author);
                        if (item.Guid != null && item.Guid.Name != null)
                        {
                            w.WriteStartElement("guid");
                            if (item.Guid.PermaLink != DBBool.Null)
                                w.WriteAttributeString("isPermaLink", item.Guid.PermaLink == DBBool.True ? "true" : "false");
                            w.WriteString(item.Guid.Name);
                            w.WriteEndElement();
                        }
                        Date(w, "pubDate", item.PubDate);
                        foreach (RssSlashModule module in Modules)
                            if (module.BoundTo == channel.GetHashCode())
                                foreach (RssSlashComment comment in module.Comments)
                                    if (comment.BoundTo == item.GetHashCode())
                                        w.WriteElementString("comments", RssSlashModule.NamespaceUri, comment.Comments.ToString());
                        w.WriteEndElement();
                    }
                    w.WriteEndElement();
                }
                w.WriteEndElement();
                w.WriteEndDocument();
            }
        }

        private static void Element(XmlWriter w, string name, string value)
        {
            if (!string.IsNullOrEmpty(value))
                w.WriteElementString(name, value);
        }

        private static void Date(XmlWriter w, string name, DateTime value)
        {
            if (value != DateTime.MinValue)
                w.WriteElementString(name, value.ToUniversalTime().ToString("r"));
        }
    }
}
