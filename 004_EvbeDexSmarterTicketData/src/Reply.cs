/*
 * Reads and writes ticket reply rows against either SQL Server/MSDE or a direct MySQL connection,
 * choosing table syntax and the ADO.NET provider from DataLayerGenerator_Settings flags on each
 * call. Lookups by ticket come in two forms: full rows through the base GetListFromQuery, or quick
 * rows that select a fixed column subset mapped by FillQuickListRow. Large columns (HTML body,
 * text body, full MIME) are fetched on demand by per-reply queries, and private flags suppress
 * repeat queries once a nonempty value has loaded. The full MIME is stored in one of three forms
 * chosen by FullMimeCompressionMethod: 0 plain text in FullMimeText, 1 a zip archive holding a
 * "mime.eml" entry in FullMimeData, or 2 raw UTF-7 bytes in FullMimeData.
 */
using System;
using System.Collections;
using System.Data;
using EvbeDex.Common.Text;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using ICSharpCode.SharpZipLib.Zip;
using System.IO;
using CoreLab.MySql;
using System.Data.SqlTypes;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Extends ReplyBase with ticket lookups, lazy loading of large columns, compressed MIME
	/// storage, a length cap on ToAddress, and a Save that calls TicketRead.ClearForTicket for the
	/// reply's ticket before the base save.
	/// </summary>
	public class Reply : ReplyBase
	{
		public Reply() : base() { }

        public string DecodedSubject
        {
            // Decodes Subject through Encoder.DecodeHeaderString on every read; the result is not
            // cached.
            get { return Encoder.DecodeHeaderString(this.Subject); }
        }

        public string DecodedFrom
        {
            get { return Encoder.DecodeHeaderString(this.FromAddress); }
        }

        public static Reply[] GetAll()
        {
            // IsSQLorMSDE picks the schema-qualified, bracketed table name; every other database
            // type gets the bare name. Every column of every row is loaded, including the body and
            // MIME columns.
            string query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_Reply]" : "select * from SmarterTicket_Reply");
            return Reply.GetListFromQuery(query);
        }

        public static Reply[] GetByTicket(string ticketNumber)
        {
            // Passes desc as false, so replies come back in ascending ReceiveTime order, oldest
            // first.
            return GetByTicket(ticketNumber, false);
        }

        /// <summary>
        /// Filled only by GetByTicketIncludeAttachments; replies from the other loaders keep the
        /// null default.
        /// </summary>
        private Attachment[] _attachments;

        public Attachment[] Attachments
        {
            get { return _attachments; }
            set { _attachments = value; }
        }

        public static Reply[] GetByTicketIncludeAttachments(string ticketNumber)
        {
            // Attachment.GetByReply runs once per returned reply, so a ticket with 10 replies
            // costs 11 queries in total.
            Reply[] res = GetByTicket(ticketNumber, false);
            foreach (Reply r in res)
            {
                r.Attachments = Attachment.GetByReply(r.ReplyID);
            }
            return res;
        }

        public static Reply[] GetByTicket(string ticketNumber, bool desc)
        {
            // The two branches differ only in the table name. desc appends " desc" to the ORDER
            // BY. The ticket number travels as the @ticketnumber parameter rather than being
            // spliced into the SQL text.
            string query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_Reply] where TicketNumber = @ticketnumber order by ReceiveTime" + (desc ? " desc" : string.Empty) : "select * from SmarterTicket_Reply where TicketNumber = @ticketnumber order by ReceiveTime" + (desc ? " desc" : string.Empty));
            return Reply.GetListFromQuery(query, new SqlParameter("@ticketnumber", ticketNumber));
        }

        public static Reply[] GetQuickListByTicket(string ticketNumber, bool desc)
        {
            // Selects only the eleven columns that FillQuickListRow reads by name. Body and MIME
            // columns stay unloaded, so GetHtmlPart, GetTextPart and GetFullMime fetch them later.
            // Any column dropped from this list makes the reader indexer throw during the fill.
            string query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select ReplyID, TicketNumber, AgentID, ReceiveTime, Subject, FromAddress, ToCustomer, ToAddress, FromCustomer, InitialFromCustomer, FullMimeCompressionMethod from [dbo].[SmarterTicket_Reply] where TicketNumber = @ticketnumber order by ReceiveTime" + (desc ? " desc" : string.Empty) : "select ReplyID, TicketNumber, AgentID, ReceiveTime, Subject, FromAddress, ToCustomer, ToAddress, FromCustomer, InitialFromCustomer, FullMimeCompressionMethod from SmarterTicket_Reply where TicketNumber = @ticketnumber order by ReceiveTime" + (desc ? " desc" : string.Empty));
            return Reply.GetQuickListFromQuery(query, new SqlParameter("@ticketnumber", ticketNumber));
        }

        public static Reply GetQuick(long replyID)
        {
            Reply r = null;
            // Uses the same eleven-column list as GetQuickListByTicket, filtered by the @replyid
            // parameter.
            string query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select ReplyID, TicketNumber, AgentID, ReceiveTime, Subject, FromAddress, ToCustomer, ToAddress, FromCustomer, InitialFromCustomer, FullMimeCompressionMethod from [dbo].[SmarterTicket_Reply] where ReplyID = @replyid " : "select ReplyID, TicketNumber, AgentID, ReceiveTime, Subject, FromAddress, ToCustomer, ToAddress, FromCustomer, InitialFromCustomer, FullMimeCompressionMethod from SmarterTicket_Reply where ReplyID = @replyid ");
            Reply[] rep = Reply.GetQuickListFromQuery(query, new SqlParameter("@replyid", replyID));
            // Returns null when no row matches; otherwise returns the first row of the quick list.
            if (rep.Length > 0) r = rep[0];
            return r;
        }

        /// <summary>
        /// Gets all not converted
        /// </summary>
        /// <param name="maxsizeinKB">Max full mime size in KB</param>
        /// <returns></returns>
        public static long[] GetAllNotConverted(int maxsizeinKB)
        {
            // Collects IDs in an untyped list, then converts it to long[] at the end.
            ArrayList al = new ArrayList();
            // The direct MySQL branch selects only rows whose compression method is 0; maxsizeinKB
            // is used only in the other branch.
            if (DataLayerGenerator_Settings.IsMySQLDirect)
            {
                string query = @"select ReplyID from SmarterTicket_Reply where fullmimecompressionmethod = 0";
                MySqlConnection conn = null;
                MySqlCommand cmd = null;
                MySqlDataReader dr = null;
                try
                {
				    // Opens a private connection that the finally block releases in reverse order:
				    // reader, then command, then connection. This runs even if the read throws.
				    conn=new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					conn.Open();
					cmd=new MySqlCommand(query,conn);
                    cmd.CommandType = CommandType.Text;
                    dr = cmd.ExecuteReader();
                    while (dr.Read())
                    {
                        al.Add(Convert.ToInt64(dr["ReplyID"]));
                    }
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            else
            {
                string sizejoiner = "";
                // A positive limit widens the match, for example maxsizeinKB 512 appends " or
                // datalength(fullmimedata) > 524288 ". Rows whose stored FullMimeData exceeds
                // 524288 bytes are then returned whatever their method. Zero or a negative value
                // adds nothing.
                if (maxsizeinKB > 0) sizejoiner = " or datalength(fullmimedata) > " + (maxsizeinKB * 1024).ToString() + " ";
                string query = @"select ReplyID from [dbo].[SmarterTicket_Reply] where fullmimecompressionmethod = 0" + sizejoiner;
                // The query runs inside a DataLayerImpersonate scope, which is disposed once
                // reading finishes.
                using (DataLayerImpersonate wi = new DataLayerImpersonate())
                {
                    using (SqlDataReader dr = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query))
                    {
                        while (dr.Read())
                        {
                            al.Add(Convert.ToInt64(dr["ReplyID"]));
                        }
                        dr.Close();
                    }
                }
            }
            return (long[])al.ToArray(typeof(long));

        
        }

        /// <summary>
        /// Gets the html part of the body
        /// </summary>
        /// <returns></returns>
        public string GetHtmlPart()
        {
            // HtmlLoaded becomes true only after a nonempty body has loaded. An empty or missing
            // HTML body is therefore queried again on every call.
            if (HtmlLoaded) return this.BodyHtml;
            // Any database type that is not SQL Server or MSDE takes the MySQL branch below.
            if (DataLayerGenerator_Settings.IsSQLorMSDE)
            {
                string strSQLCmd = "select BodyHtml from [dbo].[SmarterTicket_Reply] where ReplyID = @replyid";
                using (DataLayerImpersonate wi = new DataLayerImpersonate())
                {
                    using (SqlDataReader myReader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, strSQLCmd, new SqlParameter("@replyid", this.ReplyID)))
                    {
                        if (myReader.Read())
                        {
                            object obj = myReader["BodyHtml"];
                            // A NULL column becomes an empty string, so the Length check after the
                            // branches does not fail on DBNull.
                            if (obj == DBNull.Value) BodyHtml = "";
                            else BodyHtml = obj.ToString();
                        }
                        myReader.Close();
                    }
                }
            }
            else
            {
                string strSQLCmd = "select BodyHtml from SmarterTicket_Reply where ReplyID = @replyid";
                MySqlConnection conn = null;
                MySqlCommand cmd = null;
                MySqlDataReader dr = null;
                try
                {
                    conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                    conn.Open();
                    cmd = new MySqlCommand(strSQLCmd, conn);
                    cmd.CommandType = CommandType.Text;
                    // Binds ReplyID as a MySqlParameter named @replyid, matching the placeholder
                    // in the query text.
                    cmd.Parameters.Add(new MySqlParameter("@replyid", this.ReplyID));
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        object obj = dr["BodyHtml"];
                        if (obj == DBNull.Value) BodyHtml = "";
                        else BodyHtml = obj.ToString();
                    }
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            // Caching depends on content: a loaded body of length 0 leaves the flag false.
            HtmlLoaded = (BodyHtml.Length > 0);
            return BodyHtml;
        }

        /// <summary>
        /// Gets the text part of the body
        /// </summary>
        /// <returns></returns>
        public string GetTextPart()
        {
            // Same pattern as GetHtmlPart. TextLoaded short-circuits only after a nonempty text
            // body has been read.
            if (TextLoaded) return this.BodyText;
            if (DataLayerGenerator_Settings.IsSQLorMSDE)
            {
                string strSQLCmd = "select BodyText from [dbo].[SmarterTicket_Reply] where ReplyID = @replyid";
                using (DataLayerImpersonate wi = new DataLayerImpersonate())
                {
                    using (SqlDataReader myReader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, strSQLCmd, new SqlParameter("@replyid", this.ReplyID)))
                    {
                        if (myReader.Read())
                        {
                            object obj = myReader["BodyText"];
                            // NULL maps to an empty string, which keeps the Length check at the
                            // end of the method valid.
                            if (obj == DBNull.Value) BodyText = "";
                            else BodyText = obj.ToString();
                        }
                        myReader.Close();
                    }
                }
            }
            else
            {
                string strSQLCmd = "select BodyText from SmarterTicket_Reply where ReplyID = @replyid";
                MySqlConnection conn = null;
                MySqlCommand cmd = null;
                MySqlDataReader dr = null;
                try
                {
                    conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                    conn.Open();
                    cmd = new MySqlCommand(strSQLCmd, conn);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(new MySqlParameter("@replyid", this.ReplyID));
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        object obj = dr["BodyText"];
                        if (obj == DBNull.Value) BodyText = "";
                        else BodyText = obj.ToString();
                    }
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            // An empty text body leaves TextLoaded false, so the next call queries again.
            TextLoaded = (BodyText.Length > 0);
            return BodyText;
        }

        public void SetFullMimeDecodedWithLimit(string val, int maxSize)
        {
            // maxSize is in KB and is compared against the character count. For example, maxSize 2
            // with a 3000-character value stores the first 2048 characters. A maxSize of 0 or less
            // disables the limit. The stored text then passes through the FullMimeDecoded setter
            // and is compressed.
            if (val.Length > maxSize * 1024 && maxSize > 0)
            {
                this.FullMimeDecoded = val.Substring(0, maxSize*1024);
            }
            else
            {
                this.FullMimeDecoded = val;
            }
        }

        /// <summary>
        /// Gets or sets the full mime, uncompressed
        /// </summary>
        public string FullMimeDecoded
        {
            get
            {
                // Decoding depends on how the setter last stored the value, as recorded in
                // FullMimeCompressionMethod.
                if (this.FullMimeCompressionMethod == 2)
                {
                    // Method 2 stores the UTF-7 bytes uncompressed, so decoding reverses the
                    // setter's GetBytes directly.
                    return System.Text.Encoding.UTF7.GetString(FullMimeData, 0, FullMimeData.Length);
                }
                else if (this.FullMimeCompressionMethod == 1)
                {
                    byte[] bufferToReturn = null;
                    // Method 1 holds a zip archive in FullMimeData. Every entry is scanned, and
                    // the last one named "mime.eml" supplies the bytes.
                    MemoryStream ms = new MemoryStream(FullMimeData);
                    ZipInputStream zis = new ZipInputStream(ms);
                    ZipEntry entry;
                    while ((entry = zis.GetNextEntry()) != null)
                    {
                        if (entry.Name == "mime.eml")
                        {
                            // The buffer is sized from the entry's declared uncompressed size.
                            bufferToReturn = new byte[entry.Size];
                            zis.Read(bufferToReturn, 0, (int)entry.Size);
                        }
                    }
                    zis.Close();
                    ms.Close();
                    // An archive with no "mime.eml" entry yields an empty string.
                    if (bufferToReturn == null) return "";
                    return System.Text.Encoding.UTF7.GetString(bufferToReturn, 0, bufferToReturn.Length);
                }
                else
                {
                    // Method 0, and any value other than 1 or 2, returns the plain FullMimeText
                    // column.
                    return FullMimeText;
                }
            }
            set
            {
                // Always tries zip compression first, then keeps whichever of the zipped and raw
                // byte forms is smaller.
                try
                {
                    byte[] buffer;

                    // UTF-7 here matches the decoding used by the getter for both methods 1 and 2.
                    buffer = System.Text.Encoding.UTF7.GetBytes(value);
                    MemoryStream ms = new MemoryStream();
                    ZipOutputStream zos = new ZipOutputStream(ms);
                    // SharpZipLib levels run from 0 to 9; 5 trades speed against size.
                    zos.SetLevel(5);
                    ZipEntry ent = new ZipEntry("mime.eml");
                    zos.PutNextEntry(ent);
                    zos.Write(buffer, 0, buffer.Length);
                    // Finish writes the archive's closing records into ms. Copying before this
                    // would capture an incomplete archive that the getter could not read.
                    zos.Finish();
                    zos.Flush();
                    // Rewinds to the start so the whole archive is copied into bufferOut.
                    ms.Seek(0, SeekOrigin.Begin);
                    byte[] bufferOut = new byte[ms.Length];
                    ms.Read(bufferOut, 0, (int)ms.Length);
                    zos.Close();
                    ms.Close();
                    //if it got bigger, just store it as is
                    if (bufferOut.Length > buffer.Length)
                    {
                        // Zip headers add fixed overhead, so small inputs often land here. For
                        // example, a 100-byte input whose archive is 220 bytes is stored as the
                        // 100 raw bytes under method 2.
                        this.FullMimeCompressionMethod = 2;
                        this.FullMimeText = "";
                        this.FullMimeData = buffer;
                    }
                    else
                    {
                        // FullMimeText is cleared for both compressed forms, so the plain column
                        // is never read while FullMimeData holds the content.
                        this.FullMimeCompressionMethod = 1;
                        this.FullMimeText = "";
                        this.FullMimeData = bufferOut;
                    }
                }
                catch
                {
                    // leave the full mime and stick it in regular text field
                    this.FullMimeCompressionMethod = 0;
                    // A null value makes GetBytes throw, so it ends up here and is stored as
                    // method 0 with a null FullMimeText.
                    this.FullMimeText = value;
                    // An empty array rather than null keeps FullMimeData safe to measure and copy.
                    this.FullMimeData = new byte[0];
                }
            }
        }

        /// <summary>
        /// Each flag turns true only when its column loaded nonempty, and each is read only by its
        /// own getter method.
        /// </summary>
        private bool HtmlLoaded = false;
        private bool TextLoaded = false;
        /// <summary>
        /// Tracks FullMimeText alone. Rows stored under methods 1 or 2 have an empty FullMimeText,
        /// so GetFullMime queries again on each call for them.
        /// </summary>
        private bool FullMimeLoaded = false;

        /// <summary>
        /// Loads the text, the method and the data together, so that FullMimeDecoded can decode
        /// whichever form the row holds. The return value itself is only the plain text column.
        /// </summary>
        public string GetFullMime()
        {
            if (FullMimeLoaded) return FullMimeText;
            if (DataLayerGenerator_Settings.IsSQLorMSDE)
            {
                string strSQLCmd = "select FullMimeText, FullMimeCompressionMethod, FullMimeData from [dbo].[SmarterTicket_Reply] where ReplyID = @replyid";
                using (DataLayerImpersonate wi = new DataLayerImpersonate())
                {
                    using (SqlDataReader myReader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, strSQLCmd, new SqlParameter("@replyid", this.ReplyID)))
                    {
                        if (myReader.Read())
                        {
                            object obj = myReader["FullMimeText"];
                            if (obj == DBNull.Value) FullMimeText = "";
                            else FullMimeText = obj.ToString();
                            obj = myReader["FullMimeCompressionMethod"];
                            // A NULL method is treated as 0, meaning plain text in FullMimeText.
                            if (obj == DBNull.Value) FullMimeCompressionMethod = 0;

                            else FullMimeCompressionMethod = Convert.ToInt32(obj);
                            obj = myReader["FullMimeData"];
                            // A NULL blob becomes an empty array. Otherwise the bytes are copied
                            // into a new array sized to match.
                            if (obj == DBNull.Value) FullMimeData = new byte[0];
                            else { FullMimeData = new byte[((byte[])obj).Length]; Array.Copy((byte[])obj, 0, FullMimeData, 0, ((byte[])obj).Length); }
                        }
                        myReader.Close();
                    }
                }
            }
            else
            {
                string strSQLCmd = "select FullMimeText, FullMimeCompressionMethod, FullMimeData from SmarterTicket_Reply where ReplyID = @replyid";
                MySqlConnection conn = null;
                MySqlCommand cmd = null;
                MySqlDataReader dr = null;
                try
                {
                    conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                    conn.Open();
                    cmd = new MySqlCommand(strSQLCmd, conn);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(new MySqlParameter("@replyid", this.ReplyID));
                    dr = cmd.ExecuteReader();
                    if (dr.Read())
                    {
                        object obj = dr["FullMimeText"];
                        if (obj == DBNull.Value) FullMimeText = "";
                        else FullMimeText = obj.ToString();
                        obj = dr["FullMimeCompressionMethod"];
                        if (obj == DBNull.Value) FullMimeCompressionMethod = 0;
                        else FullMimeCompressionMethod = Convert.ToInt32(obj);
                        obj = dr["FullMimeData"];
                        if (obj == DBNull.Value) FullMimeData = new byte[0];
                        else { FullMimeData = new byte[((byte[])obj).Length]; Array.Copy((byte[])obj, 0, FullMimeData, 0, ((byte[])obj).Length); }
                    }
                }
                finally
                {
                    if (dr != null) { dr.Close(); dr.Dispose(); }
                    if (cmd != null) cmd.Dispose();
                    if (conn != null) { conn.Close(); conn.Dispose(); }
                }
            }
            // Caches only when plain text was found, as FullMimeLoaded describes.
            FullMimeLoaded = (FullMimeText.Length > 0);
            return FullMimeText;
        }

        public void Save()
        {
            // Runs before base.Save, so the clear has already happened even if the base save then
            // throws.
            TicketRead.ClearForTicket(TicketNumber);
            base.Save();
        }

        /// <summary>
        /// Partially fills a row from a datareader without using reflection
        /// </summary>
        /// <param name="reader"></param>
        public void FillQuickListRow(IDataReader reader)
        {
            object obj;
            // The MySQL branch null-checks every column and substitutes 0, an empty string,
            // DateTime.MinValue or false.
            if (DataLayerGenerator_Settings.IsMySQLDirect)
            {
                obj = reader["ReplyID"];
                this.ReplyID = (obj == System.DBNull.Value) ? (0) : Convert.ToInt64(obj);
                obj = reader["TicketNumber"];
                this.TicketNumber = (obj == System.DBNull.Value) ? (String.Empty) : obj.ToString();
                obj = reader["AgentID"];
                this.AgentID = (obj == System.DBNull.Value) ? (0) : Convert.ToInt32(obj);
                obj = reader["ReceiveTime"];
                this.ReceiveTime = (obj == System.DBNull.Value) ? (DateTime.MinValue) : (DateTime)obj;
                obj = reader["Subject"];
                this.Subject = (obj == System.DBNull.Value) ? (String.Empty) : obj.ToString();
                obj = reader["FromAddress"];
                this.FromAddress = (obj == System.DBNull.Value) ? (String.Empty) : obj.ToString();
                obj = reader["ToCustomer"];
                // NULL reads as false. Otherwise Convert.ToBoolean accepts numeric flags, where
                // any nonzero value is true and 0 is false.
                this.ToCustomer = (obj != System.DBNull.Value && Convert.ToBoolean(obj));
                obj = reader["ToAddress"];
                this.ToAddress = (obj == System.DBNull.Value) ? (String.Empty) : obj.ToString();
                obj = reader["FromCustomer"];
                this.FromCustomer = (obj != System.DBNull.Value && Convert.ToBoolean(obj));
                obj = reader["InitialFromCustomer"];
                this.InitialFromCustomer = (obj != System.DBNull.Value && Convert.ToBoolean(obj));
                obj = reader["FullMimeCompressionMethod"];
                // A NULL method becomes 0, so FullMimeDecoded falls back to FullMimeText for such
                // rows.
                this.FullMimeCompressionMethod = (obj == System.DBNull.Value) ? (0) : Convert.ToInt32(obj);
            }
            else
            {
                // The SQL branch casts directly and tolerates NULL only in AgentID. It expects
                // non-null values of exactly these types: ReplyID must be a bigint column, because
                // an int boxed from the reader fails the cast to long.
                this.ReplyID = (long)reader["ReplyID"];
                this.TicketNumber = (string)reader["TicketNumber"];
                obj = reader["AgentID"];
                this.AgentID = (obj == System.DBNull.Value) ? (0) : (int)obj;
                this.ReceiveTime = (DateTime)reader["ReceiveTime"];
                this.Subject = (string)reader["Subject"];
                this.FromAddress = (string)reader["FromAddress"];
                // Convert.ToBoolean throws InvalidCastException on DBNull, so these flag columns
                // must be non-null here.
                this.ToCustomer = Convert.ToBoolean(reader["ToCustomer"]);
                // Assigning through this class's ToAddress applies the 1024-character cap to
                // loaded rows as well.
                this.ToAddress = (string)reader["ToAddress"];
                this.FromCustomer = Convert.ToBoolean(reader["FromCustomer"]);
                this.InitialFromCustomer = Convert.ToBoolean(reader["InitialFromCustomer"]);
                this.FullMimeCompressionMethod = Convert.ToInt32(reader["FullMimeCompressionMethod"]);
            }
            this.IsNewRow = false;
        }

        /// <summary>
        /// Uses the query and parameters to get a list of objects
        /// </summary>
        public static Reply[] GetQuickListFromQuery(string query, params SqlParameter[] parameters)
        {
            // The impersonation scope covers the whole read. MySQLDirect goes to the MySQL path;
            // every other type, including unlisted values, falls through to the SQL path.
            using (DataLayerImpersonate wi = new DataLayerImpersonate())
            {
                switch (DataLayerGenerator_Settings.type)
                {
                    case DataLayerGenerator_DatabaseType.MySQLDirect:
                        // Passes an empty extras array, so only the eleven fixed columns are read
                        // per row.
                        return GetQuickListFromQuery_MySQLDirect(query, new string[0], parameters);
                    case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
                    case DataLayerGenerator_DatabaseType.MSDE:
                    default:
                        return GetQuickListFromQuery_SQL(query, new string[0], parameters);
                }
            }
        }

        /// <summary>
        /// Uses the query, extras, and parameters to get a list of objects
        /// </summary>
        public static Reply[] GetQuickListFromQuery(string query, string[] extras, params SqlParameter[] parameters)
        {
            // extras names additional columns the query must return; each one is copied into the
            // row's htExtras table under its own name.
            using (DataLayerImpersonate wi = new DataLayerImpersonate())
            {
                switch (DataLayerGenerator_Settings.type)
                {
                    case DataLayerGenerator_DatabaseType.MySQLDirect:
                        return GetQuickListFromQuery_MySQLDirect(query, extras, parameters);
                    case DataLayerGenerator_DatabaseType.Microsoft_Sql_Server:
                    case DataLayerGenerator_DatabaseType.MSDE:
                    default:
                        return GetQuickListFromQuery_SQL(query, extras, parameters);
                }
            }
        }

        /// <summary>
        /// Uses the query, extras and parameters to get a list of objects
        /// </summary>
        public static Reply[] GetQuickListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
        {
            ArrayList al = new ArrayList();
            Reply x = null;
            // SqlHelper opens the connection from DBSTRING. Disposing the reader via using ends
            // the query even if filling a row throws.
            using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))
            {
                while (reader.Read())
                {
                    // A fresh Reply per row, so every returned object holds only its own row's
                    // values.
                    x = new Reply();
                    x.FillQuickListRow(reader);
                    foreach (string s in extras)
                    {
                        // Each extra name must be a column in the query's result, or the reader
                        // indexer throws for that row.
                        x.htExtras[s] = reader[s];
                    }
                    al.Add(x);
                }
            }
            // Returns an empty array, never null, when the query yields no rows.
            return (Reply[])al.ToArray(typeof(Reply));
        }

        /// <summary>
        /// Uses the query, extras and parameters to get a list of objects
        /// </summary>
        public static Reply[] GetQuickListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
        {
            ArrayList al = new ArrayList();
            Reply x = null;
            // ConvertParametersToMySQLDirect rewrites both the query and the SqlParameter list.
            // The command below therefore uses converted.query, not the caller's original text.
            DataLayerGenerator_Settings.ConvertedMySqlDirectData converted = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);
            MySqlConnection conn = null;
            MySqlCommand cmd = null;
            MySqlDataReader dr = null;
            try
            {
                conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                conn.Open();
                cmd = new MySqlCommand(converted.query, conn);
                cmd.CommandType = CommandType.Text;
                // Adds the converted parameters in the order the conversion returned them.
                foreach (MySqlParameter param in converted.parameters)
                {
                    cmd.Parameters.Add(param);
                }
                dr = cmd.ExecuteReader();
                while (dr.Read())
                {
                    x = new Reply();
                    x.FillQuickListRow(dr);
                    foreach (string s in extras)
                    {
                        // Extras are read from the MySQL reader the same way the SQL path reads
                        // them.
                        x.htExtras[s] = dr[s];
                    }
                    al.Add(x);
                }
            }
            finally
            {
                // Releases reader, command and connection in that order, whether or not reading
                // succeeded.
                if (dr != null) { dr.Close(); dr.Dispose(); }
                if (cmd != null) cmd.Dispose();
                if (conn != null) { conn.Close(); conn.Dispose(); }
            }
            // Zero matching rows yields an empty array.
            return (Reply[])al.ToArray(typeof(Reply));
        }

        /// <summary>
        /// Hides the base property with new, so the cap applies only when the object is accessed as
        /// Reply; code holding a ReplyBase reference sets the base value directly.
        /// </summary>
        public new string ToAddress
        {
            get { return base.ToAddress; }
            set
            {
                // Caps the value at exactly 1024 characters. For example, a 1500-character value
                // keeps its first 1021 characters plus "...", giving 1024, while a 1024-character
                // value is kept unchanged. A null value throws here.
                if (value.Length > 1024) value = value.Substring(0, 1021) + "...";
                base.ToAddress = value;
            }
        }
    }
}
