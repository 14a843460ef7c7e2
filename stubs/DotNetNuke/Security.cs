// Part of the stand-in for the portal host (see README.md, "Stand-ins"): users, roles and the
// checks on them. Sign-in is the plain stand-in of Login.aspx (a seeded user picked by name).
using System;
using System.Collections;
using System.Data;
using System.Text.RegularExpressions;
using System.Web;
using DotNetNuke.Data;
using DotNetNuke.Entities.Portals;

namespace DotNetNuke.Entities.Users
{
    public class UserInfo
    {
        public int UserID { get; set; }
        public string Username { get; set; }
        public string FullName { get; set; }
        public string Email { get; set; }
    }

    public class UserController
    {
        /// <summary>The signed-in user's id, or -1 when signed out; read once a request.</summary>
        public static int GetCurrentUserId()
        {
            HttpContext context = HttpContext.Current;
            if (context.User == null || !context.User.Identity.IsAuthenticated)
                return -1;
            object id = context.Items["UserId"];
            if (id == null)
                context.Items["UserId"] = id = HostData.Scalar("SELECT userid FROM users WHERE username = @p0", context.User.Identity.Name) ?? -1;
            return (int)id;
        }

        public UserInfo GetUser(int PortalId, int UserId)
        {
            // PortalId is not used: the user is found by id alone, where the host looks the user
            // up within that portal.
            DataTable table = HostData.Table("SELECT userid, username, displayname, email FROM users WHERE userid = @p0", UserId);
            if (table.Rows.Count == 0)
                return null;
            DataRow row = table.Rows[0];
            return new UserInfo { UserID = (int)row[0], Username = (string)row[1], FullName = row[2] as string ?? "", Email = row[3] as string ?? "" };
        }
    }
}

namespace DotNetNuke.Security.Roles
{
    public class RoleInfo
    {
        public int RoleID { get; set; }
        public string RoleName { get; set; }
    }

    public class RoleController
    {
        public ArrayList GetPortalRoles(int PortalId)
        {
            var roles = new ArrayList();
            foreach (DataRow row in HostData.Table("SELECT roleid, rolename FROM roles WHERE portalid = @p0 ORDER BY roleid", PortalId).Rows)
                roles.Add(new RoleInfo { RoleID = (int)row[0], RoleName = (string)row[1] });
            return roles;
        }
    }
}

namespace DotNetNuke.Security
{
    public class PortalSecurity
    {
        public enum FilterFlag
        {
            NoScripting = 2
        }

        /// <summary>The names of the signed-in user's roles, read once a request.</summary>
        private static ArrayList CurrentRoles()
        {
            HttpContext context = HttpContext.Current;
            var roles = (ArrayList)context.Items["UserRoles"];
            if (roles == null)
            {
                roles = new ArrayList();
                foreach (DataRow row in HostData.Table("SELECT r.rolename FROM userroles ur JOIN roles r ON r.roleid = ur.roleid WHERE ur.userid = @p0",
                    Entities.Users.UserController.GetCurrentUserId()).Rows)
                    roles.Add(row[0]);
                context.Items["UserRoles"] = roles;
            }
            return roles;
        }

        public static bool IsInRole(string role)
        {
            bool signedIn = Entities.Users.UserController.GetCurrentUserId() != -1;
            return role == Common.Globals.glbRoleAllUsersName
                || (role == Common.Globals.glbRoleUnauthUserName && !signedIn)
                || (signedIn && CurrentRoles().Contains(role));
        }

        /// <summary>Roles separated by ";".</summary>
        public static bool IsInRoles(string roles)
        {
            foreach (string role in (roles ?? "").Split(';'))
                if (role != "" && IsInRole(role))
                    return true;
            return false;
        }

        /// <summary>The stand-in grants module editing to the portal's administrators.</summary>
        public static bool HasEditPermissions(int ModuleId)
        {
            // ModuleId is ignored, so every module gets the same answer; the host checks the edit
            // permission set on that module.
            return IsInRole(PortalController.GetCurrentPortalSettings().AdministratorRoleName);
        }

        public string InputFilter(string UserInput, FilterFlag FilterType)
        {
            if (UserInput == null)
                return "";
            // FilterType is never read: these steps always strip script blocks, script tags,
            // event-handler attributes and script URLs, while the host picks its filters from the
            // flags it is given.
            string text = Regex.Replace(UserInput, @"<script[^>]*>.*?</script\s*>", "", RegexOptions.IgnoreCase | RegexOptions.Singleline);
            text = Regex.Replace(text, @"</?script[^>]*>", "", RegexOptions.IgnoreCase);
            text = Regex.Replace(text, @"\son\w+\s*=", " ", RegexOptions.IgnoreCase);
            return Regex.Replace(text, @"(javascript|vbscript)\s*:", "", RegexOptions.IgnoreCase);
        }
    }
}
