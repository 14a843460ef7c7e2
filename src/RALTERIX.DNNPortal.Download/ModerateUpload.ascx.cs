/*
 * Lets moderators and administrators review uploaded downloads that are not yet approved, shown in
 * a paged DataGrid. A row can be approved, which marks the item approved and mails the uploader,
 * or rejected: the first Reject click toggles a reason panel, and SendRejection mails the reason,
 * deletes the stored file and image, and deletes the record. dataBinding is the one place that
 * reloads the pending list; every handler that changes data or the page calls it. It clamps the
 * page index, updates the page label and enables or disables the pager links. The sort column
 * lives in a static field, so it is shared by every instance of this control in the application.
 */
using System;
using System.Data;
using System.Drawing;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using DotNetNuke.Services.Localization;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Users;
using DotNetNuke.UI.Skins;
using System.IO;
using DotNetNuke.Entities.Modules;
using RALTERIX.DNN.Modules.Download.Business;

namespace RALTERIX.DNN.Modules.Download
{
	public class ModerateUpload : DownloadModuleBase
	{
		/// <summary>
		/// Grid command names are parsed into these values ignoring case; a command name that
		/// matches none makes Enum.Parse throw.
		/// </summary>
		enum MainGridCommands
		{
			ViewFile,
			Approve,
			Reject,
			SendRejection
		}

		protected System.Web.UI.WebControls.LinkButton lnkbReturn;
		protected System.Web.UI.WebControls.LinkButton lnkbPrev;
		protected System.Web.UI.WebControls.LinkButton lnkbNext;
		protected System.Web.UI.WebControls.Label lblPageIndexText;
		protected System.Web.UI.WebControls.Label lblNoRecords;
		protected System.Web.UI.WebControls.DataGrid dgItem;		
		protected System.Web.UI.WebControls.Table tblMain;
		
		#region Member Variables
		/// <summary>
		/// Being static, this value outlives the request and is the same for every user and module
		/// instance.
		/// </summary>
		public static string sortOrder;
		#endregion

		#region Event Handlers
		private void Page_Load(object sender, EventArgs e)
		{
			// Users outside the configured moderator roles who are not portal administrators see
			// only an access-denied message.
			if (Utils.hasRolePermission(moduleSettings.ModeratorRoles) || PortalSecurity.IsInRole(PortalSettings.AdministratorRoleName)) 
			{           		   
				dgItem.PageSize = Convert.ToInt32(moduleSettings.PageSize);
				dgItem.Visible = true;
				// Set on every request, postbacks included, because instance fields do not survive
				// between requests.
				downloadFolderName = moduleSettings.DownloadFolder;
				if (!Page.IsPostBack) 
				{
					// On first display the list is sorted by update date and starts at page one;
					// postbacks keep the grid's state and rebind only in the handlers.
					sortOrder = "UpdatedDate";
					dgItem.CurrentPageIndex = 0;
					dataBinding();    			   
				}			
			}
			else 
			{    			
				tblMain.Visible = false;				
				Skin.AddModuleMessage(this, Localization.GetString("AccessDenied", LocalResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError);
			}			
		}
                
		public void dgItem_PageIndexChanged(Object source, DataGridPageChangedEventArgs e) 
		{
			dgItem.CurrentPageIndex = e.NewPageIndex;
			dataBinding();
		}

		private void dgItem_ItemCommand(object source, DataGridCommandEventArgs e)
		{									
			// The row template nests the reject panel inside the first cell of the details table;
			// both are located by ID.
			Table tblItemDetails = (Table)e.Item.Cells[0].FindControl("ItemDetailsTable");
			Table tblMsg = (Table)tblItemDetails.Rows[0].Cells[0].FindControl("tblReject");			
			
			DownloadController objController = new DownloadController();
			// The item is loaded before the command runs so its author and file data are still
			// available for mail after approval or deletion; it can be null.
			DownloadInfo objDownload = objController.GetItem(Convert.ToInt32(e.CommandArgument));

			switch ((MainGridCommands) Enum.Parse(typeof(MainGridCommands), e.CommandName, true)) 
			{
				case MainGridCommands.ViewFile:
					DownloadTheFile(Convert.ToInt32(e.CommandArgument));
					break;
				case MainGridCommands.Approve:
					// Approval happens before the mail; the rebind afterwards drops the item from
					// the pending list.
					objController.ApproveDownload(Convert.ToInt32(e.CommandArgument));
					
					string mailMsg = "";
					string mailSubject = "";					
					
					// Send email to the uploader
					if (objDownload != null && objDownload.AuthorEmail != "" )
					{
						// Template placeholders are replaced one by one: [WEBSITE] becomes the
						// item's link on this tab and [CRLF] a newline. The subject is the portal
						// name directly followed by the localized subject text.
						mailMsg = Localization.GetString("msgApproveMailBody", LocalResourceFile);
						mailSubject = Localization.GetString("msgApproveMailSubject", LocalResourceFile);
						mailMsg = mailMsg.Replace("[AUTHOR]", objDownload.Author);
						mailMsg = mailMsg.Replace("[FILENAME]", objDownload.FileName);
						mailMsg = mailMsg.Replace("[PORTALNAME]", PortalSettings.PortalName );
						mailMsg = mailMsg.Replace("[WEBSITE]", DotNetNuke.Common.Globals.NavigateURL ( TabId, "", "ItemID=" + objDownload.ItemId.ToString() ) );
						mailMsg = mailMsg.Replace("[CRLF]", Environment.NewLine );

						DotNetNuke.Common.Globals.SendNotification(this.PortalSettings.Email, objDownload.AuthorEmail, "", PortalSettings.PortalName + mailSubject, mailMsg);
					}

					dataBinding();
					break;
				case MainGridCommands.Reject:					
					// Only the panel's visibility flips; there is no rebind, so the open panel
					// persists through view state.
					if (tblMsg.Visible == false) 
					{
						tblMsg.Visible = true;
					}
					else 
					{
						tblMsg.Visible = false;
					}
					break;
				case MainGridCommands.SendRejection:
					// The reason text box sits in the second row of the reject panel.
					TextBox txtReason = (TextBox)tblMsg.Rows[1].Cells[0].FindControl("txtReason");
					UserController objUser = new UserController();
					// The rejection mail is sent only when this administrator account is found,
					// the item exists and the uploader gave an email address.
					UserInfo objUserInfo = objUser.GetUser(this.PortalId, PortalSettings.AdministratorId);					
					mailMsg = "";
					mailSubject = "";					
					
					if (objDownload != null && objUserInfo != null && objDownload.AuthorEmail != "" )
					{
						mailMsg = Localization.GetString("msgRejectMailBody", LocalResourceFile);
						mailSubject = Localization.GetString("msgRejectMailSubject", LocalResourceFile);
						mailMsg = mailMsg.Replace("[AUTHOR]", objDownload.Author );
						mailMsg = mailMsg.Replace("[FILENAME]", objDownload.FileName );
						mailMsg = mailMsg.Replace("[PORTALNAME]", PortalSettings.PortalName );
						// Unlike approval, [WEBSITE] becomes the portal's domain name rather than
						// an item link; the typed reason is appended after the filled template,
						// followed by a blank line.
						mailMsg = mailMsg.Replace("[WEBSITE]", DotNetNuke.Common.Globals.GetPortalDomainName(this.PortalAlias.HTTPAlias,Request,true));
						mailMsg = mailMsg.Replace("[CRLF]", Environment.NewLine );
						mailMsg = mailMsg + txtReason.Text + Environment.NewLine + Environment.NewLine;

						DotNetNuke.Common.Globals.SendNotification(this.PortalSettings.Email, objDownload.AuthorEmail, "", PortalSettings.PortalName + mailSubject, mailMsg);
					}
					
					// Now delete the file from the filesystem first.					
					try 
					{						
						if (objDownload != null && objDownload.FileName!="") 
						{     						
							// Files are kept in a subfolder per uploader: folder "~/Downloads/",
							// user 5 and file "a.zip" give "~/Downloads/5//a.zip" before mapping.
							// The attributes are reset to Normal first because File.Delete throws
							// on a read-only file.
							String destinationFile = Server.MapPath(moduleSettings.DownloadFolder + objDownload.CreatedByUser + "//" + objDownload.FileName);					
							if (File.Exists(destinationFile)) 
							{
								File.SetAttributes(destinationFile, FileAttributes.Normal);
								File.Delete(destinationFile);
							}
						}

						if (objDownload != null && objDownload.Image!="") 
						{
							// The preview image is removed the same way from the same user
							// subfolder.
							String destinationFile = Server.MapPath(moduleSettings.DownloadFolder + objDownload.CreatedByUser + "//" + objDownload.Image);
							if (File.Exists(destinationFile)) 
							{
								File.SetAttributes(destinationFile, FileAttributes.Normal);
								File.Delete(destinationFile);
							}
						}
					} 
					catch (Exception exc) 
					{
						// A file-system failure is only reported; the database record is still
						// deleted below.
						Exceptions.ProcessModuleLoadException(this, exc);
					}

					objController.Delete(Convert.ToInt32(e.CommandArgument));																			
					dataBinding();
					break;
			}
			
		}

		/// <summary>
		/// Moves one page forward but never past the last page: with PageCount 3 and index 2, the
		/// computed 3 is clamped back to 2.
		/// </summary>
		private void lnkbNext_Click(Object sender, EventArgs e) 
		{
			int currentIndex;
			try 
			{
				currentIndex = dgItem.CurrentPageIndex + 1;
			} 
			catch 
			{
				currentIndex = dgItem.CurrentPageIndex;
			}

			if (currentIndex > (dgItem.PageCount - 1)) 
			{
				currentIndex = (dgItem.PageCount - 1);
			}
			dgItem.CurrentPageIndex = currentIndex;
			dataBinding();
		}

		/// <summary>
		/// Moves one page back, stopping at index 0.
		/// </summary>
		private void lnkbPrev_Click(Object sender, EventArgs e) 
		{
			int currentIndex;

			try 
			{
				currentIndex = dgItem.CurrentPageIndex - 1;
			} 
			catch 
			{
				currentIndex = dgItem.CurrentPageIndex;
			}
            
			if (currentIndex < 0) 
			{
				currentIndex = 0;
			}

			dgItem.CurrentPageIndex = currentIndex;

			dataBinding();
		}
										
		/// <summary>
		/// Fills each data row's template; header, footer and pager rows are skipped. The details
		/// label is built up as HTML from localized captions and the item's fields.
		/// </summary>
		private void dgItem_ItemDataBound(Object sender, DataGridItemEventArgs e) 
		{			
			#region Template Insertion
			if (e.Item.ItemType == ListItemType.AlternatingItem | e.Item.ItemType == ListItemType.Item) 
			{			
				Table tblItem = (Table)e.Item.Cells[0].FindControl("ItemDetailsTable");
					
				LinkButton lnkbViewFile = (LinkButton)tblItem.Rows[0].Cells[0].FindControl("btnViewFile");
										
				DownloadInfo objItem = (DownloadInfo)e.Item.DataItem;
			        
				// The view-file button is hidden for items without a stored file.
				if (objItem.FileName.Length == 0) 
					lnkbViewFile.Visible = false;
									
				Label lblClickToView = (Label)tblItem.Rows[0].Cells[0].FindControl("lblClickToView");
				HyperLink hlImage = (HyperLink)tblItem.Rows[0].Cells[0].FindControl("hlImage");
				hlImage.Target = "_blank";
				// The link opens the full image in a new window, while the image shown is the
				// preview; both paths are built from the image name and the uploader's id.
				hlImage.NavigateUrl = FormatImageURL(objItem.Image, objItem.CreatedByUser);
			        hlImage.ImageUrl = FormatPreviewImageURL(objItem.Image, objItem.CreatedByUser);
				
				// Without an image the caption and link are hidden and the image cell collapses to
				// zero width; otherwise it is 150 pixels wide.
				if (objItem.Image.Length == 0) 
				{
					lblClickToView.Visible = false;
					hlImage.Visible = false;
					tblItem.Rows[0].Cells[0].Width = Unit.Pixel(0);
				} 
				else 
				{
					lblClickToView.Visible = true;
					hlImage.Visible = true;
					tblItem.Rows[0].Cells[0].Width = Unit.Pixel(150);
				}
									
				// The label is assigned only when an author exists; every later part appends to
				// whatever text the label already holds. Author and email are HTML-encoded, while
				// the description passes through the portal's NoScripting input filter.
				Label lblItemDetails = (Label)tblItem.Rows[0].Cells[0].FindControl("lblItemDetails");
									
				//embed data items into the item details label text				
				if (objItem.Author.Length > 0 ) 
					lblItemDetails.Text = "<span class='SubHead'>" + Localization.GetString("defTemplateAuthor", LocalResourceFile) + "</span>" + HttpUtility.HtmlEncode(objItem.Author) + "<br>" ;
				
				// The email line ends with a blank line; an author without an email gets one extra
				// break, which gives the same spacing.
				if (objItem.AuthorEmail.Length > 0 ) 
					lblItemDetails.Text += "<span class='SubHead'>" + Localization.GetString("defTemplateAuthorEmail", LocalResourceFile) + "</span><a href=\"mailto:" + HttpUtility.HtmlEncode(objItem.AuthorEmail) + "\">" + HttpUtility.HtmlEncode(objItem.AuthorEmail) + "</a><br><br>";
				else if (objItem.Author.Length > 0 ) 
					lblItemDetails.Text += "<br>";
					
				// The file size is a string here, and the literal "0" hides the line.
				if (objItem.FileSize != "0") 
					lblItemDetails.Text += "<span class='SubHead'>" + Localization.GetString("defTemplateFileSize", LocalResourceFile) + "</span>" + objItem.FileSize + "<br>";
				
				// A download count of zero hides the downloads line.
				if (objItem.Downloads.ToString() != "0") 
					lblItemDetails.Text += "<span class='SubHead'>" + Localization.GetString("defTemplateDownloads", LocalResourceFile) + "</span>" + objItem.Downloads.ToString() + "<br><br>";
														
				lblItemDetails.Text += "<span class='SubHead'>" + Localization.GetString("defTemplateCreated", LocalResourceFile) + "</span>" + objItem.CreatedDate.ToString() + "<br>";
				lblItemDetails.Text += "<span class='SubHead'>" + Localization.GetString("defTemplateUpdated", LocalResourceFile) + "</span>" + objItem.UpdatedDate.ToString() + "<br><br>";
				
				// An empty description shows the fixed text "No description".
				if (objItem.Description.Length > 0)
					lblItemDetails.Text += "<span class='SubHead'>" + Localization.GetString("defTemplateDescription", LocalResourceFile) + "</span><br>" + new PortalSecurity().InputFilter(objItem.Description, PortalSecurity.FilterFlag.NoScripting);	
				else
					lblItemDetails.Text += "<span class='SubHead'>" + Localization.GetString("defTemplateDescription", LocalResourceFile) + "</span><br>No description";
			}							
			#endregion
		}
		
		private void lnkbReturn_Click(Object sender, EventArgs e) 
		{
			// Returns to the module's normal view; passing true ends the current response.
			Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(), true);
		}
		#endregion
		#region User defined functions
		
		/// <summary>
		/// Reloads the items matching the NOT_APPROVED filter for this module in the current sort
		/// order and refreshes the pager controls.
		/// </summary>
		private void dataBinding() {
			DownloadController objController = new DownloadController();			

			// An empty sort order falls back to the update date.
			if(sortOrder == "") 
			{
				sortOrder = "UpdatedDate";
			}		
			
			try 			
			{
				System.Collections.ArrayList items = objController.GetByModules(ModuleId, "", sortOrder, NOT_APPROVED, "",true);
				// An approval or rejection may have emptied the last page: the new last page shows.
				dgItem.CurrentPageIndex = Math.Min(dgItem.CurrentPageIndex, Math.Max(0, items.Count - 1) / dgItem.PageSize);
				dgItem.DataSource = items;
				dgItem.DataBind();
				
				// Shows the one-based page number against the grid's page count, with localized
				// words between them.
				lblPageIndexText.Text = Localization.GetString("msgPage", LocalResourceFile) + "<b>" + (dgItem.CurrentPageIndex + 1) + "</b>" + Localization.GetString("msgOF", LocalResourceFile) + "<b>" + dgItem.PageCount + "</b>" ;				
				
				// Prev is disabled on the first page and Next on the last, so the click handlers'
				// clamping is seldom reached.
				if (dgItem.CurrentPageIndex == 0) 
				{
					lnkbPrev.Enabled = false;
				} 
				else 
				{
					lnkbPrev.Enabled = true;
				}
				
				if (dgItem.CurrentPageIndex < (dgItem.PageCount - 1)) 
				{
					lnkbNext.Enabled = true;
				} 
				else 
				{
					lnkbNext.Enabled = false;
				}
								
				// An empty page hides the grid and shows the no-records label; Page_Load makes the
				// grid visible again on the next request.
				if (dgItem.Items.Count == 0) 
				{
					dgItem.Visible = false;
					lblNoRecords.Visible = true;		
				}
			} 
			catch (Exception exc) 
			{
				// Load or bind errors go to the portal's module exception handling instead of
				// failing the page.
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}	
		#endregion

		#region Web Form Designer generated code
		/// <summary>
		/// InitializeComponent wires every handler and calls initSettings before base.OnInit, so
		/// all of this is in place before the Load event fires.
		/// </summary>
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
		private void InitializeComponent() 
		{    
			this.Load += new System.EventHandler(this.Page_Load);
			lnkbReturn.Click += new EventHandler(this.lnkbReturn_Click);
			dgItem.ItemDataBound += new DataGridItemEventHandler(this.dgItem_ItemDataBound);
			lnkbPrev.Click += new EventHandler(this.lnkbPrev_Click);
			lnkbNext.Click += new EventHandler(this.lnkbNext_Click);
			dgItem.ItemCommand += new DataGridCommandEventHandler(this.dgItem_ItemCommand);
			dgItem.PageIndexChanged += new DataGridPageChangedEventHandler(this.dgItem_PageIndexChanged);
			initSettings();
		}				
		#endregion				
	}
}
