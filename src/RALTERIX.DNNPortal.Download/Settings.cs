/*
 * Connects the module's settings page to DownloadSetting in both directions. LoadSettings builds a
 * DownloadSetting from the module's stored settings, where absent or unparsable keys fall back to
 * its defaults, and copies each value into a form control. The template and rating-image lists are
 * built from the subfolder names found on disk. UpdateSettings reads the controls back into a new
 * DownloadSetting and calls saveSettings, which writes every key through the ModuleController.
 * OnLoad shows each notification e-mail row only while its checkbox is checked.
 */
using System;
using System.IO;
using System.Web.UI.WebControls;
using RALTERIX.DNN.Modules.Download.Business;

namespace RALTERIX.DNN.Modules.Download
{
	public abstract class Settings : DotNetNuke.Entities.Modules.ModuleSettingsBase
	{
		protected System.Web.UI.WebControls.TextBox txtPageSize;
		protected System.Web.UI.WebControls.TextBox txtMaxUploadSize;
		protected System.Web.UI.WebControls.TextBox txtRatingNotificationEmail;
		protected System.Web.UI.WebControls.TextBox txtCommentNotificationEmail;
		protected System.Web.UI.WebControls.TextBox txtUploadNotificationEmail;
		protected System.Web.UI.WebControls.TextBox txtUnmoderatedUploadNotificationEmail;

		protected System.Web.UI.WebControls.CheckBox chkRSS;		
		protected System.Web.UI.WebControls.CheckBox chkRatingNotification;		
		protected System.Web.UI.WebControls.CheckBox chkCommentNotification;		
		protected System.Web.UI.WebControls.CheckBox chkUploadNotification;
		protected System.Web.UI.WebControls.CheckBox chkUnmoderatedUploadNotification;
		protected System.Web.UI.WebControls.CheckBox chkShowTitle;
		protected System.Web.UI.WebControls.CheckBox chkAutoPreview;
		protected System.Web.UI.WebControls.CheckBox chkDefaultLog;

		protected System.Web.UI.WebControls.CheckBoxList chkRatingRoles;
		protected System.Web.UI.WebControls.CheckBoxList chkCommentRoles;
		protected System.Web.UI.WebControls.CheckBoxList chkUploadRoles;
		protected System.Web.UI.WebControls.CheckBoxList chkUnmoderatedUploadRoles;
		protected System.Web.UI.WebControls.CheckBoxList chkDownloadRoles;
		protected System.Web.UI.WebControls.CheckBoxList chkModeratorRoles;
		
		protected System.Web.UI.WebControls.DropDownList cboTemplate;
		protected System.Web.UI.WebControls.DropDownList cboRatingsImages;
		protected System.Web.UI.WebControls.DropDownList cboDefaultSortOrder;
		
		protected System.Web.UI.HtmlControls.HtmlTable tblGeneralSetting;
		protected System.Web.UI.HtmlControls.HtmlTable tblPermissionSetting;
		protected System.Web.UI.HtmlControls.HtmlTable tblTemplateSetting;
		protected System.Web.UI.HtmlControls.HtmlTable tblNotificationSettings;
		protected System.Web.UI.HtmlControls.HtmlTableRow trRatingNotificationEmail;
		protected System.Web.UI.HtmlControls.HtmlTableRow trCommentNotificationEmail;
		protected System.Web.UI.HtmlControls.HtmlTableRow trUploadNotificationEmail;
		protected System.Web.UI.HtmlControls.HtmlTableRow trUnmoderatedUploadNotificationEmail;
		protected System.Web.UI.WebControls.Panel pnlRichTextBox;

		protected DotNetNuke.UI.UserControls.TextEditor ftbDesktopText;
		
		/// <summary>
		/// Filled by LoadSettings for display only; UpdateSettings builds and saves its own
		/// instance instead of reusing this one.
		/// </summary>
		private DownloadSetting downloadSetting = null;

		public override void LoadSettings()
		{
			string localResourceFile = base.ModulePath + "App_LocalResources/Download";
			// The constructor reads this.Settings and substitutes defaults per key. For example, a
			// missing "pagesize" gives "5", and a "rss" value that bool.Parse rejects gives false.
			downloadSetting = new DownloadSetting(this.ModuleId, this.Settings, localResourceFile,this.PortalSettings);
			
			this.txtPageSize.Text = downloadSetting.PageSize;
			// With no stored or parsable "maxuploadsize", this shows 4096.
			this.txtMaxUploadSize.Text = downloadSetting.MaxUploadSize.ToString();
			this.chkRSS.Checked = downloadSetting.Rss;
			this.chkShowTitle.Checked = downloadSetting.ShowTitle;
			chkAutoPreview.Checked = downloadSetting.AutoPreview;
			chkDefaultLog.Checked = downloadSetting.DefaultLog;
			this.cboDefaultSortOrder.SelectedValue = downloadSetting.SortOrder;

			// "NOTSET" is the constructor's fallback when no description is stored, so the editor
			// keeps its own content unless a description was actually saved.
			if (downloadSetting.Description != "NOTSET")
				this.ftbDesktopText.Text = downloadSetting.Description;

			// Each stored role string is passed with the administrator role id and portal id, and
			// the returned list replaces the field. UpdateSettings reads these same lists back
			// through Utils.getCheckedItems.
			this.chkRatingRoles = RALTERIX.DNN.Modules.Download.Business.Utils.FillRolesCheckBox(this.chkRatingRoles, downloadSetting.RatingRoles, this.PortalSettings.AdministratorRoleId, this.PortalId);
			this.chkCommentRoles = RALTERIX.DNN.Modules.Download.Business.Utils.FillRolesCheckBox(this.chkCommentRoles, downloadSetting.CommentRoles, this.PortalSettings.AdministratorRoleId, this.PortalId);
			this.chkUploadRoles = RALTERIX.DNN.Modules.Download.Business.Utils.FillRolesCheckBox(this.chkUploadRoles, downloadSetting.UploadRoles, this.PortalSettings.AdministratorRoleId, this.PortalId);
			this.chkUnmoderatedUploadRoles = RALTERIX.DNN.Modules.Download.Business.Utils.FillRolesCheckBox(this.chkUnmoderatedUploadRoles, downloadSetting.UnmoderatedUploadRoles, this.PortalSettings.AdministratorRoleId, this.PortalId);
			this.chkDownloadRoles = RALTERIX.DNN.Modules.Download.Business.Utils.FillRolesCheckBox(this.chkDownloadRoles, downloadSetting.DownloadRoles, this.PortalSettings.AdministratorRoleId, this.PortalId);
			this.chkModeratorRoles = RALTERIX.DNN.Modules.Download.Business.Utils.FillRolesCheckBox(this.chkModeratorRoles, downloadSetting.ModeratorRoles, this.PortalSettings.AdministratorRoleId, this.PortalId);

			// Clearing first keeps items from repeating when LoadSettings runs more than once on
			// the same control.
			this.cboRatingsImages.Items.Clear();
			ListItem li;
			string folderPath = this.Request.MapPath(this.ModulePath  + "images/ratings");
			// If the folder is absent the list stays empty and no rating-image set can be chosen.
			if ( Directory.Exists(folderPath))
			{
				string[] arr = Directory.GetDirectories(folderPath);
				foreach (string fp in arr)
				{
					// The text after the last path separator is the folder's own name. For example,
					// ".../images/ratings/stars" gives "stars".
					string dirName = fp.Substring(fp.LastIndexOf(Path.DirectorySeparatorChar)+1);
					li = new ListItem();
					li.Text = dirName;
					li.Value = dirName;
					this.cboRatingsImages.Items.Add(li);
				}
			}
			// If the stored set name (default "default") matches no subfolder, FindByValue returns
			// null and nothing is marked selected explicitly.
			ListItem selectedRatingsImages = this.cboRatingsImages.Items.FindByValue(downloadSetting.RatingsImages);
			if (selectedRatingsImages != null)
				selectedRatingsImages.Selected = true;

			
			// This is the same folder-to-item scheme as the ratings images, applied to the
			// Templates folder.
			this.cboTemplate.Items.Clear();
			folderPath = this.Request.MapPath(this.ModulePath  + "Templates");
			if ( Directory.Exists(folderPath))
			{
				string[] arr = Directory.GetDirectories(folderPath);
				foreach (string fp in arr)
				{
					string dirName = fp.Substring(fp.LastIndexOf(Path.DirectorySeparatorChar)+1);
					li = new ListItem();
					li.Text = dirName;
					li.Value = dirName;
					this.cboTemplate.Items.Add(li);
				}
			}
			
			ListItem selectedTemplate = this.cboTemplate.Items.FindByValue(downloadSetting.Template);
			if (selectedTemplate != null)
				selectedTemplate.Selected = true;

			// All four notification flags default to true when the key is missing.
			this.chkRatingNotification.Checked = downloadSetting.RatingNotification;
			this.chkCommentNotification.Checked = downloadSetting.CommentNotification;
			this.chkUploadNotification.Checked = downloadSetting.UploadNotification;
			this.chkUnmoderatedUploadNotification.Checked = downloadSetting.UnmoderatedUploadNotification;

			// Rating and comment e-mails default to "[AUTHOR]", while the two upload e-mails
			// default to the portal's Email setting.
			this.txtRatingNotificationEmail.Text = downloadSetting.RatingNotificationEmail;
			this.txtCommentNotificationEmail.Text = downloadSetting.CommentNotificationEmail;
			this.txtUploadNotificationEmail.Text = downloadSetting.UploadNotificationEmail;
			this.txtUnmoderatedUploadNotificationEmail.Text = downloadSetting.UnmoderatedUploadNotificationEmail;
		}

		public override void UpdateSettings()
		{
			// This instance starts from the stored values. DownloadFolder is never assigned from a
			// control, so saveSettings writes back whatever the constructor read. With no stored
			// folder, that is HomeDirectory + "DNNPortal-Download/", and that value is persisted
			// on the first save.
			DownloadSetting ds = new DownloadSetting(this.ModuleId, this.Settings, base.LocalResourceFile, this.PortalSettings);
			ds.PageSize = this.txtPageSize.Text;
			// The text box content is converted to an int here. The constructor's int.Parse
			// fallback does not apply on this path.
			ds.MaxUploadSize = System.Convert.ToInt32(this.txtMaxUploadSize.Text);
			ds.Rss = this.chkRSS.Checked;
			ds.ShowTitle = this.chkShowTitle.Checked;
			ds.AutoPreview = chkAutoPreview.Checked;
			ds.DefaultLog = chkDefaultLog.Checked;
			ds.SortOrder = this.cboDefaultSortOrder.SelectedValue;
			// The editor text is saved as is, so an empty editor stores "" rather than "NOTSET". A
			// later LoadSettings then passes the check and writes "" into the editor.
			ds.Description = this.ftbDesktopText.Text;
			// Both selected values are folder names taken from the disk scan in LoadSettings.
			ds.Template = this.cboTemplate.SelectedItem.Value;
			ds.RatingsImages = this.cboRatingsImages.SelectedItem.Value;
			ds.RatingNotification = this.chkRatingNotification.Checked;
			ds.CommentNotification = this.chkCommentNotification.Checked;
			ds.UploadNotification = this.chkUploadNotification.Checked;
			ds.UnmoderatedUploadNotification = this.chkUnmoderatedUploadNotification.Checked;

			ds.RatingNotificationEmail = this.txtRatingNotificationEmail.Text;
			ds.CommentNotificationEmail = this.txtCommentNotificationEmail.Text;
			ds.UploadNotificationEmail = this.txtUploadNotificationEmail.Text;
			ds.UnmoderatedUploadNotificationEmail = this.txtUnmoderatedUploadNotificationEmail.Text;
			
			// Each role string comes from the checked items of its list, combined by Utils with
			// the administrator role id.
			ds.RatingRoles = RALTERIX.DNN.Modules.Download.Business.Utils.getCheckedItems(this.chkRatingRoles, this.PortalSettings.AdministratorRoleId);
			ds.CommentRoles = RALTERIX.DNN.Modules.Download.Business.Utils.getCheckedItems(this.chkCommentRoles, this.PortalSettings.AdministratorRoleId);
			ds.UploadRoles = RALTERIX.DNN.Modules.Download.Business.Utils.getCheckedItems(this.chkUploadRoles, this.PortalSettings.AdministratorRoleId);
			ds.UnmoderatedUploadRoles = RALTERIX.DNN.Modules.Download.Business.Utils.getCheckedItems(this.chkUnmoderatedUploadRoles, this.PortalSettings.AdministratorRoleId);
			ds.DownloadRoles = RALTERIX.DNN.Modules.Download.Business.Utils.getCheckedItems(this.chkDownloadRoles, this.PortalSettings.AdministratorRoleId);
			ds.ModeratorRoles = RALTERIX.DNN.Modules.Download.Business.Utils.getCheckedItems(this.chkModeratorRoles, this.PortalSettings.AdministratorRoleId);
			
			// saveSettings calls UpdateModuleSetting once per key, and adds to the hashtable only
			// the keys it did not already contain.
			ds.saveSettings();
		}

		#region Web Form Designer generated code
		private void InitializeComponent()
		{

		}
		#endregion

		protected override void OnLoad(EventArgs e)
		{
			// Each row follows the Checked state its checkbox has when OnLoad runs, so the address
			// box for a disabled notification is hidden.
			this.trRatingNotificationEmail.Visible = this.chkRatingNotification.Checked;
			this.trCommentNotificationEmail.Visible = this.chkCommentNotification.Checked;
			this.trUploadNotificationEmail.Visible = this.chkUploadNotification.Checked;
			this.trUnmoderatedUploadNotificationEmail.Visible = this.chkUnmoderatedUploadNotification.Checked;
			
			// Runs after the visibility is set, so handlers attached to the Load event see the
			// rows already shown or hidden.
			base.OnLoad (e);
		}
	}
}
