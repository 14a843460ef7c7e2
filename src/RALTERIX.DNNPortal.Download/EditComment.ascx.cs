/*
 * Lets a module editor or portal administrator change the author name and text of one comment or
 * delete it. Each button then returns the user to the module's tab.
 */
using System;
using System.Web.UI.WebControls;
using DotNetNuke.Security;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;
using DotNetNuke.UI.Skins;
using RALTERIX.DNN.Modules.Download.Business;

namespace RALTERIX.DNN.Modules.Download
{
	/// <summary>
	/// Edits or deletes one comment (?CommentID=), for editors and administrators; the comment grid
	/// of the list links here.
	/// </summary>
	public class EditComment : DownloadModuleBase
	{
		protected TextBox txtName;
		protected TextBox txtComment;
		protected LinkButton cmdUpdate;
		protected LinkButton cmdDelete;
		protected LinkButton cmdCancel;
		protected Table tblMain;

		private int CommentID
		{
			// A missing CommentID gives 0 through Convert.ToInt32, while a value that is not a
			// number throws.
			get { return Convert.ToInt32(Request.Params["CommentID"]); }
		}

		private void Page_Load(object sender, EventArgs e)
		{
			if (!(PortalSecurity.HasEditPermissions(ModuleId) || PortalSecurity.IsInRole(PortalSettings.AdministratorRoleName)))
			{
				tblMain.Visible = false;
				Skin.AddModuleMessage(this, Localization.GetString("AccessDenied", LocalResourceFile), DotNetNuke.UI.Skins.Controls.ModuleMessage.ModuleMessageType.RedError);
				return;
			}
			try
			{
				// The boxes are filled only on the first request, because on a postback
				// cmdUpdate_Click reads what the user typed after Page_Load has run.
				if (!Page.IsPostBack)
				{
					CommentInfo objComment = new CommentController().GetItem(CommentID);
					if (objComment != null)
					{
						txtName.Text = objComment.CreatedByUser;
						txtComment.Text = objComment.Comment;
					}
				}
			}
			catch (Exception exc)
			{
				Exceptions.ProcessModuleLoadException(this, exc);
			}
		}

		private void cmdUpdate_Click(object sender, EventArgs e)
		{
			CommentController objController = new CommentController();
			// The comment is read again so that its other stored fields are saved unchanged. If it
			// no longer exists, nothing is saved and the user still returns to the tab.
			CommentInfo objComment = objController.GetItem(CommentID);
			if (objComment != null)
			{
				objComment.CreatedByUser = Utils.removeHtmlTags(txtName.Text);
				objComment.Comment = Utils.removeHtmlTags(txtComment.Text);
				objController.Update(objComment);
			}
			// Passing true ends the response here, so nothing after this line runs.
			Response.Redirect(DotNetNuke.Common.Globals.NavigateURL(TabId), true);
		}

		private void cmdDelete_Click(object sender, EventArgs e)
		{
			new CommentController().Delete(CommentID);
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
			cmdUpdate.Click += new EventHandler(this.cmdUpdate_Click);
			cmdDelete.Click += new EventHandler(this.cmdDelete_Click);
			cmdCancel.Click += new EventHandler(this.cmdCancel_Click);
			initSettings();
		}
		#endregion
	}
}
