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
			int moduleId = Convert.ToInt32(Request.QueryString["moduleID"]);
			// The portal checked the visitor's view rights for this control's own module only.
			if (moduleId != ModuleId)
			{
				Response.StatusCode = 403;
				Response.End();
			}
			RssFeed rss = new RssFeed();
			
			try 	
			{				
				DownloadController objContent = new DownloadController();
				ArrayList objItems = objContent.GetByModules(moduleId, "", "", IS_APPROVED, "", false);
				CommentController objComments = new CommentController();

				rss.Version = RssVersion.RSS20;
				rss.Encoding = Encoding.UTF8;				
				
				// Create a channel
				RssChannel channel1 = new RssChannel();
				
				channel1.Generator = "DNNPortal-Download RSS Generator Version " + System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
				channel1.Docs = "http://backend.userland.com/rss";
				channel1.ManagingEditor = PortalSettings.Email;
				
				ModuleController objModules = new ModuleController();
				channel1.Title = objModules.GetModule(moduleId, TabId).ModuleTitle;
				if (moduleSettings.Description == "")
					channel1.Description = objModules.GetModule(moduleId, TabId).ModuleTitle;
				else
					channel1.Description = Server.HtmlDecode(moduleSettings.Description);

				channel1.Link = new Uri(Utils.checkUriFormat(DotNetNuke.Common.Globals.NavigateURL()));

				channel1.Language = PortalSettings.DefaultLanguage;
				channel1.PubDate = System.DateTime.Now;
				channel1.LastBuildDate = System.DateTime.Now;
				channel1.WebMaster = PortalSettings.Email;
				
				RssSlashComments comments = new RssSlashComments();
				
				foreach (DownloadInfo objItem in objItems) 
				{
					// Create a new RssItem
					RssItem item1 = new RssItem();

					item1.Author = objItem.Author;
					item1.Description = objItem.Description;
					item1.Link = new Uri(Utils.checkUriFormat(DotNetNuke.Common.Globals.NavigateURL(TabId, "", "ItemID=" + objItem.ItemId.ToString())));
					try 
					{
						item1.Guid = new RssGuid();
						item1.Guid.Name = DotNetNuke.Common.Globals.NavigateURL(TabId, "", "ItemID=" + objItem.ItemId.ToString());
						item1.Guid.PermaLink = DBBool.True;
					} 
					catch (Exception exc) 
					{
						Exceptions.ProcessModuleLoadException(this, exc);
					}

					item1.PubDate = objItem.UpdatedDate;
					item1.Title = objItem.Name;
					
					ArrayList objCommentItems = objComments.GetComments(objItem.ItemId);
					RssSlashComment comment = new RssSlashComment(objCommentItems.Count);
					comment.BindTo(item1.GetHashCode());
					comments.Add(comment);

					channel1.Items.Add(item1);
				}

				RssSlashModule slash = new RssSlashModule(comments);
				slash.BindTo(channel1.GetHashCode());
				rss.Modules.Add(slash);
				
				rss.Channels.Add(channel1);
			}
			catch (Exception exc) 
			{
				Exceptions.ProcessModuleLoadException(this, exc);
				return;
			}
			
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
