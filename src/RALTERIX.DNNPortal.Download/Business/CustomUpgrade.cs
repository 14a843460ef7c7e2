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
    /// Moves items, files and comments from the old "DNNDownload" module over to
    /// "DNNPortal-Download".
    /// </summary>
    public class CustomUpgrade
    {
        /// <summary>
        /// Returns a status text. Errors per item are logged and skipped; a failure for one module
        /// appends its message and the loop goes on. Any failure is reported instead of success.
        /// </summary>
        public string UpgradeDNNDownload()
        {
            string strResult = "";
            string strErrors = "";
            try
            {
                // Uses the current request's portal settings, so it must run inside an HTTP
                // request.
                PortalSettings _portalSettings = (PortalSettings)HttpContext.Current.Items["PortalSettings"];
                var dMC = new DesktopModuleController();
                var dMD = new ModuleDefinitionController();
                // Throws when the new module is not installed, which ends the whole run at the
                // outer catch.
                int moduleDefinitionID = dMD.GetModuleDefinitionByName(dMC.GetDesktopModuleByName("DNNPortal-Download").DesktopModuleID, "DNNPortal-Download").ModuleDefID;

                UpgradeController uc = new UpgradeController();
                DownloadController Downloadtlc = new DownloadController();
                CommentController Commenttlc = new CommentController();

                string portalPath, destFolder, fromDnnDownload, oldModuleFolder;

                ModuleInfo currentModule;
                ModuleController m = new ModuleController();

                foreach (ModuleInfo mod in m.GetAllModules())
                {
                    currentModule = m.GetModule(mod.ModuleID, mod.TabID);
                    if (currentModule.FriendlyName == "DNNDownload")
                    {

                        portalPath = _portalSettings.HomeDirectory;
                        // Paths are derived from the current home directory. Example:
                        // "/Portals/0/" gives "/DesktopModules/DNNPortal-Download/" for the old
                        // folder and, for PortalID 3, "/Portals/3/".
                        oldModuleFolder = portalPath.Substring(0, portalPath.IndexOf("Portals")) + "DesktopModules/DNNPortal-Download/";
                        portalPath = portalPath.Substring(0, portalPath.IndexOf("Portals") + 8) + mod.PortalID.ToString() + "/";

                        // These changes are made on the in-memory module object only; the stored
                        // definition is changed by UpgradeUpdateModuleDefId after a move, or at
                        // once for a module without items.
                        currentModule.ModuleDefID = moduleDefinitionID;
                        currentModule.FriendlyName = "DNNPortal-Download";

                        try
                        {
                            ArrayList arrUpDownload = uc.UpgradeGetByModules(currentModule.ModuleID);
                            foreach (UpgradeDownloadInfo UpInfo in arrUpDownload)
                            {

                                fromDnnDownload = portalPath + "DNNDownload/";
                                destFolder = portalPath + DownloadSetting.DOWNLOAD_FOLDER;
                                try
                                {
                                    // Records and comments move only when the files moved, so a
                                    // failed move leaves the old item in place for a later run.
                                    if (uc.MoveFile(UpInfo.FileName, UpInfo.Image, fromDnnDownload, destFolder, UpInfo.CreatedByUser, oldModuleFolder))
                                    {
                                        int newItemId = Downloadtlc.Add(UpInfo.ToDownloadInfo());
                                        ArrayList arrComments = uc.UpgradeGetCommentsByItem(UpInfo.ItemId);
                                        foreach (UpgradeCommentInfo c in arrComments)
                                        {
                                            // The comment moves onto the item just added, which has a new id.
                                            CommentInfo newComment = c.ToCommentInfo();
                                            newComment.ItemID = newItemId;
                                            Commenttlc.Add(newComment);
                                            // Each comment is deleted from the old table right
                                            // after it is added, so a rerun does not copy it
                                            // twice.
                                            uc.UpgradeCommentDelete(c.CommentID);
                                        }

                                        // Deleting the old item after its comments keeps the
                                        // comment lookup by ItemId valid.
                                        uc.UpgradeDownloadDelete(UpInfo.ItemId);
                                        uc.UpgradeUpdateModuleDefId(moduleDefinitionID, UpInfo.ModuleId);
                                    }
                                    else
                                        strErrors = strErrors + " The files of " + UpInfo.Name + " could not be moved.";
                                }
                                catch (Exception ex)
                                {
                                    strErrors = strErrors + " " + ex.Message;
                                    Exceptions.LogException(ex);
                                }

                            }
                            if (arrUpDownload.Count == 0)
                                uc.UpgradeUpdateModuleDefId(moduleDefinitionID, currentModule.ModuleID);
                            strResult = "Custom Upgrade DNNDownload Modules successfuly, you can now remove the module DNNDownload";
                            // Clears the host cache so pages pick up the changed module
                            // definitions.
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
                return (strErrors + " " + ex.Message);

            }
            return strErrors == "" ? strResult : strErrors;
        }

    }
}
