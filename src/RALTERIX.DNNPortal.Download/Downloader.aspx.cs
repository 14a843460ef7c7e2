/*
 * Serves files from a portal's home directory over HTTP. Each page resolves a query-string path
 * with MapPortalFile, which rejects paths that leave that directory, then passes the bytes and a
 * MIME type to Send. Downloader sends the file as an attachment, ViewImage sends the image or a
 * fallback picture, and MakeThumbnail rescales the image before sending it.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Web;
using DotNetNuke.Entities.Portals;
using RALTERIX.DNN.Modules.Download.Business;

namespace RALTERIX.DNN.Modules.Download
{
	/// <summary>
	/// Base of the pages that send a file stored under a portal's home directory: ?pid=PORTAL and
	/// the file's path below that directory.
	/// </summary>
	public abstract class PortalFilePage : System.Web.UI.Page
	{
		protected string MapPortalFile(string relativePath)
		{
			string home = Server.MapPath(new PortalController().GetPortal(Convert.ToInt32(Request.QueryString["pid"])).HomeDirectory);
			// GetFullPath collapses ".." segments, so the check below sees the real target; the
			// leading slash is trimmed because Path.Combine would otherwise ignore home and return
			// the rooted path alone.
			string path = Path.GetFullPath(Path.Combine(home, relativePath.TrimStart('/')));
			if (!path.StartsWith(Path.GetFullPath(home)))
				throw new HttpException(403, "Outside the portal's home directory.");
			return path;
		}

		/// <summary>The stored image, or the module's noimage.jpg when there is none.</summary>
		protected string MapImage(string relativePath)
		{
			string path = MapPortalFile(relativePath);
			// The fallback is mapped relative to the requesting page, not to the portal's home
			// directory.
			return File.Exists(path) ? path : Server.MapPath("images/noimage.jpg");
		}

		protected void Send(byte[] content, string contentType)
		{
			Response.Clear();
			Response.ContentType = contentType;
			Response.BinaryWrite(content);
			// Response.End stops the request, so nothing after Send runs.
			Response.End();
		}
	}

	/// <summary>Downloader.aspx?pid&amp;file&amp;as: sends the file as an attachment named as.</summary>
	public class Downloader : PortalFilePage
	{
		protected override void OnLoad(EventArgs e)
		{
			string path = MapPortalFile(Request.QueryString["file"]);
			if (!File.Exists(path))
				throw new HttpException(404, "No such file.");
			string name = Request.QueryString["as"];
			Response.AddHeader("Content-Disposition", "attachment; filename=\"" + name + "\"");
			// The MIME type comes from the extension of the download name in "as", not from the
			// stored file.
			Send(File.ReadAllBytes(path), Utils.getMimeType(Path.GetExtension(name).Replace(".", "")));
		}
	}

	/// <summary>ViewImage.aspx?pid&amp;img: sends the image.</summary>
	public class ViewImage : PortalFilePage
	{
		protected override void OnLoad(EventArgs e)
		{
			string path = MapImage(Request.QueryString["img"]);
			Send(File.ReadAllBytes(path), Utils.getMimeType(Utils.getImageTypeForSecureFile(path).Replace(".", "")));
		}
	}

	/// <summary>MakeThumbnail.aspx?pid&amp;w&amp;img: sends the image scaled to width w.</summary>
	public class MakeThumbnail : PortalFilePage
	{
		protected override void OnLoad(EventArgs e)
		{
			string path = MapImage(Request.QueryString["img"]);
			string type = Utils.getImageTypeForSecureFile(path);
			// Any type other than ".GIF", ".PNG" or ".BMP" is re-encoded as JPEG.
			ImageFormat format = type == ".GIF" ? ImageFormat.Gif : type == ".PNG" ? ImageFormat.Png : type == ".BMP" ? ImageFormat.Bmp : ImageFormat.Jpeg;
			using (var stream = new MemoryStream(File.ReadAllBytes(path)))
			using (var image = Image.FromStream(stream))
			{
				int width = Convert.ToInt32(Request.QueryString["w"]);
				// Keeps the aspect ratio: an 800×600 image with w=200 gives 600*200/800 = 150; Max
				// keeps the height at least 1.
				int height = Math.Max(1, image.Height * width / image.Width);
				using (var thumbnail = new Bitmap(image, width, height))
				using (var output = new MemoryStream())
				{
					thumbnail.Save(output, format);
					Send(output.ToArray(), Utils.getMimeType(type.Replace(".", "")));
				}
			}
		}
	}
}
