/*
 * Base class for the module's controls. initSettings loads the module settings, the module folder
 * name and the page title, and the other members rely on them, so it must run before
 * DownloadTheFile or the URL builders. DownloadTheFile counts a download, optionally logs it and
 * redirects to the downloader page; getNotificationEmail picks the address for notices, and the
 * Format methods build URLs to the image and thumbnail pages.
 */
using System;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;

namespace RALTERIX.DNN.Modules.Download
{
    public class DownloadModuleBase : DotNetNuke.Entities.Modules.PortalModuleBase
    {
        internal const int NOT_APPROVED = 0;
        internal const int IS_APPROVED = 1;

        internal DownloadSetting moduleSettings;
        internal string modulePathName;
        internal string downloadFolderName;

        internal string baseTitle;
        protected override void OnInit(EventArgs e)
        {
        
            base.OnInit(e);
        }


        private void IncrementDownloads(int ItemID)
        {
            RALTERIX.DNN.Modules.Download.Business.DownloadController downloadController = new RALTERIX.DNN.Modules.Download.Business.DownloadController();
            downloadController.UpdateDownloadClicks(ItemID);
        }

        private void AddLog(int ItemID)
        {
            RALTERIX.DNN.Modules.Download.Business.LogInfo newLog = new RALTERIX.DNN.Modules.Download.Business.LogInfo();
            RALTERIX.DNN.Modules.Download.Business.LogController controller = new RALTERIX.DNN.Modules.Download.Business.LogController();

            newLog.ItemID = ItemID;
            newLog.UserID = UserId;
            controller.AddLogs(newLog);
        }

        internal void initSettings()
        {
            //Initialize variables here...
            string[] modulePath = ModulePath.Split('/');
            // For a ModulePath ending in a slash, Split leaves an empty last element, so the
            // folder name is second from the end: "/DesktopModules/Download/" gives "Download/".
            modulePathName = modulePath[modulePath.Length - 2] + "/";
            moduleSettings = new DownloadSetting(ModuleId, Settings, LocalResourceFile, PortalSettings);
            // Keeps the page title as loaded; BasePage casts the page to CDefault, so the control
            // must sit on that page type.
            baseTitle = BasePage.Title;
        }

        /// <summary>
        /// Does nothing for an unknown item. Otherwise the counter and log are written before the
        /// redirect, because Response.Redirect with endResponse true stops the request. The file
        /// parameter points into a folder named after the creating user, and "as" carries the
        /// original name from getOriginFileName.
        /// </summary>
        internal void DownloadTheFile(int ItemID)
        {
            var downloadController = new RALTERIX.DNN.Modules.Download.Business.DownloadController();
            var downloadInfo = downloadController.GetItem(ItemID);

            if (downloadInfo != null)
            {
                IncrementDownloads(ItemID); //Update the counter

                // Add an Log to the database
                if (downloadInfo.LogDownloads == 1)
                    AddLog(ItemID);

                string redirectURL = ModulePath + "Downloader.aspx?pid=" + PortalSettings.PortalId + "&file=" + modulePathName +
                                        downloadInfo.CreatedByUser + "/" + downloadInfo.FileName + "&as=" + RALTERIX.DNN.Modules.Download.Business.Utils.getOriginFileName(downloadInfo.FileName);

                Response.Redirect(redirectURL, true);
            }


        }

        public enum NotificationEmail : int
        {
            RatingEmail, CommentEmail, UpoloadEmail, ModerateEmail
        }

        /// <summary>
        /// Starts from the portal email and swaps in the module setting for the given kind when it
        /// is not empty. "[AUTHOR]" for comments and ratings means the item's author email, and
        /// "[ADMIN]" for uploads means the portal email. ModerateEmail has no case and always gets
        /// the portal email. On an exception the error is reported and the address reached so far
        /// is returned.
        /// </summary>
        internal string getNotificationEmail(NotificationEmail notificationEmail, RALTERIX.DNN.Modules.Download.Business.DownloadInfo downloadInfo)
        {
            string email = PortalSettings.Email;
            try
            {
                switch(notificationEmail)
                {
                    case NotificationEmail.CommentEmail:
                        if (moduleSettings.CommentNotificationEmail != "")
                            if (moduleSettings.CommentNotificationEmail == "[AUTHOR]")
                                email = downloadInfo.AuthorEmail;
                            else
                                email = moduleSettings.CommentNotificationEmail;
                    break;

                    case NotificationEmail.RatingEmail:
                        if (moduleSettings.RatingNotificationEmail != "")
                            if (moduleSettings.RatingNotificationEmail == "[AUTHOR]")
                                email = downloadInfo.AuthorEmail;
                            else
                                email = moduleSettings.RatingNotificationEmail;
                    break;

                    case NotificationEmail.UpoloadEmail:
                        if (moduleSettings.UploadNotificationEmail != "")
                            if (moduleSettings.UploadNotificationEmail == "[ADMIN]")
                                email = PortalSettings.Email;
                            else
                                email = moduleSettings.UploadNotificationEmail;
                    break;
                }

                
            }
            catch (Exception exc)
            {
                DotNetNuke.Services.Exceptions.Exceptions.ProcessModuleLoadException(this, exc);
            }
            return email;
        }

        internal DotNetNuke.Framework.CDefault BasePage
        {
            get { return ((DotNetNuke.Framework.CDefault)this.Page); }
        }

        /// <summary>
        /// A non-empty name is served through ViewImage.aspx from the author's folder under the
        /// module folder name; an empty one gives noimage.jpg under downloadFolderName.
        /// </summary>
        public string FormatImageURL(string Image, string AuthorID)
        {
            //Formats the Image URL based on the file name
            string strFormatedImage = "noimage.jpg";

            if (Image != "")
                strFormatedImage = ModulePath + "ViewImage.aspx?pid=" + PortalSettings.PortalId + "&img=" + modulePathName + AuthorID + "/" + Image;
            else
                strFormatedImage = downloadFolderName + "noimage.jpg";

            return strFormatedImage;
        }

        /// <summary>
        /// Builds a MakeThumbnail.aspx URL with width w; an empty image name points to noimage.jpg
        /// directly under the module folder name instead of an author folder.
        /// </summary>
        public string FormatPreviewImageURL(string Image, int width, string authorName)
        {
            string strFormatedImage = "";

            if (Image != "")
                strFormatedImage = ModulePath + "MakeThumbnail.aspx?pid=" + PortalSettings.PortalId + "&w=" + width + "&img=" + modulePathName + authorName + "/" + Image;
            else
                strFormatedImage = ModulePath + "MakeThumbnail.aspx?pid=" + PortalSettings.PortalId + "&w=" + width + "&img=" + modulePathName + "noimage.jpg";

            return strFormatedImage;
        }

        /// <summary>
        /// Uses a default thumbnail width of 150.
        /// </summary>
        public string FormatPreviewImageURL(string Image, string authorName)
        {
            return FormatPreviewImageURL(Image, 150, authorName);
        }

    }
}
