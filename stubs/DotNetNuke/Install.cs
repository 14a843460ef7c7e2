// Part of the stand-in for the portal host (see README.md, "Stand-ins"): installing the modules
// under ~/DesktopModules from their manifests (*.dnn), and the plain sign-in page.
using System;
using System.Data;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Xml;
using DotNetNuke.Data;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Services.Installer
{
    public static class ModuleInstaller
    {
        /// <summary>
        /// Registers the module and its controls by key, runs its SQL scripts, puts one instance on
        /// the home tab when it has none, and calls its business controller's UpgradeModule for its
        /// version. Every step can run again. Returns what the steps reported.
        /// </summary>
        public static string Install(string manifestPath)
        {
            var manifest = new XmlDocument();
            manifest.Load(manifestPath);
            XmlNode folder = manifest.SelectSingleNode("/dotnetnuke/folders/folder");
            string name = folder.SelectSingleNode("name").InnerText;
            string version = folder.SelectSingleNode("version").InnerText;
            string controller = folder.SelectSingleNode("businesscontrollerclass").InnerText;
            string folderName = folder.SelectSingleNode("foldername").InnerText;
            var log = new StringBuilder("Installing " + name + " " + version + "\n");

            int desktopModuleId = (int)HostData.Scalar("INSERT INTO desktopmodules (modulename, friendlyname, foldername, businesscontrollerclass, version) " +
                "VALUES (@p0, @p1, @p2, @p3, @p4) ON CONFLICT (modulename) DO UPDATE SET friendlyname = @p1, foldername = @p2, " +
                "businesscontrollerclass = @p3, version = @p4 RETURNING desktopmoduleid",
                name, folder.SelectSingleNode("friendlyname").InnerText, folderName, controller, version);
            int moduleDefId = 0;
            foreach (XmlNode module in folder.SelectNodes("modules/module"))
            {
                moduleDefId = (int)HostData.Scalar("INSERT INTO moduledefinitions (desktopmoduleid, friendlyname) VALUES (@p0, @p1) " +
                    "ON CONFLICT (desktopmoduleid, friendlyname) DO UPDATE SET friendlyname = @p1 RETURNING moduledefid",
                    desktopModuleId, module.SelectSingleNode("friendlyname").InnerText);
                foreach (XmlNode control in module.SelectNodes("controls/control"))
                    HostData.Execute("INSERT INTO modulecontrols VALUES (@p0, @p1, @p2) ON CONFLICT (moduledefid, controlkey) DO UPDATE SET controlsrc = @p2",
                        moduleDefId, control.SelectSingleNode("key").InnerText, "DesktopModules/" + folderName + "/" + control.SelectSingleNode("src").InnerText);
            }

            string moduleFolder = Path.GetDirectoryName(manifestPath);
            // This stub runs every listed script on each install. DotNetNuke runs only the scripts
            // for versions newer than the one installed.
            foreach (XmlNode script in folder.SelectNodes("scripts/script"))
            {
                HostData.Execute(File.ReadAllText(Path.Combine(moduleFolder, script.InnerText)));
                log.Append("Ran " + script.InnerText + "\n");
            }

            PortalSettings portalSettings = PortalController.GetCurrentPortalSettings();
            if (HostData.Scalar("SELECT count(*) FROM modules m JOIN moduledefinitions d ON d.moduledefid = m.moduledefid WHERE d.desktopmoduleid = @p0",
                desktopModuleId).ToString() == "0")
            {
                int moduleId = new ModuleController().AddModule(new ModuleInfo { ModuleDefID = moduleDefId, PortalID = portalSettings.PortalId,
                    TabID = portalSettings.ActiveTab.TabID, ModuleTitle = folder.SelectSingleNode("friendlyname").InnerText });
                log.Append("Added module " + moduleId + " to tab " + portalSettings.ActiveTab.TabID + "\n");
            }

            if (controller != "")
            {
                var upgradeable = Activator.CreateInstance(Type.GetType(controller, true)) as IUpgradeable;
                if (upgradeable != null)
                    log.Append(upgradeable.UpgradeModule(version) + "\n");
            }
            return log.ToString();
        }
    }
}

namespace DotNetNuke.Framework
{
    /// <summary>Install.aspx: installs (again) every module under ~/DesktopModules and prints the report.</summary>
    public class InstallPage : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            Response.ContentType = "text/plain";
            foreach (string manifest in Directory.GetFiles(Server.MapPath("~/DesktopModules"), "*.dnn", SearchOption.AllDirectories))
                Response.Write(Services.Installer.ModuleInstaller.Install(manifest));
            Response.End();
        }
    }

    /// <summary>Login.aspx: the plain sign-in stand-in. ?username=NAME signs a seeded user in, no password; ?logout=1 signs out.</summary>
    public class LoginPage : Page
    {
        protected override void OnLoad(EventArgs e)
        {
            if (Request.QueryString["logout"] != null)
            {
                FormsAuthentication.SignOut();
                Response.Redirect("~/Default.aspx", true);
            }
            string username = Request.QueryString["username"];
            if (username != null && HostData.Scalar("SELECT userid FROM users WHERE username = @p0", username) != null)
            {
                FormsAuthentication.SetAuthCookie(username, false);
                Response.Redirect(Request.QueryString["ReturnUrl"] ?? "~/Default.aspx", true);
            }
            Response.Write("<html><body><h1>Sign in</h1><ul>");
            foreach (DataRow row in HostData.Table("SELECT username, displayname FROM users ORDER BY userid").Rows)
                Response.Write("<li><a href=\"" + ResolveUrl("~/Login.aspx?username=" + HttpUtility.UrlEncode((string)row[0])) + "\">" +
                    HttpUtility.HtmlEncode((string)row[1]) + " (" + HttpUtility.HtmlEncode((string)row[0]) + ")</a></li>");
            Response.Write("</ul></body></html>");
        }
    }
}
