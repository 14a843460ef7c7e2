/*
 * Renders a DotNetNuke module's downloads in a paged DataGrid and handles the row buttons for
 * viewing, editing, downloading, rating and commenting. Each row is built from a text template.
 * Page_Load reads module settings and the visitor's roles, loads three templates with their XML
 * skin files, then binds the grid. Binding raises dgItems_ItemDataBound, which turns each template
 * node into controls, including hidden rating and comment panels. Those controls raise
 * dgItems_ItemCommand on postback, which redirects, toggles a panel, or saves a rating or comment,
 * then rebinds and may send notification mail. Sort order, search text and panel state survive
 * postbacks in view state.
 */
using System;


using System.ComponentModel;

using System.Data;

using System.Drawing;

using System.Web;

using System.Web.UI;

using System.Web.UI.WebControls;

using System.Web.UI.HtmlControls;

using System.Xml;

using DotNetNuke;

using DotNetNuke.Services;

using DotNetNuke.Entities.Modules;

using DotNetNuke.Entities.Modules.Actions;

using DotNetNuke.Entities.Users;

using DotNetNuke.Services.Exceptions;

using DotNetNuke.Security;

using System.IO;

using RALTERIX.DNN.Modules.Download.Business;

using DotNetNuke.Services.Localization;

using Common = DotNetNuke.Common;

namespace RALTERIX.DNN.Modules.Download
{
	/// <summary>
	///		Lists the downloads of the module with ratings and comments.
	/// </summary>
	public abstract class Download : DownloadModuleBase, IActionable, IUpgradeable
	{
		protected Button btnSearchButton;
		protected Button btnUserUpload;
		protected Button btnModerateUploads;
		protected LinkButton lnkPrev;
		protected LinkButton lnkNext;
		protected ImageButton btnRSS;
		protected Label lblDescription;
		protected Label lblSearchError;
		protected Label lblPageIndexText;
		protected TextBox txtSearch;
		protected DropDownList cboSortOrder;
		protected DataGrid dgItems;
		protected Table tblMain;
		protected PlaceHolder PlaceHolder;
		/// <summary>
		/// Pieces of the main template after splitting on '[' and ']'. Even indexes hold literal
		/// HTML and odd indexes name a Skinning.MainSkinNodes value; for example
		/// "&lt;b&gt;[TITLE]&lt;/b&gt;" becomes "&lt;b&gt;", "TITLE", "&lt;/b&gt;". The rating and
		/// comment arrays follow the same layout with their own node enums.
		/// </summary>
		private string[] mainTemplate;
		private string[] ratingTemplate;
		private string[] commentTemplate;
		/// <summary>
		/// Working controls for the row being bound. dgItems_ItemDataBound reassigns all three for
		/// each row, and ParseRatingTemplate and ParseCommentTemplate fill whichever panels were
		/// assigned last, so they only hold meaningful values during that call.
		/// </summary>
		private PlaceHolder plhTemplate;
		private Panel panRatings;
		private Panel panComments;
		// One visitor's rights and view: set for each request, or kept in the page's view state
		// across postbacks, never shared with other visitors.
		private bool isRatingsVisible { get { return ViewState["isRatingsVisible"] as bool? ?? false; } set { ViewState["isRatingsVisible"] = value; } }
		private bool isCommentsVisible { get { return ViewState["isCommentsVisible"] as bool? ?? false; } set { ViewState["isCommentsVisible"] = value; } }
		/// <summary>
		/// Rights recomputed from the module role lists by SetGlobalPermision on every load. While
		/// rows are bound, isDownloadAllowed is then overwritten per row from that item's own
		/// download roles.
		/// </summary>
		private bool isDownloadAllowed;
		private bool isRatingAllowed;
		private bool isCommentAllowed;
		/// <summary>
		/// Static, so one value is held for every instance of this control in the application
		/// domain. They are copied from module settings only on a first, non-postback load, and
		/// dgItems_ItemCommand reads them on later postbacks.
		/// </summary>
		private static bool isRatingNotificationEnabled;
		private static bool isCommentNotificationEnabled;
		private static bool isUploadNotificationEnabled;
		/// <summary>
		/// Not kept in view state. dataBinding sets it true whenever the query string carries
		/// ItemID, and row binding uses it to choose between the single-item button and the
		/// back-to-list button.
		/// </summary>
		private bool isSingleView;
		/// <summary>
		/// Both persist in view state. searchFilterText is cleared on first load and set by the
		/// search button, and both values are passed to GetByModules whenever the list is rebound.
		/// </summary>
		private string sortOrder { get { return (string)ViewState["sortOrder"]; } set { ViewState["sortOrder"] = value; } }
		private string searchFilterText { get { return (string)ViewState["searchFilterText"]; } set { ViewState["searchFilterText"] = value; } }
		/// <summary>
		/// Skin settings read through Skinning.GetSkinValue; LoadTemplates replaces them on each
		/// load. Because they are static, the nested EditCommentColumnTemplate, which holds no
		/// reference to this control, can read mainXmlDocument.
		/// </summary>
		private static XmlDocument ratingXmlDocument;
		private static XmlDocument commentXmlDocument;
		private static XmlDocument mainXmlDocument;
		/// <summary>
		/// Recomputed in Page_Load and passed to every GetByModules call.
		/// </summary>
		bool isAdmin = false;
		/// <summary>
		/// Command names for the buttons created in the rows. Each name is stored as a CommandName
		/// string and parsed back case-insensitively in dgItems_ItemCommand. Parsing goes by name,
		/// so the explicit number on Download plays no part in the shown code.
		/// </summary>
		private enum MainGridCommands
		{
			Edit,
			ShowRating,
			ShowComments,
			ViewSingleItem,
			ViewAllItems,
			PostComment,
			PostRating,
			Download = 10,
		}

		#region Web Form Designer
		/// <summary>
		/// Event wiring and initSettings run during Init, ahead of Page_Load.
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
			this.cboSortOrder.SelectedIndexChanged +=new EventHandler(cboSortOrder_SelectedIndexChanged);
			this.dgItems.PageIndexChanged +=new System.Web.UI.WebControls.DataGridPageChangedEventHandler(this.dgItems_PageIndexChanged);			
			this.dgItems.ItemDataBound += new DataGridItemEventHandler(dgItems_ItemDataBound);
			this.dgItems.ItemCommand += new DataGridCommandEventHandler(this.dgItems_ItemCommand);
			this.lnkNext.Click += new EventHandler(this.lnkNext_Click);
			this.lnkPrev.Click +=new EventHandler(this.lnkPrev_Click);
			this.btnUserUpload.Click += new EventHandler(this.btnUserUpload_Click);
			this.btnModerateUploads.Click +=new EventHandler(this.btnModerateUploads_Click);
			this.btnRSS.Click += new ImageClickEventHandler(this.btnRSS_Click);
			this.btnSearchButton.Click +=new EventHandler(this.btnSearchButton_Click);
			// initialize private variables
			initSettings();			
		}

		#endregion

		#region Page Events
		/// <summary>
		/// Runs on every request, postbacks included. Rights must be set and templates loaded
		/// before dataBinding, because DataBind raises dgItems_ItemDataBound, which reads the
		/// template arrays, XML skins and permission flags. Rebinding on each postback also
		/// rebuilds the dynamic row controls during Load, ahead of postback events such as
		/// ItemCommand.
		/// </summary>
		private void Page_Load(object sender, System.EventArgs e)
		{
			// A description value of NOTSET marks a module that was never configured, and a
			// localized hint for administrators is shown instead.
			try
			{								
				// get the module settings
				if (moduleSettings.Description != "NOTSET")
					lblDescription.Text = Server.HtmlDecode(moduleSettings.Description);
				else
					lblDescription.Text = Localization.GetString("msgAdminInfo", LocalResourceFile);
									
				// A page size that is not numeric throws here. The outer catch reports it, and the
				// rest of this method, grid binding included, is skipped for that request.
				dgItems.PageSize = Convert.ToInt32(moduleSettings.PageSize);
				downloadFolderName = moduleSettings.DownloadFolder;
				// determine if current user has administrator rights
				if (Utils.hasRolePermission(moduleSettings.ModeratorRoles) | PortalSecurity.IsInRole(PortalSettings.AdministratorRoleName))
				{
					// Set when the visitor holds a moderator role or the portal administrator
					// role; the non-short-circuit | evaluates both checks.
					isAdmin = true;
				}
				else
				{
					isAdmin = false;
				}
				// A first load resets the search text, page index and panel state. On postbacks
				// these keep their view-state values.
				if (!Page.IsPostBack)
				{
					searchFilterText = "";
					txtSearch.Text = "";
					dgItems.CurrentPageIndex = 0;
					isRatingsVisible = false;
					isCommentsVisible = false;
					// Only the false case is set here; dataBinding sets isSingleView to true when
					// ItemID is present.
					if (Request.Params["ItemID"] == null)
						isSingleView = false;
					// show/hide buttons
					// administrator rights
					//
					if (Utils.hasRolePermission(moduleSettings.ModeratorRoles) | PortalSecurity.IsInRole(PortalSettings.AdministratorRoleName))
					{
						btnUserUpload.Visible = true;
						btnModerateUploads.Visible = true;
					}
					else
					{
						btnUserUpload.Visible = false;
						btnModerateUploads.Visible = false;
					}
					// set the default sort order
					cboSortOrder.SelectedValue = moduleSettings.SortOrder;
					// The stored sortOrder is read back from the list after selecting the module
					// default, so later binds use the list's value.
					sortOrder = cboSortOrder.SelectedValue;										
					try 
					{
						// This replaces the visibility set just above for the upload button, so
						// that button depends only on UploadRoles. The moderate button keeps the
						// moderator-or-administrator result.
						btnUserUpload.Visible = Utils.hasRolePermission(moduleSettings.UploadRoles);						
						btnRSS.Visible = moduleSettings.Rss;
						btnRSS.ImageUrl = ModulePath + "images/xml.gif";
						// Copied into the static flags only on this first load; postback requests
						// read whatever was last stored there.
						isRatingNotificationEnabled = moduleSettings.RatingNotification;
						isCommentNotificationEnabled = moduleSettings.CommentNotification;
						isUploadNotificationEnabled = moduleSettings.UploadNotification;
					}
					catch (Exception exc)
					{
						DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exc,true);
					}
				}			
				// configure the display
				SetGlobalPermision();
				// Rights are refreshed on every request so they match the current visitor. The
				// templates must be loaded before dataBinding because binding builds the rows from
				// them.
				LoadTemplates();						
				dataBinding();
			}
			catch (Exception exc)
			{
				DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this,exc);
			}
		}

		/// <summary>
		/// Raised after Page_Load has already bound the grid, so the list is bound a second time
		/// with the new order. Resetting to page 0 starts the new order from its first row.
		/// </summary>
		private void cboSortOrder_SelectedIndexChanged(object sender, EventArgs e)
		{	
			sortOrder = cboSortOrder.SelectedItem.Value;
			dgItems.CurrentPageIndex = 0;
			dataBinding();
		}

		/// <summary>
		/// The grid raises this from its own pager. The new index is applied and the data source
		/// fetched again, since DataSource is not kept between requests.
		/// </summary>
		private void dgItems_PageIndexChanged(object source, DataGridPageChangedEventArgs e)
		{
			dgItems.CurrentPageIndex = e.NewPageIndex;
			dataBinding();
		}

		/// <summary>
		/// Builds each data row from mainTemplate; header, footer and pager rows are skipped. Any
		/// exception in a row, including an unknown node name, is reported through
		/// ProcessModuleLoadException and leaves the rest of that row unrendered.
		/// </summary>
		private void dgItems_ItemDataBound(object sender, DataGridItemEventArgs e)
		{
			if (e.Item.ItemType == ListItemType.Item | e.Item.ItemType == ListItemType.AlternatingItem)
			{
				try
				{
					DownloadInfo objDownload = (DownloadInfo)e.Item.DataItem;					
					// With AutoPreview on, an item with no preview image whose file is an image
					// uses the file itself, so the IMAGE and THUMBNAIL nodes below show it. Only
					// the bound object is changed.
					if (moduleSettings.AutoPreview && objDownload.Image == "" && Utils.IsImageFile(PortalSettings, objDownload.FileName))
						// set the preview graphic to the file itself for image files
						objDownload.Image = objDownload.FileName;
					plhTemplate = (PlaceHolder)e.Item.Cells[0].FindControl("PlaceHolder");
					plhTemplate.Visible = true;										
					// Each row gets fresh panels with fixed IDs. The DataGridItem is a naming
					// container, so the IDs do not collide across rows, and dgItems_ItemCommand
					// finds them with FindControl in the row's first cell.
					panRatings = new Panel();
					panRatings.ID = "pnlRatings";
					panRatings.Visible = false;
					panComments = new Panel();
					panComments.ID = "pnlComments";
					panComments.Visible = false;
					if (plhTemplate != null)
					{
						// parse the rating and comment sections
						ParseRatingTemplate(objDownload);
						// Both panels are filled before the main loop, so the RATINGSFORM and
						// COMMENTSFORM nodes insert panels that are already complete.
						ParseCommentTemplate(objDownload);
						// parse the main sections
						for (int i=0;i<=mainTemplate.Length-1;i=i+2)
						{
							// add the text section				
							// add the control
							plhTemplate.Controls.Add(new LiteralControl(mainTemplate[i]));
							// The loop steps by two, adding the literal at i and then the control
							// named at i + 1. For the five pieces "a", "TITLE", "b", "AUTHOR",
							// "c", the passes at 0 and 2 each add a literal and a control. The
							// pass at 4 adds "c" alone, because this check fails when 4 is not
							// less than 4.
							if (i < mainTemplate.Length-1)
							{														
								// Enum.Parse is called with ignoreCase true, so "title" and
								// "TITLE" both match. A name outside MainSkinNodes throws and ends
								// this row's rendering in the catch below.
								switch ((Skinning.MainSkinNodes)System.Enum.Parse(typeof(Skinning.MainSkinNodes),mainTemplate[i+1],true)) 
								{
									case Skinning.MainSkinNodes.EDIT:
										// Edit is offered to the item's creator, matched by login
										// name against CreatedByUser, to users with edit
										// permission on the module, and to portal administrators.
										if (System.Web.HttpContext.Current.User.Identity.Name==objDownload.CreatedByUser | PortalSecurity.HasEditPermissions(ModuleId)  | PortalSecurity.IsInRole(PortalSettings.AdministratorRoleName))
										{		
											// show edit
											ImageButton edit = new ImageButton();
											edit.ID="hypEdit";
											edit.CommandName = MainGridCommands.Edit.ToString();
											edit.CommandArgument = objDownload.ItemId.ToString();
											edit.ImageUrl = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.EDIT.ToString(),"ImageURL","~/images/edit.gif");
											edit.ToolTip = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.EDIT.ToString(),"ToolTip", Localization.GetString("msgSkinToolTipDefEdit", LocalResourceFile));
											edit.EnableViewState = true;											
											plhTemplate.Controls.Add(edit);
										}
										break;
									case Skinning.MainSkinNodes.VIEW:										
										// add the view hyperlink
										ImageButton view = new ImageButton();
										view.ID="hypView";
										// In the list view this button opens the item alone; in
										// the single view it returns to the full list and carries
										// the module id. Either branch also sets the page title
										// when ShowTitle is on, so the last bound row decides the
										// title.
										if (!isSingleView)
										{											
											view.CommandName = MainGridCommands.ViewSingleItem.ToString();
											view.CommandArgument = objDownload.ItemId.ToString();
											view.ImageUrl = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.VIEW.ToString(),"SingleImageURL", ModulePath + "images/SinglePage.gif");
											view.ToolTip = Localization.GetString("msgSkinToolTipDefView", LocalResourceFile);
											if (moduleSettings.ShowTitle)
												BasePage.Title = baseTitle + " > " + ModuleConfiguration.ModuleTitle;
										}
										else
										{											
											view.CommandName = MainGridCommands.ViewAllItems.ToString();
											view.CommandArgument = objDownload.ModuleId.ToString();
											view.ImageUrl = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.VIEW.ToString(),"MultiImageURL",ModulePath + "images/MultiPage.gif");
											view.ToolTip = Localization.GetString("msgSkinToolTipDefAllView", LocalResourceFile);
											if (moduleSettings.ShowTitle)
												BasePage.Title = baseTitle + " > " + objDownload.Name;
										}
										view.EnableViewState = true;										
										plhTemplate.Controls.Add(view);										
										break;
									case Skinning.MainSkinNodes.VISIBLE:
										// add the visible hyperlink
										if (Utils.hasRolePermission(moduleSettings.ModeratorRoles) | PortalSecurity.IsInRole(PortalSettings.AdministratorRoleName))
										{
											System.Web.UI.WebControls.Image visibility = new System.Web.UI.WebControls.Image();
											visibility.ID = "hypVisible";

											// if this item does not have the PublishDate/ExpireDate set, do not display visibility icon, otherwise, display it
											if (objDownload.PublishDate > DateTime.MinValue || objDownload.ExpireDate > DateTime.MinValue)
											{
												if (objDownload.PublishDate <= DateTime.Now && objDownload.ExpireDate >= DateTime.Now)
													visibility.ImageUrl = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.VISIBLE.ToString(),"ONImageURL",ModulePath + "images/VISIBLE_ON.gif");
												else
													visibility.ImageUrl = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.VISIBLE.ToString(),"OFFImageURL",ModulePath + "images/VISIBLE_OFF.gif");
												visibility.ToolTip = Utils.dateRange(objDownload);
											}
											else
												visibility.ImageUrl = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.VISIBLE.ToString(),"NOImageURL", ModulePath + "images/nothing.gif");
											plhTemplate.Controls.Add(visibility);
										}
										break;
									case Skinning.MainSkinNodes.TITLE:										
										// add the title
										Label titleLabel = new Label();
										titleLabel.Text = objDownload.Name;
										titleLabel.CssClass = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.TITLE.ToString(),"CssClass","Head");										
										plhTemplate.Controls.Add(titleLabel);
										break;
									case Skinning.MainSkinNodes.AUTHOR:										
										// add the author label
										Label author = new Label();
										author.Text = objDownload.Author;
										author.CssClass = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.AUTHOR.ToString(),"CssClass","normal");
										plhTemplate.Controls.Add(author);										
										break;
									case Skinning.MainSkinNodes.AUTHOREMAIL:										
										// add the authors email literal
										if (objDownload.ShowEMail == 1)
										{
											// ShowEMail is an integer flag, and only the value 1
											// shows the address.
											LiteralControl authorEmail = new LiteralControl();
											authorEmail.Text = objDownload.AuthorEmail;
											plhTemplate.Controls.Add(authorEmail);										
										}
										break;
									case Skinning.MainSkinNodes.DOWNLOADCOUNT:										
										// add the download count label
										Label downloadCount = new Label();
										downloadCount.Text = objDownload.Downloads.ToString();
										downloadCount.CssClass = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.DOWNLOADCOUNT.ToString(),"CssClass","normal");
										plhTemplate.Controls.Add(downloadCount);										
										break;
									case Skinning.MainSkinNodes.DESCRIPTION:										
										// add the description label
										Label descriptionLabel = new Label();
										descriptionLabel.Text = objDownload.Description;
										descriptionLabel.CssClass = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.DESCRIPTION.ToString(),"CssClass","normal");
										plhTemplate.Controls.Add(descriptionLabel);										
										break;
									case Skinning.MainSkinNodes.FILESIZE:										
										// add the filesize label
										Label fileSizeLabel = new Label();
										fileSizeLabel.Text = objDownload.FileSize;
										fileSizeLabel.CssClass = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.FILESIZE.ToString(),"CssClass","normal");
										plhTemplate.Controls.Add(fileSizeLabel);										
										break;
									case Skinning.MainSkinNodes.CREATEDDATE:										
										// add the createdate label
										Label createDate = new Label();
										createDate.Text = objDownload.CreatedDate.ToString();
										createDate.CssClass = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.CREATEDDATE.ToString(),"CssClass","normal");
										plhTemplate.Controls.Add(createDate);
										break;
									case Skinning.MainSkinNodes.UPDATEDDATE:
										// add the updatedate label
										Label updateDate = new Label();
										updateDate.Text = objDownload.UpdatedDate.ToString();
										updateDate.CssClass = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.UPDATEDDATE.ToString(),"CssClass","normal");
										plhTemplate.Controls.Add(updateDate);
										break;
									case Skinning.MainSkinNodes.IMAGE:
										// add the image url
										plhTemplate.Controls.Add(new LiteralControl(FormatImageURL(objDownload.Image,objDownload.CreatedByUser)));
										break;
									case Skinning.MainSkinNodes.THUMBNAIL:
										// add the thumbnail url
										int width	 = Convert.ToInt32(Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.THUMBNAIL.ToString(),"Width","150"));
										plhTemplate.Controls.Add(new LiteralControl(FormatPreviewImageURL(objDownload.Image, width, objDownload.CreatedByUser)));
										break;
									case Skinning.MainSkinNodes.DOWNLOAD:										
										// Replaces the module-wide right from SetGlobalPermision
										// with this item's own DownloadRoles; administrators pass
										// either way.
										isDownloadAllowed = Utils.hasRolePermission(objDownload.DownloadRoles);
										// Both branches add a button only when the item has a file
										// name. Allowed visitors get an active Download command.
										// Others get the same button disabled, with the
										// no-download text and tooltip.
										if (isDownloadAllowed | PortalSecurity.IsInRole(PortalSettings.AdministratorRoleName))
										{											
											// add the download link
											if (objDownload.FileName != "")
											{
												LinkButton hypDownload = new LinkButton();
												hypDownload.ID = "hypDownload";
												hypDownload.Text = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.DOWNLOAD.ToString(),"Text",Localization.GetString("msgSkinTextDownload", LocalResourceFile));
												hypDownload.CssClass = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.DOWNLOAD.ToString(),"CssClass","SubHead");
												hypDownload.CommandName = MainGridCommands.Download.ToString();
												hypDownload.CommandArgument = objDownload.ItemId.ToString();
												hypDownload.EnableViewState = true;
												hypDownload.ToolTip = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.DOWNLOAD.ToString(),"ToolTip",Localization.GetString("msgSkinToolTipDownload.Text", LocalResourceFile));
												plhTemplate.Controls.Add(hypDownload);											
											}
										}
										else
										{
											// add the don't show link
											if (objDownload.FileName != "")
											{
												LinkButton hypDownload = new LinkButton();
												hypDownload.ID = "hypDownload";
												hypDownload.Text = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.DOWNLOAD.ToString(),"Text",Localization.GetString("msgSkinTextNoDownload", LocalResourceFile));
												hypDownload.CssClass = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.DOWNLOAD.ToString(),"CssClass","SubHead");
												hypDownload.CommandName = MainGridCommands.Download.ToString();
												hypDownload.CommandArgument = objDownload.ItemId.ToString();
												hypDownload.EnableViewState = true;
												hypDownload.Enabled = false;
												hypDownload.ToolTip = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.DOWNLOAD.ToString(),"ToolTip",Localization.GetString("msgSkinToolTipNoDownload.Text", LocalResourceFile));
												plhTemplate.Controls.Add(hypDownload);
											}
										}
										break;
									case Skinning.MainSkinNodes.RATINGS:
										// add the ratings text
										String hypRatingLabel = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.RATINGS.ToString(),"Text",Localization.GetString("msgSkinPromptRatings", LocalResourceFile));
										plhTemplate.Controls.Add(new LiteralControl(hypRatingLabel));
										// add the ratings image
										ImageButton hypRating = new ImageButton();
										hypRating.ID = "hypRating";
										hypRating.CommandName = MainGridCommands.ShowRating.ToString();
										hypRating.CommandArgument = objDownload.ItemId.ToString();
										String imageSet = moduleSettings.RatingsImages;
										// Builds a path per average. With RatingsImages set to
										// "stars" and an average that prints as 4, the path
										// becomes ModulePath + "images/ratings/stars/stars4.gif".
										hypRating.ImageUrl = ModulePath + "images/ratings/" + imageSet + "/" + imageSet + objDownload.RatingAverage.ToString() + ".gif";
										String strRatingToolTip = Localization.GetString("msgSkinToolTipRatings", LocalResourceFile);
										// The [RATINGAVERAGE] and [RATINGVOTES] placeholders in
										// the localized tooltip are filled from the item.
										strRatingToolTip = strRatingToolTip.Replace("[RATINGAVERAGE]", objDownload.RatingAverage.ToString());
										strRatingToolTip = strRatingToolTip.Replace("[RATINGVOTES]", objDownload.RatingVotes.ToString());
										hypRating.ToolTip = strRatingToolTip;
										hypRating.EnableViewState = true;
										plhTemplate.Controls.Add(hypRating);
										break;
									case Skinning.MainSkinNodes.COMMENTS:
										// Shown only with comment rights. The count is appended in
										// parentheses, so a "Comments" label with three comments
										// reads "Comments (3)".
										if (isCommentAllowed)
										{
											// add the comments label
											String hypCommentLabel = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.COMMENTS.ToString(),"Text",Localization.GetString("msgSkinTextComments", LocalResourceFile));
											LinkButton hypCommentCount = new LinkButton();
											hypCommentCount.ID = "hypComments";
											hypCommentCount.Text = hypCommentLabel + " (" + objDownload.CommentCount.ToString() + ")";
											hypCommentCount.CommandName = MainGridCommands.ShowComments.ToString();
											hypCommentCount.CommandArgument = objDownload.ItemId.ToString();
											hypCommentCount.ToolTip = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.COMMENTS.ToString(),"ToolTip",Localization.GetString("msgSkinToolTipComments", LocalResourceFile));
											hypCommentCount.EnableViewState = true;
											plhTemplate.Controls.Add(hypCommentCount);
										}
										break;
									// Both panels are built for every row but attached only when
									// the visitor holds rating or comment rights; an unattached
									// panel never renders.
									case Skinning.MainSkinNodes.RATINGSFORM:										
										// add the ratings form section
										if (isRatingAllowed)										
											plhTemplate.Controls.Add(panRatings);
										break;
									case Skinning.MainSkinNodes.COMMENTSFORM:
										// add the comments form section
										if (isCommentAllowed)
											plhTemplate.Controls.Add(panComments);
										break;
								}
							}
						}
					}					
				}
				catch (Exception exc)
				{
					DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this,exc,true);				
				}
			}
		}

		/// <summary>
		/// Handles every command bubbled up from a row's buttons, including the post buttons inside
		/// the rating and comment panels. The item is fetched first, using the command argument as
		/// its id. The command name is then parsed back into MainGridCommands.
		/// </summary>
		private void dgItems_ItemCommand(object source, DataGridCommandEventArgs e)
		{
			DownloadController objController = new DownloadController();
			CommentController objCommController = new CommentController();
			DownloadInfo objDownload = objController.GetItem(Convert.ToInt32(e.CommandArgument));

			switch ((MainGridCommands)System.Enum.Parse(typeof(MainGridCommands),e.CommandName,true))
			{
				case MainGridCommands.Edit:
					Response.Redirect(EditUrl("ItemID",objDownload.ItemId.ToString(),"Edit"));
					break;
				case MainGridCommands.ViewSingleItem:
					Response.Redirect(Common.Globals.NavigateURL(TabId,"","ItemID=" + objDownload.ItemId.ToString()));
					break;
				case MainGridCommands.ViewAllItems:
					// Clearing isSingleView affects only this request. The redirect to the tab URL
					// without ItemID is what brings back the list.
					isSingleView = false;
					Response.Redirect(Common.Globals.NavigateURL(TabId));
					break;
				// One view-state flag covers the whole grid. When it is false, the clicked row's
				// panel is shown. Otherwise the flag is cleared and the grid rebound, which
				// recreates every panel hidden.
				case MainGridCommands.ShowRating:
					if (isRatingAllowed)
					{
						Panel panRatings = (Panel)e.Item.Cells[0].FindControl("pnlRatings");
						if (!isRatingsVisible)
						{
							panRatings.Visible = true;
							isRatingsVisible = true;
						}
						else
						{
							panRatings.Visible = false;
							isRatingsVisible = false;
							dgItems.DataSource = objController.GetByModules(ModuleId,searchFilterText,sortOrder,IS_APPROVED,"",isAdmin);
							dgItems.DataBind();
						}
					}
					break;
				case MainGridCommands.ShowComments:
					// Opening binds this item's comments into the dgComments grid created by
					// ParseCommentTemplate, whose rows get edit links through
					// CommentGrid_ItemDataBound. Closing rebinds the list, as the ratings case
					// does.
					Panel panComments = (Panel)e.Item.Cells[0].FindControl("pnlComments");
					if (!isCommentsVisible)
					{
						panComments.Visible = true;
						isCommentsVisible = true;
						DataGrid dgComments = (DataGrid)panComments.FindControl("dgComments");
						dgComments.DataSource = objCommController.GetCommentsByItem(Convert.ToInt32(e.CommandArgument));
						dgComments.DataBind();
					}
					else
					{
						panComments.Visible = false;
						isCommentsVisible = false;
						dgItems.DataSource = objController.GetByModules(ModuleId,searchFilterText,sortOrder,IS_APPROVED,"",isAdmin);
						dgItems.DataBind();
					}
					break;
				case MainGridCommands.Download:
					DownloadTheFile(Convert.ToInt32(e.CommandArgument));
					break;
				case MainGridCommands.PostComment:
					// add the comment to the database
					CommentInfo objComment = new CommentInfo();
					Panel pnlComment = (Panel)e.Item.Cells[0].FindControl("pnlComments");
					TextBox txtCommentUserName = (TextBox)pnlComment.FindControl("txtUserName");
					TextBox txtComment = (TextBox)pnlComment.FindControl("txtComment");
					// Tags are stripped and written back into the boxes, so the saved comment and
					// the notification both use the stripped text. Both boxes must still be
					// non-empty for anything to be stored.
					txtCommentUserName.Text = Utils.removeHtmlTags(txtCommentUserName.Text);
					txtComment.Text = Utils.removeHtmlTags(txtComment.Text);
					if (txtCommentUserName.Text.Length > 0 & txtComment.Text.Length > 0)
					{
						objComment.ItemID = objDownload.ItemId;
						objComment.CreatedByUser = txtCommentUserName.Text;
						objComment.Comment = txtComment.Text;
						objCommController.Add(objComment);
						// send e-mail notifcation
						if (isCommentNotificationEnabled)
						{
							// Mail goes out only when comment notifications are on and the item
							// has an author address. The subject, body and footer share
							// placeholders filled from the comment, item and portal, and the
							// footer is appended to the body. The portal name is prefixed to the
							// subject with no separator, so "MySite" and " - new comment" give
							// "MySite - new comment". Only the subject has tags removed; body and
							// footer are sent as Html.
							String[] myMail = Notification.getLocalizedMail(this,DownloadModuleBase.NotificationEmail.CommentEmail);
							String mySubject = HttpUtility.HtmlDecode(Utils.removeHtmlTags(myMail[(int)Notification.MailItems.SUBJECT]));
							String myBody = HttpUtility.HtmlDecode(myMail[(int)Notification.MailItems.BODY]);
							String myFooter = HttpUtility.HtmlDecode(myMail[(int)Notification.MailItems.FOOTER]);
							if (objDownload != null && objDownload.AuthorEmail != "")
							{
								mySubject = mySubject.Replace("[AUTHOR]", txtCommentUserName.Text);
								mySubject = mySubject.Replace("[FILENAME]", objDownload.Name);
								mySubject = mySubject.Replace("[PORTALNAME]", PortalSettings.PortalName);
								mySubject = mySubject.Replace("[WEBSITE]", Common.Globals.NavigateURL(TabId, "","ItemID=" + objDownload.ItemId.ToString()));
								mySubject = mySubject.Replace("[COMMENT]", txtComment.Text);
								mySubject = mySubject.Replace("[PORTALSITE]", Common.Globals.NavigateURL());
								myBody = myBody.Replace("[AUTHOR]", txtCommentUserName.Text);
								myBody = myBody.Replace("[FILENAME]", objDownload.Name);
								myBody = myBody.Replace("[PORTALNAME]", PortalSettings.PortalName);
								myBody = myBody.Replace("[WEBSITE]", Common.Globals.NavigateURL(TabId, "","ItemID=" + objDownload.ItemId.ToString()));
								myBody = myBody.Replace("[COMMENT]", txtComment.Text);
								myBody = myBody.Replace("[PORTALSITE]", Common.Globals.NavigateURL());
								myFooter = myFooter.Replace("[AUTHOR]", txtCommentUserName.Text);
								myFooter = myFooter.Replace("[FILENAME]", objDownload.Name);
								myFooter = myFooter.Replace("[PORTALNAME]", PortalSettings.PortalName);
								myFooter = myFooter.Replace("[WEBSITE]", Common.Globals.NavigateURL(TabId, "","ItemID=" + objDownload.ItemId.ToString()));
								myFooter = myFooter.Replace("[COMMENT]", txtComment.Text);
								myFooter = myFooter.Replace("[PORTALSITE]", Common.Globals.NavigateURL());
								myBody += myFooter;
								Common.Globals.SendNotification(PortalSettings.Email, this.getNotificationEmail(NotificationEmail.CommentEmail,objDownload), "", PortalSettings.PortalName + mySubject, myBody, "", "Html");
							}
						}
					}
					// The list is rebound and the comment flag cleared whether or not a comment
					// was saved, so the panel closes either way.
					dgItems.DataSource = objController.GetByModules(ModuleId,searchFilterText,sortOrder,IS_APPROVED,"",isAdmin);
					dgItems.DataBind();
					isCommentsVisible = false;
					break;
				case MainGridCommands.PostRating:
					// add the rating to the database
					Panel pnlRatings = (Panel)e.Item.Cells[0].FindControl("pnlRatings");
					RadioButtonList rbtnRating = (RadioButtonList)pnlRatings.FindControl("rbRating");
					// SelectedIndex is -1 when no value was picked; then nothing is stored, but
					// the panel still closes below. Picked values range from 0 to 10, as built in
					// ParseRatingTemplate.
					if (rbtnRating.SelectedIndex != -1)
					{
						// update the rating values in the database
						objController.UpdateDownloadRating(objDownload.ItemId,Convert.ToInt32(rbtnRating.SelectedValue));
					// send e-mail notifcation
						if (isRatingNotificationEnabled)
						{
							// Same mail flow as for comments, with [RATING] set to the chosen
							// value and no [AUTHOR] or [COMMENT] placeholders.
							String[] myMail = Notification.getLocalizedMail(this,DownloadModuleBase.NotificationEmail.RatingEmail);
							String mySubject = HttpUtility.HtmlDecode(Utils.removeHtmlTags(myMail[(int)Notification.MailItems.SUBJECT]));
							String myBody = HttpUtility.HtmlDecode(myMail[(int)Notification.MailItems.BODY]);
							String myFooter = HttpUtility.HtmlDecode(myMail[(int)Notification.MailItems.FOOTER]);
							if (objDownload != null && objDownload.AuthorEmail != "")
							{
								mySubject = mySubject.Replace("[FILENAME]", objDownload.Name);
								mySubject = mySubject.Replace("[PORTALNAME]", PortalSettings.PortalName);
								mySubject = mySubject.Replace("[RATING]", rbtnRating.SelectedValue);
								mySubject = mySubject.Replace("[WEBSITE]", Common.Globals.NavigateURL(TabId, "","ItemID=" + objDownload.ItemId.ToString()));
								mySubject = mySubject.Replace("[PORTALSITE]", Common.Globals.NavigateURL());
								myBody = myBody.Replace("[FILENAME]", objDownload.Name);
								myBody = myBody.Replace("[PORTALNAME]", PortalSettings.PortalName);
								myBody = myBody.Replace("[RATING]", rbtnRating.SelectedValue);
								myBody = myBody.Replace("[WEBSITE]", Common.Globals.NavigateURL(TabId, "","ItemID=" + objDownload.ItemId.ToString()));
								myBody = myBody.Replace("[PORTALSITE]", Common.Globals.NavigateURL());
								myFooter = myFooter.Replace("[FILENAME]", objDownload.Name);
								myFooter = myFooter.Replace("[PORTALNAME]", PortalSettings.PortalName);
								myFooter = myFooter.Replace("[RATING]", rbtnRating.SelectedValue);
								myFooter = myFooter.Replace("[WEBSITE]", Common.Globals.NavigateURL(TabId, "","ItemID=" + objDownload.ItemId.ToString()));
								myFooter = myFooter.Replace("[PORTALSITE]", Common.Globals.NavigateURL());
								myBody += myFooter;
								Common.Globals.SendNotification(PortalSettings.Email, this.getNotificationEmail(NotificationEmail.RatingEmail,objDownload), "", PortalSettings.PortalName + mySubject, myBody, "", "Html");
							}
						}
					}
					isRatingsVisible = false;
					dgItems.DataSource = objController.GetByModules(ModuleId,searchFilterText,sortOrder,IS_APPROVED,"",isAdmin);
					dgItems.DataBind();
					break;
			}
		}
		
		/// <summary>
		/// Clamps to the last page. With PageCount 3 and index 2, i becomes 3, which exceeds 2, so
		/// it is set back to 2. The grid is then bound again after Page_Load's own bind.
		/// </summary>
		private void lnkNext_Click(object sender, EventArgs e)
		{			
			int i;
			try
			{
				i = dgItems.CurrentPageIndex+1;
			}
			catch
			{
				i = dgItems.CurrentPageIndex;
			}
			// don't display a page number out of range
			if (i > dgItems.PageCount-1)
				i = dgItems.PageCount-1;
			dgItems.CurrentPageIndex =  i;
			dataBinding();
		}

		/// <summary>
		/// Clamps at the first page. From index 0, i becomes -1 and is reset to 0.
		/// </summary>
		private void lnkPrev_Click(object sender, EventArgs e)
		{			
			int i;
			try
			{
				i = dgItems.CurrentPageIndex-1;
			}
			catch
			{
				i = dgItems.CurrentPageIndex;					
			}
			// don't display a page number out of range
			if (i < 0)
				i = 0;
			dgItems.CurrentPageIndex = i;
			dataBinding();
		}
		#endregion

		#region Control Events
		/// <summary>
		/// EditUrl with the UserUpload control key opens the upload form; the moderate button below
		/// uses the Moderate key instead.
		/// </summary>
		private void btnUserUpload_Click(object sender, System.EventArgs e)
		{
			Response.Redirect(EditUrl("","","UserUpload"));
		}

		private void btnModerateUploads_Click(object sender, System.EventArgs e)
		{
			Response.Redirect(EditUrl("","","Moderate"));
		}

		/// <summary>
		/// Wired to each comment grid by ParseCommentTemplate. The link exists under the ID hypEdit
		/// because the template's DataBinding handler names it, and a DataGrid binds an item's
		/// child controls before raising ItemDataBound. The link targets the EditComment control
		/// for this CommentID and is visible only to users with edit permission or to
		/// administrators.
		/// </summary>
		private void CommentGrid_ItemDataBound(System.Object sender, System.Web.UI.WebControls.DataGridItemEventArgs e) 
		{
			if (e.Item.ItemType == ListItemType.Item | e.Item.ItemType == ListItemType.AlternatingItem)
			{
				int commentID = Convert.ToInt32(DataBinder.Eval(e.Item.DataItem, "CommentID"));
				HyperLink edit = (HyperLink)e.Item.Cells[0].FindControl("hypEdit");
				if (edit != null)
				{
					edit.NavigateUrl = EditUrl("CommentID",commentID.ToString(),"EditComment");
					if (PortalSecurity.HasEditPermissions(ModuleId) | PortalSecurity.IsInRole(PortalSettings.AdministratorRoleName))
						edit.Visible = true;
					else
						edit.Visible = false;
				}
			}
		}	

		/// <summary>
		/// Redirects to the RssFeed control, passing this module's id.
		/// </summary>
		private void btnRSS_Click(object sender, System.Web.UI.ImageClickEventArgs e)
		{
			Response.Redirect(EditUrl("moduleID",ModuleId.ToString(),"RssFeed"));
		}

		/// <summary>
		/// Stores the trimmed search text in view state and starts from page 0. The grid is bound
		/// again after Page_Load's bind.
		/// </summary>
		private void btnSearchButton_Click(object sender, System.EventArgs e)
		{
			searchFilterText = txtSearch.Text.Trim();
			dgItems.CurrentPageIndex = 0;
			dataBinding();
		}

		#endregion

		#region User defined methods
		/// <summary>
		/// Each right comes from the module's own role list for downloading, commenting or rating.
		/// </summary>
		private void SetGlobalPermision()
		{			
			isDownloadAllowed = Utils.hasRolePermission(moduleSettings.DownloadRoles);
			isCommentAllowed = Utils.hasRolePermission(moduleSettings.CommentRoles );
			isRatingAllowed = Utils.hasRolePermission(moduleSettings.RatingRoles);
		}

		/// <summary>
		/// Loads the main, rating and comment templates in turn. getLocalizedTemplate yields two
		/// paths: index 0 is the bracketed text template and index 1 is its XML skin. Each template
		/// has its own try block, so a template that fails to load is reported and leaves only its
		/// own array unset, while the others still load. The reader is closed in each finally
		/// block.
		/// </summary>
		private void LoadTemplates()
		{
			// Load the Main skin template
			string delimStr = "[]";
			// Splitting on both '[' and ']' gives the alternating literal and node-name layout
			// that the parsers expect.
			char [] delimiter = delimStr.ToCharArray();
			string skin;
			System.IO.StreamReader skinCTL = null;
			string[] templateLoc = {"",""};
			skin = "";
			try
			{
				templateLoc = Skinning.getLocalizedTemplate(this, Skinning.SkinningTemplates.MainTemplate);
				skinCTL = new System.IO.StreamReader(templateLoc[0]);
				skin = skinCTL.ReadToEnd();
				mainXmlDocument = new XmlDocument();
				mainXmlDocument.Load(templateLoc[1]);
				mainTemplate = skin.Split(delimiter);
			}
			catch (Exception exc) 
			{
				skin = Localization.GetString("msgErrLoadTemplate", LocalResourceFile);
				DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(skin, this, exc);
			}
			finally 
			{
				if (skinCTL != null)
					skinCTL.Close();
			}
			// Load the Rating skin template
			skin = "";
			try
			{
				templateLoc = Skinning.getLocalizedTemplate(this, Skinning.SkinningTemplates.RatingTemplate);
				skinCTL = new System.IO.StreamReader(templateLoc[0]);
				skin = skinCTL.ReadToEnd();
				ratingXmlDocument = new XmlDocument();
				ratingXmlDocument.Load(templateLoc[1]);
				ratingTemplate = skin.Split(delimiter);
			}
			catch (Exception exc)
			{
				skin = Localization.GetString("msgErrLoadRatingTemplate", LocalResourceFile);
				DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(skin, this, exc);
			}
			finally 
			{
				if (skinCTL != null)
					skinCTL.Close();
			}
			// Load the Comment skin template
			skin = "";
			try
			{
				templateLoc = Skinning.getLocalizedTemplate(this, Skinning.SkinningTemplates.CommentTemplate);
				skinCTL = new System.IO.StreamReader(templateLoc[0]);
				skin = skinCTL.ReadToEnd();
				commentXmlDocument = new XmlDocument();
				commentXmlDocument.Load(templateLoc[1]);
				commentTemplate = skin.Split(delimiter);
			}
			catch (Exception exc)
			{
				skin = Localization.GetString("msgErrLoadCommentTemplate", LocalResourceFile);
				DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(skin, this,exc);
			}
			finally 
			{
				if (skinCTL != null)
					skinCTL.Close();
			}
			}	
																
		/// <summary>
		/// Chooses the data source, binds, then refreshes the page label, the pager links and the
		/// unapproved count on the moderate button. An empty sort order falls back to the module
		/// default. An ItemID in the query string switches to the single-item source; a non-numeric
		/// value there throws and is reported by the catch.
		/// </summary>
		private void dataBinding()
		{
			DownloadController objDLController = new DownloadController();
			Int32 unapprovedCount;
			if (sortOrder == "")
				sortOrder = moduleSettings.SortOrder;
			try
			{
				// are we on a single item view?
				if (Request.Params["ItemID"] != null)
				{
					isSingleView = true;
					int itemID = int.Parse(Request.Params["ItemID"]);
					dgItems.DataSource = objDLController.GetSingleItem(itemID,IS_APPROVED);
				}
				else
					dgItems.DataSource = objDLController.GetByModules(ModuleId,searchFilterText,sortOrder,IS_APPROVED,"",isAdmin);
				dgItems.DataBind();
				if (lblSearchError.Text.Length > 0)
					lblSearchError.Visible = true;
				else
					lblSearchError.Visible = false;
				// Page numbers are shown one-based, so index 1 of 5 pages shows 2 and 5 in bold
				// between the localized msgPage and msgOF words.
				lblPageIndexText.Text = Localization.GetString("msgPage", this.LocalResourceFile) + "<b>" + (dgItems.CurrentPageIndex+1).ToString() + "</b>" + Localization.GetString("msgOF", this.LocalResourceFile) + "<b>" + dgItems.PageCount.ToString() + "</b>";
				// Prev is turned off on the first page and Next on the last. With five pages,
				// index 4 fails 4 < 4, which disables Next.
				if (dgItems.CurrentPageIndex == 0)
					lnkPrev.Enabled = false;
				else
					lnkPrev.Enabled = true;
				if (dgItems.CurrentPageIndex < dgItems.PageCount-1)
					lnkNext.Enabled =true;
				else
					lnkNext.Enabled =false;
			}
			catch (Exception exc)
			{
				DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this,exc,true);
			}
			try
			{
				// A second query with NOT_APPROVED counts the items awaiting moderation for the
				// button text, such as "(2)". Any failure counts as zero.
				unapprovedCount = objDLController.GetByModules(ModuleId,"","UpdateDate",NOT_APPROVED,"",isAdmin).Count;
			}
			catch
			{
				unapprovedCount = 0;
			}
			btnModerateUploads.Text = Localization.GetString("msgModerateUpload", LocalResourceFile) + " (" + unapprovedCount.ToString() + ")";
					
		}				
		
		/// <summary>
		/// Fills panRatings for the current row with nodes from RatingSkinNodes, using the same
		/// even/odd walk as the main template. An unknown node name throws and is reported, leaving
		/// the panel partly filled.
		/// </summary>
		private void ParseRatingTemplate(DownloadInfo pDownload)
		{
			try
			{
				for (int i=0;i<=ratingTemplate.Length-1;i=i+2)
				{
					// add the text section				
					// add the control
					panRatings.Controls.Add(new LiteralControl(ratingTemplate[i]));
					if (i < ratingTemplate.Length-1)
					{						
						switch ((Skinning.RatingSkinNodes)System.Enum.Parse(typeof(Skinning.RatingSkinNodes),ratingTemplate[i+1],true))
						{
							// add the ratings vote count
							case Skinning.RatingSkinNodes.VOTES:
								Label ratingVotes = new Label();
								ratingVotes.Text = pDownload.RatingVotes.ToString();
								ratingVotes.CssClass = Skinning.GetSkinValue(ratingXmlDocument,Skinning.RatingSkinNodes.VOTES.ToString(),"CssClass","normal");								
								panRatings.Controls.Add(ratingVotes);
								break;
								// add the rating total							
							case Skinning.RatingSkinNodes.TOTAL:
								Label ratingTotal = new Label();
								ratingTotal.Text = pDownload.RatingTotal.ToString();
								ratingTotal.CssClass = Skinning.GetSkinValue(ratingXmlDocument,Skinning.RatingSkinNodes.TOTAL.ToString(),"CssClass","normal");								
								panRatings.Controls.Add(ratingTotal);
								break;
								// add the ratings average
							case Skinning.RatingSkinNodes.AVERAGE:
								Label ratingAverage = new Label();
								ratingAverage.Text = pDownload.RatingAverage.ToString();
								ratingAverage.CssClass = Skinning.GetSkinValue(ratingXmlDocument,Skinning.RatingSkinNodes.AVERAGE.ToString(),"CssClass","normal");								
								panRatings.Controls.Add(ratingAverage);
								break;
								// add the rating radio buttons
							case Skinning.RatingSkinNodes.RADIOBUTTONS:								
								RadioButtonList rateButton = new RadioButtonList();
								rateButton.ID = "rbRating";
								rateButton.CssClass = Skinning.GetSkinValue(ratingXmlDocument,Skinning.RatingSkinNodes.RADIOBUTTONS.ToString(),"CssClass","normal");								
								// The skin's RepeatDirection string is parsed without ignoreCase,
								// so it must match an enum name such as Horizontal exactly.
								rateButton.RepeatDirection = (RepeatDirection)System.Enum.Parse(typeof(RepeatDirection),Skinning.GetSkinValue(ratingXmlDocument,Skinning.RatingSkinNodes.RADIOBUTTONS.ToString(),"RepeatDirection","Horizontal"));								
								rateButton.EnableViewState = true;
								// Eleven choices, 0 through 10 inclusive, each with text equal to
								// its value.
								for (int x=0;x<=10;x++)
								{
									ListItem li = new ListItem();
									li.Text = x.ToString();
									li.Value = x.ToString();
									rateButton.Items.Add(li);
								}
								panRatings.Controls.Add(rateButton);
								break;
								// add the post rating button
							case Skinning.RatingSkinNodes.POSTBUTTON:
								// The button sits inside the grid row, so its PostRating command
								// bubbles to dgItems_ItemCommand with the item id as argument.
								Button hypPostRating = new Button();
								hypPostRating.ID = "hypPostRating";
								hypPostRating.Text = Skinning.GetSkinValue(ratingXmlDocument,Skinning.RatingSkinNodes.POSTBUTTON.ToString(),"Text",Localization.GetString("msgSkinTextPostRating", LocalResourceFile));
								hypPostRating.CssClass = Skinning.GetSkinValue(ratingXmlDocument,Skinning.RatingSkinNodes.POSTBUTTON.ToString(),"CssClass","normal");								
								hypPostRating.CommandName = MainGridCommands.PostRating.ToString();
								hypPostRating.CommandArgument = pDownload.ItemId.ToString();
								hypPostRating.EnableViewState = true;
								hypPostRating.ToolTip = Skinning.GetSkinValue(ratingXmlDocument,Skinning.RatingSkinNodes.POSTBUTTON.ToString(),"ToolTip",Localization.GetString("msgSkinToolTipPostRating", LocalResourceFile));
								panRatings.Controls.Add(hypPostRating);
								break;
						}
					}
				}
			}
			catch (Exception exc) 
			{
				DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this,exc,true);
			}
		}

		/// <summary>
		/// Fills panComments for the current row with nodes from CommentSkinNodes, walking the
		/// template the same way the other parsers do.
		/// </summary>
		private void ParseCommentTemplate(DownloadInfo pDownload)
		{
			try
			{
				for (int i=0;i<=commentTemplate.Length-1;i=i+2)
				{
					// add the text section				
					// add the control
					panComments.Controls.Add(new LiteralControl(commentTemplate[i]));
					if (i < commentTemplate.Length-1)
					{						
						switch ((Skinning.CommentSkinNodes)System.Enum.Parse(typeof(Skinning.CommentSkinNodes),commentTemplate[i+1],true))
						{
							// add the number of comments
							case Skinning.CommentSkinNodes.COUNT:								
								Label commentCount = new Label();
								commentCount.Text = pDownload.CommentCount.ToString();
								commentCount.CssClass = Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.COUNT.ToString(),"CssClass","normal");								
								panComments.Controls.Add(commentCount);
								break;
								// add the comment grid
							case Skinning.CommentSkinNodes.GRID:
								// The comment grid starts empty; dgItems_ItemCommand binds it when
								// a ShowComments command opens the panel. It has a 12-pixel edit
								// column and a comment column. The later Width from the skin
								// replaces the first 100% setting.
								DataGrid commentGrid = new DataGrid();
								commentGrid.ID = "dgComments";
								commentGrid.Width = Unit.Parse("100%");
								commentGrid.ShowHeader = false;
								commentGrid.AutoGenerateColumns = false;
								commentGrid.CssClass = Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.GRID.ToString(),"CssClass","normal");								
								commentGrid.BorderColor = ColorTranslator.FromHtml(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.GRID.ToString(),"BorderColor","black"));
								commentGrid.BorderStyle = (BorderStyle)System.Enum.Parse(typeof(BorderStyle),Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.GRID.ToString(),"BorderStyle","None"));								
								commentGrid.BorderWidth = Unit.Parse(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.GRID.ToString(),"BorderWidth","0"));								
								commentGrid.CellPadding = Convert.ToInt32(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.GRID.ToString(),"CellPadding","0"));								
								commentGrid.CellSpacing = Convert.ToInt32(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.GRID.ToString(),"CellSpacing","0"));								
								commentGrid.Width = Unit.Parse(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.GRID.ToString(),"Width","100%"));								
								commentGrid.ItemStyle.BackColor = ColorTranslator.FromHtml(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.GRID.ToString(),"ItemStyle.BackColor","white"));
								commentGrid.ItemStyle.ForeColor = ColorTranslator.FromHtml(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.GRID.ToString(),"ItemStyle.ForeColor","black"));
								commentGrid.AlternatingItemStyle.BackColor = ColorTranslator.FromHtml(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.GRID.ToString(),"AlternatingItemStyle.BackColor","white"));
								commentGrid.AlternatingItemStyle.ForeColor = ColorTranslator.FromHtml(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.GRID.ToString(),"AlternatingItemStyle.ForeColor","black"));
								// add column and template for edit button								
								TemplateColumn editColumn = new TemplateColumn();
								editColumn.ItemTemplate = new EditCommentColumnTemplate();
								editColumn.HeaderText = "";
								commentGrid.Columns.Add(editColumn);																
								commentGrid.Columns[0].ItemStyle.Width = Unit.Pixel(12);
								// add column and template for labels
								TemplateColumn tempColumn = new TemplateColumn();
								tempColumn.ItemTemplate = new CommentColumnTemplate();
								tempColumn.HeaderText = "Comments";
								commentGrid.Columns.Add(tempColumn);
								// add the itemdatabound event
								commentGrid.ItemDataBound += new DataGridItemEventHandler(this.CommentGrid_ItemDataBound);
								panComments.Controls.Add(commentGrid);																
								break;							
								// add the username text box
							case Skinning.CommentSkinNodes.USERNAME:
								TextBox txtUserName = new TextBox();
								txtUserName.ID = "txtUserName";
								// Signed-in users get their full name filled in and locked.
								// Anonymous visitors type a name, which PostComment requires to be
								// non-empty.
								if (HttpContext.Current.User.Identity.IsAuthenticated)
								{
									UserController objUser = new UserController();
									UserInfo ui = objUser.GetUser(PortalSettings.PortalId, UserId);
									txtUserName.Text = ui.FullName;
									txtUserName.Enabled = false;
								}
								else
								{
									txtUserName.Text = "";
									txtUserName.Enabled = true;
								}
								txtUserName.TextMode = TextBoxMode.SingleLine;		
								txtUserName.CssClass = Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.USERNAME.ToString(),"CssClass","normal");
								txtUserName.Columns = Convert.ToInt32(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.USERNAME.ToString(),"Columns","60"));
								txtUserName.Width = Unit.Pixel(Convert.ToInt32(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.USERNAME.ToString(),"Width","290")));
								panComments.Controls.Add(txtUserName);
								break;
								// add the message text box
							case Skinning.CommentSkinNodes.TEXTBOX:
								TextBox txtComment = new TextBox();
								txtComment.ID = "txtComment";
								txtComment.Text = "";
								txtComment.TextMode = TextBoxMode.MultiLine;		
								txtComment.CssClass = Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.TEXTBOX.ToString(),"CssClass","normal");
								txtComment.Rows = Convert.ToInt32(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.TEXTBOX.ToString(),"Rows","4"));
								txtComment.Columns = Convert.ToInt32(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.TEXTBOX.ToString(),"Columns","60"));
								txtComment.Width = Unit.Pixel(Convert.ToInt32(Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.TEXTBOX.ToString(),"Width","290")));
								panComments.Controls.Add(txtComment);
								break;
								// add the post comment button
							case Skinning.CommentSkinNodes.POSTBUTTON:
								// Like the rating button, this bubbles a PostComment command with
								// the item id to dgItems_ItemCommand, which reads the two text
								// boxes from the same panel.
								Button hypComment = new Button();
								hypComment.ID = "hypPostComment";
								hypComment.CssClass = Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.POSTBUTTON.ToString(),"CssClass","normal");				
								hypComment.Text = Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.POSTBUTTON.ToString(),"Text",Localization.GetString("msgSkinTextPostComment", LocalResourceFile));
								hypComment.CommandName = MainGridCommands.PostComment.ToString();
								hypComment.CommandArgument = pDownload.ItemId.ToString();
								hypComment.EnableViewState = true;
								hypComment.ToolTip = Skinning.GetSkinValue(commentXmlDocument,Skinning.CommentSkinNodes.POSTBUTTON.ToString(),"ToolTip",Localization.GetString("msgSkinToolTipPostComment", LocalResourceFile));
								panComments.Controls.Add(hypComment);
								break;
						}
					}
				}
			}
			catch (Exception exc) 
			{
				DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this,exc,true);
			}
		}

		/// <summary>
		/// An empty collection, so the module adds no entries to the action menu.
		/// </summary>
		public ModuleActionCollection ModuleActions
		{
			get
			{
				ModuleActionCollection Actions = new ModuleActionCollection();
				return Actions;
			}
		}

		/// <summary>
		/// Returns null for every version.
		/// </summary>
		public string UpgradeModule(string Version)
		{
			return null;
		}
		#endregion

		#region Main Grid Template Classes
		/// <summary>
		/// Item template for the comment column: each cell gets a label that is filled at
		/// data-binding time.
		/// </summary>
		private class	CommentColumnTemplate : ITemplate
		{
			#region Comment Column Template
			/// <summary>
			/// Fills the label from the row's data item using the localized msgComment pattern,
			/// whose {0}, {1} and {2} receive the created date, the author and the comment text.
			/// The resource file is found under the control's own App_LocalResources folder.
			/// </summary>
			public void BindCommentColumnTemplate(Object sender, System.EventArgs e) 
			{				
				// Get the Label control to bind the value to its Text property.
				Label lblComment = (Label) sender;
				String skin = Localization.GetString("msgComment.Text", lblComment.TemplateSourceDirectory + "/App_LocalResources/Download");
				// Get the DataGridItem object that contains the Label control.
				DataGridItem container = (DataGridItem) lblComment.NamingContainer;
				lblComment.Text = String.Format(skin,Convert.ToString(DataBinder.Eval(container.DataItem,"CreatedDate")),Convert.ToString(DataBinder.Eval(container.DataItem,"CreatedByUser")),Convert.ToString(DataBinder.Eval(container.DataItem,"Comment")));
			}	 

			public void InstantiateIn(System.Web.UI.Control container) 
			{						
				Label lblComment = new Label();
				lblComment.DataBinding += new System.EventHandler(this.BindCommentColumnTemplate);
				container.Controls.Add(lblComment);
			}
			#endregion
		}


		/// <summary>
		/// Item template for the edit column: a hyperlink whose ID, image and tooltip are set
		/// during data binding. CommentGrid_ItemDataBound then sets its target and its visibility.
		/// </summary>
		private class	EditCommentColumnTemplate : ITemplate
		{
			#region Edit Comment Column Template
			public void BindEditCommentColumnTemplate(Object sender, System.EventArgs e) 
			{				
				HyperLink objEdit = (HyperLink)sender;
				// Get the DataGridItem object that contains the Edit button.
				DataGridItem container = (DataGridItem) objEdit.NamingContainer;
				// set image, tooltip, id
				objEdit.ID = "hypEdit";
				// Reads the static mainXmlDocument, so the image follows the EDIT node of the main
				// skin that LoadTemplates loaded.
				objEdit.ImageUrl = Skinning.GetSkinValue(mainXmlDocument,Skinning.MainSkinNodes.EDIT.ToString(),"ImageURL","~/images/edit.gif");
				objEdit.ToolTip = "Click to edit this comment";
				objEdit.EnableViewState = true;
			}	 

			public void InstantiateIn(System.Web.UI.Control container) 
			{						
				HyperLink objEdit = new HyperLink();
				objEdit.DataBinding += new System.EventHandler(this.BindEditCommentColumnTemplate);
				container.Controls.Add(objEdit);
			}
			#endregion
		}
		#endregion
	}
}
