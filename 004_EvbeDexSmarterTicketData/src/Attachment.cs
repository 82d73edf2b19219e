/*
 * Adds query helpers and display naming to the attachment record built on AttachmentBase. The
 * static methods pick a dbo-qualified or plain SQL text from
 * DataLayerGenerator_Settings.IsSQLorMSDE and pass it, with parameters, to AttachmentBase or
 * DataLayerShortcut. RenderFileNamePrefix sets FileNamePrefix, which RenderedFileName then uses in
 * place of the numeric ID when building the display name.
 */
using System;
using System.Data.SqlClient;

using EvbeDex.SmarterTicket.Utility;

namespace EvbeDex.SmarterTicket.Data
{
    public class Attachment : AttachmentBase
	{
        public Attachment()
            : base()
        {
        }

        public static Attachment[] GetAll()
        {
            return AttachmentBase.GetListFromQuery(DataLayerGenerator_Settings.IsSQLorMSDE ? @"select * from [dbo].[SmarterTicket_Attachment]" : @"select * from SmarterTicket_Attachment", new SqlParameter[0]);
        }

        /// <summary>
        /// Returns count of attached itmes by reply
        /// </summary>
        /// <param name="replyId">Reply ID to get attachments for</param>
        /// <returns> count of attached itmes</returns>
        public static int GetCountByReply(long replyId)
        {
            #region SQL Queries
            const string getByQuery1 = @"select count(*) from [dbo].[SmarterTicket_Attachment] where ReplyID = @replyid";
            const string getByQuery2 = @"select count(*) from SmarterTicket_Attachment where ReplyID = @replyid";
            #endregion

            string query = (DataLayerGenerator_Settings.IsSQLorMSDE ? getByQuery1 : getByQuery2);
            SqlParameter[] parameters = new SqlParameter[1] { new SqlParameter("@replyid", replyId) };
           // Returns the scalar count as an int without loading the attachment rows.
           return DataLayerShortcut.ExecuteScalar(query, parameters);
        }

        public static Attachment[] GetByReply(long replyId)
		{
			#region SQL Queries
			const string getByQuery1 = @"select * from [dbo].[SmarterTicket_Attachment] where ReplyID = @replyid";
			const string getByQuery2 = @"select * from SmarterTicket_Attachment where ReplyID = @replyid";
			#endregion
			
			string query = (DataLayerGenerator_Settings.IsSQLorMSDE ? getByQuery1 : getByQuery2);
			SqlParameter[] parameters = new SqlParameter[1] {new SqlParameter("@replyid", replyId)};
            return AttachmentBase.GetListFromQuery(query, parameters);
		}

        public string RenderedFileName
        {
            get
            {
                // A null or blank prefix falls back to the ID padded to eight digits: ID 42 and
                // file "a.txt" give "[00000042] a.txt"; a prefix "ABC" gives "[000000000000ABC]
                // a.txt", left-padded with zeros to 15 characters.
                if (FileNamePrefix == null || FileNamePrefix.Trim().Length == 0)
                    return string.Format("[{0:d8}] {1}", AttachmentID, FileName);
                else
                    return string.Format("[{0}] {1}", FileNamePrefix.PadLeft(15, '0'), FileName);
            }
        }

        public void RenderFileNamePrefix()
        {
            // Encodes the current tick count as an uppercase alphanumeric string; RenderedFileName
            // reads the stored prefix afterwards.
            FileNamePrefix = NumberStringConversion.Encode(DateTime.Now.Ticks, NumberStringConversion.StringTypes.FullAlphaNumericUppercase);
        }
    }
}
