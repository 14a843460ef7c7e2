/*
 * Moves data and files from the older form of the download module into the current one.
 * UpgradeController reads old downloads and comments through the provider's Upgrade methods into
 * UpgradeDownloadInfo and UpgradeCommentInfo lists, deletes old rows and rewrites a module's
 * definition id. MoveFile copies each download and its image into a per-user target folder and
 * then removes the source. The two info classes turn an old row into a DownloadInfo or
 * CommentInfo, and they append to stored file names the same Utils.getSecureFileExtention() suffix
 * that MoveFile adds to the copied files.
 */
using System;
using System.Collections;
using System.Data;
using System.IO;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using DotNetNuke.Services.FileSystem;
using RALTERIX.DNN.Modules.Download.Data;
using System.Data.SqlClient;

namespace RALTERIX.DNN.Modules.Download.Business 
{
	public class UpgradeController
	{
		// delete downloads item
		public void UpgradeDownloadDelete (int ItemID)
		{
			DataProvider.Instance().UpgradeDeleteDownloads(ItemID);
		}

		// return a list of download items
		public ArrayList UpgradeGetByModules(int ModuleID)
		{
			// Uses the same read-and-close pattern as the other controllers but maps into
			// UpgradeDownloadInfo, which has no publish, expire or log fields.
			ArrayList arr = null;
			IDataReader dr = null;
			try
			{
				// get a list of downloads that match the criteria set for this module
				dr = DataProvider.Instance().UpgradeGetByModules(ModuleID);

				// fill a list
				arr = (ArrayList)CBO.FillCollection(dr, typeof(UpgradeDownloadInfo));
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
			}
			return arr;
		}

		// delete comments item
		public void UpgradeCommentDelete (int CommentID)
		{
			DataProvider.Instance().UpgradeDeleteComments(CommentID);
		}

		// return a list of comments items
		public ArrayList UpgradeGetCommentsByItem(int ItemID)
		{
			// Reads one item's old comments into UpgradeCommentInfo objects and closes the reader
			// in finally, the same way as above.
			ArrayList arr = null;
			IDataReader dr = null;
			try
			{
				// get a list of comments that match the downloads module
				dr = DataProvider.Instance().UpgradeGetCommentsByItem(ItemID);

				// fill a list
				arr = (ArrayList)CBO.FillCollection(dr, typeof(UpgradeCommentInfo));
			}
			finally
			{
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
			}
			return arr;
		}

		// update moduleDefID
		public void UpgradeUpdateModuleDefId(int ModuleDefId, int ModuleId)
		{
			// The definition id comes first and the module id second, and both are passed to the
			// provider as given.
			DataProvider.Instance().UpgradeUpdateModuleDefId(ModuleDefId, ModuleId);
		}

		// move download and image files to the target user folder
		public bool MoveFile(string fileName, string imageFileName, string sourceFolder, string targetFolder, string userFolder, string moduleFolder)
		{
			bool result = false;

			FolderController fc = new FolderController();
			// sourceFolder and targetFolder are joined to userFolder by plain concatenation before
			// mapping, and file names are appended to the mapped strings the same way. Each piece
			// must therefore already end with the separator it needs.
			string rootTargetFolder = fc.GetMappedDirectory(targetFolder);
			string userSourceFolder = fc.GetMappedDirectory(sourceFolder + userFolder);
			string userTargetFolder = fc.GetMappedDirectory(targetFolder + userFolder);
			string sourceFileName = userSourceFolder + fileName;
			// The target names get the string from Utils.getSecureFileExtention() appended. For a
			// source file a.zip, the copy is a.zip plus that suffix, while the source keeps its
			// plain name.
			string targetFileName = userTargetFolder + fileName + Utils.getSecureFileExtention();
			string sourceImageFileName = userSourceFolder + imageFileName;
			string targetImageFileName = userTargetFolder + imageFileName + Utils.getSecureFileExtention();

			// check that we have a folder for the new upload
			if (!Directory.Exists(rootTargetFolder))
			{
				// create the root folder and copy the default image into it
				Directory.CreateDirectory(rootTargetFolder);
				// The default image is copied only when the root folder was just created, without
				// overwrite. This throws if the module's images folder has no noimage.jpg.
				File.Copy(fc.GetMappedDirectory(moduleFolder + "images/") + "noimage.jpg", rootTargetFolder + "noimage.jpg");
			}
			// Directory.CreateDirectory also creates any missing parent directories, so a
			// userFolder with several levels still works.
			if (!Directory.Exists(userTargetFolder))
			{
				Directory.CreateDirectory(userTargetFolder);
			}

			// copy the download file
			if (File.Exists(sourceFileName))
				File.Copy(sourceFileName, targetFileName, true);

			// copy the image file and delete the old one
			if (imageFileName != "")
			{
				// An existing target image is overwritten. The source image is deleted only when
				// the target exists, so a copy that left no target keeps the original. If the
				// source was already gone but a target exists from an earlier run, File.Delete on
				// the missing file does nothing.
				if (File.Exists(sourceImageFileName))
					File.Copy(sourceImageFileName, targetImageFileName, true);
				if (File.Exists(targetImageFileName))
					File.Delete(sourceImageFileName);
			}

			// delete the old downloads
			if (File.Exists(targetFileName))
			{
				// The download file gets the same check-then-delete. The source is removed and
				// true is returned only when the target exists. Rerunning after a completed move
				// still returns true, because deleting the already-removed source is a no-op. A
				// missing source with no target returns false without an error.
				File.Delete(sourceFileName);
				result = true;
			}

			return result;
		}
	}

	// our information object for old downloads when upgrading to 1.0.0
    public class UpgradeDownloadInfo
    {
        /// <summary>
        /// Holds one old download row as CBO maps it. It has the same fields as DownloadInfo except
        /// the publish, expire and log ones.
        /// </summary>
        private int itemID;
        private int moduleID;
        
        // internal use only
        private string createdByUser;
        private DateTime createdDate;
        private string updatedByUser;
        private DateTime updatedDate;
        private string name;
        private string description;
        private string author;
        private string authorEmail;
        private string fileSize;
        private int downloads;
        private string previewImage;
        private string image;
        private string fileName;
        private int clicks;
        private int ratingVotes;
        private int ratingTotal;
        private double ratingAverage;
        private int approved;
        private int showEMail;
        private string downloadRoles;
        private int commentCount;

        public int ItemId
        {
            get { return itemID; }
            set { itemID = value; }
        }

        public int ModuleId
        {
            get { return moduleID; }
            set { moduleID = value; }
        }

		// for internal use only
        public string CreatedByUser 
		{ 
			get 
			{ 
				return this.createdByUser; 
			} 
			set 
			{
				this.createdByUser = value; 
			} 
		}

		// for internal use only
		public DateTime CreatedDate 
		{ 
			get 
			{ 
				return this.createdDate; 
			}    
			set 
			{ 
				this.createdDate = value; 
			} 
		}

		// for internal use only
		public string UpdatedByUser 
		{ 
			get 
			{ 
				return this.updatedByUser; 
			} 
			set 
			{ 
				this.updatedByUser = value; 
			} 
		}

		// for internal use only
		public DateTime UpdatedDate 
		{ 
			get 
			{ 
				return this.updatedDate; 
			} 
			set 
			{
				this.updatedDate = value; 
			} 
		}

		public string Name 
		{ 
			get 
			{ 
				return this.name; 
			} 
			set 
			{ 
				this.name = value; 
			} 
		}

		public string Description 
		{ 
			get 
			{ 
				return this.description; 
			} 
			set 
			{ 
				this.description = value; 
			} 
		}

		public string Author 
		{ 
			get 
			{ 
				return this.author; 
			} 
			set 
			{ 
				this.author = value; 
			} 
		}

		public string AuthorEmail 
		{ 
			get 
			{ 
				return this.authorEmail; 
			} 
			set 
			{ 
				this.authorEmail = value; 
			} 
		}

		public string FileSize 
		{ 
			get 
			{ 
				return this.fileSize; 
			} 
			set 
			{ 
				this.fileSize = value; 
			} 
		}

		public int Downloads 
		{ 
			get 
			{ 
				return this.downloads; 
			} 
			set 
			{ 
				this.downloads = value; 
			} 
		}

		public string PreviewImage 
		{ 
			get 
			{ 
				return this.previewImage; 
			} 
			set 
			{ 
				this.previewImage = value; 
			} 
		}

		public string Image 
		{ 
			get 
			{ 
				return this.image; 
			} 
			set 
			{ 
				this.image = value; 
			} 
		}

		public string FileName 
		{ 
			get 
			{ 
				return this.fileName; 
			} 
			set 
			{ 
				this.fileName = value; 
			} 
		}

		public int Clicks 
		{ 
			get 
			{ 
				return this.clicks; 
			} 
			set 
			{ 
				this.clicks = value; 
			} 
		}

		public int RatingVotes 
		{ 
			get 
			{ 
				return this.ratingVotes; 
			} 
			set 
			{ 
				this.ratingVotes = value; 
			} 
		}

		public int RatingTotal 
		{ 
			get 
			{ 
				return this.ratingTotal; 
			} 
			set 
			{ 
				this.ratingTotal = value; 
			} 
		}

		public double RatingAverage 
		{ 
			get 
			{ 
				return this.ratingAverage; 
			} 
			set 
			{ 
				this.ratingAverage = value; 
			} 
		}

        public int Approved
        {
            get
            {
                return this.approved;
            }
            set
            {
                this.approved = value;
            }
        }

        public int ShowEMail
        {
            get
            {
                return this.showEMail; 
            }
            set
            {
                this.showEMail = value; 
            }
        }

        public string DownloadRoles
        { 
            get 
            {  
                return this.downloadRoles; 
            } 
            set 
            { 
                this.downloadRoles = value; 
            } 
        }

        public int CommentCount
        { 
            get 
            { 
                return this.commentCount; 
            } 
            set 
            { 
                this.commentCount = value; 
            } 
        }

		// convert the infotype
		public DownloadInfo ToDownloadInfo()
		{
			// Copies every property across. PublishDate, ExpireDate and LogDownloads have no
			// source here, so the new object keeps DateTime.MinValue, DateTime.MinValue and 0 for
			// them.
			DownloadInfo newInfo = new DownloadInfo();
			newInfo.Approved = this.Approved;
			newInfo.Author = this.Author;
			newInfo.AuthorEmail = this.AuthorEmail;
			newInfo.Clicks = this.Clicks;
			newInfo.CommentCount = this.CommentCount;
			newInfo.CreatedByUser = this.CreatedByUser;
			newInfo.CreatedDate = this.CreatedDate;
			newInfo.Description = this.Description;
			newInfo.DownloadRoles = this.DownloadRoles;
			newInfo.Downloads = this.Downloads;
			newInfo.FileName = this.FileName;
			// The suffix is added only to a non-empty FileName, so an item without a file keeps
			// null or an empty string rather than a bare suffix.
			if ((newInfo.FileName != null) && (newInfo.FileName != ""))
				newInfo.FileName = newInfo.FileName + Utils.getSecureFileExtention();
			newInfo.FileSize = this.FileSize;
			newInfo.Image = this.Image;
			// Image gets the same treatment, but PreviewImage is copied unchanged.
			if ((newInfo.Image != null) && (newInfo.Image != ""))
				newInfo.Image = newInfo.Image + Utils.getSecureFileExtention();
			newInfo.ItemId = this.ItemId;
			newInfo.ModuleId = this.ModuleId;
			newInfo.Name = this.Name;
			newInfo.PreviewImage = this.PreviewImage;
			newInfo.RatingAverage = this.RatingAverage;
			newInfo.RatingTotal = this.RatingTotal;
			newInfo.RatingVotes = this.RatingVotes;
			newInfo.ShowEMail = this.ShowEMail;
			newInfo.UpdatedByUser = this.UpdatedByUser;
			newInfo.UpdatedDate = this.UpdatedDate;

			return newInfo;
		}
    }

	// our information object for old comments when upgrading to 1.0.0
    public class UpgradeCommentInfo
    {
        private int commentID;
        private int itemID;
        private string createdByUser;
        private DateTime createdDate;
        private string comment;

        public int CommentID
        { 
            get { return commentID;}
            set{ commentID = value; }
        }

        public int ItemID
        { 
            get { return itemID;}
            set{ itemID = value; }
        }

        public string CreatedByUser
        { 
            get { return createdByUser;}
            set{ createdByUser = value; }
        }

        public DateTime CreatedDate
        { 
            get { return createdDate;}
            set{ createdDate = value; }
        }

        public string Comment
        { 
            get { return comment;}
            set{ comment = value; }
        }

		// convert the infotype
		public CommentInfo ToCommentInfo()
		{
			// A field-for-field copy with no renaming, since comments carry no file names.
			CommentInfo newInfo = new CommentInfo();
			newInfo.Comment = this.Comment;
			newInfo.CommentID = this.CommentID;
			newInfo.CreatedByUser = this.CreatedByUser;
			newInfo.CreatedDate = this.CreatedDate;
			newInfo.ItemID = this.ItemID;

			return newInfo;
		}
    }
}
