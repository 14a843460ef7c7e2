/*
 * Helps render the module's templates. The enums name the tokens and templates, GetSkinValue reads
 * one setting for a token from a template's XML, and getLocalizedTemplate finds the HTML and XML
 * files for a template. The HTML file is taken from a subfolder named after the page culture when
 * one exists, while the XML settings file is always shared across cultures.
 */
using System;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.HtmlControls;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Xml;

namespace RALTERIX.DNN.Modules.Download
{
    public class Skinning
    {
        /// <summary>
        /// Members without explicit values count up from 0, so inserting one before VISIBLE shifts
        /// the numbers of those after it; RATINGSFORM and COMMENTSFORM stay at 30 and 40.
        /// </summary>
        internal enum MainSkinNodes : int
        {
            EDIT,
            TITLE,
            AUTHOR,
            AUTHOREMAIL,
            DOWNLOADCOUNT,
            DESCRIPTION,
            FILESIZE,
            CREATEDDATE,
            UPDATEDDATE,
            IMAGE,
            THUMBNAIL,
            DOWNLOAD,
            RATINGS,
            COMMENTS,
            VIEW,
            VISIBLE,
            RATINGSFORM = 30,
            COMMENTSFORM = 40
        }

        internal enum RatingSkinNodes : int
        {
            VOTES, TOTAL, AVERAGE, RADIOBUTTONS, POSTBUTTON
        }

        internal enum CommentSkinNodes : int
        {
            COUNT, GRID, USERNAME, TEXTBOX, POSTBUTTON
        }

        public enum SkinningTemplates : int
        {
            MainTemplate, CommentTemplate, RatingTemplate
        }

        #region Getting node values from template.xml

        /// <summary>
        /// Finds the first Object element anywhere in the document whose Token child equals the
        /// node name in brackets, e.g. "TITLE" matches &lt;Token&gt;[TITLE]&lt;/Token&gt;. It then
        /// returns the Value of the first Setting with the requested Name and a non-empty Value; no
        /// such object or setting gives defaultValue. Each Setting is expected to have Value and
        /// Name children.
        /// </summary>
        public static string GetSkinValue(XmlDocument xmlDoc, string attributeNode, string attribute, string defaultValue)
        {
            string attributeValue = defaultValue;

            XmlNode node = xmlDoc.SelectSingleNode("descendant::Object[Token='[" +
                                                   attributeNode + "]']");
            if (node != null)
            {
                foreach (XmlNode settingNode in node.SelectNodes(".//Settings/Setting"))
                {
                    if (settingNode.SelectSingleNode("Value").InnerText != "" && settingNode.SelectSingleNode("Name").InnerText == attribute)
                    {
                        attributeValue = settingNode.SelectSingleNode("Value").InnerText;
                        break;
                    }
                }
            }
            return attributeValue;
        }

        #endregion

        /// <summary>
        /// Each file name starts with a slash because it is appended directly after the template
        /// folder or the culture folder.
        /// </summary>
        private const string TEMPLATE_FOLDER = "Templates/";
        private const string TEMPLATE_XML = "/template.xml";
        private const string TEMPLATE_HTML = "/template.html";
        private const string TEMPLATE_COMMENTS_XML = "/comments.xml";
        private const string TEMPLATE_COMMENTS_HTML = "/comments.html";
        private const string TEMPLATE_RATINGS_XML = "/ratings.xml";
        private const string TEMPLATE_RATINGS_HTML = "/ratings.html";

        #region getting the filepath for html and xml based on localization

        /// <summary>
        /// Returns two full paths, HTML first and XML second. E.g. for culture de-DE and template
        /// Default, the main HTML is Templates/Default/de-DE/template.html under the module path if
        /// that file exists, else Templates/Default/template.html, and the XML is always
        /// Templates/Default/template.xml. sender.moduleSettings must already be set by
        /// initSettings, and the page must be a DNN PageBase for the culture cast.
        /// </summary>
        public static string[] getLocalizedTemplate(DownloadModuleBase sender, SkinningTemplates template)
        {
            string[] templatePaths = { "", "" };
            string localString = "/" + ((DotNetNuke.Framework.PageBase)sender.Page).PageCulture.Name;

            switch (template)
            {
                case SkinningTemplates.MainTemplate:
                    if (System.IO.File.Exists(sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + localString + TEMPLATE_HTML)))
                        templatePaths[0] = sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + localString + TEMPLATE_HTML);
                    else
                        templatePaths[0] = sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + TEMPLATE_HTML);

                    templatePaths[1] = sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + TEMPLATE_XML);
                    break;
                // Comment and rating templates follow the same pattern with their own file names;
                // any other template value leaves both paths empty.
                case SkinningTemplates.CommentTemplate:
                    if (System.IO.File.Exists(sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + localString + TEMPLATE_COMMENTS_HTML)))
                        templatePaths[0] = sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + localString + TEMPLATE_COMMENTS_HTML);
                    else
                        templatePaths[0] = sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + TEMPLATE_COMMENTS_HTML);

                    templatePaths[1] = sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + TEMPLATE_COMMENTS_XML);
                    break;
                case SkinningTemplates.RatingTemplate:
                    if (System.IO.File.Exists(sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + localString + TEMPLATE_RATINGS_HTML)))
                        templatePaths[0] = sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + localString + TEMPLATE_RATINGS_HTML);
                    else
                        templatePaths[0] = sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + TEMPLATE_RATINGS_HTML);

                    templatePaths[1] = sender.MapPath(sender.ModulePath + TEMPLATE_FOLDER + sender.moduleSettings.Template + TEMPLATE_RATINGS_XML);
                    break;

            }


            return templatePaths;
        }
        #endregion

    }
}
