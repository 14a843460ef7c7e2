/*
 * Gives the download module's pages one place to create, change, rate, approve, delete and read
 * download items, with each call going to the shared provider returned by DataProvider.Instance().
 * Writes unpack a DownloadInfo into the provider's long positional parameter lists. Reads take an
 * IDataReader from the provider, map it into DownloadInfo objects with DNN's CBO helper, and close
 * the reader in a finally block. DownloadInfo is a plain property bag, and CBO fills its
 * properties by matching them to the reader's column names.
 */
using System;
using System.Collections;
using System.Data;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using RALTERIX.DNN.Modules.Download.Data;
using System.Data.SqlClient;

namespace RALTERIX.DNN.Modules.Download.Business 
{
    public class DownloadController
    {
        // add new downloads item
        public int Add(DownloadInfo downloadInfo)
        {
            // The argument order must match the provider's AddDownloads signature exactly, because
            // many neighbouring parameters share a type and a swap would still compile. ItemId,
            // CreatedDate, UpdatedDate and CommentCount are not sent, and the int the provider
            // returns is passed back unchanged.
            return DataProvider.Instance().AddDownloads(downloadInfo.ModuleId, downloadInfo.CreatedByUser, downloadInfo.UpdatedByUser, downloadInfo.Name, downloadInfo.Description, downloadInfo.Author, downloadInfo.AuthorEmail, downloadInfo.FileSize, downloadInfo.Downloads, downloadInfo.PreviewImage, downloadInfo.Image, downloadInfo.FileName, downloadInfo.Clicks, downloadInfo.RatingVotes, downloadInfo.RatingTotal, downloadInfo.RatingAverage, downloadInfo.Approved, downloadInfo.ShowEMail, downloadInfo.DownloadRoles, downloadInfo.PublishDate, downloadInfo.ExpireDate, downloadInfo.LogDownloads);
        }

        // update downloads item
        public void Update(DownloadInfo downloadInfo)
        {
            // Unlike Add, this sends ItemId and UpdatedDate but not ModuleId, CreatedByUser or
            // CommentCount, so those cannot be changed through Update. The caller must set
            // UpdatedDate, because nothing here fills it in.
            DataProvider.Instance().UpdateDownloads(downloadInfo.ItemId, downloadInfo.UpdatedByUser, downloadInfo.UpdatedDate, downloadInfo.Name, downloadInfo.Description, downloadInfo.Author, downloadInfo.AuthorEmail, downloadInfo.FileSize, downloadInfo.Downloads, downloadInfo.PreviewImage, downloadInfo.Image, downloadInfo.FileName, downloadInfo.Clicks, downloadInfo.RatingVotes, downloadInfo.RatingTotal, downloadInfo.RatingAverage, downloadInfo.Approved, downloadInfo.ShowEMail, downloadInfo.DownloadRoles, downloadInfo.PublishDate, downloadInfo.ExpireDate, downloadInfo.LogDownloads);
        }

        // update clicks by one
        public void UpdateDownloadClicks(int ItemID)
        {
            DataProvider.Instance().UpdateDownloadClicks(ItemID);
        }

        //update download rating
        public void UpdateDownloadRating(int ItemID, int Rating)
        {
            // Rating is forwarded as given, with no range check here, so any bounds on it rest
            // with the provider.
            DataProvider.Instance().UpdateDownloadRating(ItemID, Rating);
        }

        // approved download item
        public void ApproveDownload(int ItemID)
        {
            DataProvider.Instance().ApproveDownload(ItemID);
        }

        // delete downloads item
        public void Delete (int ItemID)
        {
            DataProvider.Instance().DeleteDownloads(ItemID);
        }

        // return a single download item
        public ArrayList GetSingleItem(int ItemID, int Approved)
        {
			// The result is an ArrayList, not a single DownloadInfo. It holds one entry for each
			// row the provider returns for ItemID and Approved.
			ArrayList arr = null;
			IDataReader dr = null;
			try
			{
				dr = DataProvider.Instance().GetSingleItem(ItemID, Approved);
				arr = (ArrayList)CBO.FillCollection(dr, typeof(DownloadInfo));
			}
			finally
			{
				// Closing in finally releases the reader, and with it the provider's connection,
				// even if CBO mapping throws; the other read methods follow the same pattern.
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
			}
            return arr;
        }

        // return a list of download items
        public ArrayList GetByModules(int ModuleID, string Filter, string Sort, int Approved, string Role, bool isAdmin)
        {
			// All six criteria go to the provider unchanged. The provider decides the form of the
			// Filter, Sort and Role strings, and isAdmin is passed alongside Role rather than
			// replacing it.
			ArrayList arr = null;
			IDataReader dr = null;
			try
			{
				// get a list of downloads that match the criteria set for this module
				dr = DataProvider.Instance().GetByModules(ModuleID, Filter, Sort, Approved, Role, isAdmin);

				// fill a list
				arr = (ArrayList)CBO.FillCollection(dr, typeof(DownloadInfo));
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

        // return the info object for a specific download item
        public DownloadInfo GetItem(int ItemID)
        {
			DownloadInfo item = null;
			IDataReader dr = null;
			try
			{
				dr = DataProvider.Instance().GetDownloadItem(ItemID);
				// FillObject maps one row into a DownloadInfo. Unlike GetSingleItem, no approval
				// value is passed, so the item is read by ItemID alone.
				item = (DownloadInfo)(CBO.FillObject(dr, typeof(DownloadInfo)));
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
			return item;
        }
  

    }

    // stores information about a specific download item (technically just a wrapper object exposing an internal variable)
    public class DownloadInfo
    {
        private int itemID;
        private int moduleID;
        
        // internal use only
        private string createdByUser;
        /// <summary>
        /// createdDate is sent by neither Add nor Update, so it only holds what a read supplies.
        /// </summary>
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
        /// <summary>
        /// The three rating fields are stored as given, and nothing in this class keeps
        /// RatingAverage in step with RatingTotal and RatingVotes.
        /// </summary>
        private double ratingAverage;
        /// <summary>
        /// approved and showEMail are ints, not bools, and they go to the provider as ints.
        /// </summary>
        private int approved;
        private int showEMail;
        private string downloadRoles;
        /// <summary>
        /// commentCount is sent by neither Add nor Update, so it only carries what a read puts in
        /// it.
        /// </summary>
        private int commentCount;
		/// <summary>
		/// publishDate and expireDate hold DateTime.MinValue when never set, and Add and Update
		/// send that value as it is.
		/// </summary>
		private DateTime publishDate;
		private DateTime expireDate;
		private int logDownloads;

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

		public DateTime PublishDate 
		{ 
			get 
			{ 
				return this.publishDate; 
			} 
			set 
			{ 
				this.publishDate = value; 
			} 
		}

		public DateTime ExpireDate 
		{ 
			get 
			{ 
				return this.expireDate; 
			} 
			set 
			{ 
				this.expireDate = value; 
			} 
		}

		public int LogDownloads 
		{ 
			get 
			{ 
				return this.logDownloads; 
			} 
			set 
			{ 
				this.logDownloads = value; 
			} 
		}

    }

}
