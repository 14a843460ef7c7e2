/*
 * Static helpers for the download module's pages. They look up MIME and image types in DotNetNuke
 * lists and turn stored file names (a unique part plus an optional ".resources" suffix) back into
 * the original name. They also read and edit roles held as semicolon-separated role id strings,
 * validate uploads for size, host space and extension, fill a folder drop-down from the portal
 * home directory, and format a date range. The class keeps no state beyond its constants, so the
 * methods can be called in any order; several build on others, such as IsImageFile calling both
 * extension checks.
 */
using System;
using System.Text.RegularExpressions;
using System.Web;
using DotNetNuke.Common;
using DotNetNuke.Common.Lists;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Security;
using DotNetNuke.Security.Roles;
using System.Web.UI.WebControls;
using DotNetNuke.Services.Exceptions;
using System.IO;



namespace RALTERIX.DNN.Modules.Download.Business
{

    public class Utils
    {
        /// <summary>
        /// Suffix that stored file names may end with; getOriginFileName, getImageTypeForSecureFile
        /// and IsImageFile strip it before reading the real extension.
        /// </summary>
        private const string SECURE_FILE_EXTENSION = ".resources";
        /// <summary>
        /// Names of DotNetNuke lists keyed by lower-case extension: entries of DownloadMimeType
        /// hold the MIME type as their value, while for DownloadValidImageTypes only the existence
        /// of an entry matters.
        /// </summary>
        private const string MIME_TYPE_LIST = "DownloadMimeType";
        private const string DEFAULT_MIME_TYPE = "application/octet-stream";
        private const string VALID_IMAGE_TYPES = "DownloadValidImageTypes";




        /// <summary>
        /// Looks the lower-cased extension up in the DownloadMimeType list and returns the entry's
        /// value. A missing entry or any exception gives application/octet-stream, with the
        /// exception logged; this includes a null extension, since ToLower runs inside the try.
        /// </summary>
        public static string getMimeType(string fileNameExtension)
        {

            try
            {
                ListController lc = new ListController();
                ListEntryInfo valueColumn = lc.GetListEntryInfo(MIME_TYPE_LIST, fileNameExtension.ToLower());

                if (valueColumn == null)
                    return DEFAULT_MIME_TYPE;
                else
                    return valueColumn.Value;

            }
            catch (Exception ex) { DotNetNuke.Services.Exceptions.Exceptions.LogException(ex); return DEFAULT_MIME_TYPE; }

        }



        /// <summary>
        /// Returns true only when the DownloadValidImageTypes list has an entry for the lower-cased
        /// extension; the entry's value is not read, and any exception is logged and treated as not
        /// valid.
        /// </summary>
        public static bool isValidImageTypes(string fileNameExtension)
        {

            try
            {
                ListController lc = new ListController();
                ListEntryInfo valueColumn = lc.GetListEntryInfo(VALID_IMAGE_TYPES, fileNameExtension.ToLower());

                if (valueColumn == null) return false;
                else return true;

            }
            catch (Exception ex) { DotNetNuke.Services.Exceptions.Exceptions.LogException(ex); return false; }

        }

        /// <summary>
        /// First removes opening and closing tags of the listed elements (case-insensitive,
        /// attributes and line breaks included) by a lazy match up to the next "&gt;", then passes
        /// the rest through PortalSecurity's NoScripting filter; text between tags such as
        /// &lt;p&gt;...&lt;/p&gt; is kept.
        /// </summary>
        public static string removeHtmlTags(string inputString)
        {
            inputString = Regex.Replace(inputString, "</?(?i:script|embed|object|img|frameset|frame|iframe|meta|table|tr|th|td|p|link|style)(.|\\n)*?>", "");
            PortalSecurity objSecurity = new PortalSecurity();
            inputString = objSecurity.InputFilter(inputString, PortalSecurity.FilterFlag.NoScripting);
            return inputString;
        }

        /// <summary>
        /// Makes a relative URL absolute by prefixing the current request's scheme, host and port;
        /// if that authority already occurs anywhere in the URL it is returned unchanged. Needs a
        /// live HttpContext.
        /// </summary>
        public static String checkUriFormat(String url)
        {
            if (url.IndexOf(HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority)) > -1)
                return url; //found
            else
            {
                return HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + url; //not found
            }
        }

        /// <summary>
        /// Rebuilds the original name from a stored name of the form name.unique.ext with an
        /// optional secure suffix. E.g. "report.ab12.pdf.resources" loses its suffix, the last dot
        /// (before "pdf") is at 11, the loop walks back and finds the dot at 6, and the result is
        /// "report" + ".pdf". The name must contain a dot, or the final Substring throws.
        /// </summary>
        public static string getOriginFileName(string longFileName)
        {
            string secureExtension = getSecureFileExtention();
            if (longFileName.EndsWith(secureExtension))
                longFileName = longFileName.Remove(longFileName.LastIndexOf(secureExtension), secureExtension.Length);

            int extensionDotIndex = longFileName.LastIndexOf(".");
            int recentDotPosition = extensionDotIndex - 1;                 // move back by one index 
            int nextDotFoundInd = 0;

            // Scans backwards for the previous dot; the loop stops once one is found, and index 0
            // is never examined, so a dot at the very start does not count.
            for (; recentDotPosition > 0 & nextDotFoundInd == 0; recentDotPosition--)
                if (longFileName.Substring(recentDotPosition, 1) == ".")
                    nextDotFoundInd = recentDotPosition;
            if (nextDotFoundInd == 0)                                      // no unique part: the name is the original
                nextDotFoundInd = extensionDotIndex;

            // When no earlier dot was found, nextDotFoundInd equals extensionDotIndex and the name
            // comes back whole, e.g. "report.pdf" stays "report.pdf".
            string originFileShortName = longFileName.Substring(0, nextDotFoundInd) + longFileName.Substring(extensionDotIndex);
            return originFileShortName;
        }


        /// <summary>
        /// Returns the upper-cased extension with its dot, taken after stripping the secure suffix,
        /// e.g. "photo.x1.jpg.resources" gives ".JPG"; a name with no dot throws.
        /// </summary>
        public static string getImageTypeForSecureFile(string longFileName)
        {
            string secureExtension = getSecureFileExtention();
            if (longFileName.EndsWith(secureExtension))
                longFileName = longFileName.Remove(longFileName.LastIndexOf(secureExtension), secureExtension.Length);

            return longFileName.Substring(longFileName.LastIndexOf(".")).ToUpper();

        }

        /// <summary>
        /// Checks a role string such as "3;7;" against the current user. Empty entries, such as the
        /// one after the trailing semicolon, are skipped. Each id is converted with Convert.ToInt32
        /// and mapped to a role name, and the first role the user is in ends the loop with true. An
        /// empty string gives false; a non-numeric entry throws.
        /// </summary>
        public static bool hasRolePermission(string roles)
        {
            bool hasRolePermission = false;

            foreach (string role in roles.Split(';'))

                if (role != "" && PortalSecurity.IsInRole(Globals.GetRoleName(Convert.ToInt32(role))))
                {
                    hasRolePermission = true;
                    break;
                }

            return hasRolePermission;
        }

        /// <summary>
        /// Refills the given list with every portal role, ticking those whose id appears in the
        /// role string and always the administrator role. It then puts an "All Users" item with
        /// value -1 first and returns the same list instance.
        /// </summary>
        public static CheckBoxList FillRolesCheckBox(CheckBoxList chkbox, string roles, int AdministratorRoleId, int PortalId)
        {

            chkbox.Items.Clear();

            RoleController roleController = new RoleController();
            ListItem item;

            System.Collections.ArrayList arrList = roleController.GetPortalRoles(PortalId);

            foreach (RoleInfo role in arrList)
            {
                item = new ListItem();
                item.Text = role.RoleName;
                item.Value = role.RoleID.ToString();
                // Prefixing ";" lets the first id match, and bounding the id by semicolons on both
                // sides keeps "1" from matching inside "11;", e.g. roles "11;4;" ticks 11 and 4
                // but not 1.
                if ((";" + roles).IndexOf(";" + item.Value + ";") > -1 | item.Value == AdministratorRoleId.ToString())
                    item.Selected = true;
                else
                    item.Selected = false;

                chkbox.Items.Add(item);
            }

            //Adding "All Users" to the role list, and setting the selection
            item = new ListItem();
            item.Value = "-1";
            item.Text = "All Users";
            // Matches "-1;" anywhere in the role string, so -1 must be stored with its trailing
            // semicolon to tick All Users.
            if (roles.IndexOf(item.Value + ";") > -1)
                item.Selected = true;
            else
                item.Selected = false;


            chkbox.Items.Insert(0, item);

            return chkbox;
        }

        /// <summary>
        /// Joins the values of the ticked items as "id;id;" and, if anything is ticked, makes sure
        /// the administrator role id is in it: ticking 4 and 7 with administrator id 0 gives
        /// "4;7;0;". Nothing ticked gives an empty string, so the administrator id is never added
        /// alone.
        /// </summary>
        public static string getCheckedItems(CheckBoxList chkbox, int AdministratorRoleId)
        {
            string checkedItems = "";
            foreach (ListItem item in chkbox.Items)
            {
                if (item.Selected) checkedItems += item.Value + ";";
            }

            if (checkedItems != "" && (";" + checkedItems).IndexOf(";" + AdministratorRoleId.ToString() + ";") == -1)
                checkedItems = checkedItems + AdministratorRoleId.ToString() + ";";


            return checkedItems;

        }

        /// <summary>
        /// Same join without adding the administrator role; the All Users item is included as "-1;"
        /// when ticked.
        /// </summary>
        public static string getCheckedItems(CheckBoxList chkbox)
        {
            string checkedItems = "";
            foreach (ListItem item in chkbox.Items)
            {
                if (item.Selected) checkedItems += item.Value + ";";
            }

            return checkedItems;
        }

        /// <summary>
        /// One-based search: start 1 searches from index 0 and the found index is returned plus
        /// one, so InStr(1, "abc", "c") is 3 and a miss gives 0.
        /// </summary>
        public static int InStr(int start, string string1, string string2)
        {
            int pos = string1.IndexOf(string2, start - 1);
            return pos + 1;

        }

        /// <summary>
        /// Adds the sizes of the file and image being uploaded to the portal's space in use: the
        /// posted length in External mode, the local file length otherwise, nothing for None. The
        /// total is compared with HostSpace in whole megabytes, by integer division by 1,000,000.
        /// E.g. 4,500,000 used plus 700,000 needed gives 5, which passes for HostSpace 5. HostSpace
        /// 0 always passes.
        /// </summary>
        public static bool CheckPortalSpacedUsed(InputFile inputFile)
        {
            bool check = false;
            long needSpace = 0;
            PortalController objPortal = new PortalController();

            if (inputFile.FileUploadMode != InputFile.FileUploadModes.None)
                if (inputFile.FileUploadMode == InputFile.FileUploadModes.External)
                    needSpace = needSpace + inputFile.PostedFile.ContentLength;
                else
                    needSpace = needSpace + inputFile.LocalFile.Length;

            if (inputFile.ImageUploadMode != InputFile.FileUploadModes.None)
                if (inputFile.ImageUploadMode == InputFile.FileUploadModes.External)
                    needSpace = needSpace + inputFile.PostedImage.ContentLength;
                else
                    needSpace = needSpace + inputFile.LocalImage.Length;

            if ((objPortal.GetPortalSpaceUsed(inputFile.PortalId) + needSpace) / 1000000 <= objPortal.GetPortal(inputFile.PortalId).HostSpace | objPortal.GetPortal(inputFile.PortalId).HostSpace == 0)
                check = true;

            return check;
        }

        /// <summary>
        /// MaxUploadSize is compared as thousands of bytes and -1 turns the check off. File and
        /// image sizes are summed the same way as in CheckPortalSpacedUsed, so 2048 allows up to
        /// 2,048,000 bytes for both together.
        /// </summary>
        public static bool IsValidFileSize(InputFile inputFile, int MaxUploadSize)
        {
            if (MaxUploadSize == -1) return true;
            else
            {

                bool valid = true;

                long uploadFileSize = 0;

                if (inputFile.FileUploadMode != InputFile.FileUploadModes.None)
                    if (inputFile.FileUploadMode == InputFile.FileUploadModes.External)
                        uploadFileSize = uploadFileSize + inputFile.PostedFile.ContentLength;
                    else
                        uploadFileSize = uploadFileSize + inputFile.LocalFile.Length;

                if (inputFile.ImageUploadMode != InputFile.FileUploadModes.None)
                    if (inputFile.ImageUploadMode == InputFile.FileUploadModes.External)
                        uploadFileSize = uploadFileSize + inputFile.PostedImage.ContentLength;
                    else
                        uploadFileSize = uploadFileSize + inputFile.LocalImage.Length;

                if (uploadFileSize > MaxUploadSize * 1000) valid = false;

                return valid;
            }
        }

        /// <summary>
        /// Expects the extension without its dot. Wrapping both the host's FileExtensions setting
        /// and the extension in commas makes the search match whole entries, so "jp" is not found
        /// in "jpg,gif"; InStr returns 0 only on a miss.
        /// </summary>
        public static bool IsValidFileExtension(PortalSettings PortalSettings, string fileExtension)
        {

            bool fileValid = false;

            string hostSettingsFileExtensions = PortalSettings.GetHostSettings()["FileExtensions"].ToString().ToLower();
            if (InStr(1, "," + hostSettingsFileExtensions + ",", "," + fileExtension.ToLower() + ",") != 0 |
                    PortalSettings.ActiveTab.ParentId == PortalSettings.SuperTabId)  //allows the host to upload any filetype
                fileValid = true;

            return fileValid;
        }
        public static bool IsValidFileExtension(PortalSettings PortalSettings, string fileExtension, bool ImageExtensions)
        {
            //Addess the image file validation
            bool fileValid = false;
            // The type must be in the module's image list and also allowed by the host's extension
            // setting.
            if (isValidImageTypes(fileExtension)) fileValid = IsValidFileExtension(PortalSettings, fileExtension);
            return fileValid;
        }

        /// <summary>
        /// Removes the secure suffix, takes the extension without its dot via Path.GetExtension,
        /// and checks it against both lists.
        /// </summary>
        public static bool IsImageFile(PortalSettings PortalSettings, string fileName)
        {
            string secureExtension = getSecureFileExtention();
            if (fileName.EndsWith(secureExtension))
                fileName = fileName.Remove(fileName.LastIndexOf(secureExtension), secureExtension.Length);

            string fileExtension = System.IO.Path.GetExtension(fileName).Replace(".", "");
            return IsValidFileExtension(PortalSettings, fileExtension, true);
        }

        /// <summary>
        /// Returns the size of a file in bytes
        /// </summary>
        /// <param name="fullFileName">A required string parameter containing the folder path and file name to retrieve the size of</param>
        /// <returns>A long value representing the file size
        /// </returns>
        public static long FileSize(string fullFileName)
        {
            // Stays 0 when FileInfo fails, for example on a missing file or a bad path; the
            // exception is logged, so callers cannot tell an empty file from an error.
            long fileSize = 0;
            try
            {
                FileInfo objInfo = new FileInfo(fullFileName);
                fileSize = objInfo.Length;
            }
            catch (Exception ex)
            {
                Exceptions.LogException(ex);
            }
            return fileSize;
        }

        /// <summary>
        /// Fills the given folder list to the dropdownlist object.
        /// </summary>
        /// <param name="ddl">Existing dropdownlist object.</param>
        /// <param name="ChildDirectory"> current DirectoryInfo object.</param>
        /// <param name="portalSettings">existing portalSettings object</param>
        /// <returns></returns>
        public static DropDownList getFolderDDL(DropDownList ddl, DirectoryInfo ChildDirectory, PortalSettings portalSettings)
        {
            string readRoles, writeRoles;
            ListItem item;

            // A null directory marks the first call: it starts from the portal home folder, clears
            // the list and adds Root (empty value) when the user has read or write roles on the
            // root folder. Recursive calls pass a real directory and only append.
            if (ChildDirectory == null)
            {
                ChildDirectory = new DirectoryInfo(portalSettings.HomeDirectoryMapPath);
                ddl.Items.Clear();
                item = new ListItem();
                item.Text = "Root";
                item.Value = String.Empty;

                readRoles = DotNetNuke.Common.Utilities.FileSystemUtils.GetRoles("", portalSettings.PortalId, "READ");
                writeRoles = DotNetNuke.Common.Utilities.FileSystemUtils.GetRoles("", portalSettings.PortalId, "WRITE");

                if ((PortalSecurity.IsInRoles(readRoles)) || (PortalSecurity.IsInRoles(writeRoles)))
                    ddl.Items.Add(item);
            }

            // Path of this folder relative to the portal home. Entries get forward slashes with
            // leading and trailing slashes trimmed, e.g. parent "Images" and child "Logos" give
            // text "Images/Logos" and value "Images/Logos/".
            string StrParent = ChildDirectory.FullName.Substring(portalSettings.HomeDirectoryMapPath.Length);
            DirectoryInfo[] objSubDirs = ChildDirectory.GetDirectories();

            foreach (DirectoryInfo objSubDir in objSubDirs)
            {
                item = new ListItem();

                string strVal = StrParent.Replace("\\", "/") + "/" + objSubDir.Name;
                if (strVal.StartsWith("/")) strVal = strVal.Remove(0, 1);
                if (strVal.EndsWith("/")) strVal = strVal.Remove(strVal.Length - 1, 1);

                readRoles = DotNetNuke.Common.Utilities.FileSystemUtils.GetRoles(strVal, portalSettings.PortalId, "READ");
                writeRoles = DotNetNuke.Common.Utilities.FileSystemUtils.GetRoles(strVal, portalSettings.PortalId, "WRITE");

                if ((PortalSecurity.IsInRoles(readRoles)) || (PortalSecurity.IsInRoles(writeRoles)))
                {
                    item.Text = strVal;
                    item.Value = strVal + "/";
                    ddl.Items.Add(item);
                }

                // Recurses depth first right after each folder, so children follow their parent in
                // the list; it also recurses into folders the user may not see, so a permitted
                // child can appear without its parent.
                if (objSubDir.GetDirectories().Length > 0)
                    ddl = getFolderDDL(ddl, objSubDir, portalSettings);
            }

            return ddl;
        }

        /// <summary>
        /// Builds "start - end" from short dates in the current culture. An unset date
        /// (DateTime.MinValue) is shown as nine spaces, so an item with no expiry reads as the
        /// start date, " - ", then blanks.
        /// </summary>
        public static string dateRange(DownloadInfo downloadInfo)
        {
            string startDate, endDate;
            if (downloadInfo.PublishDate == DateTime.MinValue)
                startDate = "         ";
            else
                startDate = downloadInfo.PublishDate.ToShortDateString();

            startDate = startDate + " - ";

            if (downloadInfo.ExpireDate == DateTime.MinValue)
                endDate = "         ";
            else
                endDate = downloadInfo.ExpireDate.ToShortDateString();

            return startDate + endDate;
        }


        /// <summary>
        /// Single access point for the secure suffix, used by the name helpers above.
        /// </summary>
        public static string getSecureFileExtention()
        {
            return SECURE_FILE_EXTENSION;
        }



    }


}
