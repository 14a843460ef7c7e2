// Part of the stand-in for the portal host (see README.md, "Stand-ins"): links, mail, role names,
// filling objects from readers, host lists, folders.
using System;
using System.Collections;
using System.Configuration;
using System.Data;
using System.IO;
using System.Net.Mail;
using System.Reflection;
using System.Web;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Common
{
    public static class Globals
    {
        public const string glbRoleAllUsersName = "All Users";
        public const string glbRoleUnauthUserName = "Unauthenticated Users";

        public static string NavigateURL()
        {
            return NavigateURL(PortalController.GetCurrentPortalSettings().ActiveTab.TabID);
        }

        public static string NavigateURL(int TabID)
        {
            return NavigateURL(TabID, "");
        }

        /// <summary>http://HOST/Default.aspx?tabid=T[&amp;ctl=KEY][&amp;PARAMETER...]</summary>
        public static string NavigateURL(int TabID, string ControlKey, params string[] AdditionalParameters)
        {
            // This stub always builds the plain Default.aspx query-string link. DotNetNuke passes
            // links through its friendly-URL provider when friendly URLs are on.
            string url = HttpContext.Current.Request.Url.GetLeftPart(UriPartial.Authority) + VirtualPathUtility.ToAbsolute("~/Default.aspx") + "?tabid=" + TabID;
            if (!string.IsNullOrEmpty(ControlKey))
                url += "&ctl=" + ControlKey;
            foreach (string parameter in AdditionalParameters)
                if (!string.IsNullOrEmpty(parameter))
                    url += "&" + parameter;
            return url;
        }

        public static string GetRoleName(int RoleID)
        {
            switch (RoleID)
            {
                case -1: return glbRoleAllUsersName;
                case -3: return glbRoleUnauthUserName;
            }
            return HostData.Scalar("SELECT rolename FROM roles WHERE roleid = @p0", RoleID) as string ?? "";
        }

        public static string GetPortalDomainName(string strPortalAlias, HttpRequest Request, bool blnAddHTTP)
        {
            return (blnAddHTTP ? Request.Url.Scheme + "://" : "") + strPortalAlias;
        }

        public static string SendNotification(string MailFrom, string MailTo, string Bcc, string Subject, string Body)
        {
            return SendNotification(MailFrom, MailTo, Bcc, Subject, Body, "", "Text");
        }

        /// <summary>Writes the message into the pickup folder of appSettings MailPickupDirectory; returns "" or the error.</summary>
        public static string SendNotification(string MailFrom, string MailTo, string Bcc, string Subject, string Body, string Attachment, string BodyType)
        {
            // This stub only writes the message as a file into the pickup folder. DotNetNuke sends
            // it through the host's SMTP settings.
            try
            {
                using (var message = new MailMessage(MailFrom, MailTo, Subject, Body))
                {
                    if (!string.IsNullOrEmpty(Bcc))
                        message.Bcc.Add(Bcc);
                    if (!string.IsNullOrEmpty(Attachment))
                        message.Attachments.Add(new Attachment(Attachment));
                    message.IsBodyHtml = string.Equals(BodyType, "Html", StringComparison.OrdinalIgnoreCase);
                    string folder = HttpContext.Current.Server.MapPath(ConfigurationManager.AppSettings["MailPickupDirectory"]);
                    Directory.CreateDirectory(folder);
                    var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = folder };
                    client.Send(message);
                }
                return "";
            }
            catch (Exception exc)
            {
                Services.Exceptions.Exceptions.LogException(exc);
                return exc.Message;
            }
        }
    }
}

namespace DotNetNuke.Common.Utilities
{
    public static class Null
    {
        /// <summary>The null markers: -1, double.MinValue, DateTime.MinValue, "" (and null) give objDBNull.</summary>
        public static object GetNull(object objField, object objDBNull)
        {
            if (objField == null
                || (objField is int && (int)objField == -1)
                || (objField is double && (double)objField == double.MinValue)
                || (objField is DateTime && (DateTime)objField == DateTime.MinValue)
                || (objField is string && (string)objField == ""))
                return objDBNull;
            return objField;
        }
    }

    /// <summary>Fills objects from readers: columns onto properties by name, any letter case.</summary>
    public static class CBO
    {
        private static object CreateObject(IDataReader dr, Type objType)
        {
            object item = Activator.CreateInstance(objType);
            var columns = new Hashtable(StringComparer.OrdinalIgnoreCase);
            for (int i = 0; i < dr.FieldCount; i++)
                columns[dr.GetName(i)] = i;
            foreach (PropertyInfo property in objType.GetProperties())
            {
                if (!property.CanWrite)
                    continue;
                object value = columns.ContainsKey(property.Name) ? dr.GetValue((int)columns[property.Name]) : DBNull.Value;
                // A database null leaves an int property at 0 in this stub, whereas DotNetNuke's
                // CBO sets it to its null marker, -1.
                if (value != DBNull.Value)
                    property.SetValue(item, Convert.ChangeType(value, property.PropertyType), null);
                else if (property.PropertyType == typeof(string))
                    property.SetValue(item, "", null);
                else if (property.PropertyType == typeof(DateTime))
                    property.SetValue(item, DateTime.MinValue, null);
            }
            return item;
        }

        /// <summary>The first row as an object, or null when there is none.</summary>
        public static object FillObject(IDataReader dr, Type objType)
        {
            return dr.Read() ? CreateObject(dr, objType) : null;
        }

        public static ArrayList FillCollection(IDataReader dr, Type objType)
        {
            var list = new ArrayList();
            while (dr.Read())
                list.Add(CreateObject(dr, objType));
            return list;
        }
    }

    public enum CoreCacheType
    {
        Host = 1,
        Portal = 2,
        Tab = 3
    }

    public static class DataCache
    {
        /// <summary>The stand-in keeps no cache: every read goes to the database, so there is nothing to clear.</summary>
        public static void ClearCoreCache(CoreCacheType Type, int ID, bool Cascade)
        {
        }
    }

    public static class FileSystemUtils
    {
        /// <summary>The stand-in keeps no folder permissions: administrators read and write every folder, registered users read.</summary>
        public static string GetRoles(string FolderPath, int PortalId, string PermissionKey)
        {
            string administrators = PortalController.GetCurrentPortalSettings().AdministratorRoleName + ";";
            return PermissionKey == "READ" ? administrators + "Registered Users;" : administrators;
        }
    }
}

namespace DotNetNuke.Common.Lists
{
    public class ListEntryInfo
    {
        public string ListName { get; set; }
        public string Text { get; set; }
        public string Value { get; set; }
    }

    /// <summary>Host lists: entries of a list, each a Text (the key) and its Value.</summary>
    public class ListController
    {
        public ListEntryInfo GetListEntryInfo(string ListName, string Text)
        {
            object value = HostData.Scalar("SELECT value FROM lists WHERE listname = @p0 AND text = @p1", ListName, Text);
            return value == null ? null : new ListEntryInfo { ListName = ListName, Text = Text, Value = value as string ?? "" };
        }
    }
}

namespace DotNetNuke.Services.FileSystem
{
    public class FolderController
    {
        /// <summary>The physical folder of a virtual folder path, ending with a separator.</summary>
        public string GetMappedDirectory(string VirtualDirectory)
        {
            return HttpContext.Current.Server.MapPath(VirtualDirectory).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
        }
    }
}
