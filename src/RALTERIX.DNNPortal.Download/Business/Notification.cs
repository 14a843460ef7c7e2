/*
 * Loads the three parts of a notification mail, subject, body and footer, from HTML template files
 * under the module's MailTemplates folder. getLocalizedMailTemplate picks a subfolder by mail kind
 * and, for each part, prefers a copy in a folder named after the page culture, falling back to the
 * kind's own folder. getLocalizedMail then reads each chosen file into a three-element array
 * indexed by MailItems.
 */
using System.Web.UI;
using System.IO;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common;
using DotNetNuke.Framework;
using System;
using DotNetNuke.Services.Exceptions;

namespace RALTERIX.DNN.Modules.Download.Business
{
    public class Notification
    {
        #region "Constants"

        // Template Folder
        private const string MAIL_TEMPLATE_FOLDER = "MailTemplates/";
        private const string COMMENT_TEMPLATE_FOLDER = "Comment/";
        private const string RATING_TEMPLATE_FOLDER = "Rating/";
        private const string UPLOAD_TEMPLATE_FOLDER = "Upload/";
        private const string MODERATE_TEMPLATE_FOLDER = "Moderate/";

        // Templates
        private const string TEMPLATE_SUBJECT = "/subject.html";
        private const string TEMPLATE_BODY = "/body.html";
        private const string TEMPLATE_FOOTER = "/footer.html";

        /// <summary>
        /// Positions in the arrays returned here; callers read SUBJECT, BODY and FOOTER by casting
        /// to int.
        /// </summary>
        internal enum MailItems
        {
            SUBJECT = 0,
            BODY = 1,
            FOOTER = 2
        }

        internal enum CommentNodes
        {
            AUTHOR = 0,
            FILENAME = 1,
            PORTALNAME = 2,
            WEBSITE = 3,
            COMMENT = 4
        }

        #endregion

        #region "Methods"

        public static string[] getLocalizedMail(DownloadModuleBase sender, RALTERIX.DNN.Modules.Download.DownloadModuleBase.NotificationEmail notificationEmail)
        {
            // A part that cannot be read stays an empty string, so the caller always gets three
            // entries.
            string[] strRetVal = new[] { "", "", "" };
            string[] strTemplate = getLocalizedMailTemplate(sender, notificationEmail);

            StreamReader oStreamReader = null;

            for (int i = 0; i < strTemplate.Length; i++)
            {
                try
                {
                    oStreamReader = new StreamReader(strTemplate[i]);
                    strRetVal[i] = oStreamReader.ReadToEnd();
                }
                catch (Exception exc)
                {
                    // A read error is passed to the module's exception handling with sender, and
                    // the loop goes on to the next part.
                    Exceptions.ProcessModuleLoadException(sender, exc);
                }
                finally
                {
                    // The reader is closed after each part, whether or not reading succeeded.
                    if (oStreamReader != null)
                        oStreamReader.Close();
                }
            }
            return strRetVal;
        }

        private static string[] getLocalizedMailTemplate(DownloadModuleBase sender, RALTERIX.DNN.Modules.Download.DownloadModuleBase.NotificationEmail notificationEmail)
        {
            string[] strRetVal = new[] { "", "", "" };
            // The culture comes from the hosting page, so sender's Page must be a PageBase or this
            // cast fails.
            string strLocalPath = "/" + ((PageBase)sender.Page).PageCulture.Name;
            string templateFolder = "";

            // A kind outside these four cases leaves templateFolder empty, so the files are looked
            // for directly under MailTemplates.
            switch (notificationEmail)
            {
                case DownloadModuleBase.NotificationEmail.CommentEmail:
                    templateFolder = COMMENT_TEMPLATE_FOLDER;
                    break;
                case DownloadModuleBase.NotificationEmail.ModerateEmail:
                    templateFolder = MODERATE_TEMPLATE_FOLDER;
                    break;
                case DownloadModuleBase.NotificationEmail.RatingEmail:
                    templateFolder = RATING_TEMPLATE_FOLDER;
                    break;
                case DownloadModuleBase.NotificationEmail.UpoloadEmail:
                    templateFolder = UPLOAD_TEMPLATE_FOLDER;
                    break;
            }

            // Each part is resolved on its own, so a culture folder may override only some parts.
            // Example: culture de-DE with only subject.html in its folder gives the localized
            // subject and the default body and footer.
            if (File.Exists(sender.MapPath(sender.ModulePath + MAIL_TEMPLATE_FOLDER + templateFolder + strLocalPath + TEMPLATE_SUBJECT)))
            {
                //Found language specific Email template - work out path to local language specific Folder
                strRetVal[(int)MailItems.SUBJECT] = sender.MapPath(sender.ModulePath + MAIL_TEMPLATE_FOLDER + templateFolder + strLocalPath + TEMPLATE_SUBJECT);
            }
            else
            {
                //Get Default from Email root
                strRetVal[(int)MailItems.SUBJECT] = sender.MapPath(sender.ModulePath + MAIL_TEMPLATE_FOLDER + templateFolder + TEMPLATE_SUBJECT);
            }

            if (File.Exists(sender.MapPath(sender.ModulePath + MAIL_TEMPLATE_FOLDER + templateFolder + strLocalPath + TEMPLATE_BODY)))
            {
                strRetVal[(int)MailItems.BODY] = sender.MapPath(sender.ModulePath + MAIL_TEMPLATE_FOLDER + templateFolder + strLocalPath + TEMPLATE_BODY);
            }
            else
            {
                strRetVal[(int)MailItems.BODY] = sender.MapPath(sender.ModulePath + MAIL_TEMPLATE_FOLDER + templateFolder + TEMPLATE_BODY);
            }

            if (File.Exists(sender.MapPath(sender.ModulePath + MAIL_TEMPLATE_FOLDER + templateFolder + strLocalPath + TEMPLATE_FOOTER)))
            {
                strRetVal[(int)MailItems.FOOTER] = sender.MapPath(sender.ModulePath + MAIL_TEMPLATE_FOLDER + templateFolder + strLocalPath + TEMPLATE_FOOTER);
            }
            else
            {
                strRetVal[(int)MailItems.FOOTER] = sender.MapPath(sender.ModulePath + MAIL_TEMPLATE_FOLDER + templateFolder + TEMPLATE_FOOTER);
            }
            return strRetVal;
        }

        #endregion
    }
}
