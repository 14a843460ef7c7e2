/*
 * Moves every module instance whose friendly name is DNNDownload onto the DNNPortal-Download
 * definition, carrying its items and their comments across. For each such module, each old item
 * first has its file and image moved by UpgradeController.MoveFile; only then is a new item added
 * through DownloadController, its comments copied onto it and the old rows deleted. A failure for
 * one item or module is logged and added to an error text, and the loop goes on. The portal
 * settings come from the current HTTP request, so the upgrade must run inside one.
 */
using System;
using System.Web;
using System.Collections;
using DotNetNuke;
using DotNetNuke.Data;
using DotNetNuke.Common;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.Exceptions;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Modules.Definitions;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities;
using DotNetNuke.Services;
using DotNetNuke.Services.Localization;
using System.Net.Mail;
using DotNetNuke.Entities.Users;
using DotNetNuke.Entities.Tabs;

namespace RALTERIX.DNN.Modules.Download.Business
{
    /// <summary>
    /// Holds no state; each call to UpgradeDNNDownload builds its own controllers.
    /// </summary>
    public class CustomUpgrade
    {
        /// <summary>
        /// Returns a status text. Errors per item are logged and skipped; a failure for one module
        /// appends its message and the loop goes on. Any failure is reported instead of success.
        /// </summary>
        public string UpgradeDNNDownload()
        {
            // strResult stays empty when no DNNDownload module is found, so the call then returns
            // an empty string.
            string strResult = "";
            string strErrors = "";
            try
            {
                PortalSettings portalSettings = (PortalSettings)HttpContext.Current.Items["PortalSettings"];
                var desktopModuleController = new DesktopModuleController();
                var moduleDefinitionController = new ModuleDefinitionController();
                // The target definition is looked up once by name, before any module is touched;
                // an exception here goes to the outer catch, which ends the whole run.
                int moduleDefinitionID = moduleDefinitionController.GetModuleDefinitionByName(desktopModuleController.GetDesktopModuleByName("DNNPortal-Download").DesktopModuleID, "DNNPortal-Download").ModuleDefID;

                UpgradeController upgradeController = new UpgradeController();
                DownloadController downloadController = new DownloadController();
                CommentController commentController = new CommentController();

                string portalPath, destFolder, fromDnnDownload, oldModuleFolder;

                ModuleInfo currentModule;
                ModuleController moduleController = new ModuleController();

                foreach (ModuleInfo mod in moduleController.GetAllModules())
                {
                    // Each module is read again by id and tab, and only those whose friendly name
                    // is exactly DNNDownload, with that casing, are converted.
                    currentModule = moduleController.GetModule(mod.ModuleID, mod.TabID);
                    if (currentModule.FriendlyName == "DNNDownload")
                    {

                        portalPath = portalSettings.HomeDirectory;
                        // Example: a HomeDirectory of /Portals/0/ gives IndexOf("Portals") = 1, so
                        // oldModuleFolder is /DesktopModules/DNNPortal-Download/; the next line
                        // keeps /Portals/ (index 1 plus 8 characters) and appends the module's own
                        // PortalID, giving /Portals/3/ for a module in portal 3. A home directory
                        // without Portals makes Substring throw and ends the run.
                        oldModuleFolder = portalPath.Substring(0, portalPath.IndexOf("Portals")) + "DesktopModules/DNNPortal-Download/";
                        portalPath = portalPath.Substring(0, portalPath.IndexOf("Portals") + 8) + mod.PortalID.ToString() + "/";

                        // These changes are made on the in-memory module object only; the stored
                        // definition is changed by UpgradeUpdateModuleDefId after a move, or at
                        // once for a module without items.
                        currentModule.ModuleDefID = moduleDefinitionID;
                        currentModule.FriendlyName = "DNNPortal-Download";

                        try
                        {
                            // The file move must succeed before any row is written, so an item
                            // whose move fails keeps its old row and comments.
                            ArrayList oldDownloads = upgradeController.UpgradeGetByModules(currentModule.ModuleID);
                            foreach (UpgradeDownloadInfo oldDownload in oldDownloads)
                            {

                                fromDnnDownload = portalPath + "DNNDownload/";
                                destFolder = portalPath + DownloadSetting.DOWNLOAD_FOLDER;
                                try
                                {
                                    if (upgradeController.MoveFile(oldDownload.FileName, oldDownload.Image, fromDnnDownload, destFolder, oldDownload.CreatedByUser, oldModuleFolder))
                                    {
                                        // The new item is added before the comments move because
                                        // each comment needs the new item id; old rows are deleted
                                        // only after their copies exist.
                                        int newItemId = downloadController.Add(oldDownload.ToDownloadInfo());
                                        ArrayList arrComments = upgradeController.UpgradeGetCommentsByItem(oldDownload.ItemId);
                                        foreach (UpgradeCommentInfo oldComment in arrComments)
                                        {
                                            // The comment moves onto the item just added, which has a new id.
                                            CommentInfo newComment = oldComment.ToCommentInfo();
                                            newComment.ItemID = newItemId;
                                            commentController.Add(newComment);
                                            upgradeController.UpgradeCommentDelete(oldComment.CommentID);
                                        }

                                        upgradeController.UpgradeDownloadDelete(oldDownload.ItemId);
                                        // Runs after every moved item, with that item's module id;
                                        // if a module has items but none of them moves, its stored
                                        // definition stays on the old one.
                                        upgradeController.UpgradeUpdateModuleDefId(moduleDefinitionID, oldDownload.ModuleId);
                                    }
                                    else
                                        strErrors = strErrors + " The files of " + oldDownload.Name + " could not be moved.";
                                }
                                catch (Exception ex)
                                {
                                    strErrors = strErrors + " " + ex.Message;
                                    Exceptions.LogException(ex);
                                }

                            }
                            if (oldDownloads.Count == 0)
                                upgradeController.UpgradeUpdateModuleDefId(moduleDefinitionID, currentModule.ModuleID);
                            // Set after each module whose item read did not throw, even if single
                            // items failed; those failures still take precedence at the return.
                            strResult = "Custom Upgrade DNNDownload Modules successfuly, you can now remove the module DNNDownload";
                            // The host core cache is cleared after each module handled here, not
                            // once at the end.
                            DataCache.ClearCoreCache(DotNetNuke.Common.Utilities.CoreCacheType.Host, -1, true);
                        }
                        catch (Exception ex)
                        {
                            strErrors = strErrors + " " + ex.Message;
                            Exceptions.LogException(ex);
                        }
                   
                    }
                }

            }
            catch (Exception ex)
            {
                // A failure outside the per-module blocks, such as the definition lookup or the
                // path building, stops the run and returns the errors collected so far plus its
                // message.
                return (strErrors + " " + ex.Message);

            }
            return strErrors == "" ? strResult : strErrors;
        }

    }
}
