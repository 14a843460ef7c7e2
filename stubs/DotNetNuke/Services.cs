// Part of the stand-in for the portal host (see README.md, "Stand-ins"): error logging and display,
// localized strings from .resx files, module messages, the rich-text editor control.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;
using DotNetNuke.Entities.Modules;

namespace DotNetNuke.Services.Exceptions
{
    public static class Exceptions
    {
        /// <summary>Appends the error to ~/App_Data/Errors.log.</summary>
        public static void LogException(Exception exc)
        {
            string line = DateTime.Now.ToString("s") + " " + exc + Environment.NewLine;
            // Besides the file, the line goes to standard error; the host records exceptions in
            // its own event log instead.
            Console.Error.Write(line);
            HttpContext context = HttpContext.Current;
            if (context != null)
            {
                string log = context.Server.MapPath("~/App_Data/Errors.log");
                Directory.CreateDirectory(Path.GetDirectoryName(log));
                lock (typeof(Exceptions))
                    File.AppendAllText(log, line);
            }
        }

        public static void ProcessModuleLoadException(PortalModuleBase ctrl, Exception exc)
        {
            ProcessModuleLoadException(ctrl, exc, true);
        }

        public static void ProcessModuleLoadException(PortalModuleBase ctrl, Exception exc, bool DisplayErrorMessage)
        {
            ProcessModuleLoadException("", ctrl, exc, DisplayErrorMessage);
        }

        public static void ProcessModuleLoadException(string FriendlyMessage, PortalModuleBase ctrl, Exception exc)
        {
            ProcessModuleLoadException(FriendlyMessage, ctrl, exc, true);
        }

        /// <summary>Logs the error and shows it at the top of the module.</summary>
        public static void ProcessModuleLoadException(string FriendlyMessage, PortalModuleBase ctrl, Exception exc, bool DisplayErrorMessage)
        {
            if (exc is ThreadAbortException)
                return;
            LogException(exc);
            if (DisplayErrorMessage && ctrl != null)
                ctrl.Controls.AddAt(0, new Label { CssClass = "NormalRed ModuleError",
                    Text = HttpUtility.HtmlEncode(("Error: " + FriendlyMessage + " " + exc.Message).Trim()) + "<br/>" });
        }
    }
}

namespace DotNetNuke.Services.Localization
{
    public static class Localization
    {
        private static readonly Dictionary<string, Dictionary<string, string>> files = new Dictionary<string, Dictionary<string, string>>();

        /// <summary>The value of KEY (KEY.Text when the key has no dot) in the .resx file at the virtual path ResourceFileRoot.</summary>
        public static string GetString(string name, string ResourceFileRoot)
        {
            if (name.IndexOf('.') < 0)
                name += ".Text";
            // Only the neutral .resx is read, whatever the current culture; the host first looks
            // for the culture's own resource file, such as one ending in .fr-FR.resx.
            string path = HttpContext.Current.Server.MapPath(ResourceFileRoot.EndsWith(".resx") ? ResourceFileRoot : ResourceFileRoot + ".resx");
            Dictionary<string, string> strings;
            lock (files)
            {
                if (!files.TryGetValue(path, out strings))
                {
                    strings = new Dictionary<string, string>();
                    if (File.Exists(path))
                    {
                        var document = new XmlDocument();
                        document.Load(path);
                        foreach (XmlElement data in document.SelectNodes("/root/data"))
                            strings[data.GetAttribute("name")] = data.SelectSingleNode("value") == null ? "" : data.SelectSingleNode("value").InnerText;
                    }
                    files[path] = strings;
                }
            }
            string value;
            return strings.TryGetValue(name, out value) ? value : "";
        }
    }
}

namespace DotNetNuke.UI.Skins.Controls
{
    public class ModuleMessage
    {
        public enum ModuleMessageType
        {
            GreenSuccess,
            YellowWarning,
            RedError
        }
    }
}

namespace DotNetNuke.UI.Skins
{
    using DotNetNuke.UI.Skins.Controls;

    public static class Skin
    {
        public static void AddModuleMessage(PortalModuleBase control, string Message, ModuleMessage.ModuleMessageType moduleMessageType)
        {
            control.Controls.AddAt(0, new Label { CssClass = "ModuleMessage " + moduleMessageType, Text = Message + "<br/>" });
        }
    }
}

namespace DotNetNuke.UI.UserControls
{
    /// <summary>The host's rich-text editor, here a plain multi-line text box holding the HTML.</summary>
    public class TextEditor : UserControl
    {
        private readonly TextBox editor = new TextBox { ID = "txtDesktopHTML", TextMode = TextBoxMode.MultiLine, Rows = 8, Columns = 60 };

        protected override void OnInit(EventArgs e)
        {
            Controls.Add(editor);
            base.OnInit(e);
        }

        public string Text
        {
            get { return editor.Text; }
            set { editor.Text = value; }
        }
    }
}
