/*
 * Builds an RSS 2.0 feed of one download module's approved items and writes it as the whole HTTP
 * response in place of the page. Page_Load first rejects requests whose moduleID query value
 * differs from this control's ModuleId. It then loads the items, fills a channel with one entry
 * per item, and attaches a slash-comments module that carries each entry's comment count. If
 * anything fails while building, the error goes to the portal's exception handling and no XML is
 * written.
 */
using System;
using System.Web;
using System.Web.UI.WebControls;
using System.Collections;
using DotNetNuke;
using DotNetNuke.Security;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Modules;
using RALTERIX.DNN.Modules.Download.Business;
using Rss;
using System.Text;

namespace RALTERIX.DNN.Modules.Download
{
	public class DownloadRssFeed : DownloadModuleBase{
		private void Page_Load(object sender, EventArgs e) {      
			// Convert.ToInt32 turns a missing query value (null) into 0, so a request without
			// moduleID fails the check below unless ModuleId is 0.
			int moduleId = Convert.ToInt32(Request.QueryString["moduleID"]);
			// The portal checked the visitor's view rights for this control's own module only.
			if (moduleId != ModuleId)
			{
				// Response.End ends the request here, so no feed is built for another module's id.
				Response.StatusCode = 403;
				Response.End();
			}
			RssFeed rss = new RssFeed();
			
			try 	
			{				
				DownloadController objController = new DownloadController();
				// Only items matching the IS_APPROVED filter go into the feed.
				ArrayList objItems = objController.GetByModules(moduleId, "", "", IS_APPROVED, "", false);
				CommentController objComments = new CommentController();

				rss.Version = RssVersion.RSS20;
				rss.Encoding = Encoding.UTF8;				
				
				// Create a channel
				RssChannel channel = new RssChannel();
				
				// The generator text ends with the running assembly's version number.
				channel.Generator = "DNNPortal-Download RSS Generator Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
				channel.Docs = "http://backend.userland.com/rss";
				channel.ManagingEditor = PortalSettings.Email;
				
				ModuleController objModules = new ModuleController();
				channel.Title = objModules.GetModule(moduleId, TabId).ModuleTitle;
				// An empty description setting falls back to the module title; a set description
				// is stored HTML-encoded and is decoded before use.
				if (moduleSettings.Description == "")
					channel.Description = objModules.GetModule(moduleId, TabId).ModuleTitle;
				else
					channel.Description = Server.HtmlDecode(moduleSettings.Description);

				channel.Link = new Uri(Utils.checkUriFormat(DotNetNuke.Common.Globals.NavigateURL()));

				channel.Language = PortalSettings.DefaultLanguage;
				channel.PubDate = System.DateTime.Now;
				channel.LastBuildDate = System.DateTime.Now;
				channel.WebMaster = PortalSettings.Email;
				
				RssSlashComments comments = new RssSlashComments();
				
				foreach (DownloadInfo objItem in objItems) 
				{
					// Create a new RssItem
					RssItem item = new RssItem();

					item.Author = objItem.Author;
					item.Description = objItem.Description;
					// Each entry links to the current tab with its ItemID as a query parameter;
					// the same URL becomes its permalink GUID below.
					item.Link = new Uri(Utils.checkUriFormat(DotNetNuke.Common.Globals.NavigateURL(TabId, "", "ItemID=" + objItem.ItemId.ToString())));
					try 
					{
						item.Guid = new RssGuid();
						item.Guid.Name = DotNetNuke.Common.Globals.NavigateURL(TabId, "", "ItemID=" + objItem.ItemId.ToString());
						item.Guid.PermaLink = DBBool.True;
					} 
					catch (Exception exc) 
					{
						// A GUID failure is only reported; the entry is still added to the channel
						// without it.
						Exceptions.ProcessModuleLoadException(this, exc);
					}

					item.PubDate = objItem.UpdatedDate;
					item.Title = objItem.Name;
					
					ArrayList objCommentItems = objComments.GetComments(objItem.ItemId);
					// The slash comment holds the item's comment count and is bound to the entry
					// by the entry's hash code, so the writer can attach it to that entry.
					RssSlashComment comment = new RssSlashComment(objCommentItems.Count);
					comment.BindTo(item.GetHashCode());
					comments.Add(comment);

					channel.Items.Add(item);
				}

				RssSlashModule slash = new RssSlashModule(comments);
				// The collected comments form one module bound to the channel by its hash code
				// before being registered on the feed.
				slash.BindTo(channel.GetHashCode());
				rss.Modules.Add(slash);
				
				rss.Channels.Add(channel);
			}
			catch (Exception exc) 
			{
				Exceptions.ProcessModuleLoadException(this, exc);
				// Returning here skips the XML output below, so the page renders normally with the
				// reported error.
				return;
			}
			
			// The buffered page output is cleared so the response body holds only the feed XML,
			// and Response.End stops the rest of the page from rendering.
			Response.Clear();
			Response.ClearContent();
			Response.ContentType = "application/xml";
			rss.Write(Response.OutputStream);
			Response.End();
		}
        
		#region Web Form Designer generated code		
		override protected void OnInit(EventArgs e) 
		{			
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			
			// InitializeComponent wires Page_Load and calls initSettings before base.OnInit, so
			// both are in place before the Load event fires.
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent() {    
			this.Load += new System.EventHandler(this.Page_Load);
			initSettings();
		}
		#endregion
	}

}
