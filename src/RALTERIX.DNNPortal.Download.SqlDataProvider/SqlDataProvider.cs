/*
 * Maps each data call of the download module to one SQL Server stored procedure through the
 * Application Blocks SqlHelper. The constructor reads the default "data" provider's configuration
 * once and settles the connection string, owner and qualifier. Every method then builds the
 * procedure name as owner + qualifier + fixed name and passes its arguments by position. Writes
 * use ExecuteNonQuery, adders that return a value use ExecuteScalar, and lookups hand back an open
 * IDataReader. The Upgrade methods call separate upgrade procedures the same way.
 */
using System;
using System.Data;
using System.Configuration;

using Microsoft.ApplicationBlocks.Data;

using DotNetNuke;
using DotNetNuke.Framework.Providers;

using DotNetNuke.Common.Utilities;


namespace RALTERIX.DNN.Modules.Download.Data
{
	public class SqlDataProvider : DataProvider
	{
	
		#region "Constructor"

		/// <summary>
		/// Runs after the field initializer has loaded _providerConfiguration, so the default
		/// provider's entry can be read here; the values derived from it stay fixed for the life of
		/// the instance.
		/// </summary>
		public SqlDataProvider()
		{
			Provider objProvider = ((Provider)(_providerConfiguration.Providers[_providerConfiguration.DefaultProvider]));
		
			// A named appSettings entry wins over the inline connectionString attribute only when
			// both the name and the looked-up value are non-empty; otherwise the inline attribute
			// is used as given.
			if ((objProvider.Attributes["connectionStringName"] != "") && (System.Configuration.ConfigurationSettings.AppSettings[objProvider.Attributes["connectionStringName"]] != ""))
				_connectionString = System.Configuration.ConfigurationSettings.AppSettings[objProvider.Attributes["connectionStringName"]];
			else
				_connectionString = objProvider.Attributes["connectionString"];
		
			// Kept only for the ProviderPath property; no method in this class reads it.
			_providerPath = objProvider.Attributes["providerPath"];
		
			_objectQualifier = objProvider.Attributes["objectQualifier"];
			// The qualifier and the procedure name are joined with no separator. For example,
			// "dnn" becomes "dnn_", which yields "dnn_RALTERIX_...". An empty qualifier stays
			// empty, so the name carries no prefix.
			if ((_objectQualifier != "") & (_objectQualifier.EndsWith("_") == false))
			{
				_objectQualifier += "_";
			}
		
			_databaseOwner = objProvider.Attributes["databaseOwner"];
			// The owner is joined straight onto the qualified name. For example, "dbo" becomes
			// "dbo.", which gives "dbo.dnn_RALTERIX_...". An empty owner leaves the name
			// unqualified, so the database's default schema applies.
			if ((_databaseOwner != "") & (_databaseOwner.EndsWith(".") == false))
			{
				_databaseOwner += ".";
			}
		
		}

		#endregion
	
		#region "Private Members"

		private const string ProviderType = "data";
		/// <summary>
		/// Field initializers run before the constructor body, which is what lets the constructor
		/// index Providers by DefaultProvider.
		/// </summary>
		private ProviderConfiguration _providerConfiguration = ProviderConfiguration.GetProviderConfiguration(ProviderType);
		private string _connectionString;
		private string _providerPath;
		private string _objectQualifier;
		private string _databaseOwner;

		#endregion

		#region "Public Properties"

		public string ConnectionString
		{
			get
			{
				return _connectionString;
			}
		}

		public string ProviderPath
		{
			get
			{
				return _providerPath;
			}
		}

		public string ObjectQualifier
		{
			get
			{
				return _objectQualifier;
			}
		}

		public string DatabaseOwner
		{
			get
			{
				return _databaseOwner;
			}
		}

		/// <summary>
		/// Passes the value through DotNetNuke's Null helper, which turns the framework's null
		/// markers for a type, such as Null.NullInteger, into DBNull.Value so the procedure
		/// receives SQL NULL; other values pass through unchanged.
		/// </summary>
		private object GetNull(object Field)
		{
			return Null.GetNull(Field, DBNull.Value);
		}

		#endregion


		/// <summary>
		/// SqlHelper matches these values to the procedure's parameters by position, so their order
		/// must follow the procedure's declaration. Each goes through GetNull so unset fields
		/// arrive as SQL NULL. The result is the first column of the first row returned, converted
		/// to int.
		/// </summary>
		public override int AddDownloads(int ModuleID, string CreatedByUser, string UpdatedByUser, string Name, string Description, string Author, string AuthorEmail, string FileSize, int Downloads, string PreviewImage, string Image, string FileName, int Clicks, int RatingVotes, int RatingTotal, double RatingAverage, int Approved, int ShowEMail, string DownloadRoles, DateTime PublishDate, DateTime ExpireDate, int LogDownloads)
		{
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_AddDownloads", GetNull(ModuleID), GetNull(CreatedByUser), GetNull(UpdatedByUser), GetNull(Name), GetNull(Description), GetNull(Author), GetNull(AuthorEmail), GetNull(FileSize), GetNull(Downloads), GetNull(PreviewImage), GetNull(Image), GetNull(FileName), GetNull(Clicks), GetNull(RatingVotes), GetNull(RatingTotal), GetNull(RatingAverage), GetNull(Approved), GetNull(ShowEMail), GetNull(DownloadRoles), GetNull(PublishDate), GetNull(ExpireDate), GetNull(LogDownloads)));
		}

		
		public override void UpdateDownloads(int ItemID, string UpdatedByUser, DateTime UpdateDate, string Name, string Description, string Author, string AuthorEmail, string FileSize, int Downloads, string PreviewImage, string Image, string FileName, int Clicks, int RatingVotes, int RatingTotal, double RatingAverage, int Approved, int ShowEMail, string DownloadRoles, DateTime PublishDate, DateTime ExpireDate, int LogDownloads)
		{
			// Only PublishDate, ExpireDate and LogDownloads go through GetNull here; every other
			// value is sent as it is, so a null marker in one of them reaches the procedure as its
			// plain value.
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_UpdateDownload", ItemID, UpdatedByUser, UpdateDate, Name, Description, Author, AuthorEmail, FileSize, Downloads, PreviewImage, Image, FileName, Clicks, RatingVotes, RatingTotal, RatingAverage, Approved, ShowEMail, DownloadRoles, GetNull(PublishDate), GetNull(ExpireDate), GetNull(LogDownloads));
		}


		/// <summary>
		/// Only the item ID is sent, so whatever happens to the click count is worked out inside
		/// the database.
		/// </summary>
		public override void UpdateDownloadClicks(int ItemID)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_UpdateDownloadClicks", ItemID);
		}

		
		/// <summary>
		/// The rating is passed with no range check, so the procedure sees whatever value the
		/// caller supplies.
		/// </summary>
		public override void UpdateDownloadRating(int ItemID, int Rating)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_UpdateDownloadRating", ItemID, Rating);
		}


		public override void ApproveDownload(int ItemID)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_ApproveDownloads", ItemID);
		}

		public override void DeleteDownloads(int ItemID)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_DeleteDownloads", ItemID);
		}


		public override IDataReader GetSingleItem(int ItemID, int Approved)
		{
			// The returned reader keeps its connection open until the caller closes or disposes
			// it, so every caller of these reader methods must do so once it has read the rows.
			return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_GetSingleItem", ItemID, Approved);
		}
		
		public override IDataReader GetByModules(int ModuleID, string Filter, string Sort, int Approved, string Role, bool isAdmin)
		{
			// Filter, Sort, Role and isAdmin are handed over untouched; how they narrow or order
			// the rows is decided by the procedure.
			return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_GetByModules", ModuleID, Filter, Sort, Approved, Role, isAdmin);
		}

		public override IDataReader GetDownloadItem(int ItemID)
		{
			return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_GetDownloadItem", ItemID);
		}

		public override int AddComments(int ItemID, string CreatedByUser, string Comment)
		{
			// As in AddDownloads, the int is the first column of the first row the procedure
			// returns.
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_AddComments", ItemID, CreatedByUser, Comment));
		}


		public override void UpdateComments(int CommentID, int ItemID, string CreatedByUser, string Comment)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_UpdateComments", CommentID, CreatedByUser, Comment);
		}

		public override void DeleteComments(int CommentID)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_DeleteComments", CommentID);
		}

		public override IDataReader GetCommentItem(int CommentID)
		{
			return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_GetCommentItem", CommentID);
		}

		public override IDataReader GetCommentsByItem(int ItemID)
		{
			return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_GetCommentsByItem", ItemID);
		}


		public override int AddLogs(int ItemID, int UserID)
		{
			// If the procedure returns DBNull in its first column, Convert.ToInt32 throws rather
			// than returning a value.
			return Convert.ToInt32(SqlHelper.ExecuteScalar(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_AddLogs", ItemID, UserID));
		}


		public override IDataReader GetLogsByItem(int ItemID)
		{
			return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_GetLogsByItem", ItemID);
		}


		public override IDataReader GetLogsByItemDateRange(int ItemID, DateTime FromDate, DateTime ToDate)
		{
			// Both dates go straight to the procedure, so whether the range ends are inclusive is
			// settled there.
			return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_GetLogsByItemDateRange", ItemID, FromDate, ToDate);
		}


		//--------------------------------------------------------
		// Upgrading methods
		//--------------------------------------------------------

		public override void UpgradeDeleteDownloads(int ItemID)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_Upgrade_DeleteDownloads", ItemID);
		}


		public override IDataReader UpgradeGetByModules(int ModuleID)
		{
		    try 
            {		    
		        // Any exception, such as a failed connection or a missing upgrade procedure, is
		        // swallowed and null is returned instead of a reader, so callers must test for
		        // null before reading.
		        return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_Upgrade_GetByModules", ModuleID);
		    }
		    catch(Exception)
		    {
                return null;
		    }
		}


		public override void UpgradeDeleteComments(int CommentID)
		{
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_Upgrade_DeleteComments", CommentID);
		}


		public override IDataReader UpgradeGetCommentsByItem(int ItemID)
		{
			// Unlike UpgradeGetByModules, a failure here propagates to the caller.
			return SqlHelper.ExecuteReader(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_Upgrade_GetCommentsByItem", ItemID);
		}


		public override void UpgradeUpdateModuleDefId(int ModuleDefId, int ModuleId)
		{
			// The values go in the order ModuleDefId then ModuleId and are matched to the
			// procedure's parameters by that position.
			SqlHelper.ExecuteNonQuery(ConnectionString, DatabaseOwner + ObjectQualifier + "RALTERIX_DNNPortal_Downloads_Upgrade_UpdateModuleDefId", ModuleDefId, ModuleId);
		}
		
	}
}
