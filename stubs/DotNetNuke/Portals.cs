// Part of the stand-in for the portal host (see README.md, "Stand-ins"): the portal of the request
// with its active tab, host settings and disk space.
using System;
using System.Collections;
using System.Data;
using System.IO;
using System.Web;
using DotNetNuke.Data;

namespace DotNetNuke.Entities.Tabs
{
    public class TabInfo
    {
        public int TabID { get; set; }
        public int ParentId { get; set; }
        public string TabName { get; set; }
    }
}

namespace DotNetNuke.Entities.Portals
{
    using DotNetNuke.Entities.Tabs;

    public class PortalAliasInfo
    {
        public string HTTPAlias { get; set; }
    }

    public class PortalInfo
    {
        public int PortalID { get; set; }
        public string HomeDirectory { get; set; }
        /// <summary>Megabytes; 0 is no limit.</summary>
        public int HostSpace { get; set; }
    }

    public class PortalSettings
    {
        public int PortalId { get; set; }
        public string PortalName { get; set; }
        public string HomeDirectory { get; set; }
        public string HomeDirectoryMapPath { get; set; }
        public string Email { get; set; }
        public int AdministratorId { get; set; }
        public int AdministratorRoleId { get; set; }
        public string AdministratorRoleName { get; set; }
        public string DefaultLanguage { get; set; }
        public int SuperTabId { get; set; }
        public TabInfo ActiveTab { get; set; }
        public PortalAliasInfo PortalAlias { get; set; }
        /// <summary>
        /// Each read queries the host settings table afresh, unlike the host, which serves cached
        /// host settings.
        /// </summary>
        public Hashtable HostSettings { get { return GetHostSettings(); } }

        public static Hashtable GetHostSettings()
        {
            var settings = new Hashtable();
            foreach (DataRow row in HostData.Table("SELECT settingname, settingvalue FROM hostsettings").Rows)
                settings[row[0]] = row[1] as string ?? "";
            return settings;
        }
    }

    public class PortalController
    {
        /// <summary>The request's portal settings, for the tab in ?tabid= (else the home tab), kept in HttpContext.Items.</summary>
        public static PortalSettings GetCurrentPortalSettings()
        {
            // The host only returns what its request pipeline already put in HttpContext.Items.
            // This stub builds the settings itself on the first call in a request, and throws
            // HttpException 404 when the tab is not found.
            HttpContext context = HttpContext.Current;
            var portalSettings = (PortalSettings)context.Items["PortalSettings"];
            if (portalSettings != null)
                return portalSettings;
            int tabId;
            DataRow tab = int.TryParse(context.Request.QueryString["tabid"], out tabId)
                ? Single("SELECT * FROM tabs WHERE tabid = @p0", tabId)
                : Single("SELECT t.* FROM tabs t JOIN portals p ON t.tabid = p.hometabid ORDER BY p.portalid LIMIT 1");
            if (tab == null)
                throw new HttpException(404, "No such tab.");
            DataRow portal = Single("SELECT p.*, r.rolename FROM portals p LEFT JOIN roles r ON r.roleid = p.administratorroleid WHERE p.portalid = @p0", tab["portalid"]);
            portalSettings = new PortalSettings
            {
                PortalId = (int)portal["portalid"],
                PortalName = (string)portal["portalname"],
                HomeDirectory = (string)portal["homedirectory"],
                HomeDirectoryMapPath = context.Server.MapPath((string)portal["homedirectory"]).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar,
                Email = (string)portal["email"],
                AdministratorId = (int)portal["administratorid"],
                AdministratorRoleId = (int)portal["administratorroleid"],
                AdministratorRoleName = (string)portal["rolename"],
                DefaultLanguage = (string)portal["defaultlanguage"],
                SuperTabId = (int)portal["supertabid"],
                ActiveTab = new TabInfo { TabID = (int)tab["tabid"], ParentId = (int)tab["parentid"], TabName = (string)tab["tabname"] },
                PortalAlias = new PortalAliasInfo { HTTPAlias = context.Request.Url.Authority }
            };
            context.Items["PortalSettings"] = portalSettings;
            return portalSettings;
        }

        private static DataRow Single(string sql, params object[] values)
        {
            DataTable table = HostData.Table(sql, values);
            return table.Rows.Count == 0 ? null : table.Rows[0];
        }

        public PortalInfo GetPortal(int PortalId)
        {
            DataRow portal = Single("SELECT hostspace, homedirectory FROM portals WHERE portalid = @p0", PortalId);
            return portal == null ? null : new PortalInfo { PortalID = PortalId, HostSpace = (int)portal["hostspace"], HomeDirectory = (string)portal["homedirectory"] };
        }

        /// <summary>Bytes taken by the files under the portal's home directory.</summary>
        public long GetPortalSpaceUsed(int PortalId)
        {
            // The stub adds up the sizes of the files on disk, where the host reads the total from
            // its file records in the database.
            var home = new DirectoryInfo(HttpContext.Current.Server.MapPath((string)HostData.Scalar("SELECT homedirectory FROM portals WHERE portalid = @p0", PortalId)));
            long used = 0;
            if (home.Exists)
                foreach (FileInfo file in home.GetFiles("*", SearchOption.AllDirectories))
                    used += file.Length;
            return used;
        }
    }
}
