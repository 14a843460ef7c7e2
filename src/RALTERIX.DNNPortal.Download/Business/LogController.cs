/*
 * Records and reads download log entries through DataProvider.Instance(). AddLogs sends a
 * LogInfo's ItemID and UserID and returns the provider's int. Both read methods return an open
 * IDataReader that the caller must close. LogInfo's LogID and CreatedDate are never sent, so they
 * only hold what a caller fills in from a reader.
 */
using System;
using System.Data;
using DotNetNuke;
using DotNetNuke.Common.Utilities;
using RALTERIX.DNN.Modules.Download.Data;
using System.Data.SqlClient;

namespace RALTERIX.DNN.Modules.Download.Business 
{
	public class LogController
	{
		public int AddLogs(LogInfo Log)
		{
			return DataProvider.Instance().AddLogs(Log.ItemID, Log.UserID);
		}

		public IDataReader GetLogsByItem(int ItemID)
		{
			return DataProvider.Instance().GetLogsByItem(ItemID);
		}

		public IDataReader GetLogsByItemDateRange(int ItemID, DateTime FromDate, DateTime ToDate)
		{
			return DataProvider.Instance().GetLogsByItemDateRange(ItemID, FromDate, ToDate);
		}
	}

	public class LogInfo
	{
		private int logID;
		private int itemID;
		private int userID;
		private DateTime createdDate;

		public int LogID
		{
			get { return logID;}
			set{ logID = value; }
		}

		public int ItemID
		{
			get { return itemID;}
			set{ itemID = value; }
		}

		public int UserID
		{
			get { return userID;}
			set{ userID = value; }
		}

		public DateTime CreatedDate
		{
			get { return createdDate;}
			set{ createdDate = value; }
		}
	}
}
