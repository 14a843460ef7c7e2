// Part of the stand-in for the portal host (see README.md, "Stand-ins"): the page that shows a tab
// with its module (or one module control chosen by mid and ctl, or a module's settings page), the
// provider configuration read from web.config, and creation of a provider by name.
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Configuration;
using System.Globalization;
using System.Threading;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using DotNetNuke.Common;
using DotNetNuke.Entities.Modules;
using DotNetNuke.Entities.Portals;
using DotNetNuke.Entities.Users;
using DotNetNuke.Security;

namespace DotNetNuke.Framework
{
    public class PageBase : Page
    {
        public CultureInfo PageCulture
        {
            get { return new CultureInfo(PortalController.GetCurrentPortalSettings().DefaultLanguage); }
        }

        protected override void OnPreInit(EventArgs e)
        {
            Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentUICulture = PageCulture;
            base.OnPreInit(e);
        }
    }

    /// <summary>The portal page: Default.aspx?tabid=N[&amp;mid=M&amp;ctl=KEY].</summary>
    public class CDefault : PageBase
    {
        protected PlaceHolder ContentPane;
        protected PlaceHolder SignIn;
        private ModuleSettingsBase settingsControl;

        public new string Title { get; set; }

        /// <summary>
        /// DotNetNuke renders a tab through its skin and containers with several panes. This stub
        /// puts every module into the single ContentPane inside a plain panel.
        /// </summary>
        protected override void OnInit(EventArgs e)
        {
            base.OnInit(e);
            PortalSettings portalSettings = PortalController.GetCurrentPortalSettings();
            Title = portalSettings.PortalName + " > " + portalSettings.ActiveTab.TabName;
            UserInfo user = new UserController().GetUser(portalSettings.PortalId, UserController.GetCurrentUserId());
            SignIn.Controls.Add(new LiteralControl(user == null
                ? "<a href=\"" + ResolveUrl("~/Login.aspx") + "\">Sign in</a>"
                : "Signed in as " + Server.HtmlEncode(user.FullName) + " | <a href=\"" + ResolveUrl("~/Login.aspx?logout=1") + "\">Sign out</a>"));

            var modules = new ModuleController();
            string controlKey = Request.QueryString["ctl"];
            int moduleId;
            if (!string.IsNullOrEmpty(controlKey) && int.TryParse(Request.QueryString["mid"], out moduleId))
            {
                ModuleInfo module = modules.GetModule(moduleId, portalSettings.ActiveTab.TabID);
                if (module == null)
                    throw new InvalidOperationException("No module " + moduleId + " on this tab.");
                if (controlKey == "Module")
                    AddSettingsPage(module);
                else
                    AddModule(module, modules.GetControlSrc(module.ModuleDefID, controlKey));
            }
            else
            {
                foreach (ModuleInfo module in modules.GetTabModules(portalSettings.ActiveTab.TabID))
                    AddModule(module, modules.GetControlSrc(module.ModuleDefID, ""));
            }
        }

        private PortalModuleBase AddModule(ModuleInfo module, string controlSrc)
        {
            if (controlSrc == null)
                throw new InvalidOperationException("The module has no control under that key.");
            var container = new Panel { CssClass = "ModuleContainer" };
            container.Controls.Add(new LiteralControl("<h2>" + Server.HtmlEncode(module.ModuleTitle) + "</h2>"));
            if (PortalSecurity.IsInRole(PortalController.GetCurrentPortalSettings().AdministratorRoleName))
                container.Controls.Add(new HyperLink { Text = "Settings", CssClass = "ModuleSettingsLink",
                    NavigateUrl = Globals.NavigateURL(module.TabID, "Module", "mid=" + module.ModuleID) });
            var control = (PortalModuleBase)LoadControl("~/" + controlSrc);
            control.ID = "ctr" + module.ModuleID;
            control.ModuleConfiguration = module;
            container.Controls.Add(control);
            ContentPane.Controls.Add(container);
            return control;
        }

        /// <summary>The module's settings page: its settings control, with an Update action.</summary>
        private void AddSettingsPage(ModuleInfo module)
        {
            if (!PortalSecurity.IsInRole(PortalController.GetCurrentPortalSettings().AdministratorRoleName))
                throw new UnauthorizedAccessException("Only administrators may change module settings.");
            settingsControl = (ModuleSettingsBase)AddModule(module, new ModuleController().GetControlSrc(module.ModuleDefID, "Settings"));
            var update = new LinkButton { ID = "cmdUpdate", Text = "Update", CssClass = "CommandButton" };
            update.Click += delegate
            {
                settingsControl.UpdateSettings();
                Response.Redirect(Globals.NavigateURL(module.TabID), true);
            };
            ContentPane.Controls.Add(update);
        }

        protected override void OnLoad(EventArgs e)
        {
            base.OnLoad(e);
            if (settingsControl != null && !IsPostBack)
                settingsControl.LoadSettings();
        }
    }

    public static class Reflection
    {
        /// <summary>Creates type NAMESPACE.PROVIDER from assembly ASSEMBLY.PROVIDER, PROVIDER being the default of the section.</summary>
        public static object CreateObject(string objectProviderType, string objectNamespace, string objectAssemblyName)
        {
            string provider = Providers.ProviderConfiguration.GetProviderConfiguration(objectProviderType).DefaultProvider;
            return Activator.CreateInstance(Type.GetType(objectNamespace + "." + provider + ", " + objectAssemblyName + "." + provider, true));
        }
    }
}

namespace DotNetNuke.Framework.Providers
{
    public class Provider
    {
        private readonly NameValueCollection attributes = new NameValueCollection();
        public string Name { get; set; }
        public NameValueCollection Attributes { get { return attributes; } }
    }

    /// <summary>One provider section of web.config (dotnetnuke/TYPE): its default and its providers by name.</summary>
    public class ProviderConfiguration
    {
        private readonly Hashtable providers = new Hashtable();
        public string DefaultProvider { get; set; }
        public Hashtable Providers { get { return providers; } }

        public static ProviderConfiguration GetProviderConfiguration(string strProvider)
        {
            return (ProviderConfiguration)ConfigurationManager.GetSection("dotnetnuke/" + strProvider);
        }
    }

    public class ProviderConfigurationHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            var configuration = new ProviderConfiguration { DefaultProvider = section.Attributes["defaultProvider"].Value };
            foreach (XmlNode node in section.SelectNodes("providers/add"))
            {
                var provider = new Provider { Name = node.Attributes["name"].Value };
                foreach (XmlAttribute attribute in node.Attributes)
                    provider.Attributes.Add(attribute.Name, attribute.Value);
                configuration.Providers[provider.Name] = provider;
            }
            return configuration;
        }
    }
}
