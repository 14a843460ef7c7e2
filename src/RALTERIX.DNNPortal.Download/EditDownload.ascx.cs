/*
 * Adds a download item or changes one, and saves it with its file and image. Without ItemID the
 * item is new, and the user needs an upload role or the administrator role. With ItemID the item
 * must exist, and the user must be its creator, have edit rights on the module or be an
 * administrator. cmdUpdate_Click copies the form onto a new or reloaded DownloadInfo, makes sure
 * the folders exist and hands everything to InputFile. If Save returns any text, that text is
 * shown and the user stays on the form.
 */
using System;
using System.IO;
using System.Web;
using System.Web.UI.WebControls;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using RALTERIX.DNN.Modules.Download.Business;

namespace RALTERIX.DNN.Modules.Download
{
	/// <summary>
	/// Uploads a new item (key UserUpload) or edits one (key Edit, ?ItemID=). The file and the
	/// image are posted from the user's computer or picked from a folder of the portal; InputFile
	/// saves them and writes the record.
	/// </summary>
	public class EditDownload : DownloadModuleBase
	{
		protected TextBox txtName;
		protected TextBox txtDescription;
		protected TextBox txtAuthor;
		protected TextBox txtAuthorEmail;
		protected CheckBox chkShowEMail;
		protected CheckBoxList chkDownloadRoles;
		protected TextBox txtPublishDate;
		protected TextBox txtExpireDate;
		protected CheckBox chkLogDownloads;
		protected FileUpload ctlFile;
		protected DropDownList cboFileFolder;
		protected DropDownList cboFile;
		protected FileUpload ctlImage;
		protected DropDownList cboImageFolder;
		protected DropDownList cboImage;
		protected Label lblMessage;
		protected LinkButton cmdUpdate;
		protected LinkButton cmdCancel;
		protected Table tblMain;

		private int ItemID
		{
			// An ItemID that is empty or not a number throws here. Any number, 0 included, means
			// editing that item.
			get { return Request.Params["ItemID"] == null ? -1 : Convert.ToInt32(Request.Params["ItemID"]); }
		}

		private void Page_Load(object sender, EventArgs e)
		{
			try
			{
				DownloadInfo objDownload = ItemID == -1 ? null : new DownloadController().GetItem(ItemID);
				// For an edit, the || stops at a missing item, so an unknown ItemID is denied
				// before CreatedByUser is read. The single | between the rights evaluates every
				// one of them.
				bool isAdmin = PortalSecurity.IsInRole(PortalSettings.AdministratorRoleName);
				// the same rules as the list's upload button and edit icon
				if (ItemID == -1 ? !(Utils.hasRolePermission(moduleSettings.UploadRoles) | isAdmin)
					: objDownload == null || !(HttpContext.Current.User.Identity.Name == objDownload.CreatedByUser | PortalSecurity.HasEditPermissions(ModuleId) | isAdmin))
				{
					tblMain.Visible = false;
					Skin.AddModuleMessage(this, Localization.GetString("AccessDenied", LocalResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError);
					return;
				}
				// On a postback nothing is refilled, so the user's input and folder choices
				// survive. The SelectedIndexChanged handlers refill the file lists.
				if (!Page.IsPostBack)
				{
					Utils.getFolderDDL(cboFileFolder, null, PortalSettings);
					Utils.getFolderDDL(cboImageFolder, null, PortalSettings);
					// FillFiles reads each folder list's SelectedValue, so the folder lists must
					// be filled first.
					FillFiles(cboFileFolder, cboFile);
					FillFiles(cboImageFolder, cboImage);
					if (objDownload == null)
					{
						// A new item starts with the signed-in user's full name and e-mail as
						// author, the module's default for logging downloads and the role string
						// "-1;".
						UserInfo objUser = new UserController().GetUser(PortalId, UserId);
						if (objUser != null)
						{
							txtAuthor.Text = objUser.FullName;
							txtAuthorEmail.Text = objUser.Email;
						}
						chkLogDownloads.Checked = moduleSettings.DefaultLog;
						Utils.FillRolesCheckBox(chkDownloadRoles, "-1;", PortalSettings.AdministratorRoleId, PortalId);
					}
					else
					{
						txtName.Text = objDownload.Name;
						txtDescription.Text = objDownload.Description;
						txtAuthor.Text = objDownload.Author;
						txtAuthorEmail.Text = objDownload.AuthorEmail;
						chkShowEMail.Checked = objDownload.ShowEMail == 1;
						chkLogDownloads.Checked = objDownload.LogDownloads == 1;
						// DateTime.MinValue marks an unset date, so the box stays empty instead of
						// showing 0001-01-01.
						if (objDownload.PublishDate != DateTime.MinValue)
							txtPublishDate.Text = objDownload.PublishDate.ToString("yyyy-MM-dd");
						if (objDownload.ExpireDate != DateTime.MinValue)
							txtExpireDate.Text = objDownload.ExpireDate.ToString("yyyy-MM-dd");
						Utils.FillRolesCheckBox(chkDownloadRoles, objDownload.DownloadRoles, PortalSettings.AdministratorRoleId, PortalId);
					}
				}
			}
			catch (Exception exc)
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		/// <summary>The files of the folder chosen in folders, after an empty first choice.</summary>
		private void FillFiles(DropDownList folders, DropDownList files)
		{
			files.Items.Clear();
			files.Items.Add(new ListItem("", ""));
			// Folder and file names are joined without a separator, so the folder value needs its
			// trailing one. For example, folder "Docs/" and file a.pdf give the text a.pdf and the
			// value "Docs/a.pdf". cmdUpdate_Click later puts HomeDirectoryMapPath back in front of
			// that value.
			string folder = PortalSettings.HomeDirectoryMapPath + folders.SelectedValue;
			if (Directory.Exists(folder))
				foreach (string file in Directory.GetFiles(folder))
					files.Items.Add(new ListItem(Path.GetFileName(file), folders.SelectedValue + Path.GetFileName(file)));
		}

		private void cboFileFolder_SelectedIndexChanged(object sender, EventArgs e)
		{
			FillFiles(cboFileFolder, cboFile);
		}

		private void cboImageFolder_SelectedIndexChanged(object sender, EventArgs e)
		{
			FillFiles(cboImageFolder, cboImage);
		}

		private void cmdUpdate_Click(object sender, EventArgs e)
		{
			try
			{
				DownloadInfo objDownload;
				// A new record gets ItemId -1, this module, the signed-in user as creator, and
				// empty file, image and preview names.
				if (ItemID == -1)
				{
					objDownload = new DownloadInfo();
					objDownload.ItemId = -1;
					objDownload.ModuleId = ModuleId;
					objDownload.CreatedByUser = HttpContext.Current.User.Identity.Name;
					objDownload.FileName = "";
					objDownload.Image = "";
					objDownload.PreviewImage = "";
				}
				else
					objDownload = new DownloadController().GetItem(ItemID);

				objDownload.UpdatedByUser = HttpContext.Current.User.Identity.Name;
				objDownload.Name = txtName.Text;
				objDownload.Description = txtDescription.Text;
				objDownload.Author = txtAuthor.Text;
				objDownload.AuthorEmail = txtAuthorEmail.Text;
				objDownload.ShowEMail = chkShowEMail.Checked ? 1 : 0;
				objDownload.LogDownloads = chkLogDownloads.Checked ? 1 : 0;
				objDownload.DownloadRoles = Utils.getCheckedItems(chkDownloadRoles);
				// An empty box stores DateTime.MinValue, the unset marker that Page_Load tests
				// for. Text that DateTime.Parse rejects throws, and the catch below keeps the user
				// on the page without saving.
				objDownload.PublishDate = txtPublishDate.Text.Trim() == "" ? DateTime.MinValue : DateTime.Parse(txtPublishDate.Text);
				objDownload.ExpireDate = txtExpireDate.Text.Trim() == "" ? DateTime.MinValue : DateTime.Parse(txtExpireDate.Text);

				// the download folder, with its noimage.jpg, and the author's own folder in it
				string rootFolder = Server.MapPath(moduleSettings.DownloadFolder);
				// noimage.jpg is copied only when the root folder is first created.
				if (!Directory.Exists(rootFolder))
				{
					Directory.CreateDirectory(rootFolder);
					File.Copy(Server.MapPath(ModulePath + "images/noimage.jpg"), Path.Combine(rootFolder, "noimage.jpg"));
				}
				// The subfolder is named after CreatedByUser, so an edit by someone else still
				// uses the creator's folder. CreateDirectory does nothing if the folder already
				// exists.
				string uploadFolder = Path.Combine(rootFolder, objDownload.CreatedByUser) + Path.DirectorySeparatorChar;
				Directory.CreateDirectory(uploadFolder);

				InputFile objInputFile = new InputFile(PortalSettings, moduleSettings);
				objInputFile.UploadInfo = objDownload;
				objInputFile.UploadFolder = uploadFolder;
				objInputFile.LocalResourceFile = LocalResourceFile;
				objInputFile.Sender = this;
				// A posted file is taken over a choice from the portal folders. With neither, no
				// file is passed to InputFile, and the image slot works the same way.
				if (ctlFile.HasFile)
					objInputFile.PostedFile = ctlFile.PostedFile;
				else if (cboFile.SelectedValue != "")
					objInputFile.LocalFile = new FileInfo(PortalSettings.HomeDirectoryMapPath + cboFile.SelectedValue);
				if (ctlImage.HasFile)
					objInputFile.PostedImage = ctlImage.PostedFile;
				else if (cboImage.SelectedValue != "")
					objInputFile.LocalImage = new FileInfo(PortalSettings.HomeDirectoryMapPath + cboImage.SelectedValue);

				string msg = objInputFile.Save();
				if (msg != "")
				{
					lblMessage.Text = msg;
					return;
				}
			}
			catch (Exception exc)
			{
				Exceptions.ProcessModuleLoadException(this, exc);
				return;
			}
			// The redirect is outside the try, so its ending of the response is not caught by the
			// handler above.
			Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(TabId), true);
		}

		private void cmdCancel_Click(object sender, EventArgs e)
		{
			Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(TabId), true);
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			InitializeComponent();
			base.OnInit(e);
		}

		private void InitializeComponent()
		{
			this.Load += new EventHandler(this.Page_Load);
			cboFileFolder.SelectedIndexChanged += new EventHandler(this.cboFileFolder_SelectedIndexChanged);
			cboImageFolder.SelectedIndexChanged += new EventHandler(this.cboImageFolder_SelectedIndexChanged);
			cmdUpdate.Click += new EventHandler(this.cmdUpdate_Click);
			cmdCancel.Click += new EventHandler(this.cmdCancel_Click);
			initSettings();
		}
		#endregion
	}
}
