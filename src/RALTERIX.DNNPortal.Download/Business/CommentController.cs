/*
 * Wraps the download module's data provider for item comments. Writes pass CommentInfo fields
 * straight to DataProvider.Instance(), and reads turn the returned IDataReader into CommentInfo
 * objects with DNN's CBO helper. GetItem and GetComments close the reader they open.
 * GetCommentsByItem hands an open reader to the caller, who then owns it and must close it.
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
    public class CommentController
    {
        /// <summary>
        /// Only ItemID, CreatedByUser and Comment are sent, so CommentID and CreatedDate on the
        /// object are ignored. The int from the provider is returned unchanged.
        /// </summary>
        public int Add(CommentInfo Comments)
        {
            return DataProvider.Instance().AddComments(Comments.ItemID, Comments.CreatedByUser, Comments.Comment);
        }

        public void Update(CommentInfo Comments)
        {
            DataProvider.Instance().UpdateComments(Comments.CommentID, Comments.ItemID, Comments.CreatedByUser, Comments.Comment);
        }

        public void Delete(int CommentID)
        {
            DataProvider.Instance().DeleteComments (CommentID);
        }

        public CommentInfo GetItem(int CommentID)
        {
			CommentInfo item = null;
			IDataReader dr = null;
			try
			{
				dr = DataProvider.Instance().GetCommentItem(CommentID);
				item = (CommentInfo)(CBO.FillObject(dr, typeof(CommentInfo)));
			}
			finally
			{
				// The finally block closes the reader even when CBO mapping throws, so the
				// provider's connection is not left open.
				if (dr != null)
				{
					dr.Close();
					dr.Dispose();
					dr = null;
				}
			}
			return item;
        }

        /// <summary>
        /// Unlike GetComments, no mapping is done here, so the caller reads columns from the reader
        /// itself.
        /// </summary>
        public IDataReader GetCommentsByItem(int ItemID)
        {
            return DataProvider.Instance().GetCommentsByItem(ItemID);
        }

        public ArrayList GetComments(int ItemID)
        {
			ArrayList arr = null;
			IDataReader dr = null;
			try
			{
				// get the comments of this download item
				dr = DataProvider.Instance().GetCommentsByItem(ItemID);

				// fill a list
				arr = (ArrayList)CBO.FillCollection(dr, typeof(CommentInfo));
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

 
    }

    public class CommentInfo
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
    }
}
