/*
 * Saves an uploaded or server-local download file and its optional image into UploadFolder under
 * unique names, then adds or updates the item record and sends notification mail. A caller builds
 * it with portal and module settings, sets UploadInfo, UploadFolder, LocalResourceFile and Sender,
 * and assigns PostedFile or LocalFile and PostedImage or LocalImage, which also picks the mode
 * Save uses for each. Save checks portal space and upload size, runs the chosen file and image
 * steps, and only if both return no message writes the record through AddFileRecord and deletes
 * the replaced files. The steps report problems as localized text in the returned string; an empty
 * string means success.
 */
using System;
using System.Web;
using System.IO;
using DotNetNuke.Security;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Common;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Services.Localization;

namespace RALTERIX.DNN.Modules.Download.Business
{
    /// <summary>
    /// Holds state across a Save: the names the file and image steps produce are kept in fields and
    /// read back by AddFileRecord and by the delete loop in Save.
    /// </summary>
    public class InputFile
    {
        #region  "Constructors"

        /// <summary>
        /// Both modes start at None, so a Save with nothing assigned skips the file and image steps
        /// and, after the space and size checks, goes straight to writing the record.
        /// </summary>
        public InputFile(PortalSettings PortalSettings, DownloadSetting ModuleSettings)
        {
            portalId = PortalSettings.PortalId;
            portalSettings = PortalSettings;
            moduleSettings = ModuleSettings;

            fileUploadMode = FileUploadModes.None; // no save
            imageUploadMode = FileUploadModes.None; // no save
        }

        #endregion

        #region  "Properties"

        private HttpPostedFile postedFile; // internal upload control
        private HttpPostedFile postedImage; // internal upload control

        private FileInfo localFile; // file path on server
        private FileInfo localImage; // file path on server

        /// <summary>
        /// Set only by the four setters below; the last one assigned for the file, or for the
        /// image, decides which step Save runs.
        /// </summary>
        private FileUploadModes fileUploadMode = FileUploadModes.None;
        private FileUploadModes imageUploadMode = FileUploadModes.None;

        private DownloadInfo uploadInfo;
        private DownloadSetting moduleSettings;
        /// <summary>
        /// Must be a DownloadModuleBase whenever a notification mail is sent, since AddFileRecord
        /// casts it to one.
        /// </summary>
        private object sender;

        /// <summary>
        /// Prefix for every stored path; names are joined by plain concatenation, so it has to end
        /// with a path separator for files to land inside the folder.
        /// </summary>
        private string uploadFolder;
        private string localResourceFile;

        private int portalId;
        private PortalSettings portalSettings;

        // for random namegeneration
        private string guidPart;
        // physical name of the upload file
        private string fileName = "";
        // physical name of the upload image
        private string imageName = "";
        // file name extension without .
        private string fileNameExtension = "";
        // file name extension without .
        private string imageNameExtension = "";
        // the item's previous file and image, replaced in this save
        private string oldFileName = "";
        private string oldImageName = "";

        /// <summary>
        /// None runs no step, Internal copies a file already on the server, External saves an
        /// HTTP-posted file.
        /// </summary>
        public enum FileUploadModes
        {
            None = 0,
            Internal = 1,
            External = 2
        }

        public FileUploadModes FileUploadMode
        {
            get { return fileUploadMode; }
        }

        public FileUploadModes ImageUploadMode
        {
            get { return imageUploadMode; }
        }


        public HttpPostedFile PostedFile
        {
            get { return postedFile; }
            // Assigning a posted file also switches the file step to External, replacing an
            // earlier LocalFile choice; LocalFile does the reverse.
            set
            {
                fileUploadMode = FileUploadModes.External;
                postedFile = value;
            }
        }

        public HttpPostedFile PostedImage
        {
            get { return postedImage; }
            set
            {
                imageUploadMode = FileUploadModes.External;
                postedImage = value;
            }
        }

        public FileInfo LocalFile
        {
            get { return localFile; }
            set
            {
                fileUploadMode = FileUploadModes.Internal;
                localFile = value;
            }
        }

        public FileInfo LocalImage
        {
            get { return localImage; }
            set
            {
                imageUploadMode = FileUploadModes.Internal;
                localImage = value;
            }
        }

        public string UploadFolder
        {
            get { return uploadFolder; }
            set { uploadFolder = value; }
        }

        public DownloadInfo UploadInfo
        {
            get { return uploadInfo; }
            set { uploadInfo = value; }
        }

        public int PortalId
        {
            get { return portalId; }
        }

        public string LocalResourceFile
        {
            get { return localResourceFile; }
            set { localResourceFile = value; }
        }

        public object Sender
        {
            get { return sender; }
            set { sender = value; }
        }

        /// <summary>
        /// The upload and copy methods declare a local fileName that hides the field, so inside
        /// them only this property reaches it.
        /// </summary>
        private string FileName
        {
            get { return fileName; }
            set { fileName = value; }
        }

        private string ImageName
        {
            get { return imageName; }
            set { imageName = value; }
        }

        private string FileNameExtension
        {
            get { return fileNameExtension; }
            set { fileNameExtension = value; }
        }

        private string ImageNameExtension
        {
            get { return imageNameExtension; }
            set { imageNameExtension = value; }
        }

        private DownloadSetting ModuleSettings
        {
            get { return moduleSettings; }
        }

        #endregion

        #region  "Public Methods"

        /// <summary>
        /// The space check runs before the size check, and either failure returns its message
        /// before any file is written.
        /// </summary>
        public string Save()
        {
            string msg = "";

            if (Utils.CheckPortalSpacedUsed(this))
            {
                if (Utils.IsValidFileSize(this, moduleSettings.MaxUploadSize))
                {
                    // One GUID per Save is shared by the file and the image, so both stored names
                    // carry the same GUID part.
                    guidPart = Guid.NewGuid().ToString();

                    switch (FileUploadMode)
                    {
                        case FileUploadModes.External:
                            msg += UploadFile();
                            break;
                        case FileUploadModes.Internal:
                            msg += CopyFile();
                            break;
                    }
                    switch (ImageUploadMode)
                    {
                        case FileUploadModes.External:
                            msg += UploadImage();
                            break;
                        case FileUploadModes.Internal:
                            msg += CopyImage();
                            break;
                    }

                    // A failed file or image step skips the record so the database never points at
                    // a file that was not written. The replaced file and image are deleted only
                    // once the record names the new ones, so a failed step keeps the item whole.
                    if (msg == "")
                    {
                        AddFileRecord();
                        // oldFileName and oldImageName stay empty unless a step replaced an
                        // existing name, and File.Exists returns false for an empty path, so
                        // nothing is deleted then. The read-only attribute is cleared first
                        // because File.Delete fails on read-only files.
                        foreach (string fileToDelete in new[] { oldFileName, oldImageName })
                            if (File.Exists(fileToDelete))
                            {
                                File.SetAttributes(fileToDelete, FileAttributes.Normal);
                                File.Delete(fileToDelete);
                            }
                    }
                }
                else
                    msg = string.Format(Localization.GetString("msgMaxUploadSizeError", LocalResourceFile));
            }
            else
                msg = string.Format(Localization.GetString("msgDiscSpaceError", LocalResourceFile));
            return msg;
        }

        #endregion

        #region  "Private Methods"

        /// <summary>
        /// Stores the posted file under a unique name and marks the item's previous file for Save
        /// to remove; an empty client file name means nothing was chosen and nothing happens.
        /// </summary>
        private string UploadFile()
        {
            string msg = "", fileName, extension, secureFileName;

            if (PostedFile.FileName != "")
            {
                fileName = UploadFolder + Path.GetFileName(PostedFile.FileName);
                // Extension without its dot, for example "pdf" from "manual.pdf".
                extension = Path.GetExtension(fileName).Replace(".", "");
                FileName = "";
                FileNameExtension = extension;

                if (Utils.IsValidFileExtension(portalSettings, extension))
                {
                    try
                    {
                        // The GUID and the secure suffix go in before the extension. Example:
                        // "manual.pdf" with GUID g becomes "manual.g.pdf" plus the suffix.
                        // LastIndexOf finds the extension itself, not the same text earlier in the
                        // folder or the name.
                        secureFileName = fileName.Substring(0, fileName.LastIndexOf(extension)) + guidPart + "." + extension + Utils.getSecureFileExtention();
                        FileName = secureFileName;

                        // A file already at the unique name is removed, with read-only cleared
                        // first, so the new upload takes its place.
                        if (File.Exists(secureFileName))
                        {
                            File.SetAttributes(secureFileName, FileAttributes.Normal);
                            File.Delete(secureFileName);
                        }

                        PostedFile.SaveAs(secureFileName);

                        // the old file is deleted by Save once the record names the new one
                        if (UploadInfo.FileName != "")
                            oldFileName = UploadFolder + UploadInfo.FileName;

                        // Only the file steps touch UpdatedDate; a change of the image alone keeps
                        // the item's previous date.
                        UploadInfo.UpdatedDate = DateTime.Now;
                    }
                    catch (Exception exc)
                    {
                        // FileName may already hold the new name here, but the non-empty message
                        // stops Save before AddFileRecord reads it.
                        msg += string.Format(Localization.GetString("msgFileSaveError", LocalResourceFile), fileName, exc.Message);
                        Exceptions.LogException(exc);
                    }
                }
                else
                    msg += string.Format(Localization.GetString("msgRestrictedFileTypeError", LocalResourceFile), fileName, portalSettings.HostSettings["FileExtensions"].ToString().Replace(",", ", *."));
            }

            return msg;
        }

        /// <summary>
        /// Same steps as UploadFile for the image, with the image form of the extension check and
        /// no change to UpdatedDate.
        /// </summary>
        private string UploadImage()
        {
            string msg = "", fileName, extension, secureFileName;

            if (PostedImage.FileName != "")
            {
                fileName = UploadFolder + Path.GetFileName(PostedImage.FileName);
                extension = Path.GetExtension(fileName).Replace(".", "");
                ImageName = "";
                ImageNameExtension = extension;

                if (Utils.IsValidFileExtension(portalSettings, extension, true))
                {
                    try
                    {
                        secureFileName = fileName.Substring(0, fileName.LastIndexOf(extension)) + guidPart + "." + extension + Utils.getSecureFileExtention();

                        ImageName = secureFileName;

                        // delete, if file exists
                        if (File.Exists(secureFileName))
                        {
                            File.SetAttributes(secureFileName, FileAttributes.Normal);
                            File.Delete(secureFileName);
                        }

                        PostedImage.SaveAs(secureFileName);

                        // the old file is deleted by Save once the record names the new one
                        if (UploadInfo.Image != "")
                            oldImageName = UploadFolder + UploadInfo.Image;
                    }
                    catch (Exception exc)
                    {
                        msg += string.Format(Localization.GetString("msgFileSaveError", LocalResourceFile), fileName, exc.Message);
                        Exceptions.LogException(exc);
                    }
                }
                else
                    msg += string.Format(Localization.GetString("msgRestrictedFileTypeError", LocalResourceFile), fileName, portalSettings.HostSettings["FileExtensions"].ToString().Replace(",", ", *."));
            }

            return msg;
        }

        /// <summary>
        /// Copies a file already on the server instead of a posted one; the stored name is built
        /// from LocalFile.Name as in UploadFile, and an empty FullName means there is nothing to
        /// copy.
        /// </summary>
        private string CopyFile()
        {
            string msg = "", fileName, extension, secureFileName;

            if (LocalFile.FullName != "")
            {
                fileName = UploadFolder + LocalFile.Name;
                extension = Path.GetExtension(fileName).Replace(".", "");
                FileName = "";
                FileNameExtension = extension;

                if (Utils.IsValidFileExtension(portalSettings, extension))
                {
                    try
                    {
                        secureFileName = fileName.Substring(0, fileName.LastIndexOf(extension)) + guidPart + "." + extension + Utils.getSecureFileExtention();
                     
                        FileName = secureFileName;

                        // delete, if file exists
                        if (File.Exists(secureFileName))
                        {
                            File.SetAttributes(secureFileName, FileAttributes.Normal);
                            File.Delete(secureFileName);
                        }

                        // The source stays in place; only a copy is written under the unique name.
                        LocalFile.CopyTo(secureFileName);

                        // the old file is deleted by Save once the record names the new one
                        if (UploadInfo.FileName != "")
                            oldFileName = UploadFolder + UploadInfo.FileName;

                        UploadInfo.UpdatedDate = DateTime.Now;
                    }
                    catch (Exception exc)
                    {
                        msg += string.Format(Localization.GetString("msgFileSaveError", LocalResourceFile), fileName, exc.Message);
                        Exceptions.LogException(exc);
                    }
                }
                else
                    msg += string.Format(Localization.GetString("msgRestrictedFileTypeError", LocalResourceFile), fileName, portalSettings.HostSettings["FileExtensions"].ToString().Replace(",", ", *."));
            }

            return msg;
        }

        /// <summary>
        /// Image counterpart of CopyFile, leaving UpdatedDate unchanged.
        /// </summary>
        private string CopyImage()
        {
            string msg = "", fileName, extension, secureFileName;

            if (LocalImage.FullName != "")
            {
                fileName = UploadFolder + LocalImage.Name;
                extension = Path.GetExtension(fileName).Replace(".", "");
                ImageName = "";
                ImageNameExtension = extension;

                if (Utils.IsValidFileExtension(portalSettings, extension, true))
                {
                    try
                    {
                        secureFileName = fileName.Substring(0, fileName.LastIndexOf(extension)) + guidPart + "." + extension + Utils.getSecureFileExtention();

                        ImageName = secureFileName;

                        // delete, if file exists
                        if (File.Exists(secureFileName))
                        {
                            File.SetAttributes(secureFileName, FileAttributes.Normal);
                            File.Delete(secureFileName);
                        }

                        LocalImage.CopyTo(secureFileName);

                        // the old file is deleted by Save once the record names the new one
                        if (UploadInfo.Image != "")
                            oldImageName = UploadFolder + UploadInfo.Image;
                    }
                    catch (Exception exc)
                    {
                        msg += string.Format(Localization.GetString("msgFileSaveError", LocalResourceFile), fileName, exc.Message);
                        Exceptions.LogException(exc);
                    }
                }
                else
                    msg += string.Format(Localization.GetString("msgRestrictedFileTypeError", LocalResourceFile), fileName, portalSettings.HostSettings["FileExtensions"].ToString().Replace(",", ", *."));
            }

            return msg;
        }

        /// <summary>
        /// Writes UploadInfo after the file steps: copies the new stored names into it, adds it
        /// when ItemId is -1 or updates it otherwise, then sends the configured notification.
        /// itemId stays -1 on an update and only feeds the link for new items.
        /// </summary>
        private void AddFileRecord()
        {
            int itemId = -1;
            string mimeType;

            // With no new file, an existing item keeps its stored name and size, while a new item
            // gets a size of 0 K.
            if (FileName != "")
            {
                mimeType = Utils.getMimeType(FileNameExtension);
                UploadInfo.FileSize = String.Format("{0:#,###}", Convert.ToInt32(Utils.FileSize(FileName)/1024).ToString()) + " K";
                // Only the bare name is stored; the step methods rebuild the full path by
                // prefixing UploadFolder.
                UploadInfo.FileName = Path.GetFileName(FileName);
            }
            else
            {
                if (UploadInfo.ItemId == -1)
                    UploadInfo.FileSize = String.Format("{0:#,###}", "0") + " K";
            }

            string mimeTypeImage;
            if (ImageName != "")
            {
                mimeTypeImage = Utils.getMimeType(ImageNameExtension);
                UploadInfo.Image = Path.GetFileName(ImageName);
            }

            var dc = new DownloadController();
            // add new record
            if (UploadInfo.ItemId == -1)
            {
                // New items are approved at once for users in either the moderator or the
                // unmoderated-upload roles, and anyone else waits for approval; the single |
                // evaluates both role checks.
                if (Utils.hasRolePermission(ModuleSettings.ModeratorRoles) | Utils.hasRolePermission(ModuleSettings.UnmoderatedUploadRoles))
                    UploadInfo.Approved = DownloadModuleBase.IS_APPROVED;
                else
                    UploadInfo.Approved = DownloadModuleBase.NOT_APPROVED;

                // Counters and ratings start at zero for a new item.
                UploadInfo.Clicks = 0;
                UploadInfo.Downloads = 0;
                UploadInfo.RatingAverage = 0;
                UploadInfo.RatingTotal = 0;
                UploadInfo.RatingVotes = 0;

                itemId = dc.Add(UploadInfo);
            }
            else
            {
                // update item  
                if (!Utils.hasRolePermission(ModuleSettings.ModeratorRoles) && !Utils.hasRolePermission(ModuleSettings.UnmoderatedUploadRoles))
                    UploadInfo.Approved = DownloadModuleBase.NOT_APPROVED;

                dc.Update(UploadInfo);
            }

            // ModerateNotification
            string[] arrMail;
            string strSubject, strBody, strFooter;
            // Moderators are mailed only when the uploader is outside both roles and not a portal
            // administrator, and the module has upload notification turned on.
            if (!Utils.hasRolePermission(ModuleSettings.ModeratorRoles) && !Utils.hasRolePermission(ModuleSettings.UnmoderatedUploadRoles) && !PortalSecurity.IsInRole(portalSettings.AdministratorRoleName))
            {
                if (ModuleSettings.UploadNotification)
                {
                    arrMail = Notification.getLocalizedMail((DownloadModuleBase)Sender, DownloadModuleBase.NotificationEmail.ModerateEmail);

                    // Each part is HTML-decoded and the subject also has its tags removed; subject
                    // placeholders then get raw values, while body and footer get HTML-encoded
                    // ones.
                    strSubject = HttpUtility.HtmlDecode(Utils.removeHtmlTags(arrMail[(int)Notification.MailItems.SUBJECT]));
                    strBody = HttpUtility.HtmlDecode(arrMail[(int)Notification.MailItems.BODY]);
                    strFooter = HttpUtility.HtmlDecode(arrMail[(int)Notification.MailItems.FOOTER]);

                    strSubject = strSubject.Replace("[PORTALNAME]", portalSettings.PortalName);
                    strSubject = strSubject.Replace("[WEBSITE]", Globals.NavigateURL(portalSettings.ActiveTab.TabID));
                    strSubject = strSubject.Replace("[AUTHOR]", UploadInfo.Author);
                    strSubject = strSubject.Replace("[AUTHOREMAIL]", UploadInfo.AuthorEmail);
                    // [FILENAME] is filled from the fileName field, which holds the full stored
                    // path set by the file step, or is empty when no new file was saved.
                    strSubject = strSubject.Replace("[FILENAME]", fileName);

                    strBody = strBody.Replace("[PORTALNAME]", portalSettings.PortalName);
                    strBody = strBody.Replace("[WEBSITE]", Globals.NavigateURL(portalSettings.ActiveTab.TabID));
                    strBody = strBody.Replace("[AUTHOR]", HttpUtility.HtmlEncode(UploadInfo.Author));
                    strBody = strBody.Replace("[AUTHOREMAIL]", HttpUtility.HtmlEncode(UploadInfo.AuthorEmail));
                    strBody = strBody.Replace("[FILENAME]", HttpUtility.HtmlEncode(fileName));

                    strFooter = strFooter.Replace("[PORTALNAME]", portalSettings.PortalName);
                    strFooter = strFooter.Replace("[WEBSITE]", Globals.NavigateURL(portalSettings.ActiveTab.TabID));
                    strFooter = strFooter.Replace("[AUTHOR]", HttpUtility.HtmlEncode(UploadInfo.Author));
                    strFooter = strFooter.Replace("[AUTHOREMAIL]", HttpUtility.HtmlEncode(UploadInfo.AuthorEmail));
                    strFooter = strFooter.Replace("[FILENAME]", HttpUtility.HtmlEncode(fileName));

                    strBody = strBody + strFooter;

                    // Sent as HTML from the portal address to the configured upload notification
                    // address, with the footer appended to the body.
                    Globals.SendNotification(portalSettings.Email, ModuleSettings.UploadNotificationEmail, "", strSubject, strBody, "", "Html");
                }
            }

            // UnmoderatedUploadNotification
            if (Utils.hasRolePermission(ModuleSettings.UnmoderatedUploadRoles))
            {
                if (ModuleSettings.UnmoderatedUploadNotification)
                {
                    arrMail = Notification.getLocalizedMail((DownloadModuleBase)Sender, DownloadModuleBase.NotificationEmail.UpoloadEmail);

                    strSubject = HttpUtility.HtmlDecode(Utils.removeHtmlTags(arrMail[(int)Notification.MailItems.SUBJECT]));
                    strBody = HttpUtility.HtmlDecode(arrMail[(int)Notification.MailItems.BODY]);
                    strFooter = HttpUtility.HtmlDecode(arrMail[(int)Notification.MailItems.FOOTER]);

                    strSubject = strSubject.Replace("[PORTALNAME]", portalSettings.PortalName);
                    // [WEBSITE] links to the item: a new item uses the id returned by Add, an
                    // existing one its own ItemId. Example: a new item added as 42 gives a link
                    // with ItemID=42.
                    if (UploadInfo.ItemId == -1)
                        strSubject = strSubject.Replace("[WEBSITE]", Globals.NavigateURL(portalSettings.ActiveTab.TabID, "", new string[] {"ItemID=" + itemId.ToString()}));
                    else
                        strSubject = strSubject.Replace("[WEBSITE]", Globals.NavigateURL(portalSettings.ActiveTab.TabID, "", new string[] {"ItemID=" + UploadInfo.ItemId.ToString()}));
                    strSubject = strSubject.Replace("[AUTHOR]", UploadInfo.Author);
                    strSubject = strSubject.Replace("[AUTHOREMAIL]", UploadInfo.AuthorEmail);
                    strSubject = strSubject.Replace("[FILENAME]", fileName);

                    strBody = strBody.Replace("[PORTALNAME]", portalSettings.PortalName);
                    if (UploadInfo.ItemId == -1)
                        strBody = strBody.Replace("[WEBSITE]", Globals.NavigateURL(portalSettings.ActiveTab.TabID, "", new string[] {"ItemID=" + itemId.ToString()}));
                    else
                        strBody = strBody.Replace("[WEBSITE]", Globals.NavigateURL(portalSettings.ActiveTab.TabID, "", new string[] {"ItemID=" + UploadInfo.ItemId.ToString()}));
                    strBody = strBody.Replace("[AUTHOR]", HttpUtility.HtmlEncode(UploadInfo.Author));
                    strBody = strBody.Replace("[AUTHOREMAIL]", HttpUtility.HtmlEncode(UploadInfo.AuthorEmail));
                    strBody = strBody.Replace("[FILENAME]", HttpUtility.HtmlEncode(fileName));

                    strFooter = strFooter.Replace("[PORTALNAME]", portalSettings.PortalName);
                    if (UploadInfo.ItemId == -1)
                        strFooter = strFooter.Replace("[WEBSITE]", Globals.NavigateURL(portalSettings.ActiveTab.TabID, "", new string[] {"ItemID=" + itemId.ToString()}));
                    else
                        strFooter = strFooter.Replace("[WEBSITE]", Globals.NavigateURL(portalSettings.ActiveTab.TabID, "", new string[] {"ItemID=" + UploadInfo.ItemId.ToString()}));
                    strFooter = strFooter.Replace("[AUTHOR]", HttpUtility.HtmlEncode(UploadInfo.Author));
                    strFooter = strFooter.Replace("[AUTHOREMAIL]", HttpUtility.HtmlEncode(UploadInfo.AuthorEmail));
                    strFooter = strFooter.Replace("[FILENAME]", HttpUtility.HtmlEncode(fileName));

                    strBody = strBody + strFooter;

                    Globals.SendNotification(portalSettings.Email, ModuleSettings.UnmoderatedUploadNotificationEmail, "", strSubject, strBody, "", "Html");
                }
            }
        }

        #endregion
    }
}
