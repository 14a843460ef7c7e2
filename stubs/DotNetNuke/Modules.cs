// Part of the stand-in for the portal host (see README.md, "Stand-ins"): the base classes of module
// controls, module instances and their settings, module definitions and their controls by key.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web;
using System.Web.UI;
using DotNetNuke.Common;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;

namespace DotNetNuke.Entities.Modules
{
    public interface IUpgradeable
    {
        string UpgradeModule(string Version);
    }

    public interface IActionable
    {
        Actions.ModuleActionCollection ModuleActions { get; }
    }

    public class PortalModuleBase : UserControl
    {
        private Hashtable settings;

        public ModuleInfo ModuleConfiguration { get; set; }
        public int ModuleId { get { return ModuleConfiguration == null ? -1 : ModuleConfiguration.ModuleID; } }
        public int TabId { get { return ModuleConfiguration == null ? -1 : ModuleConfiguration.TabID; } }
        public int PortalId { get { return PortalSettings.PortalId; } }
        public int UserId { get { return UserController.GetCurrentUserId(); } }
        public PortalSettings PortalSettings { get { return PortalController.GetCurrentPortalSettings(); } }
        public PortalAliasInfo PortalAlias { get { return PortalSettings.PortalAlias; } }

        public Hashtable Settings
        {
            // Only the module's own settings are read, on first use, and then kept in the field
            // for the life of the control. The host's Settings also lays the settings of the
            // module's placement on its tab over them.
            get { return settings ?? (settings = new ModuleController().GetModuleSettings(ModuleId)); }
        }

        /// <summary>The control's folder, ending with a slash: /DesktopModules/NAME/.</summary>
        public string ModulePath { get { return TemplateSourceDirectory + "/"; } }

        /// <summary>FOLDER/App_LocalResources/CONTROL (the control's file name without .ascx); Localization adds .resx.</summary>
        public string LocalResourceFile
        {
            get { return TemplateSourceDirectory + "/App_LocalResources/" + Path.GetFileNameWithoutExtension(AppRelativeVirtualPath); }
        }

        // Under Mono a control loaded with LoadControl reports "" here; its own path gives the folder.
        public override string TemplateSourceDirectory
        {
            get
            {
                return AppRelativeVirtualPath == null
                    ? base.TemplateSourceDirectory
                    : VirtualPathUtility.GetDirectory(VirtualPathUtility.ToAbsolute(AppRelativeVirtualPath)).TrimEnd('/');
            }
        }

        public string EditUrl(string KeyName, string KeyValue, string ControlKey)
        {
            return Globals.NavigateURL(TabId, ControlKey, "mid=" + ModuleId, KeyName == "" ? "" : KeyName + "=" + KeyValue);
        }
    }

    public class ModuleSettingsBase : PortalModuleBase
    {
        public virtual void LoadSettings() { }
        public virtual void UpdateSettings() { }
    }

    public class ModuleInfo
    {
        public int ModuleID { get; set; }
        public int TabID { get; set; }
        public int PortalID { get; set; }
        public int ModuleDefID { get; set; }
        public string FriendlyName { get; set; }
        public string ModuleTitle { get; set; }
    }

    public class ModuleController
    {
        private const string ModuleQuery = "SELECT m.moduleid, m.tabid, m.portalid, m.moduledefid, m.moduletitle, d.friendlyname " +
            "FROM modules m LEFT JOIN moduledefinitions md ON md.moduledefid = m.moduledefid " +
            "LEFT JOIN desktopmodules d ON d.desktopmoduleid = md.desktopmoduleid ";

        private static ModuleInfo ToModule(DataRow row)
        {
            return new ModuleInfo
            {
                ModuleID = (int)row["moduleid"], TabID = (int)row["tabid"], PortalID = (int)row["portalid"],
                ModuleDefID = (int)row["moduledefid"], ModuleTitle = row["moduletitle"] as string ?? "",
                FriendlyName = row["friendlyname"] as string ?? ""
            };
        }

        private static ArrayList ToModules(DataTable table)
        {
            var list = new ArrayList();
            foreach (DataRow row in table.Rows)
                list.Add(ToModule(row));
            return list;
        }

        public ModuleInfo GetModule(int ModuleId, int TabId)
        {
            DataTable table = HostData.Table(ModuleQuery + "WHERE m.moduleid = @p0 AND m.tabid = @p1", ModuleId, TabId);
            return table.Rows.Count == 0 ? null : ToModule(table.Rows[0]);
        }

        public ArrayList GetAllModules()
        {
            return ToModules(HostData.Table(ModuleQuery + "ORDER BY m.moduleid"));
        }

        public ArrayList GetTabModules(int TabId)
        {
            return ToModules(HostData.Table(ModuleQuery + "WHERE m.tabid = @p0 ORDER BY m.moduleid", TabId));
        }

        public int AddModule(ModuleInfo module)
        {
            return (int)HostData.Scalar("INSERT INTO modules (moduledefid, portalid, tabid, moduletitle) VALUES (@p0, @p1, @p2, @p3) RETURNING moduleid",
                module.ModuleDefID, module.PortalID, module.TabID, module.ModuleTitle);
        }

        /// <summary>The control file registered for the definition under the key ("" is the view control), or null.</summary>
        public string GetControlSrc(int moduleDefId, string controlKey)
        {
            return HostData.Scalar("SELECT controlsrc FROM modulecontrols WHERE moduledefid = @p0 AND controlkey = @p1", moduleDefId, controlKey) as string;
        }

        public Hashtable GetModuleSettings(int ModuleId)
        {
            var settings = new Hashtable();
            foreach (DataRow row in HostData.Table("SELECT settingname, settingvalue FROM modulesettings WHERE moduleid = @p0", ModuleId).Rows)
                settings[row["settingname"]] = row["settingvalue"] as string;
            return settings;
        }

        public void UpdateModuleSetting(int ModuleId, string SettingName, string SettingValue)
        {
            HostData.Execute("INSERT INTO modulesettings VALUES (@p0, @p1, @p2) ON CONFLICT (moduleid, settingname) DO UPDATE SET settingvalue = @p2",
                ModuleId, SettingName, SettingValue);
        }
    }

    public class DesktopModuleInfo
    {
        public int DesktopModuleID { get; set; }
        public string ModuleName { get; set; }
        public string BusinessControllerClass { get; set; }
        public string Version { get; set; }
    }

    public class DesktopModuleController
    {
        public DesktopModuleInfo GetDesktopModuleByName(string ModuleName)
        {
            DataTable table = HostData.Table("SELECT desktopmoduleid, businesscontrollerclass, version FROM desktopmodules WHERE modulename = @p0", ModuleName);
            if (table.Rows.Count == 0)
                return null;
            return new DesktopModuleInfo
            {
                DesktopModuleID = (int)table.Rows[0][0], ModuleName = ModuleName,
                BusinessControllerClass = table.Rows[0][1] as string ?? "", Version = table.Rows[0][2] as string ?? ""
            };
        }
    }
}

namespace DotNetNuke.Entities.Modules.Definitions
{
    public class ModuleDefinitionInfo
    {
        public int ModuleDefID { get; set; }
        public int DesktopModuleID { get; set; }
        public string FriendlyName { get; set; }
    }

    public class ModuleDefinitionController
    {
        public ModuleDefinitionInfo GetModuleDefinitionByName(int DesktopModuleId, string FriendlyName)
        {
            object id = Data.HostData.Scalar("SELECT moduledefid FROM moduledefinitions WHERE desktopmoduleid = @p0 AND friendlyname = @p1", DesktopModuleId, FriendlyName);
            return id == null ? null : new ModuleDefinitionInfo { ModuleDefID = (int)id, DesktopModuleID = DesktopModuleId, FriendlyName = FriendlyName };
        }
    }
}

namespace DotNetNuke.Entities.Modules.Actions
{
    /// <summary>
    /// This stub collection has no members of its own, so ModuleActions can only hand back an empty
    /// list. The host's collection offers typed Add overloads for building a module's action menu.
    /// </summary>
    public class ModuleActionCollection : CollectionBase
    {
    }
}
