/*
 * Defines the abstract data-access contract that the module's controllers call, plus a static
 * accessor that supplies one shared concrete provider. DNN's reflection helper creates the
 * concrete class for the "data" provider type from this namespace and assembly. The object is then
 * cached in a static field, so every controller in the process talks to the same instance. Methods
 * returning IDataReader hand back an open reader that the caller closes.
 */
using System;
using System.Data;
using DotNetNuke;

namespace RALTERIX.DNN.Modules.Download.Data 
{
	public abstract class DataProvider
	{

		#region Shared/Static Methods

		// singleton reference to the instantiated object 
		private static DataProvider dataProvider = null;

		// return the provider, creating it on first use
		public static DataProvider Instance()
		{
			// The null check makes creation lazy. The first call pays for the reflection lookup,
			// and later calls return the cached object.
			if (dataProvider == null)
			{
				// DNN uses its reflection class to create the data provider instance
				dataProvider = (DataProvider)DotNetNuke.Framework.Reflection.CreateObject("data", "RALTERIX.DNN.Modules.Download.Data", "RALTERIX.DNNPortal.Download");
			}
			return dataProvider;
		}
		#endregion

		#region Download Methods
		//download items
		public abstract int AddDownloads(int ModuleID, string CreatedByUser, string UpdatedByUser, string Name, string Description, string Author, string AuthorEmail, string FileSize, int Downloads, string PreviewImage, string Image, string FileName, int Clicks, int RatingVotes, int RatingTotal, double RatingAverage, int Approved, int ShowEMail, string DownloadRoles, DateTime PublishDate, DateTime ExpireDate, int LogDownloads);
        /// <summary>
        /// Unlike AddDownloads, this takes ItemID and an update date but no ModuleID or
        /// CreatedByUser, so this contract offers no way to change those two values.
        /// </summary>
        public abstract void UpdateDownloads(int ItemID, string UpdatedByUser, DateTime UpdateDate, string Name, string Description, string Author, string AuthorEmail, string FileSize, int Downloads, string PreviewImage, string Image, string FileName, int Clicks, int RatingVotes, int RatingTotal, double RatingAverage, int Approved, int ShowEMail, string DownloadRoles, DateTime PublishDate, DateTime ExpireDate, int LogDownloads);
        public abstract void UpdateDownloadClicks(int ItemID);
		public abstract void UpdateDownloadRating(int ItemID, int Rating);
		public abstract void ApproveDownload(int ItemID);
		public abstract void DeleteDownloads(int ItemID);
        public abstract IDataReader GetSingleItem(int ItemID, int Approved);
        public abstract IDataReader GetByModules(int ModuleID, string Filter, string Sort, int Approved, string Role, bool isAdmin);
        public abstract IDataReader GetDownloadItem(int ItemID);
		#endregion
 
		#region Download Comments Methods
		public abstract int AddComments(int ItemID, string CreatedByUser, string Comment);
		public abstract void UpdateComments(int CommentID, int ItemID, string CreatedByUser, string Comment);
		public abstract void DeleteComments(int CommentID);
        public abstract IDataReader GetCommentItem(int CommentID);
        public abstract IDataReader GetCommentsByItem(int ItemID);
		#endregion

		#region Download Logs Methods
		public abstract int AddLogs(int ItemID, int UserID);
        public abstract IDataReader GetLogsByItem(int ItemID);
        public abstract IDataReader GetLogsByItemDateRange(int ItemID, DateTime FromDate, DateTime ToDate);
		#endregion

		#region Upgrade Update Methods
		/// <summary>
		/// The Upgrade methods read and delete rows of the older form of the module, and
		/// UpgradeController calls them.
		/// </summary>
		public abstract void UpgradeDeleteDownloads(int ItemID);
        public abstract IDataReader UpgradeGetByModules(int ModuleID);
		public abstract void UpgradeDeleteComments(int CommentID);
        public abstract IDataReader UpgradeGetCommentsByItem(int ItemID);
		public abstract void UpgradeUpdateModuleDefId(int ModuleDefId, int ModuleId);
		#endregion
	}
}
