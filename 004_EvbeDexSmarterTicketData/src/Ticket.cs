namespace EvbeDex.SmarterTicket.Data
{
	using System;
	using System.Collections;
	using System.Globalization;
	using System.Text;
	using System.Text.RegularExpressions;
	using System.Security.Cryptography;
	using System.Data.SqlClient;
	using Microsoft.ApplicationBlocks.Data;
	using System.Web;
	using CoreLab.MySql;
	using EvbeDex.Common.Text;
	using System.Data;

	/// <summary>
	///		A single ticket
	/// </summary>
	public class Ticket : TicketBase
	{
		/// <summary>
		/// Priority levels for tickets
		/// </summary>
		public enum PriorityLevels
		{
			/// <summary>
			/// These values are what is stored in PriorityLevel. The getter maps arbitrary stored
			/// levels back into these four bands.
			/// </summary>
			Low		= 25,
			Normal	= 50,
			High	= 75,
			Urgent	= 100
		}
		/// <summary>
		/// Fields to sort on in Get() functions
		/// </summary>
		public enum TicketFieldName
		{
			TicketNumber,
			GroupID,
			AgentID,
			OriginalGroupID,
			OriginalAgentID
		}
		/// <summary>
		/// Use these when querying with boolean options
		/// </summary>
		public enum BoolOption
		{
			True,		// Set value to true
			False,		// Set value to false
			/// <summary>
			/// With Leave, the column is left out of the update, so the stored value is kept.
			/// </summary>
			Leave		// Leave value as is (do not update)
		}
		/// <summary>
		/// Use these when ordering a query
		/// </summary>
		public enum SortByOptions
		{
			/// <summary>Order tickets by opening date, oldest tickets first</summary>
			OldestFirst,
			/// <summary>Order tickets by opening date, newest tickets first</summary>
			NewestFirst
		}
		/// <summary>
		/// Types of fields to execute a search against
		/// </summary>
		public enum TicketSearchType
		{
			None,
			QuickSearch,
			Body,
			Subject,
			TicketNumber,
			EmailAddress,
			Date,
			/// <summary>
			/// Search using the individual options set on the TicketSearchInfo object
			/// </summary>
			Advanced = 100
		}

		/// <summary>
		/// Holds the counted number of replies from a query (see GetByAgent)
		/// </summary>
		public int Replies = -1;

		/// <summary>
		/// Sets default values that should be given to a ticket when it is created
		/// </summary>
		public Ticket()
		{
			// New tickets start at Normal, which is level 50.
			Priority = PriorityLevels.Normal;
		}

		/// <summary>
		/// returns true if this ticket is unread for the agent
		/// </summary>
		/// <param name="agentIDIn">id of agent to check if ticket is read by</param>
		/// <returns>true if the ticket is unread for this agent</returns>
		public bool IsUnreadForThisAgent(int agentIDIn)
		{
			// Unread means no read mark for this agent and ticket.
			return TicketRead.IsRead(agentIDIn, this.TicketID) == false;
		}

		/// <summary>
		/// Returns the decoded representation of the subject
		/// </summary>
		public string DecodedSubject
		{
			get { return EvbeDex.Common.Text.Encoder.DecodeHeaderString(Subject); }
		}

		/// <summary>
		/// Returns the decoded representation of from
		/// </summary>
		public string DecodedFrom
		{
			get { return EvbeDex.Common.Text.Encoder.DecodeHeaderString(FromAddress); }
		}

		/// <summary>
		/// Priority level of the ticket
		/// </summary>
		public Ticket.PriorityLevels Priority
		{
			get
			{
				// The stored level is mapped into bands. Levels 1 to 25 are Low, 75 to 99 are
				// High, and 100 or more is Urgent. Everything else is Normal, including 0,
				// negative values and 26 to 74. For example, 60 reads back as Normal and 80 as
				// High.
				if (PriorityLevel > 0 &&  PriorityLevel <= 25)
					return PriorityLevels.Low;
				if (PriorityLevel >= 100)
					return PriorityLevels.Urgent;
				if (PriorityLevel >= 75)
					return PriorityLevels.High;
				return PriorityLevels.Normal;
			}
			set
			{
				// The setter stores the enum's numeric value, so a priority set here always reads
				// back as the same band.
				PriorityLevel = (int)value;
			}
		}

		/// <summary>
		/// Regex for ticket numbers
		/// </summary>
		public static Regex rexTicketNumber = new Regex(@"\[(?<ticketnumber>[\da-fA-F][\da-fA-F][\da-fA-F]-[\da-fA-F][\da-fA-F][\da-fA-F][\da-fA-F][\da-fA-F][\da-fA-F][\da-fA-F][\da-fA-F]-[\da-fA-F][\da-fA-F][\da-fA-F][\da-fA-F])\]", RegexOptions.IgnoreCase | RegexOptions.Compiled);

		/// <summary>
		/// Lock used while deleting expired tickets
		/// </summary>
		protected static object ExpirationDeletionLocker = new object();

		/// <summary>
		/// True if ticket has been marked as deleted, false otherwise
		/// </summary>
		public bool IsDeleted
		{
			// DateTime.MinValue marks a ticket that is not deleted. Any other value is the
			// deletion time.
			get { return (DeletedDate != DateTime.MinValue); }
		}

		/// <summary>
		/// Parses out a ticket number from a text string
		/// </summary>
		/// <param name="subject">The string to parse out a ticket number from</param>
		/// <returns>Parsed out ticket number, or String.Empty if none found</returns>
		public static string ParseOutTicketNumber(string subject)
		{
			string ret = String.Empty;
			// Only the bracketed form is recognised, such as "[ABC-12345678-9DEF]" inside a
			// subject. The first match wins. A null subject makes Matches throw
			// ArgumentNullException.
			MatchCollection mc = rexTicketNumber.Matches(subject);
			foreach (Match m in mc)
			{
				Group g = m.Groups["ticketnumber"];
				if (g != null && g.Value.Length > 0)
				{
					ret = g.Value;
					break;
				}
			}
			// The result is uppercased with the invariant culture, so lowercase hex in a subject
			// still matches stored numbers. An empty result stays empty.
			return ret.ToUpper(CultureInfo.InvariantCulture);
		}


		/// <summary>
		/// This is one shared cryptographic generator for every ticket number, so the
		/// four-character suffix is not predictable from the time parts.
		/// </summary>
		private static RandomNumberGenerator r = new RNGCryptoServiceProvider();
		/// <summary>
		/// Generates a random string in the format ttt-dddddddd-cccc where t = current millisecond, d = seconds since 2000, and c = random four-character code
		/// </summary>
		/// <param name="dt">Not currently used, but can be used in future revisions</param>
		/// <returns>Ticket number in format ttt-dddddddd-cccc</returns>
		public static string GenerateTicketNumber(DateTime dt)
		{
			// The number is built in three parts. The current millisecond (0 to 999) fits in three
			// hex digits, at most 3E7. The whole seconds since 1 Jan 2000 are padded to at least
			// eight hex digits. Two random bytes give 0 to 65535, which becomes four hex digits.
			// Three plus eight plus four digits and two dashes make the 17 characters that
			// VerifyTicketNumber expects.
			TimeSpan ts = DateTime.Now - new DateTime(2000, 1, 1);
			long secs = (long)(ts.TotalSeconds);

			byte[] code = new byte[2];
			r.GetBytes(code);
			// The two random bytes are combined big-endian. For example, bytes 0x12 and 0xAB give
			// 0x12AB, which formats as "12AB".
			int codeValue = (code[0] << 8) | code[1];

			return DateTime.Now.Millisecond.ToString("X3") + "-" + secs.ToString("X8") + "-" + codeValue.ToString("X4");
		}

		/// <summary>
		/// Verifies that a supplied ticket number is valid
		/// </summary>
		/// <param name="s">String to test</param>
		/// <returns>True if number is valid, false otherwise</returns>
		public static bool VerifyTicketNumber(string s)
		{
			// A null argument throws here, before the try, rather than returning false.
			s = s.Trim();
			// A valid number is exactly 17 characters in the form ttt-dddddddd-cccc, with dashes
			// at positions 3 and 12. Leading and trailing spaces are trimmed first and tolerated.
			if (s.Length != 17)
				return false;
			s = s.ToUpper(CultureInfo.InvariantCulture);
			if (s[3] != '-' || s[12] != '-')
				return false;
			try
			{
				// Each part is parsed as hex only to test it. A non-hex character raises
				// FormatException, which the catch turns into false. Eight hex digits above
				// 7FFFFFFF parse to a negative int rather than failing.
				Convert.ToInt32(s.Substring(0, 3), 16);
				Convert.ToInt32(s.Substring(4, 8), 16);
				Convert.ToInt32(s.Substring(13, 4), 16);
				// Only a well-formed number goes on to the database lookup. A malformed one never
				// costs a query.
				return VerifyTicketNumberInDB(s);
			}
			catch { }
			return false;
		}
		/// <summary>
		/// Verifies that a supplied ticket number is valid and does not check the database
		/// </summary>
		/// <param name="s">String to test</param>
		/// <returns>True if number is valid, false otherwise</returns>
		public static bool VerifyTicketNumberNoDBCheck(string s)
		{
			s = s.Trim();
			if (s.Length != 17)
				return false;
			s = s.ToUpper(CultureInfo.InvariantCulture);
			if (s[3] != '-' || s[12] != '-')
				return false;
			try
			{
				Convert.ToInt32(s.Substring(0, 3), 16);
				Convert.ToInt32(s.Substring(4, 8), 16);
				Convert.ToInt32(s.Substring(13, 4), 16);
				return true;
			}
			catch { }
			return false;
		}

		/// <summary>
		/// Check the db to verify whether a supplied ticket number is an existing ticket
		/// </summary>
		/// <param name="ticketNum">String ticket number to test</param>
		/// <returns>True if ticket number matches one in db, false otherwise</returns>
		public static bool VerifyTicketNumberInDB(string ticketNum)
		{
			int count = 0;

			string sql;
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				sql = @"SELECT     COUNT(*) AS COUNT
				FROM         [dbo].[SmarterTicket_Ticket]
				WHERE     (TicketNumber = @ticketnum)";
			}
			else
			{
				sql = @"SELECT     COUNT(*) AS COUNT
				FROM         SmarterTicket_Ticket
				WHERE     (TicketNumber = @ticketnum)";
			}

			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				DataLayerGenerator_Settings.ConvertedMySqlDirectData cleanquery =
					DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(sql,
					new SqlParameter("@ticketnum", ticketNum));
				using (MySqlConnection conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING))
				{
					conn.Open();
					using (MySqlCommand cmd = new MySqlCommand(cleanquery.query, conn))
					{
						cmd.CommandType = CommandType.Text;
						foreach (MySqlParameter par in cleanquery.parameters)
							cmd.Parameters.Add(par);
						using (MySqlDataReader reader = cmd.ExecuteReader())
						{
							reader.Read();
							// COUNT comes back as different integer types on the two providers.
							// Going through ToString and int.Parse reads either one.
							count = int.Parse(reader["count"].ToString());
						}
					}
				}
			}
			else
			{
				using (DataLayerImpersonate impersonate = new DataLayerImpersonate())
				{
					using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, sql, new SqlParameter("@ticketnum", ticketNum)))
					{
						reader.Read();
						count = int.Parse(reader["count"].ToString());
						reader.Close();
					}
				}
			}

			// Any nonzero count means the number exists, whether there is one row or more.
			return (count != 0);
		}

		/// <summary>
		/// Deletes tickets that are older than the given timespan
		/// </summary>
		/// <param name="ts">TimeSpan</param>
		/// <param name="excludeTixWithResolutions">True if tickets with resolutions should be excluded, false otherwise</param>
		/// <exception cref="DatabaseOperationException">Thrown when database operations fail</exception>
		public static void DeleteExpiredTickets(TimeSpan ts, bool excludeTixWithResolutions)
		{
			// A negative span would put the cutoff in the future and delete recent tickets, so it
			// is refused outright.
			if (ts < TimeSpan.Zero)
				throw new Exception("TimeSpans of less than zero are not permitted when deleting expired tickets");
			DateTime exp = DateTime.Now.Subtract(ts);
			DeleteExpiredTickets(exp, excludeTixWithResolutions);
		}
		/// <summary>
		/// Deletes tickets that have expired (based on their open time)
		/// </summary>
		/// <param name="expiration">Date to delete through or before</param>
		/// <param name="excludeTixWithResolutions">True if tickets with resolutions should be excluded, false otherwise</param>
		/// <exception cref="DatabaseOperationException">Thrown when database operations fail</exception>
		public static void DeleteExpiredTickets(DateTime expiration, bool excludeTixWithResolutions)
		{
			// The static lock serializes concurrent expiry runs within this process, so two
			// callers never walk the same candidate list at once.
			lock (ExpirationDeletionLocker)
			{
				expiration = expiration.Date;
				string sql;
				if (excludeTixWithResolutions)
				{
					if (DataLayerGenerator_Settings.IsSQLorMSDE)
					{
						// This lists closed tickets whose newest MicroStats event is older than
						// @expiration. The left join and the null test on resolutiontext keep only
						// tickets with no resolution text. Because of the inner join on
						// MicroStats, a ticket with no stats rows is never selected.
						sql = @"
						SELECT	TICKET.TicketNumber
						FROM	[dbo].[SmarterTicket_MicroStats] MS 
								INNER JOIN [dbo].[SmarterTicket_Ticket] TICKET 
									ON MS.TicketID = TICKET.TicketID 
								LEFT JOIN [dbo].[SmarterTicket_TicketResolution] RES 
									ON RES.ticketnumber = TICKET.ticketnumber
						WHERE	MS.TicketID IS NOT NULL
						AND		TICKET.IsOpen = 0 
						AND		RES.resolutiontext IS NULL
						GROUP	BY 
								TICKET.TicketNumber
						HAVING	MAX(MS.EventTime) <  @expiration";
					}
					else
					{
						sql = @"
						SELECT	TICKET.TicketNumber
						FROM	SmarterTicket_MicroStats MS 
								INNER JOIN SmarterTicket_Ticket TICKET 
									ON MS.TicketID = TICKET.TicketID 
								LEFT JOIN SmarterTicket_TicketResolution RES 
									ON RES.ticketnumber = TICKET.ticketnumber
						WHERE	MS.TicketID IS NOT NULL
						AND		TICKET.IsOpen = 0 
						AND		RES.resolutiontext IS NULL
						GROUP	BY 
								TICKET.TicketNumber
						HAVING	MAX(MS.EventTime) <  @expiration";
					}
				}
				else
				{
					if (DataLayerGenerator_Settings.IsSQLorMSDE)
					{
						// This is the same selection without the resolution filter. A closed
						// ticket whose last recorded event precedes @expiration is returned once,
						// because the rows are grouped by TicketNumber.
						sql = @"
						SELECT	TICKET.TicketNumber
						FROM	[dbo].[SmarterTicket_MicroStats] MS INNER JOIN
								[dbo].[SmarterTicket_Ticket] TICKET ON MS.TicketID = TICKET.TicketID
						WHERE	MS.TicketID IS NOT NULL
						AND		TICKET.IsOpen = 0 
						GROUP BY 
								TICKET.TicketNumber
						HAVING	MAX(MS.EventTime) < @expiration";
					}
					else
					{
						sql = @"
						SELECT	TICKET.TicketNumber
						FROM	SmarterTicket_MicroStats MS INNER JOIN
								SmarterTicket_Ticket TICKET ON MS.TicketID = TICKET.TicketID
						WHERE	MS.TicketID IS NOT NULL
						AND		TICKET.IsOpen = 0 
						GROUP BY 
								TICKET.TicketNumber
						HAVING	MAX(MS.EventTime) < @expiration";
					}
				}

				if (DataLayerGenerator_Settings.IsMySQLDirect)
				{
					MySqlParameter mysqlparam = new MySqlParameter("@expiration", expiration);
					using (MySqlConnection conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING))
					{
						conn.Open();
						using (MySqlCommand cmd = new MySqlCommand(sql, conn))
						{
							cmd.CommandType = CommandType.Text;
							cmd.Parameters.Add(mysqlparam);
							using (MySqlDataReader reader = cmd.ExecuteReader())
							{
								while (reader.Read())
								{
									string ticketNumber = (string)reader["TicketNumber"];
									// Each expired ticket is soft-deleted with agent id 0 and is
									// neither purged nor stripped of stats, because the
									// two-argument overload passes false, false.
									DeleteTicket(ticketNumber, 0);
								}
							}
						}
					}
					return;
				}
				SqlParameter param = new SqlParameter("@expiration", expiration);
				using (DataLayerImpersonate impersonate = new DataLayerImpersonate())
				{
					using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, sql, param))
					{
						while (reader.Read())
						{
							string ticketNumber = (string)reader["TicketNumber"];
							DeleteTicket(ticketNumber, 0);
						}
					}
				}
			}
		}

		/// <summary>
		/// Deletes a ticket without purging it or its stats
		/// </summary>
		/// <param name="ticketNumber"></param>
		/// <param name="agentId"></param>
		protected static void DeleteTicket(string ticketNumber, int agentId)
		{
			DeleteTicket(ticketNumber, agentId, false, false);
		}
		/// <summary>
		/// Deletes a ticket by ticket number
		/// </summary>
		/// <param name="ticketNumber">Number of ticket to delete</param>
		/// <param name="agentId">Agent id that is deleting the ticket</param>
		/// <param name="purge">True if the ticket and its related items should be removed from the database, false otherwise</param>
		/// <param name="deleteStats">True if the ticket and its stats should be removed from the database, false otherwise</param>
		public static void DeleteTicket(string ticketNumber, int agentId, bool purge, bool deleteStats)
		{
			// SQL Server and MSDE hand the whole delete to the stored procedure and return here.
			// Everything below runs only for the other provider.
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				string sproc = "smarterticketSP_DeleteTicket";
				SqlParameter[] p = new SqlParameter[] {new SqlParameter("@ticketNumber", ticketNumber),
														  new SqlParameter("@agentID", agentId),
														  new SqlParameter("@purge", (purge ? 1 : 0)),
														  new SqlParameter("@dtnow", DateTime.Now),
														  new SqlParameter("@deleteStats", (deleteStats ? 1 : 0))
													  };
				DataLayerShortcut.ExecuteNonQuerySproc(sproc, p);
				return;
			}

			// The ticket is loaded before anything is removed. Its TicketID, GroupID and AgentID
			// are needed for the deletes and for the statistics tick at the end.
			Ticket t = TicketBase.Get(ticketNumber);
			TicketRead.ClearForTicket(t.TicketID);

			string query;
			SqlParameter[] qp;
			// Stats and logs are removed only when deleteStats is set. Notes, resolutions,
			// attachments and replies are removed on every delete.
			if (deleteStats)
			{
				query = DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_MicroStats] where TicketID = @ticketid" : "delete from SmarterTicket_MicroStats where TicketID = @ticketid";
				qp = new SqlParameter[] { new SqlParameter("@ticketid", t.TicketID) };
				DataLayerShortcut.ExecuteNonQuery(query, qp);

				query = DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_TicketLog] where TicketNumber = @ticketnumber" : "delete from SmarterTicket_TicketLog where TicketNumber = @ticketnumber";
				qp = new SqlParameter[] { new SqlParameter("@ticketnumber", t.TicketNumber) };
				DataLayerShortcut.ExecuteNonQuery(query, qp);

				query = DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_ActionLog] where TicketNumber = @ticketnumber" : "delete from SmarterTicket_ActionLog where TicketNumber = @ticketnumber";
				qp = new SqlParameter[] { new SqlParameter("@ticketnumber", t.TicketNumber) };
				DataLayerShortcut.ExecuteNonQuery(query, qp);
			}

			query = DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_TicketNote] where TicketNumber = @ticketnumber" : "delete from SmarterTicket_TicketNote where TicketNumber = @ticketnumber";
			qp = new SqlParameter[] { new SqlParameter("@ticketnumber", t.TicketNumber) };
			DataLayerShortcut.ExecuteNonQuery(query, qp);

			query = DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_TicketResolution] where TicketNumber = @ticketnumber" : "delete from SmarterTicket_TicketResolution where TicketNumber = @ticketnumber";
			qp = new SqlParameter[] { new SqlParameter("@ticketnumber", t.TicketNumber) };
			DataLayerShortcut.ExecuteNonQuery(query, qp);

			// Replies are read before their rows are deleted, because attachments are found by
			// ReplyID. Deleting replies first would leave no way to find their attachments.
			Reply[] replies = Reply.GetByTicket(t.TicketNumber);
			foreach (Reply reply in replies)
			{
				query = DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_Attachment] where ReplyID = @replyid" : "delete from SmarterTicket_Attachment where ReplyID = @replyid";
				qp = new SqlParameter[] { new SqlParameter("@replyid", reply.ReplyID) };
				DataLayerShortcut.ExecuteNonQuery(query, qp);
			}

			query = DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_Reply] where TicketNumber = @ticketnumber" : "delete from SmarterTicket_Reply where TicketNumber = @ticketnumber";
			qp = new SqlParameter[] { new SqlParameter("@ticketnumber", t.TicketNumber) };
			DataLayerShortcut.ExecuteNonQuery(query, qp);

			// A purge removes the ticket row itself. Otherwise the row stays, stamped with the
			// deleting agent and time, closed and unpinned, so IsDeleted becomes true on the next
			// load.
			if (purge)
			{
				query = DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_Ticket] where TicketNumber = @ticketnumber" : "delete from SmarterTicket_Ticket where TicketNumber = @ticketnumber";
				qp = new SqlParameter[] { new SqlParameter("@ticketnumber", t.TicketNumber) };
				DataLayerShortcut.ExecuteNonQuery(query, qp);
			}
			else
			{
				query = DataLayerGenerator_Settings.IsSQLorMSDE ? @"update [dbo].[SmarterTicket_Ticket]
					set deleteddate=@dtnow, deletedagentid = @agentid, IsOpen = 0, IsPinned = 0
					where ticketnumber = @ticketnumber" : @"update SmarterTicket_Ticket
					set deleteddate=@dtnow, deletedagentid = @agentid, IsOpen = 0, IsPinned = 0
					where ticketnumber = @ticketnumber";
				qp = new SqlParameter[] { new SqlParameter("@dtnow", DateTime.Now),
										  new SqlParameter("@agentid", agentId),
										  new SqlParameter("@ticketnumber", ticketNumber)
									  };
				DataLayerShortcut.ExecuteNonQuery(query, qp);
			}

			// After a purge the ticket row is gone, so the delete is ticked with ticket id 0. A
			// soft delete keeps the real TicketID.
			if (purge)
				MicroStats.Tick_Deletes(t.GroupID, t.AgentID, 0);
			else
				MicroStats.Tick_Deletes(t.GroupID, t.AgentID, t.TicketID);
		}

		/// <summary>
		/// Updates ticket's agent (after saving his ActionLog).
		/// </summary>
		/// <param name="agentId">Agent that calls it.</param>
		/// <param name="ticketid">Ticket's id</param>
		public static void SetAgent(int agentId, string ticketid)
		{
			Ticket updatedTicket = new Ticket();
			updatedTicket.Load(ticketid);
			updatedTicket.AgentID = agentId;
			// This replaces only the agent on a fully loaded ticket and saves it. No action log,
			// stats or alert are produced here.
			updatedTicket.Save();
		}

		/// <summary>
		/// Updates ticket's agent (after saving his ActionLog).
		/// </summary>
		/// <param name="agentId">Agent that calls it.</param>
		/// <param name="ticketid">Ticket's id</param>
		/// <param name="open">Make the ticket open</param>
		public static void SetAgent(int agentId, string ticketid, bool open)
		{
			Ticket updatedTicket = new Ticket();
			updatedTicket.Load(ticketid);
			updatedTicket.AgentID = agentId;
			updatedTicket.IsOpen = open;
			updatedTicket.Save();
		}

		/// <summary>
		/// Count how many times a ticket has been transfered.
		/// </summary>
		/// <param name="ticketNum">Ticket's number.</param>
		/// <returns>Number of transfers</returns>
		public static int GetNumberOfTransfers(string ticketNum)
		{
			int count = 0;
			string sql;
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				sql = @"SELECT     COUNT(*) AS COUNT
				FROM         [dbo].[SmarterTicket_TicketLog]
				WHERE     (TicketNumber = @ticketnum) AND (Category = 'transfer')";
			}
			else
			{
				sql = @"SELECT     COUNT(*) AS COUNT
				FROM         SmarterTicket_TicketLog
				WHERE     (TicketNumber = @ticketnum) AND (Category = 'transfer')";
			}

			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				DataLayerGenerator_Settings.ConvertedMySqlDirectData cleanquery =
					DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(sql,
					new SqlParameter("@ticketnum", ticketNum));
				using (MySqlConnection conn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING))
				{
					conn.Open();
					using (MySqlCommand cmd = new MySqlCommand(cleanquery.query, conn))
					{
						cmd.CommandType = CommandType.Text;
						foreach (MySqlParameter par in cleanquery.parameters)
							cmd.Parameters.Add(par);
						using (MySqlDataReader reader = cmd.ExecuteReader())
						{
							reader.Read();
							count = Convert.ToInt32(reader["count"]);
						}
					}
				}
			}
			else
			{
				using (DataLayerImpersonate impersonate = new DataLayerImpersonate())
				{
					using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, sql, new SqlParameter("@ticketnum", ticketNum)))
					{
						reader.Read();
						count = (int)reader["count"];
						reader.Close();
					}
				}
			}

			return count;

		}

		/// <summary>
		/// Assigns a ticket to another agent and group
		/// </summary>
		/// <param name="ticketNumber">Number of ticket to assign</param>
		/// <param name="agentId">New agent (0 for unassigned)</param>
		/// <param name="groupId">New group (0 for none)</param>
		/// <param name="openOption">Option to set open state</param>
		/// <param name="activeOption">Option to set active state</param>
		public static void AssignTicketNoAlert(string ticketNumber, int agentId, int groupId, BoolOption openOption, BoolOption activeOption)
		{
			AssignTicket(ticketNumber, agentId, groupId, openOption, activeOption, false, false);
		}
		/// <summary>
		/// Assigns a ticket to another agent and group
		/// </summary>
		/// <param name="ticketNumber">Number of ticket to assign</param>
		/// <param name="agentId">New agent (0 for unassigned)</param>
		/// <param name="groupId">New group (0 for none)</param>
		/// <param name="openOption">Option to set open state</param>
		/// <param name="activeOption">Option to set active state</param>
		public static void AssignTicket(string ticketNumber, int agentId, int groupId, BoolOption openOption, BoolOption activeOption)
		{
			AssignTicket(ticketNumber, agentId, groupId, openOption, activeOption, false, true);
		}
		/// <summary>
		/// Assigns a ticket to another agent and group
		/// </summary>
		/// <param name="ticketNumber">Number of ticket to assign</param>
		/// <param name="agentId">New agent (0 for unassigned)</param>
		/// <param name="groupId">New group (0 for none)</param>
		/// <param name="openOption">Option to set open state</param>
		/// <param name="activeOption">Option to set active state</param>
		/// <param name="isHandOff">True if the assignment is part of a hand off</param>
		public static void AssignTicket(string ticketNumber, int agentId, int groupId, BoolOption openOption, BoolOption activeOption, bool isHandOff)
		{
			AssignTicket(ticketNumber, agentId, groupId, openOption, activeOption, isHandOff, true);
		}
		/// <summary>
		/// Assigns a ticket to another agent and group
		/// </summary>
		/// <param name="ticketNumber">Number of ticket to assign</param>
		/// <param name="agentId">New agent (0 for unassigned)</param>
		/// <param name="groupId">New group (0 for none)</param>
		/// <param name="openOption">Option to set open state</param>
		/// <param name="activeOption">Option to set active state</param>
		/// <param name="isHandOff">True if the assignment is part of a hand off</param>
		/// <param name="shouldAlert">True if an alert should be sent, False if no alert should be sent</param>
		public static void AssignTicket(string ticketNumber, int agentId, int groupId, BoolOption openOption, BoolOption activeOption, bool isHandOff, bool shouldAlert)
		{
			ArrayList alParams = new ArrayList();

			DateTime dtNow = DateTime.Now;

			// Any still-running action log for the ticket is closed at this instant and flagged as
			// a transfer, and a new one starts for the new owner. Both logs share dtNow, so there
			// is no gap or overlap between them.
			ActionLog al = ActionLog.GetUnfinished(ticketNumber);
			if (al != null)
			{
				al.EndTime = dtNow;
				al.IsTransfer = true;
				al.IsHandOff = isHandOff;
				al.Save();
			}
			al = new ActionLog();
			al.AgentID = agentId;
			al.GroupID = groupId;
			al.StartTime = dtNow;
			al.TicketNumber = ticketNumber;
			al.Save();

			// The ticket is read after the action logs are written but before the update below.
			// Its OriginalAgentID and OriginalGroupID therefore still show the pre-assignment
			// values.
			Ticket t = TicketBase.Get(ticketNumber);
			// Reassignment always unpins a ticket. This save runs before the raw update so the two
			// writes do not overwrite each other's columns.
			if (t.IsPinned)
			{
				t.IsPinned = false;
				t.Save();
			}

			SqlParameter p = new SqlParameter("@ticketnumber", ticketNumber);
			alParams.Add(p);

			SqlParameter pAgentID = new SqlParameter("@agentid", agentId);
			// Zero is written as NULL rather than 0. The queue queries look for "AgentID is null"
			// to find unassigned tickets.
			if (agentId == 0)
				pAgentID.Value = DBNull.Value;
			alParams.Add(pAgentID);

			SqlParameter pGroupID = new SqlParameter("@groupid", groupId);
			if (groupId == 0)
				pGroupID.Value = DBNull.Value;
			alParams.Add(pGroupID);

			SqlParameter pOpen = new SqlParameter("@open", true);
			SqlParameter pWaiting = new SqlParameter("@waitingoncustomer", false);

			StringBuilder qry = new StringBuilder();

			qry.Append(DataLayerGenerator_Settings.IsSQLorMSDE ? "update [dbo].[SmarterTicket_Ticket] set AgentID = @agentid, GroupID = @groupid" : "update SmarterTicket_Ticket set AgentID = @agentid, GroupID = @groupid");

			// The original agent and group are written only once, on the first assignment while
			// they are still 0. Later assignments leave them alone. The first assignment to a real
			// agent counts as new, and every later one counts as existing.
			if (t.OriginalAgentID == 0)
			{
				if (agentId != 0)
					MicroStats.Tick_AssignmentNew(groupId, agentId, t.TicketID);
				qry.Append(", OriginalAgentID = @agentid");
			}
			else
			{
				if (agentId != 0)
					MicroStats.Tick_AssignmentExisting(groupId, agentId, t.TicketID);
			}

			if (t.OriginalGroupID == 0)
				qry.Append(", OriginalGroupID = @groupid");

			// With Leave, the column is not part of the update at all, so the current value is
			// kept. True and False set it explicitly.
			if (openOption != BoolOption.Leave)
			{
				if (openOption == BoolOption.False)
					pOpen.Value = false;
				alParams.Add(pOpen);
				qry.Append(", IsOpen = @open");
			}

			if (activeOption != BoolOption.Leave)
			{
				// The active option is the inverse of WaitingOnCustomer. False sets waiting to
				// true, and True sets waiting to false.
				if (activeOption == BoolOption.False)
					pWaiting.Value = true;
				alParams.Add(pWaiting);
				qry.Append(", WaitingOnCustomer = @waitingoncustomer");
			}

			qry.Append(" where TicketNumber = @ticketnumber");

			DataLayerShortcut.ExecuteNonQuery(qry.ToString(), (SqlParameter[])alParams.ToArray(typeof(SqlParameter)));

			Agent ag = null;
			if (agentId != 0)
				ag = (Agent)AgentBase.Get(agentId);
			else
			{
				// For agent or group 0, a placeholder object with a fixed name is used so that the
				// log entry still has a name to print.
				ag = new Agent();
				ag.UserName = "NONE";
			}
			AgentGroup agg = null;
			if (groupId != 0)
				agg = (AgentGroup)AgentGroupBase.Get(groupId);
			else
			{
				agg = new AgentGroup();
				agg.GroupName = "UNKNOWN";
			}

			if (agg != null && ag != null)
				TicketLog.AddEntry(ticketNumber, "ticket assignment", string.Format("Ticket assigned to group '{0}' (agent: {1})", agg.GroupName, ag.UserName));

			bool auth = false;
			// An empty setting means auth is off. Any other text must parse as a boolean, or
			// bool.Parse throws outside the try below and the assignment, already saved, reports a
			// failure.
			string soAuth = GlobalSetting.GetSetting(GlobalSettingKeys.Alert_SmtpAuthEnabled);
			if (soAuth.Length > 0)
				auth = bool.Parse(soAuth);

			string smtpServer = GlobalSetting.GetSetting(GlobalSettingKeys.Alert_SMTPServer);
			string fromAddress = GlobalSetting.GetSetting(GlobalSettingKeys.Alert_FromAddress);
			string username = GlobalSetting.GetSetting(GlobalSettingKeys.Alert_SmtpAuthUsername);
			string password = GlobalSetting.GetSetting(GlobalSettingKeys.Alert_SmtpAuthPassword);

			// Without SMTP auth, the stored credentials are blanked so they are never passed to
			// the mail sender.
			if (!auth)
			{
				username = string.Empty;
				password = string.Empty;
			}

			// Alert failures are swallowed on purpose. The database changes above are already
			// committed, and a mail problem must not surface as a failed assignment.
			try
			{
				Alert alrt = new Alert(smtpServer, fromAddress, username, password);
				alrt.SendAlertIfNeeded(ag, agg, shouldAlert, ticketNumber);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Transfers a ticket from its current agent/group to another
		/// </summary>
		/// <param name="ticketNumber">Ticket number to transfer</param>
		/// <param name="toGroupId">Group to transfer ticket to</param>
		/// <param name="note">Transfer note stored in log</param>
		/// <returns>The AgentId that the ticket was transfered to</returns>
		public static int TransferTicket_AutoAgent(string ticketNumber, int toGroupId, string note, BoolOption openOption, BoolOption activeOption)
		{
			int agentId = 0;
			// A group with no available agent leaves agentId at 0, so the ticket is queued
			// unassigned, and 0 is returned.
			Agent a = AgentGroup.GetAvailableAgent(toGroupId);
			if (a != null)
				agentId = a.AgentID;

			TransferTicket(ticketNumber, agentId, toGroupId, note, openOption, activeOption);
			return agentId;
		}
		/// <summary>
		/// Transfers a ticket from its current agent/group to another
		/// </summary>
		/// <param name="ticketNumber">Ticket number to transfer</param>
		/// <param name="toAgentId">Agent to transfer ticket to</param>
		/// <param name="toGroupId">Group to transfer ticket to</param>
		/// <param name="note">Transfer note stored in log</param>
		public static void TransferTicket(string ticketNumber, int toAgentId, int toGroupId, string note)
		{
			TransferTicket(ticketNumber, toAgentId, toGroupId, note, BoolOption.Leave, BoolOption.Leave, false);
		}
		/// <summary>
		/// Transfers a ticket from its current agent/group to another
		/// </summary>
		/// <param name="ticketNumber">Ticket number to transfer</param>
		/// <param name="toAgentId">Agent to transfer ticket to</param>
		/// <param name="toGroupId">Group to transfer ticket to</param>
		/// <param name="note">Transfer note stored in log</param>
		/// <param name="isHandOff">True if the transfer is part of a hand off</param>
		public static void TransferTicket(string ticketNumber, int toAgentId, int toGroupId, string note, bool isHandOff)
		{
			TransferTicket(ticketNumber, toAgentId, toGroupId, note, BoolOption.Leave, BoolOption.Leave, isHandOff);
		}
		/// <summary>
		/// Transfers a ticket from its current agent/group to another
		/// </summary>
		/// <param name="ticketNumber">Ticket number to transfer</param>
		/// <param name="toAgentId">Agent to transfer ticket to</param>
		/// <param name="toGroupId">Group to transfer ticket to</param>
		/// <param name="note">Transfer note stored in log</param>
		public static void TransferTicket(string ticketNumber, int toAgentId, int toGroupId, string note, BoolOption openOption, BoolOption activeOption)
		{
			TransferTicket(ticketNumber, toAgentId, toGroupId, note, openOption, activeOption, false);
		}
		/// <summary>
		/// Transfers a ticket from its current agent/group to another
		/// </summary>
		/// <param name="ticketNumber">Ticket number to transfer</param>
		/// <param name="toAgentId">Agent to transfer ticket to</param>
		/// <param name="toGroupId">Group to transfer ticket to</param>
		/// <param name="note">Transfer note stored in log</param>
		/// <param name="isHandOff">True if the transfer is part of a hand off</param>
		public static void TransferTicket(string ticketNumber, int toAgentId, int toGroupId, string note, BoolOption openOption, BoolOption activeOption, bool isHandOff)
		{
			Agent a = null;
			AgentGroup aGroup = null;
			try
			{
				// If the agent cannot be loaded (id 0 included), a placeholder with id 0 is used.
				// That id makes the next overload choose an available agent from the group.
				a = (Agent)AgentBase.Get(toAgentId);
			}
			catch // no agent 
			{
				a = new Agent();
				a.AgentID = 0;
				a.UserName = "autoassign";
				a.RealName = "auto assign";
			}

			try
			{
				// If the group cannot be loaded, a placeholder with GroupID 0 named "none" is
				// used, so the transfer can still proceed.
				aGroup = (AgentGroup)AgentGroupBase.Get(toGroupId);
			}
			catch // no group
			{
				aGroup = new AgentGroup();
				aGroup.GroupID = 0;
				aGroup.GroupName = "none";
			}

			TransferTicket(ticketNumber, a, aGroup, note, openOption, activeOption, isHandOff);

		}
		/// <summary>
		/// Transfers a ticket from its current agent/group to another
		/// </summary>
		/// <param name="ticketNumber">Ticket number to transfer</param>
		/// <param name="toAgent">Agent to transfer ticket to</param>
		/// <param name="toGroup">Group to transfer ticket to</param>
		/// <param name="note">Transfer note stored in log</param>
		public static void TransferTicket(string ticketNumber, Agent toAgent, AgentGroup toGroup, string note, BoolOption openOption, BoolOption activeOption)
		{
			TransferTicket(ticketNumber, toAgent, toGroup, note, openOption, activeOption, false);
		}
		/// <summary>
		/// Transfers a ticket from its current agent/group to another
		/// </summary>
		/// <param name="ticketNumber">Ticket number to transfer</param>
		/// <param name="toAgent">Agent to transfer ticket to</param>
		/// <param name="toGroup">Group to transfer ticket to</param>
		/// <param name="note">Transfer note stored in log</param>
		/// <param name="isHandOff">True if the transfer is part of a hand off</param>
		public static void TransferTicket(string ticketNumber, Agent toAgent, AgentGroup toGroup, string note, BoolOption openOption, BoolOption activeOption, bool isHandOff)
		{
			// Agent id 0 asks for automatic selection. If the group has no available agent, the
			// target stays as agent 0 and the ticket lands in the group queue. The auto flag is
			// captured before toAgent may be replaced.
			bool auto = (toAgent.AgentID == 0);
			if (toAgent.AgentID == 0)
			{
				Agent autoAgent = AgentGroup.GetAvailableAgent(toGroup.GroupID);
				if (autoAgent != null)
					toAgent = autoAgent;
			}

			// log the transfer (also must happen before it is assigned below)
			Ticket t = TicketBase.Get(ticketNumber);
			// Despite their names, these two hold the ticket's current group and agent names, the
			// source side of the transfer. They stay "unknown" if that group or agent cannot be
			// loaded.
			string toGroupName = "unknown";
			try { toGroupName = ((AgentGroup)AgentGroupBase.Get(t.GroupID)).GroupName; }
			catch { }
			string toAgentName = "unknown";
			try { toAgentName = ((Agent)AgentBase.Get(t.AgentID)).UserName; }
			catch { }
			TicketLog tl = new TicketLog();
			tl.TicketNumber = ticketNumber;
			tl.Transfer_ToAgentID = toAgent.AgentID;
			tl.Transfer_FromAgentID = t.AgentID;
			tl.Transfer_ToGroupID = toGroup.GroupID;
			tl.Transfer_FromGroupID = t.GroupID;

			tl.Category = "transfer";
			tl.DateTime = DateTime.Now;
			// The description names whatever changed. When neither the agent nor the group
			// changes, the full agent-and-group wording is used.
			if (toAgent.AgentID != t.AgentID && toGroup.GroupID != t.GroupID)
				tl.Description = string.Format("Transfered from agent '{0}' to agent '{1}' and from group '{2}' to group '{3}'", toAgentName, toAgent.UserName, toGroupName, toGroup.GroupName);
			else
			{
				tl.Description = "Transfered from ";
				if (toAgent.AgentID != t.AgentID)
					tl.Description += string.Format("agent '{0}' to agent '{1}'", toAgentName, toAgent.UserName);
				else if (toGroup.GroupID != t.GroupID)
					tl.Description += string.Format("group '{0}' to group '{1}'", toGroupName, toGroup.GroupName);
				else
					tl.Description += string.Format("agent '{0}' to agent '{1}' and from group '{2}' to group '{3}'", toAgentName, toAgent.UserName, toGroupName, toGroup.GroupName);
			}
			tl.Transfer_Note = note;
			tl.IsHandOff = isHandOff;
			tl.Save();

			// Transfer or hand-off stats are counted only when the agent or the group actually
			// changes. The log entry above is written either way.
			if (t.GroupID != toGroup.GroupID || t.AgentID != toAgent.AgentID)
			{
				if (isHandOff)
				{
					MicroStats.Tick_HandoffSent(t.GroupID, t.AgentID, t.TicketID);
					MicroStats.Tick_HandoffReceived(toGroup.GroupID, t.TicketID);
				}
				else
				{
					if (auto)
					{
						MicroStats.Tick_TransferSentToAGroup(t.GroupID, t.AgentID, t.TicketID);
					}
					else
					{
						MicroStats.Tick_TransferSentToAnAgent(t.GroupID, t.AgentID, t.TicketID);
					}
					MicroStats.Tick_TransferReceived(toGroup.GroupID, toAgent.AgentID, t.TicketID);
				}
			}

			AssignTicket(ticketNumber, toAgent.AgentID, toGroup.GroupID, openOption, activeOption, isHandOff);
		}

		/// <summary>
		/// Transfers one group's queue to another
		/// </summary>
		/// <param name="fromGroupID">Group with ticket queue</param>
		/// <param name="toGroupID">Group to gain ticket queue</param>
		/// <exception cref="DatabaseOperationException">Thrown when database operations fail</exception>
		public static void TransferQueue(int fromGroupID, int toGroupID)
		{
			// Only non-deleted queued tickets, those with no agent, are moved. Each goes to agent
			// 0, so the target group picks an available agent, and each is logged as a hand-off.
			Ticket[] tickets = Ticket.GetQueuedTickets(fromGroupID, false);
			foreach (Ticket t in tickets)
				TransferTicket(t.TicketNumber, 0, toGroupID, string.Empty, true);
		}


		/// <summary>
		/// Sets IsOpen = 1 and WaitingOnCustomer = false
		/// </summary>
		/// <param name="ticketNumber">Ticket number to open</param>
		public static void OpenTicketNow(string ticketNumber)
		{
			Ticket.OpenTicketNow(TicketBase.Get(ticketNumber));
		}
		/// <summary>
		/// Sets IsOpen = 1 and WaitingOnCustomer = False
		/// </summary>
		/// <param name="ticket">Ticket to open</param>
		/// <exception cref="DatabaseOperationException">Thrown when database operations fail</exception>
		public static void OpenTicketNow(Ticket ticket)
		{
			// The ticket is reloaded so the checks below use stored state rather than whatever the
			// caller's object held.
			ticket.Load(ticket.TicketNumber);
			// Reopening a deleted ticket restores it. The deletion marks are cleared, the open
			// date restarts now, and the first-close time and response time reset, so it is
			// measured as a fresh ticket.
			if (ticket.IsDeleted)
			{
				ticket.DeletedDate = DateTime.MinValue;
				ticket.OpenDate = System.DateTime.Now;
				ticket.DeletedAgentID = 0;
				ticket.InitialCloseTime = DateTime.MinValue;
				ticket.ResponseTime_Sec = 0;
				ticket.Save();
			}

			// A ticket that is already open and not waiting is left untouched. No reopen is
			// counted and no action log is started.
			if (ticket.IsOpen && ticket.WaitingOnCustomer == false)
				return;	// already open, so no point in doing it again.

			string query = DataLayerGenerator_Settings.IsSQLorMSDE ? "update [dbo].[SmarterTicket_Ticket] set IsOpen = 1, WaitingOnCustomer=0 where TicketNumber = @ticketnumber" : "update SmarterTicket_Ticket set IsOpen = 1, WaitingOnCustomer=0 where TicketNumber = @ticketnumber";
			SqlParameter[] p = new SqlParameter[] { new SqlParameter("@ticketnumber", ticket.TicketNumber) };

			DataLayerShortcut.ExecuteNonQuery(query, p);
			MicroStats.Tick_ReOpens(ticket.GroupID, ticket.AgentID, ticket.TicketID);

			// A reopen starts a new action log for the ticket's current agent and group.
			ActionLog.CreateAndSave(ticket.TicketNumber, ticket.AgentID, ticket.GroupID);
		}

		/// <summary>
		/// Sets IsOpen = 1 and WaitingOnCustomer = 1
		/// </summary>
		public static void SetToWaitNow(string ticketNumber, bool fromReply)
		{
			string query = DataLayerGenerator_Settings.IsSQLorMSDE ? "update [dbo].[SmarterTicket_Ticket] set WaitingOnCustomer = 1, IsOpen=1 where TicketNumber = @ticketnumber" : "update SmarterTicket_Ticket set WaitingOnCustomer = 1, IsOpen=1 where TicketNumber = @ticketnumber";
			SqlParameter[] p = new SqlParameter[] { new SqlParameter("@ticketnumber", ticketNumber) };

			DataLayerShortcut.ExecuteNonQuery(query, p);
			// Setting a ticket to waiting ends its running action log the same way a close does.
			ActionLog.DoCloseOrSetWait(ticketNumber, fromReply);

			Ticket t = TicketBase.Get(ticketNumber);
			MicroStats.Tick_MarkedWaiting(t.GroupID, t.AgentID, t.TicketID);
		}

		/// <summary>
		/// Sets the IsOpen property on the ticket to false
		/// </summary>
		public static void CloseTicketNow(Agent agnt, string ticketNumber, bool fromReply)
		{
			CloseTicketNow(agnt, ticketNumber, fromReply, false);
		}
		/// <summary>
		/// Sets the IsOpen property on the ticket to false
		/// </summary>
		public static void CloseTicketNow(Agent agnt, string ticketNumber, bool fromReply, bool fromAutoClose)
		{
			CloseTicketNow(agnt, ticketNumber, fromReply, fromAutoClose, false);
		}
		public static void CloseTicketNow(Agent agnt, string ticketNumber, bool fromReply, bool fromAutoClose, bool byCustomer)
		{
			// The ticket is read before the update, so t still reflects its state before this
			// close.
			Ticket t = TicketBase.Get(ticketNumber);

			string query = DataLayerGenerator_Settings.IsSQLorMSDE ? "update [dbo].[SmarterTicket_Ticket] set IsOpen = 0 where TicketNumber = @ticketnumber" : "update SmarterTicket_Ticket set IsOpen = 0 where TicketNumber = @ticketnumber";
			SqlParameter[] p = new SqlParameter[] { new SqlParameter("@ticketnumber", ticketNumber) };
			DataLayerShortcut.ExecuteNonQuery(query, p);

			// Deleted tickets are marked closed, but they get no stats, log entry or action-log
			// change.
			if (!t.IsDeleted)
			{
				// The first close stamps InitialCloseTime and counts as a close. Later closes
				// count as re-closes and keep the original time. The SQL also requires the column
				// to be null, so a concurrent close cannot overwrite the stamp.
				if (t.InitialCloseTime == DateTime.MinValue)
				{
					query = DataLayerGenerator_Settings.IsSQLorMSDE ? "update [dbo].[SmarterTicket_Ticket] set InitialCloseTime = @dtnow where InitialCloseTime is null and ticketnumber = @ticketnumber" : "update SmarterTicket_Ticket set InitialCloseTime = @dtnow where InitialCloseTime is null and ticketnumber = @ticketnumber";
					p = new SqlParameter[] { new SqlParameter("@dtnow", System.DateTime.Now), new SqlParameter("@ticketnumber", ticketNumber) };
					DataLayerShortcut.ExecuteNonQuery(query, p);

					MicroStats.Tick_Closes(t.GroupID, t.AgentID, t.TicketID);
				}
				else
					MicroStats.Tick_ReCloses(t.GroupID, t.AgentID, t.TicketID);

				// An auto-close is also counted as a regular close or re-close above, so it
				// appears in both counters.
				if (fromAutoClose)
					MicroStats.Tick_AutoCloses(t.GroupID, t.AgentID, t.TicketID);

				if (fromAutoClose)
					TicketLog.AddEntry(ticketNumber, "close", "Automatically closed due to exceeded expiration date");
				else if (byCustomer)
					TicketLog.AddEntry(ticketNumber, "close", "Ticket was manually closed by the customer");
				else
				{
					if (agnt != null)
						TicketLog.AddEntry(ticketNumber, "close", "Ticket was manually closed by " + agnt.RealName);
					else
						TicketLog.AddEntry(ticketNumber, "close", "Ticket was manually closed by an agent");
				}

				// Only non-deleted tickets have their action log closed here.
				ActionLog.DoCloseOrSetWait(ticketNumber, fromReply);
			}
		}

		/// <summary>
		/// Looks for tickets that have been marked as "awaiting customer response" but have not received a reply (ticket or from agent)
		/// within the specified cutoff time and marks their status as closed
		/// </summary>
		/// <returns>Number of records updated</returns>
		public static int CloseWaitingTicketsWithoutReplies(DateTime openedBefore, DateTime latestActivity)
		{
			// Each waiting ticket is closed with no agent and flagged as an auto-close. The return
			// value is the number found, which is also the number of close attempts made.
			Ticket[] unfinished = Ticket.GetWaiting(openedBefore, latestActivity);
			foreach (Ticket t in unfinished)
				Ticket.CloseTicketNow((Agent)null, t.TicketNumber, false, true);
			return unfinished.Length;
		}

		/// <summary>
		/// Gets all the tickets
		/// </summary>
		/// <returns>All open/closed tickets</returns>
		public static Ticket[] GetAll()
		{
			string sql = DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_Ticket]" : "select * from SmarterTicket_Ticket";
			return Ticket.GetListFromQuery(sql);
		}

		/// <summary>
		/// Gets tickets that are closed and opened before a given date
		/// </summary>
		/// <param name="openedBefore">Date to filter by (tickets opened before or at this time)</param>
		/// <returns>Closed tickets meeting filter criteria</returns>
		public static Ticket[] GetAllClosed(DateTime openedBefore)
		{
			string sql;
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				// datediff in minutes counts minute boundaries crossed, not elapsed time. OpenDate
				// 10:00:30 against 10:00:59 gives 0 and is included, while OpenDate 10:01:10
				// against 10:00:59 gives -1 and is excluded.
				sql = "select * from [dbo].[SmarterTicket_Ticket] where (datediff(mi, OpenDate, @OpenedBefore) >= 0 and IsOpen = 0) order by OpenDate";
			}
			else
			{
				sql = "select * from SmarterTicket_Ticket where (timestampdiff(minute, OpenDate, @OpenedBefore) >= 0 and IsOpen = 0) order by OpenDate";
			}
			SqlParameter p = new SqlParameter("@OpenedBefore", openedBefore);

			return Ticket.GetListFromQuery(sql, p);
		}
		/// <summary>
		/// Gets tickets that are waiting on customer actions, have been opened before a certain date and have not had any activities after another date
		/// </summary>
		/// <param name="openedBefore">Date to filter by (tickets opened before or at this time)</param>
		/// <param name="latestActivity">Date to filter by (tickets with actions, such as notes or agent replies, after or at this time)</param>
		/// <returns>Tickets meeting filter criteria</returns>
		public static Ticket[] GetWaiting(DateTime openedBefore, DateTime latestActivity)
		{
			string sql;
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				// This selects open tickets opened at or before @OpenedBefore that have no
				// MicroStats event at or after @LatestActivity. Minute granularity applies as in
				// GetAllClosed.
				sql = @"select	* 
						from	[dbo].[SmarterTicket_Ticket] t 
						where	datediff(mi, OpenDate, @OpenedBefore) >= 0 
						and		IsOpen = 1 
						and		not exists 
						(select	* 
						from	SmarterTicket_MicroStats 
						where	TicketID = t.TicketID 
						and		datediff(mi, @LatestActivity, EventTime) >= 0)
						order by OpenDate";
			}
			else
			{
				sql = @"select	* 
						from	SmarterTicket_Ticket t 
						where	timestampdiff(minute, OpenDate, @OpenedBefore) >= 0 
						and		IsOpen = 1 
						and		not exists 
						(select	* 
						from	SmarterTicket_MicroStats 
						where	TicketID = t.TicketID 
						and		timestampdiff(minute, @LatestActivity, EventTime) >= 0)
						order by OpenDate";
			}
			ArrayList alParams = new ArrayList();
			alParams.Add(new SqlParameter("@OpenedBefore", openedBefore));
			alParams.Add(new SqlParameter("@LatestActivity", latestActivity));

			return (Ticket.GetListFromQuery(sql, (SqlParameter[])alParams.ToArray(typeof(SqlParameter))));
		}

		/// <returns>array of tickets not yet updated in specified amount of time.</returns>
		public static Ticket[] GetTicketsToAutoClose(DateTime cutoff)
		{
			string sql;
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				// Tickets are grouped per ticket so MAX(EventTime) is each ticket's latest event.
				// Only open tickets waiting on the customer whose latest event precedes @cutoff
				// are returned. A ticket with no stats rows is never returned, because of the
				// inner join.
				sql = @"select MS.TicketID, TKT.IsOpen, TKT.WaitingOnCustomer, TKT.IsPinned, TKT.DeletedAgentID, 
                      TKT.DeletedDate, TKT.InitialCloseTime, TKT.FromAddress, TKT.Subject, TKT.ResponseTime_Sec, TKT.OriginalAgentID, TKT.OriginalGroupID, 
                      TKT.AgentID, TKT.GroupID, TKT.OpenDate, TKT.TicketNumber, TKT.PriorityLevel
 from [dbo].[SmarterTicket_Ticket] TKT INNER JOIN
                      [dbo].[SmarterTicket_MicroStats] MS ON TKT.TicketID = MS.TicketID
GROUP BY MS.TicketID, TKT.IsOpen, TKT.WaitingOnCustomer, TKT.IsPinned, TKT.DeletedAgentID, 
                      TKT.DeletedDate, TKT.InitialCloseTime, TKT.FromAddress, TKT.Subject, TKT.ResponseTime_Sec, TKT.OriginalAgentID, TKT.OriginalGroupID, 
                      TKT.AgentID, TKT.GroupID, TKT.OpenDate, TKT.TicketNumber, TKT.PriorityLevel
HAVING      (MAX(MS.EventTime) < @cutoff) AND (TKT.IsOpen = 1) AND (TKT.WaitingOnCustomer = 1)";
			}
			else
			{
				sql = @"select MS.TicketID, TKT.IsOpen, TKT.WaitingOnCustomer, TKT.IsPinned, TKT.DeletedAgentID, 
                      TKT.DeletedDate, TKT.InitialCloseTime, TKT.FromAddress, TKT.Subject, TKT.ResponseTime_Sec, TKT.OriginalAgentID, TKT.OriginalGroupID, 
                      TKT.AgentID, TKT.GroupID, TKT.OpenDate, TKT.TicketNumber, TKT.PriorityLevel
 from SmarterTicket_Ticket TKT INNER JOIN
                     SmarterTicket_MicroStats MS ON TKT.TicketID = MS.TicketID
GROUP BY MS.TicketID, TKT.IsOpen, TKT.WaitingOnCustomer, TKT.IsPinned, TKT.DeletedAgentID, 
                      TKT.DeletedDate, TKT.InitialCloseTime, TKT.FromAddress, TKT.Subject, TKT.ResponseTime_Sec, TKT.OriginalAgentID, TKT.OriginalGroupID, 
                      TKT.AgentID, TKT.GroupID, TKT.OpenDate, TKT.TicketNumber, TKT.PriorityLevel
HAVING      (MAX(MS.EventTime) < @cutoff) AND (TKT.IsOpen = 1) AND (TKT.WaitingOnCustomer = 1)";
			}
			SqlParameter p = new SqlParameter("@cutoff", cutoff);

			return Ticket.GetListFromQuery(sql, p);
		}

		/// <summary>
		/// Gets a list of tickets by FromEmail address
		/// </summary>
		/// <param name="email">Email address to filter tickets by (from)</param>
		/// <param name="includeDeleted">True to include deleted tickets, False to not include deleted tickets</param>
		/// <returns>Array of tickets with FromEmail address matching input</returns>
		public static Ticket[] GetByFromEmail(string email, bool includeDeleted)
		{
			string sql;
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				sql = string.Format("SELECT * from [dbo].[SmarterTicket_Ticket] where (FromAddress=@email or FromAddress like @emaillike){0} order by opendate", includeDeleted ? string.Empty : " and (DeletedDate is null)");
			}
			else
			{
				sql = string.Format("SELECT * from SmarterTicket_Ticket where (FromAddress=@email or FromAddress like @emaillike){0} order by opendate", includeDeleted ? string.Empty : " and (DeletedDate is null)");
			}
			SqlParameter[] p = new SqlParameter[] { new SqlParameter("@email", email),
													new SqlParameter("@emaillike", string.Format("%{0}%", email))
												  };
			return Ticket.GetListFromQuery(sql, p);
		}

		/// <summary>
		/// Gets all tickets matching input
		/// </summary>
		/// <param name="open">True to filter by OPEN tickets, false to exclude open tickets</param>
		/// <param name="waiting">True to filter by WAITING tickets, false to exclude waiting tickets</param>
		/// <param name="closed">True to filter by CLOSED tickets, false to exclude closed tickets</param>
		/// <param name="excludePinned">True to exclude pinned tickets, false to include pinned tickets</param>
		/// <param name="agentid">Agent id to filter by (used for creating an agent's dashboard of items assigned to them)</param>
		/// <returns>All tickets matching input</returns>
		public static Ticket[] GetByAgent(bool open, bool waiting, bool closed, bool excludePinned, int agentid)
		{
			return Ticket.GetByAgent(open, waiting, closed, excludePinned, agentid, DateTime.MinValue, DateTime.MaxValue);
		}
		/// <summary>
		/// Gets all tickets matching input
		/// </summary>
		/// <param name="open">True to filter by OPEN tickets, false to exclude open tickets</param>
		/// <param name="waiting">True to filter by WAITING tickets, false to exclude waiting tickets</param>
		/// <param name="closed">True to filter by CLOSED tickets, false to exclude closed tickets</param>
		/// <param name="excludePinned">True to exclude pinned tickets, false to include pinned tickets</param>
		/// <param name="agentid">Agent id to filter by (used for creating an agent's dashboard of items assigned to them)</param>
		/// <param name="groupId">Group id to filter by (used for creating a group's dashboard of items assigned to them)</param>
		/// <returns>All tickets matching input</returns>
		public static Ticket[] GetByAgent(bool open, bool waiting, bool closed, bool excludePinned, int agentid, int groupId)
		{
			return Ticket.GetByAgent(open, waiting, closed, excludePinned, agentid, groupId, DateTime.MinValue, DateTime.MaxValue);
		}
		/// <summary>
		/// Gets all tickets matching input
		/// </summary>
		/// <param name="open">True to filter by OPEN tickets, false to exclude open tickets</param>
		/// <param name="waiting">True to filter by WAITING tickets, false to exclude waiting tickets</param>
		/// <param name="closed">True to filter by CLOSED tickets, false to exclude closed tickets</param>
		/// <param name="excludePinned">True to exclude pinned tickets, false to include pinned tickets</param>
		/// <param name="agentid">Agent id to filter by (used for creating an agent's dashboard of items assigned to them)</param>
		/// <param name="startDate">Start date to filter by</param>
		/// <param name="endDate">End date to filter on (inclusive)</param>
		/// <returns>All tickets matching input</returns>
		public static Ticket[] GetByAgent(bool open, bool waiting, bool closed, bool excludePinned, int agentid, DateTime startDate, DateTime endDate)
		{
			return Ticket.GetByAgent(open, waiting, closed, excludePinned, agentid, 0, startDate, endDate);
		}
		/// <summary>
		/// Gets all tickets matching input
		/// </summary>
		/// <param name="open">True to filter by OPEN tickets, false to exclude open tickets</param>
		/// <param name="waiting">True to filter by WAITING tickets, false to exclude waiting tickets</param>
		/// <param name="closed">True to filter by CLOSED tickets, false to exclude closed tickets</param>
		/// <param name="excludePinned">True to exclude pinned tickets, false to include pinned tickets</param>
		/// <param name="agentId">Agent id to filter by (used for creating an agent's dashboard of items assigned to them)</param>
		/// <param name="groupId">Group id to filter by (used for creating a group's dashboard of items assigned to them)</param>
		/// <param name="startDate">Start date to filter by</param>
		/// <param name="endDate">End date to filter on (inclusive)</param>
		/// <returns>All tickets matching input</returns>
		public static Ticket[] GetByAgent(bool open, bool waiting, bool closed, bool excludePinned, int agentId, int groupId, DateTime startDate, DateTime endDate)
		{
			return Ticket.GetByAgent(open, waiting, closed, excludePinned, agentId, groupId, startDate, endDate, string.Empty, TicketSearchType.None);
		}


		/// <summary>
		/// Gets all tickets matching input
		/// </summary>
		/// <param name="open">True to filter by OPEN tickets, false to exclude open tickets</param>
		/// <param name="waiting">True to filter by WAITING tickets, false to exclude waiting tickets</param>
		/// <param name="closed">True to filter by CLOSED tickets, false to exclude closed tickets</param>
		/// <param name="excludePinned">True to exclude pinned tickets, false to include pinned tickets</param>
		/// <param name="agentId">Agent id to filter by (used for creating an agent's dashboard of items assigned to them)</param>
		/// <param name="groupId">Group id to filter by (used for creating a group's dashboard of items assigned to them)</param>
		/// <param name="startDate">Start date to filter by</param>
		/// <param name="endDate">End date to filter on (inclusive)</param>
		/// <param name="searchString">Search string to filter by</param>
		/// <param name="sType">Search type to filter by</param>
		/// <returns>All tickets matching input</returns>
		public static Ticket[] GetByAgent(bool open, bool waiting, bool closed, bool excludePinned, int agentId, int groupId, DateTime startDate, DateTime endDate, string searchString, TicketSearchType sType)
		{
			// With every state flag false, no ticket could match, so the query is skipped and an
			// empty array returned.
			if (open == false && closed == false && waiting == false)
				return new Ticket[0];

			ArrayList alParams = new ArrayList();

			// The dates are clamped into the range the database date type accepts.
			// DateTime.MinValue and MaxValue, passed by the shorter overloads, fall outside it.
			if (startDate < EvbeDex.SmarterTicket.Data.Constants.SqlMinTime)
				startDate = EvbeDex.SmarterTicket.Data.Constants.SqlMinTime;
			if (endDate > EvbeDex.SmarterTicket.Data.Constants.SqlMaxTime)
				endDate = EvbeDex.SmarterTicket.Data.Constants.SqlMaxTime;

			StringBuilder qry = new StringBuilder();

			// The inner join on replies excludes tickets with no reply, and COUNT(*) fills the
			// Replies field. Filters sit in HAVING because they are applied after grouping.
			qry.Append(DataLayerGenerator_Settings.IsSQLorMSDE ? @"SELECT     TICKET.TicketNumber, TICKET.TicketID, TICKET.OpenDate, TICKET.IsOpen, 
                      TICKET.AgentID, TICKET.GroupID, TICKET.ResponseTime_sec, 
                      TICKET.PriorityLevel, TICKET.FromAddress, TICKET.Subject, TICKET.OriginalGroupID, TICKET.OriginalAgentID, TICKET.WaitingOnCustomer, TICKET.InitialCloseTime, TICKET.IsPinned, TICKET.DeletedDate, TICKET.DeletedAgentID, COUNT(*) AS Replies
FROM         [dbo].[SmarterTicket_Ticket] TICKET INNER JOIN
                      [dbo].[SmarterTicket_Reply] REPLY ON TICKET.TicketNumber = REPLY.TicketNumber
GROUP BY TICKET.TicketNumber, TICKET.TicketID, TICKET.OpenDate, TICKET.IsOpen, 
                      TICKET.AgentID, TICKET.GroupID, TICKET.ResponseTime_sec, 
                      TICKET.PriorityLevel, TICKET.FromAddress, TICKET.Subject, TICKET.OriginalGroupID, TICKET.OriginalAgentID, TICKET.WaitingOnCustomer, TICKET.InitialCloseTime, TICKET.IsPinned, TICKET.DeletedDate, TICKET.DeletedAgentID
HAVING      (opendate >= @startdate) and (opendate <= @enddate) and deleteddate is null" : @"SELECT     TICKET.TicketNumber, TICKET.TicketID, TICKET.OpenDate, TICKET.IsOpen, 
                      TICKET.AgentID, TICKET.GroupID, TICKET.ResponseTime_sec, 
                      TICKET.PriorityLevel, TICKET.FromAddress, TICKET.Subject, TICKET.OriginalGroupID, TICKET.OriginalAgentID, TICKET.WaitingOnCustomer, TICKET.InitialCloseTime, TICKET.IsPinned, TICKET.DeletedDate, TICKET.DeletedAgentID, COUNT(*) AS Replies
FROM         SmarterTicket_Ticket TICKET INNER JOIN
                      SmarterTicket_Reply REPLY ON TICKET.TicketNumber = REPLY.TicketNumber
GROUP BY TICKET.TicketNumber, TICKET.TicketID, TICKET.OpenDate, TICKET.IsOpen, 
                      TICKET.AgentID, TICKET.GroupID, TICKET.ResponseTime_sec, 
                      TICKET.PriorityLevel, TICKET.FromAddress, TICKET.Subject, TICKET.OriginalGroupID, TICKET.OriginalAgentID, TICKET.WaitingOnCustomer, TICKET.InitialCloseTime, TICKET.IsPinned, TICKET.DeletedDate, TICKET.DeletedAgentID
HAVING      (opendate >= @startdate) and (opendate <= @enddate) and deleteddate is null");

			if (excludePinned)
				qry.Append(" and (TICKET.IsPinned = 0)");

			if (groupId != 0)
			{
				qry.Append(" and (TICKET.GroupID = @groupid)");
				alParams.Add(new SqlParameter("@groupid", groupId));
			}

			if (agentId != 0)
			{
				qry.Append(" and (TICKET.AgentID = @agentid)");
				alParams.Add(new SqlParameter("@agentid", agentId));
			}

			if (sType != TicketSearchType.None)
			{
				// Search types other than Subject, Body and EmailAddress, including QuickSearch,
				// search the ticket number.
				string fieldname = "ticketnumber";

				if (sType == TicketSearchType.Subject)
					fieldname = "subject";
				else if (sType == TicketSearchType.Body)
					fieldname = "REPLY.bodytext";
				else if (sType == TicketSearchType.EmailAddress)
					fieldname = "FromAddress";

				if (sType == TicketSearchType.Body)
					qry.Append(" and (SUM(CASE WHEN REPLY.bodytext like @searchstring THEN 1 ELSE 0 END) > 0)");
				else
					qry.AppendFormat(" and (TICKET.{0} like @searchstring)", fieldname);
				alParams.Add(new SqlParameter("@searchstring", String.Format("%{0}%", searchString)));
			}

			// The state flags are ORed together inside one group, so any selected state qualifies.
			// The earlier check guarantees at least one is present.
			qry.Append(" and (");
			int strCount = 0;
			if (open)
			{
				qry.Append("(IsOpen = 1 and waitingoncustomer = 0)");
				strCount++;
			}
			if (closed)
			{
				if (strCount > 0)
					qry.Append(" or ");
				qry.Append("(IsOpen = 0)");
				strCount++;
			}
			if (waiting)
			{
				if (strCount > 0)
					qry.Append(" or ");
				qry.Append("(waitingoncustomer = 1 and IsOpen = 1)");
				strCount++;
			}
			qry.Append(")");

			string query = qry.ToString();
			qry.Length = 0;


			SqlParameter p = new SqlParameter("@startdate", startDate);
			alParams.Add(p);
			SqlParameter pEndDate = new SqlParameter("@enddate", endDate);
			alParams.Add(pEndDate);

			return (Ticket.GetListFromQuery(query, (SqlParameter[])alParams.ToArray(typeof(SqlParameter))));
		}

		/// <summary>
		/// Gets a hashtable of a count of tickets open assigned to an agent by group
		/// </summary>
		/// <param name="agentID">Agent to count</param>
		/// <returns>Hashtable of a count of tickets open assigned to an agent by group</returns>
		public static Hashtable GetGroupOpenTicketCountsByAgent(int agentID)
		{
			Hashtable ht = new Hashtable();

			string sql = DataLayerGenerator_Settings.IsSQLorMSDE ? @"select GroupID, count(*) as opentickets  from [dbo].[SmarterTicket_Ticket]
                where AgentID = @agentid and IsOpen = 1 and WaitingOnCustomer = 0 and DeletedDate is null
                group by GroupID" : @"select GroupID, count(*) as opentickets  from SmarterTicket_Ticket
                where AgentID = @agentid and IsOpen = 1 and WaitingOnCustomer = 0 and DeletedDate is null
                group by GroupID";
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				using (DataLayerImpersonate impersonate = new DataLayerImpersonate())
				{
					using (SqlDataReader reader = SqlHelper.ExecuteReader(Constants.SqlConString, CommandType.Text, sql, new SqlParameter("@agentid", agentID)))
					{
						while (reader.Read())
						{
							// Keys are GroupIDs and values are the open, non-waiting, non-deleted
							// counts for this agent. Groups with no such tickets are absent rather
							// than 0.
							ht[Convert.ToInt32(reader["GroupID"])] = Convert.ToInt32(reader["opentickets"]);
						}
						reader.Close();
					}
				}
			}
			else
			{
				SqlParameter[] param = new SqlParameter[] { new SqlParameter("@agentid", agentID) };
				DataLayerGenerator_Settings.ConvertedMySqlDirectData cleanquery =
					DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(sql, param);
				using (MySqlConnection conn = new MySqlConnection(Constants.SqlConString))
				{
					conn.Open();
					using (MySqlDataReader reader =
						MySQLDirectHelper.ExecuteReader(conn, CommandType.Text, cleanquery.query, cleanquery.parameters))
					{
						while (reader.Read())
						{
							ht[Convert.ToInt32(reader["GroupID"])] = Convert.ToInt32(reader["opentickets"]);
						}
						reader.Close();
					}
				}
			}
			return ht;
		}

		/// <summary>
		/// Gets the number of recent replies or reassignments to an agent
		/// </summary>
		/// <param name="agentID">AgentID to search by</param>
		/// <param name="minReceiveTime">Minimum recieved time to search tickets for</param>
		/// <returns>Number of tickets replied or reassigned to an agent</returns>
		public static int GetRecentCountByAgent(int agentID, DateTime minReceiveTime, bool ShowClosedTickets)
		{
			StringBuilder qry = new StringBuilder();
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				qry.Append("select count(distinct R.TicketNumber) ");
				qry.Append("from [dbo].[SmarterTicket_Ticket] T inner join [dbo].[SmarterTicket_Reply] R on T.TicketNumber = R.TicketNumber ");
				// Open tickets that are not waiting are never counted. Only waiting tickets, plus
				// closed ones when asked, are included. Each ticket counts once however many of
				// the agent's replies it has.
				qry.AppendFormat("where ({0} (T.IsOpen = 1 and WaitingOnCustomer = 1)) ", (ShowClosedTickets) ? " T.IsOpen = 0 or " : "");
				qry.Append("and R.AgentID = @AgentID ");
				qry.Append("and R.ReceiveTime >= @MinReceiveTime");
			}
			else
			{
				qry.Append("select count(distinct R.TicketNumber) ");
				qry.Append("from SmarterTicket_Ticket T inner join SmarterTicket_Reply R on T.TicketNumber = R.TicketNumber ");
				qry.AppendFormat("where ({0} (T.IsOpen = 1 and WaitingOnCustomer = 1)) ", (ShowClosedTickets) ? " T.IsOpen = 0 or " : "");
				qry.Append("and R.AgentID = @AgentID ");
				qry.Append("and R.ReceiveTime >= @MinReceiveTime");
			}

			string QueryString = qry.ToString();

			SqlParameter[] p = new SqlParameter[] { new SqlParameter("@AgentID", agentID),
													new SqlParameter("@MinReceiveTime", minReceiveTime)
												  };

			return DataLayerShortcut.ExecuteScalar(QueryString, p);
		}

		/// <summary>
		/// Gets recent tickets (replies and agent reassignment) that the agent has been included in
		/// </summary>
		/// <param name="agentID">AgentID to get tickets for</param>
		/// <param name="minReceiveTime">Minimum reply/reassignment recieve time to filter tickets for</param>
		/// <param name="showClosedTickets">True to include closed tickets</param>
		/// <returns>Tickets corresponding to the agent's most recent replies</returns>		
		public static Ticket[] GetMostRecentByAgent(int agentID, DateTime minReceiveTime, bool showClosedTickets)
		{
			StringBuilder qry = new StringBuilder();
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				// The ticket columns are grouped so each ticket appears once, with the number of
				// this agent's replies since the cutoff. Newest reply comes first.
				qry.Append("select T.*, count(*) as ReplyCount, max(R.ReceiveTime) as maxReply ");
				qry.Append("from [dbo].[SmarterTicket_Ticket] T inner join [dbo].[SmarterTicket_Reply] R on T.TicketNumber = R.TicketNumber ");
				qry.AppendFormat("where ({0} (T.IsOpen = 1 and WaitingOnCustomer = 1)) ", (showClosedTickets) ? "T.IsOpen = 0 or " : "");
				qry.Append("and R.AgentID = @AgentID ");
				qry.Append("and R.ReceiveTime >= @MinReceiveTime ");
				qry.Append("group by ");
				qry.Append("  T.TicketID, T.TicketNumber, T.OpenDate, T.IsOpen, T.GroupID, T.AgentID, T.OriginalGroupID, T.OriginalAgentID, ");
				qry.Append("  T.ResponseTime_Sec, T.Subject, T.FromAddress, T.WaitingOnCustomer, T.InitialCloseTime, T.IsPinned, ");
				qry.Append("  T.DeletedDate, T.DeletedAgentID, T.PriorityLevel ");
				qry.Append("order by maxReply desc ");
			}
			else
			{
				qry.Append("select T.*, count(*) as ReplyCount, max(R.ReceiveTime) as maxReply ");
				qry.Append("from SmarterTicket_Ticket T inner join SmarterTicket_Reply R on T.TicketNumber = R.TicketNumber ");
				qry.AppendFormat("where ({0} (T.IsOpen = 1 and WaitingOnCustomer = 1)) ", (showClosedTickets) ? "T.IsOpen = 0 or " : "");
				qry.Append("and R.AgentID = @AgentID ");
				qry.Append("and R.ReceiveTime >= @MinReceiveTime ");
				qry.Append("group by ");
				qry.Append("  T.TicketID, T.TicketNumber, T.OpenDate, T.IsOpen, T.GroupID, T.AgentID, T.OriginalGroupID, T.OriginalAgentID, ");
				qry.Append("  T.ResponseTime_Sec, T.Subject, T.FromAddress, T.WaitingOnCustomer, T.InitialCloseTime, T.IsPinned, ");
				qry.Append("  T.DeletedDate, T.DeletedAgentID, T.PriorityLevel ");
				qry.Append("order by maxReply desc ");
			}
			string QueryString = qry.ToString();
			string[] customFieldNames = { "ReplyCount", "maxReply" };
			SqlParameter[] p = new SqlParameter[] { new SqlParameter("@AgentID", agentID),
													new SqlParameter("@MinReceiveTime", minReceiveTime)
												  };

			return Ticket.GetListFromQueryWithCustomFields(QueryString, customFieldNames, p);
		}

		/// <summary>
		/// Gets a list of tickets matching the search input
		/// </summary>
		/// <param name="runningAgentId">ID of the agent executing the search (used to find eligible tickets)</param>
		/// <param name="open">True returns tickets in an Open state</param>
		/// <param name="waiting">True returns tickets in an Waiting state</param>
		/// <param name="closed">True returns tickets in an Closed state</param>
		/// <param name="resolutionOnly">True to only return tickets with a resolution</param>
		/// <param name="agentId">Search for tickets to a specific agent</param>
		/// <param name="groupId">Search for tickets to a specific group</param>
		/// <param name="searchString">String to search subjects, ticketnumbers, body's, and from emails for</param>
		/// <param name="onlyDeleted">True to include deleted tickets</param>
		/// <exception cref="DatabaseOperationException">Thrown when database operations fail</exception>
		/// <exception cref="System.ArgumentException">Thrown when invalid search criteria are supplied</exception>
		/// <returns>Maximum of 500 results</returns>
		public static Ticket[] GetByAgent_extras(int runningAgentId, bool open, bool waiting, bool closed, bool resolutionOnly, int agentId, int groupId, string searchString, bool onlyDeleted)
		{
			return Ticket.GetByAgent_extras(runningAgentId, open, waiting, closed, resolutionOnly, agentId, groupId, DateTime.MinValue, DateTime.MaxValue, searchString, onlyDeleted);
		}

		/// <summary>
		/// Gets a list of tickets matching the search input
		/// </summary>
		/// <param name="runningAgentId">ID of the agent executing the search (used to find eligible tickets)</param>
		/// <param name="open">True returns tickets in an Open state</param>
		/// <param name="waiting">True returns tickets in an Waiting state</param>
		/// <param name="closed">True returns tickets in an Closed state</param>
		/// <param name="resolutionOnly">True to only return tickets with a resolution</param>
		/// <param name="agentId">Search for tickets to a specific agent</param>
		/// <param name="groupId">Search for tickets to a specific group</param>
		/// <param name="startDate">Begin Date of the date range to use to filter query results</param>
		/// <param name="endDate">End Date of the date range to use to filter query results</param>
		/// <param name="searchString">String to search subjects, ticketnumbers, body's, and from emails for</param>
		/// <param name="onlyDeleted">True to include deleted tickets</param>
		/// <exception cref="DatabaseOperationException">Thrown when database operations fail</exception>
		/// <exception cref="System.ArgumentException">Thrown when invalid search criteria are supplied</exception>
		/// <returns>Maximum of 500 results</returns>
		public static Ticket[] GetByAgent_extras(int runningAgentId, bool open, bool waiting, bool closed, bool resolutionOnly, int agentId, int groupId, DateTime startDate, DateTime endDate, string searchString, bool onlyDeleted)
		{
            return Ticket.GetByAgent_extras(runningAgentId, open, waiting, closed, resolutionOnly, agentId, groupId, startDate, endDate, searchString, onlyDeleted, 0);
        }

        /// <summary>
        /// Gets a list of tickets matching the search input
        /// </summary>
        /// <param name="runningAgentId">ID of the agent executing the search (used to find eligible tickets)</param>
        /// <param name="open">True returns tickets in an Open state</param>
        /// <param name="waiting">True returns tickets in an Waiting state</param>
        /// <param name="closed">True returns tickets in an Closed state</param>
        /// <param name="resolutionOnly">True to only return tickets with a resolution</param>
        /// <param name="agentId">Search for tickets to a specific agent</param>
        /// <param name="groupId">Search for tickets to a specific group</param>
        /// <param name="startDate">Begin Date of the date range to use to filter query results</param>
        /// <param name="endDate">End Date of the date range to use to filter query results</param>
        /// <param name="searchString">String to search subjects, ticketnumbers, body's, and from emails for</param>
        /// <param name="onlyDeleted">True to include deleted tickets</param>
        /// <param name="deptID">Search for tickets with belonging to teams/groups in a specific department</param>
        /// <exception cref="DatabaseOperationException">Thrown when database operations fail</exception>
        /// <exception cref="System.ArgumentException">Thrown when invalid search criteria are supplied</exception>
        /// <returns>Maximum of 500 results</returns>
        public static Ticket[] GetByAgent_extras(int runningAgentId, bool open, bool waiting, bool closed, bool resolutionOnly, int agentId, int groupId, DateTime startDate, DateTime endDate, string searchString, bool onlyDeleted, int deptID)
		{
			bool includeBody;
			// A leading "<<INCLUDEBODY>>" marker turns on reply-body search and is stripped before
			// use. The marker alone means body search with an empty term, which adds no text
			// filter. A null searchString throws here.
			if (searchString.StartsWith("<<INCLUDEBODY>>"))
			{
				includeBody = true;
				if (searchString == "<<INCLUDEBODY>>")
					searchString = "";
				else
					searchString = searchString.Substring("<<INCLUDEBODY>>".Length);
			}
			else
				includeBody = false;

			if (open == false && closed == false && waiting == false)
				return new Ticket[0];

			ArrayList alParams = new ArrayList();

			if (startDate < Constants.SqlMinTime)
				startDate = Constants.SqlMinTime;
			if (endDate > Constants.SqlMaxTime)
				endDate = Constants.SqlMaxTime;

			StringBuilder qry = new StringBuilder();

			qry.Append("SELECT	");
		   // SQL Server caps rows with TOP, and MySQL with LIMIT at the end, so both return at
		   // most 500.
		   if (!DataLayerGenerator_Settings.IsMySQLDirect) qry.Append("TOP 500	");
			qry.Append(@"
		TICKET.TicketNumber, TICKET.TicketID, TICKET.OpenDate, TICKET.IsOpen, TICKET.AgentID, TICKET.GroupID, 
		TICKET.ResponseTime_Sec, TICKET.FromAddress, TICKET.Subject, TICKET.OriginalGroupID, TICKET.OriginalAgentID, 
		TICKET.WaitingOnCustomer, TICKET.InitialCloseTime, TICKET.IsPinned, TICKET.DeletedDate, TICKET.DeletedAgentID,
		TICKET.PriorityLevel, COUNT(*) AS ReplyCount, Max(REPLY.ReceiveTime) as maxReply,
		AGENTGROUP.GroupName, AGENT.UserName ");

			// The server's current time is returned as curdate so callers can compare ages against
			// the database clock rather than the web server's.
			if (!DataLayerGenerator_Settings.IsMySQLDirect)
				qry.Append(", GetDate() as curdate ");
			else
				qry.Append(", Now() as curdate ");
			

		   if (DataLayerGenerator_Settings.IsSQLorMSDE)
		   {
				// The inner join on groups drops tickets with no group. The left joins keep
				// tickets without replies or agents, and such a ticket still gets a ReplyCount of
				// 1 from COUNT(*).
				qry.Append(@"
FROM	[dbo].[SmarterTicket_Ticket] TICKET 
		INNER JOIN
		[dbo].[SmarterTicket_AgentGroup] AGENTGROUP ON TICKET.GroupID = AGENTGROUP.GroupID
		LEFT JOIN
		[dbo].[SmarterTicket_Reply] REPLY ON TICKET.TicketNumber = REPLY.TicketNumber 
		LEFT JOIN
		[dbo].[SmarterTicket_Agent] AGENT ON TICKET.AgentID = AGENT.AgentID 
");
            if (resolutionOnly)
            {
                qry.Append(@"
		LEFT JOIN
		[dbo].[SmarterTicket_TicketResolution] RES ON RES.TicketNumber = TICKET.TicketNumber ");
            }
		   }
		   else
		   {
				qry.Append(@"
FROM	SmarterTicket_Ticket TICKET 
		INNER JOIN
		SmarterTicket_AgentGroup AGENTGROUP ON TICKET.GroupID = AGENTGROUP.GroupID
		LEFT JOIN
		SmarterTicket_Reply REPLY ON TICKET.TicketNumber = REPLY.TicketNumber 
		LEFT JOIN
		SmarterTicket_Agent AGENT ON TICKET.AgentID = AGENT.AgentID 
");
			if (resolutionOnly)
			{
				qry.Append(@"
		LEFT JOIN
		SmarterTicket_TicketResolution RES ON RES.TicketNumber = TICKET.TicketNumber ");
			}
		   }

			qry.Append(@"
WHERE	(TICKET.OpenDate >= @startdate) 
AND		(TICKET.OpenDate <= @enddate)
");

            if (deptID != 0)
            {
                    qry.Append(@"AND		(AGENTGROUP.DepartmentID = @deptid)
");
                alParams.Add(new SqlParameter("@deptid", deptID));
            }
			if (onlyDeleted == false)
			{
				qry.Append(@"AND		(TICKET.DeletedDate is null)
");
			}
			else
			{
				qry.Append(@"AND		(TICKET.DeletedDate is not null)
");
			}
			Agent a = null;
			if (runningAgentId > 0)
				a = (Agent)AgentBase.Get(runningAgentId);

			// A runningAgentId of 0 or less, or an administrator, sees everything. Other agents
			// see groups in the departments of their own groups, plus any ticket assigned to them.
			// For example, an agent in group 4 of department 2 sees every group of department 2.
			if (runningAgentId > 0 && !a.IsAdministrator)
			{
				if (DataLayerGenerator_Settings.IsMySQLDirect)
				{
					// The MySQL path builds the group list in code. The ids are integers, so
					// inlining them is safe for the SQL text. An empty list leaves only the
					// agent's own tickets.
					string groupids = "";
					Department[] departments = Department.GetByAgentId(runningAgentId);
					foreach (Department dept in departments)
					{
						AgentGroup[] groups = AgentGroup.GetByDepartment(dept.DepartmentID);
						foreach (AgentGroup grp in groups)
						{
							if (groupids.Length > 0) groupids += ",";
							groupids += grp.GroupID;
						}
					}
					if (groupids.Length == 0)
						qry.AppendFormat(" and (TICKET.AgentID = @thisagentid)");
					else
						qry.AppendFormat(" and (TICKET.GroupID in ({0}) or TICKET.AgentID = @thisagentid)", groupids);
					alParams.Add(new SqlParameter("@thisagentid", runningAgentId));
				}
				else
				{
					if (DataLayerGenerator_Settings.IsSQLorMSDE)
					{
						qry.Append(@" 
						and (TICKET.GroupID in 
							(
							select GroupID from [dbo].[SmarterTicket_AgentGroup] where DepartmentID in
								(	select	distinct DepartmentID 
									from	[dbo].[SmarterTicket_AgentGroup] inner join [dbo].[SmarterTicket_GroupAgentRelation]
											on [dbo].[SmarterTicket_AgentGroup].GroupID = [dbo].[SmarterTicket_GroupAgentRelation].GroupID
									where	[dbo].[SmarterTicket_GroupAgentRelation].AgentID = @thisagentid
								)
							) or TICKET.AgentID = @thisagentid) ");
					}
					else
					{
						qry.Append(@" 
						and (TICKET.GroupID in 
							(
							select GroupID from SmarterTicket_AgentGroup where DepartmentID in
								(	select	distinct DepartmentID 
									from	SmarterTicket_AgentGroup inner join SmarterTicket_GroupAgentRelation
											on SmarterTicket_AgentGroup.GroupID = SmarterTicket_GroupAgentRelation.GroupID
									where	SmarterTicket_GroupAgentRelation.AgentID = @thisagentid
								)
							) or TICKET.AgentID = @thisagentid) ");
					}
					alParams.Add(new SqlParameter("@thisagentid", runningAgentId));
				}
			}

			if (searchString.Length > 0)
			{
				if (includeBody)
				{
					string reson = "";
					if (resolutionOnly)
						reson = " OR RES.ResolutionText like @searchstring ";

					qry.AppendFormat(@" 
					AND (TICKET.ticketnumber like @searchstring
					OR TICKET.subject like @searchstring
					OR REPLY.bodytext like @searchstring
					OR TICKET.FromAddress like @searchstring {0}) ", reson);
					alParams.Add(new SqlParameter("@searchstring", String.Format("%{0}%", searchString)));
				}
				else
				{
					string reson = "";
					if (resolutionOnly)
						reson = " OR RES.ResolutionText like @searchstring ";

					qry.AppendFormat(@" 
					AND (TICKET.ticketnumber like @searchstring
					OR TICKET.subject like @searchstring
					OR TICKET.FromAddress like @searchstring {0}) ", reson);
					alParams.Add(new SqlParameter("@searchstring", String.Format("%{0}%", searchString)));
				}
			}
			// With resolutionOnly, the left join and this test keep only tickets that have
			// resolution text.
			if (resolutionOnly)
				qry.Append(" AND (RES.resolutiontext is not null)");
			if (groupId != 0)
			{
				qry.Append(" and (TICKET.GroupID = @groupid)");
				alParams.Add(new SqlParameter("@groupid", groupId));
			}

			// An agentId of -1 asks for unassigned tickets only. 0 means no agent filter.
			if (agentId == -1)
				qry.Append(" and (TICKET.AgentID is null)");
			else if (agentId != 0)
			{
				qry.Append(" and (TICKET.AgentID = @agentid)");
				alParams.Add(new SqlParameter("@agentid", agentId));
			}

			qry.Append("and (");
			int strCount = 0;
			if (open)
			{
				qry.Append("(IsOpen = 1 and waitingoncustomer = 0)");
				strCount++;
			}
			if (closed)
			{
				if (strCount > 0)
					qry.Append(" or ");
				qry.Append("(IsOpen = 0)");
				strCount++;
			}
			if (waiting)
			{
				if (strCount > 0)
					qry.Append(" or ");
				qry.Append("(waitingoncustomer = 1 and IsOpen = 1)");
				strCount++;
			}
			qry.Append(")");
			qry.Append(@"
GROUP	BY 
		TICKET.TicketNumber, TICKET.TicketID, TICKET.OpenDate, TICKET.IsOpen, TICKET.AgentID, TICKET.GroupID,
		TICKET.ResponseTime_Sec, TICKET.FromAddress, TICKET.Subject, TICKET.OriginalGroupID, TICKET.OriginalAgentID,
		TICKET.WaitingOnCustomer, TICKET.InitialCloseTime, TICKET.IsPinned, TICKET.DeletedDate, TICKET.DeletedAgentID,
		TICKET.PriorityLevel, AGENTGROUP.GroupName, AGENT.UserName
ORDER   BY
		TICKET.PriorityLevel desc, maxReply
");
			if (DataLayerGenerator_Settings.IsMySQLDirect)
				qry.Append("LIMIT 500	");
			string query = qry.ToString();
			qry.Length = 0;

			SqlParameter p = new SqlParameter("@startdate", startDate);
			alParams.Add(p);
			SqlParameter pEndDate = new SqlParameter("@enddate", endDate);
			alParams.Add(pEndDate);

			string[] customFieldNames = { "replycount", "groupname", "GroupID", "username", "maxReply", "curdate" };
			return Ticket.GetListFromQueryWithCustomFields(query, customFieldNames, (SqlParameter[])alParams.ToArray(typeof(SqlParameter)));
		}

		/// <summary>
		/// Gets a list of queued tickets
		/// </summary>
		/// <param name="runningAgentId">ID of the agent executing the search (used to find eligible tickets)</param>
		/// <param name="groupId">Search for tickets to a specific group</param>
		/// <exception cref="DatabaseOperationException">Thrown when database operations fail</exception>
		/// <returns>Maximum of 500 results</returns>
		public static Ticket[] GetQueue_extras(int runningAgentId, int groupId)
		{
			ArrayList alParams = new ArrayList();

			StringBuilder qry = new StringBuilder();

			string top = "";
			string lbr = "";
			string rbr = "";
			string agroups = "";
			Agent a = null;

			// As in GetByAgent_extras, runningAgentId of 0 or less or an administrator sees every
			// group. Otherwise the list is the groups of the agent's departments.
			if (runningAgentId > 0)
			{
				a = (Agent)AgentBase.Get(runningAgentId);
				if (a.IsAdministrator)
					agroups = "ALL";
				else
				{
					Department[] departments = Department.GetByAgentId(runningAgentId);
					foreach (Department dept in departments)
					{
						AgentGroup[] groups = AgentGroup.GetByDepartment(dept.DepartmentID);
						foreach (AgentGroup grp in groups)
						{
							if (agroups.Length > 0)
								agroups += ",";
							agroups += grp.GroupID;
						}
					}
				}
			}
			else
				agroups = "ALL";

			if(!DataLayerGenerator_Settings.IsMySQLDirect)
				top = " TOP 500 ";

			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				lbr = "[dbo].[";
				rbr = "]";
			}

			// Only unassigned, open, non-waiting, non-deleted tickets count as queued. lbr and rbr
			// add the dbo-bracketed names only for SQL Server.
			qry.AppendFormat(@"
SELECT {0} TICKET.TicketNumber, TICKET.TicketID, TICKET.OpenDate, TICKET.IsOpen, TICKET.AgentID, TICKET.GroupID, 
		TICKET.ResponseTime_Sec, TICKET.FromAddress, TICKET.Subject, TICKET.OriginalGroupID, TICKET.OriginalAgentID, 
		TICKET.WaitingOnCustomer, TICKET.InitialCloseTime, TICKET.IsPinned, TICKET.DeletedDate, TICKET.DeletedAgentID,
		TICKET.PriorityLevel, COUNT(*) AS ReplyCount, Max(REPLY.ReceiveTime) as maxReply,
		AGENTGROUP.GroupName, AGENT.UserName 
FROM	{1}SmarterTicket_Ticket{2} TICKET 
		INNER JOIN
		{1}SmarterTicket_AgentGroup{2} AGENTGROUP ON TICKET.GroupID = AGENTGROUP.GroupID
		LEFT JOIN
		{1}SmarterTicket_Reply{2} REPLY ON TICKET.TicketNumber = REPLY.TicketNumber 
		LEFT JOIN
		{1}SmarterTicket_Agent{2} AGENT ON TICKET.AgentID = AGENT.AgentID 
WHERE	(TICKET.DeletedDate is null)
AND		(TICKET.AgentID is null)
AND		(TICKET.IsOpen = 1)
AND		(TICKET.WaitingOnCustomer = 0)
", top, lbr, rbr);


			if (agroups != "ALL")
			{
				// A non-admin agent with no groups gets an always-false condition, so the queue
				// comes back empty rather than unfiltered.
				if (agroups.Trim().Length == 0)
				{
					qry.AppendFormat(" AND ('1' = '2')");
				}
				else
				{
					qry.AppendFormat(" AND (TICKET.GroupID in ({0}))", agroups);
				}
			}

			if (groupId != 0)
			{
				qry.Append(" and (TICKET.GroupID = @groupid)");
				alParams.Add(new SqlParameter("@groupid", groupId));
			}
			qry.Append(@"
GROUP	BY 
		TICKET.TicketNumber, TICKET.TicketID, TICKET.OpenDate, TICKET.IsOpen, TICKET.AgentID, TICKET.GroupID,
		TICKET.ResponseTime_Sec, TICKET.FromAddress, TICKET.Subject, TICKET.OriginalGroupID, TICKET.OriginalAgentID,
		TICKET.WaitingOnCustomer, TICKET.InitialCloseTime, TICKET.IsPinned, TICKET.DeletedDate, TICKET.DeletedAgentID,
		TICKET.PriorityLevel, AGENTGROUP.GroupName, AGENT.UserName
ORDER   BY
		TICKET.PriorityLevel desc, maxReply
				");
			if (DataLayerGenerator_Settings.IsMySQLDirect)
				qry.Append("LIMIT 500	");
			string query = qry.ToString();
			qry.Length = 0;

			string[] customFieldNames = { "replycount", "groupname", "GroupID", "username", "maxReply" };
			return Ticket.GetListFromQueryWithCustomFields(query, customFieldNames, (SqlParameter[])alParams.ToArray(typeof(SqlParameter)));

		}

		/// <summary>
		/// Returns a list of tickets in the queue for a specified group
		/// </summary>
		/// <param name="groupid">Group id to return queue items for</param>
		/// <param name="includeDeleted">Include deleted items in the result</param>
		/// <returns>Array of queued Tickets for specified group</returns>
		/// <exception cref="DatabaseOperationException">Thrown when database operations fail</exception>
		public static Ticket[] GetQueuedTickets(int groupid, bool includeDeleted)
		{
			// This differs from GetCurrentQueueContents. Here any ticket with no agent in the
			// group counts, whatever its open state.
			string sql = DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_Ticket] where GroupID = @groupid and AgentID is null" : "select * from SmarterTicket_Ticket where GroupID = @groupid and AgentID is null";
			if (includeDeleted == false)
				sql += " and DeletedDate is null";
			SqlParameter p = new SqlParameter("@groupid", groupid);

			return Ticket.GetListFromQuery(sql, p);
		}
		/// <summary>
		/// Returns a list of tickets in the queue for any group
		/// </summary>
		/// <returns>Array of queued Tickets for any group</returns>
		/// <exception cref="DatabaseOperationException">Thrown when database operations fail</exception>
		public static Ticket[] GetCurrentQueueContents(bool includeDeleted)
		{
			// Only open tickets with no agent are returned, across every group.
			string sql = DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_Ticket] where AgentID is null and IsOpen = 1" : "select * from SmarterTicket_Ticket where AgentID is null and IsOpen = 1";
			if (includeDeleted == false)
				sql += " and DeletedDate is null";

			return Ticket.GetListFromQuery(sql);
		}

		/// <summary>
		/// Gets a list of tickets matching the input search
		/// </summary>
		/// <param name="runningAgentId">Agent Id to reference for permissions (if not admin returns search results only in the agent's dept)</param>
		/// <param name="searchInfo">Class containing search paramaters</param>
		/// <returns>Tickets matching search criteria</returns>
		/// <exception cref="DatabaseOperationException">Thrown when database operations fail</exception>
		/// <exception cref="ArgumentException">Thrown when invalid search criteria are supplied</exception>
		public static Ticket[] Search_extras(int runningAgentId, TicketSearchInfo searchInfo)
		{
            ArrayList alParams = new ArrayList();

			StringBuilder qry = new StringBuilder();

			string top = "";
			string lbr = "";
			string rbr = "";
			string agroups = "";
			Agent a = null;
			// Each clause starts with WHERE if it is first and AND otherwise. firstWhereMade
			// records whether a WHERE has been written.
			bool firstWhereMade = false;
			string dgroups = "";

			if (runningAgentId > 0)
			{
				a = (Agent)AgentBase.Get(runningAgentId);
				if (a.IsAdministrator)
					agroups = "ALL";
				else
				{
					Department[] departments = Department.GetByAgentId(runningAgentId);
					foreach (Department dept in departments)
					{
						AgentGroup[] groups = AgentGroup.GetByDepartment(dept.DepartmentID);
						foreach (AgentGroup grp in groups)
						{
							if (agroups.Length > 0)
								agroups += ",";
							agroups += grp.GroupID;
						}
					}
				}
			}
			else
				agroups = "ALL";
			// The department filter is resolved to a group id list up front. A department with no
			// groups yields an empty list, handled below as an always-false condition.
			if (searchInfo.DepartmentID != 0)
			{
				AgentGroup[] groups = AgentGroup.GetByDepartment(searchInfo.DepartmentID);
				foreach (AgentGroup grp in groups)
				{
					if (dgroups.Length > 0)
						dgroups += ",";
					dgroups += grp.GroupID;
				}
			}

			if (!DataLayerGenerator_Settings.IsMySQLDirect)
				top = " TOP 500 ";

			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				lbr = "[dbo].[";
				rbr = "]";
			}

			qry.AppendFormat(@"
SELECT	{0}
		TICKET.TicketNumber, TICKET.TicketID,  TICKET.OpenDate, TICKET.IsOpen, TICKET.AgentID, TICKET.GroupID, 
		TICKET.ResponseTime_Sec, TICKET.FromAddress, TICKET.Subject, TICKET.OriginalGroupID, TICKET.OriginalAgentID, 
		TICKET.WaitingOnCustomer, TICKET.InitialCloseTime, TICKET.IsPinned, TICKET.DeletedDate, TICKET.DeletedAgentID,
		TICKET.PriorityLevel, COUNT(*) AS ReplyCount, Max(REPLY.ReceiveTime) as maxReply,
		AGENTGROUP.GroupName, AGENT.UserName 
FROM	{1}SmarterTicket_Ticket{2} TICKET 
		INNER JOIN
		{1}SmarterTicket_AgentGroup{2} AGENTGROUP ON TICKET.GroupID = AGENTGROUP.GroupID
		LEFT JOIN
		{1}SmarterTicket_Reply{2} REPLY ON TICKET.TicketNumber = REPLY.TicketNumber 
		LEFT JOIN
		{1}SmarterTicket_Agent{2} AGENT ON TICKET.AgentID = AGENT.AgentID 
", top, lbr, rbr);

			// The resolution and note joins are added only when a later clause references RES or
			// NOTE, which keeps the joins from multiplying rows otherwise.
			if (searchInfo.IncludeResolutions || searchInfo.TicketsWithResolutionsOnly)
			{
				qry.AppendFormat(@"
						LEFT JOIN
						{0}SmarterTicket_TicketResolution{1} RES ON RES.TicketNumber = TICKET.TicketNumber ", lbr, rbr);
			}
			if (searchInfo.IncludeNotes)
			{
				qry.AppendFormat(@"
						LEFT JOIN
						{0}SmarterTicket_TicketNote{1} NOTE ON NOTE.TicketNumber = TICKET.TicketNumber ", lbr, rbr);
			}
			// placement of logical junctions (WHERE and AND) depend on presence of other where clauses, 
			// so build key clauses into temporary strings
			if (searchInfo.IncludeDateRange)
			{
				// Both ends are clamped into the database date range, in case the caller left them
				// at DateTime.MinValue.
				if (searchInfo.StartDate < EvbeDex.SmarterTicket.Data.Constants.SqlMinTime)
					searchInfo.StartDate = EvbeDex.SmarterTicket.Data.Constants.SqlMinTime;
				if (searchInfo.StartDate > EvbeDex.SmarterTicket.Data.Constants.SqlMaxTime)
					searchInfo.StartDate = EvbeDex.SmarterTicket.Data.Constants.SqlMaxTime;
				if (searchInfo.EndDate < EvbeDex.SmarterTicket.Data.Constants.SqlMinTime)
					searchInfo.EndDate = EvbeDex.SmarterTicket.Data.Constants.SqlMinTime;
				if (searchInfo.EndDate > EvbeDex.SmarterTicket.Data.Constants.SqlMaxTime)
					searchInfo.EndDate = EvbeDex.SmarterTicket.Data.Constants.SqlMaxTime;

                // A ticket matches the range if it was opened in it or has any reply received in
                // it.
                qry.AppendFormat(" {0} (((TICKET.OpenDate >= @startdate) AND (TICKET.OpenDate <= @enddate)) OR ((REPLY.ReceiveTime >= @startdate) AND (REPLY.ReceiveTime <= @enddate)))",
					firstWhereMade ? "AND" : "WHERE");
				firstWhereMade = true;
				alParams.Add(new SqlParameter("@startdate", searchInfo.StartDate.Date));
				// The start is cut to midnight and the end moved to midnight of the next day, so
				// the whole last day is included. For example, 5 Mar 14:00 to 7 Mar becomes 5 Mar
				// 00:00 to 8 Mar 00:00.
				alParams.Add(new SqlParameter("@enddate", searchInfo.EndDate.AddDays(1).Date)); // add one to counteract logic that excludes the last day in a range
			}

			if (searchInfo.IncludeDeletedItems == false)
			{
				qry.AppendFormat(" {0} (TICKET.DeletedDate is null) ",
					firstWhereMade ? "AND" : "WHERE");
				firstWhereMade = true;
			}

			if (agroups != "ALL")
			{
				// A non-admin agent with no department groups can still find tickets assigned to
				// them.
				if (agroups.Trim().Length == 0)
				{
					qry.AppendFormat(" {0} (TICKET.AgentID = @thisagentid) ",
						firstWhereMade ? "AND" : "WHERE");
					firstWhereMade = true;
					alParams.Add(new SqlParameter("@thisagentid", runningAgentId));
				}
				else
				{
                    qry.AppendFormat(" {0} (TICKET.GroupID in ({1}) OR TICKET.AgentID = @thisagentid) ",
						firstWhereMade ? "AND" : "WHERE",
                        agroups);
					firstWhereMade = true;
                    alParams.Add(new SqlParameter("@thisagentid", runningAgentId));
				}
			}

			if (searchInfo.GroupID != 0)
			{
				qry.AppendFormat(" {0} (TICKET.GroupID = @groupid) ",
					firstWhereMade ? "AND" : "WHERE");
				firstWhereMade = true;
				alParams.Add(new SqlParameter("@groupid", searchInfo.GroupID));
			}

			if (searchInfo.DepartmentID != 0)
			{
				// A chosen department with no groups forces an empty result.
				if (dgroups.Trim().Length == 0)
				{
					qry.AppendFormat(" {0} ('1' = '2') ",
						firstWhereMade ? "AND" : "WHERE");
					firstWhereMade = true;
				}
				else
				{
					qry.AppendFormat(" {0} (TICKET.GroupID in ({1})) ",
						firstWhereMade ? "AND" : "WHERE",
						dgroups);
					firstWhereMade = true;
				}
			}

			if (searchInfo.SearchString != null && searchInfo.SearchString.Length > 0)
			{
				// Searches using OR can make this return a LOT of records. If the total number of records
				// matching the search criteria exceeds 500, the rest will not be returned. The user has no way of
				// knowing they are missing items, so could be under the impression no other entries fit the search criteria
				StringBuilder searchStringBuilder = new StringBuilder();
				bool previousQueryMade = false;

				// Each enabled field adds one LIKE term, joined by OR. The first term gets no OR
				// before it. All terms share the single @searchstring parameter.
				if (searchInfo.IncludeBodyText)
				{
					searchStringBuilder.AppendFormat(" {0} (REPLY.BodyText like @searchstring) ",
						previousQueryMade ? "OR" : "");
					previousQueryMade = true;
				}
				if (searchInfo.IncludeNotes)
				{
					searchStringBuilder.AppendFormat(" {0} (NOTE.NoteText like @searchstring) ",
						previousQueryMade ? "OR" : "");
					previousQueryMade = true;
				}
				if (searchInfo.IncludeResolutions)
				{
					searchStringBuilder.AppendFormat(" {0} (RES.ResolutionText like @searchstring) ",
						previousQueryMade ? "OR" : "");
					previousQueryMade = true;
				}
				if (searchInfo.IncludeSubject)
				{
					searchStringBuilder.AppendFormat(" {0} (TICKET.subject like @searchstring) ",
						previousQueryMade ? "OR" : "");
					previousQueryMade = true;
				}
				if (searchInfo.IncludeTicketNumber)
				{
					searchStringBuilder.AppendFormat(" {0} (TICKET.ticketnumber like @searchstring) ",
						previousQueryMade ? "OR" : "");
					previousQueryMade = true;
				}
				if (searchInfo.IncludeEmailAddress)
				{
					searchStringBuilder.AppendFormat(" {0} (TICKET.FromAddress like @searchstring OR REPLY.FromAddress like @searchstring OR REPLY.ToAddress like @searchstring) ",
						previousQueryMade ? "OR" : "");
					previousQueryMade = true;
				}
				// The term is wrapped in % for a contains match. For example, "disk" becomes
				// "%disk%".
				alParams.Add(new SqlParameter("@searchstring", String.Format("%{0}%", searchInfo.SearchString)));

				// now add the search terms on to the rest of the query, with proper where/and logic insertion
				qry.AppendFormat(" {0} ({1}) ",
					firstWhereMade ? "AND" : "WHERE", searchStringBuilder.ToString());
				firstWhereMade = true;
			}

			if (searchInfo.TicketsWithResolutionsOnly)
			{
				qry.AppendFormat(" {0} (RES.resolutiontext is not null) ",
					firstWhereMade ? "AND" : "WHERE");
				firstWhereMade = true;
			}
			if (searchInfo.AgentID == -1)
			{
				qry.AppendFormat(" {0} (TICKET.AgentID is null) ",
					firstWhereMade ? "AND" : "WHERE");
				firstWhereMade = true;
			}
			else if (searchInfo.AgentID != 0)
			{
				qry.AppendFormat(" {0} (TICKET.AgentID = @agentid) ",
					firstWhereMade ? "AND" : "WHERE");
				alParams.Add(new SqlParameter("@agentid", searchInfo.AgentID));
				firstWhereMade = true;
			}
			// A state filter is added only when at least one state is excluded. With all three on,
			// no state condition is needed.
			if (searchInfo.OpenTickets == false || searchInfo.WaitingTickets == false || searchInfo.ClosedTickets == false)
			{
				string ostR = "";
				if (searchInfo.OpenTickets)
					ostR = "(IsOpen = 1 and waitingoncustomer = 0)";
				if (searchInfo.WaitingTickets)
					ostR += (ostR.Length > 0) ? " or " + "(IsOpen = 1 and waitingoncustomer = 1)" : "(IsOpen = 1 and waitingoncustomer = 1)";
				if (searchInfo.ClosedTickets)
					ostR += (ostR.Length > 0) ? " or " + "(IsOpen = 0)" : "(IsOpen = 0)";
				qry.AppendFormat(" {0} ({1}) ",
					firstWhereMade ? "AND" : "WHERE",
					ostR);
				firstWhereMade = true;
			}
			qry.Append(@"
GROUP	BY 
		TICKET.TicketNumber, TICKET.TicketID, TICKET.OpenDate, TICKET.IsOpen, TICKET.AgentID, TICKET.GroupID,
		TICKET.ResponseTime_Sec, TICKET.FromAddress, TICKET.Subject, TICKET.OriginalGroupID, TICKET.OriginalAgentID,
		TICKET.WaitingOnCustomer, TICKET.InitialCloseTime, TICKET.IsPinned, TICKET.DeletedDate, TICKET.DeletedAgentID,
		TICKET.PriorityLevel, AGENTGROUP.GroupName, AGENT.UserName
");
			if(DataLayerGenerator_Settings.IsMySQLDirect)
				qry.Append(" LIMIT 500 ");
			string query = qry.ToString();
			qry.Length = 0;

			string[] customFieldNames = { "replycount", "groupname", "GroupID", "username", "maxReply" };
			return Ticket.GetListFromQueryWithCustomFields(query, customFieldNames, (SqlParameter[])alParams.ToArray(typeof(SqlParameter)));
		}


		/// <summary>
		/// Merges a list of tickets into a single primary ticket.  The primary ticket is updated to include the replies, notes and resolutions of the merging tickets (in part), and the
		/// merging tickets are purged.  Events and exceptions are logged in the ticket log.
		/// </summary>
		/// <param name="actingAgentID">ID of the agent executing the merge</param>
		/// <param name="primaryTicketNumber">The primary ticket that all of the other tickets get merged to</param>
		/// <param name="mergingTicketNumbers">Tickets that will be merged onto the primary ticket</param>
		/// <returns>Any exceptions that occurred while performing the merge</returns>
		/// <exception cref="ArgumentNullException">mergingTicketNumbers must not be null</exception>
		/// <exception cref="Exception">Will throw exception if attempting to merge ticket to itself</exception>
		public static Exception[] MergeTickets(int actingAgentID, string primaryTicketNumber, params string[] mergingTicketNumbers)
		{
			if (mergingTicketNumbers == null) throw new ArgumentNullException("mergingTicketNumbers");
			foreach (string s in mergingTicketNumbers)
			{
				// Merging a ticket into itself is refused before any change, compared without
				// regard to case.
				if (String.Compare(s, primaryTicketNumber, true) == 0)
					throw new Exception("Cannot merge the ticket to itself.");
			}

			Ticket primaryTicket = TicketBase.Get(primaryTicketNumber);
			Ticket secondaryTicket;

			// start changing the primary ticket.  Note that we trash any dirty items in the primary ticket object during this operation
			Change_TicketRead_Clean(primaryTicket.TicketID);

			Agent a = (Agent)AgentBase.Get(actingAgentID);

			ArrayList exceptions = new ArrayList();

			foreach (string s in mergingTicketNumbers)
			{
				// Each secondary is merged in its own try. A failure leaves earlier merges done,
				// and the loop moves on. The failures are returned, not thrown.
				try
				{
					secondaryTicket = TicketBase.Get(s);

					// concat resolutions
					Change_TicketResolution(primaryTicket.TicketNumber, secondaryTicket.TicketNumber);

					// clean out ticket reads
					Change_TicketRead_Clean(secondaryTicket.TicketID);

					// concat notes
					Change_TicketNote(primaryTicket.TicketNumber, secondaryTicket.TicketNumber);

					// rejigger the log first so we don't have a bunch of logs associated with the secondary that have just been merged
					Change_TicketLog(primaryTicket.TicketNumber, secondaryTicket.TicketNumber);

					// change replies to point to primary
					Change_TicketReply(primaryTicket.TicketNumber, secondaryTicket.TicketNumber);

					// change tick stats to point to primary
					Change_TicketMicroStats(primaryTicket.TicketID, secondaryTicket.TicketID);
					
					// change ticket actionlogs to point to primary
					Change_TicketActionLog(primaryTicket.TicketNumber, secondaryTicket.TicketNumber);

					// The primary keeps the earliest open date and, if closed, the earliest
					// first-close time. The comparison uses values loaded before the loop, not
					// ones updated by earlier secondaries.
					if (secondaryTicket.OpenDate < primaryTicket.OpenDate)
					{
						// change primary open date to secondaryopendate
						Change_Ticket_OpenDate(primaryTicket.TicketNumber, secondaryTicket.OpenDate);
					}

					if (!primaryTicket.IsOpen &&
						secondaryTicket.InitialCloseTime != DateTime.MinValue &&
						secondaryTicket.InitialCloseTime < primaryTicket.InitialCloseTime)
					{
						// change primary closedate to secondaryclosedate
						Change_Ticket_CloseDate(primaryTicket.TicketNumber, secondaryTicket.InitialCloseTime);
					}

					// purge the secondary ticket
					DeleteTicket(secondaryTicket.TicketNumber, a.AgentID, true, false);

					// The delete and merge ticks are charged to the acting agent under the
					// secondary's former group and id.
					MicroStats.Tick_Deletes(secondaryTicket.GroupID, a.AgentID, secondaryTicket.TicketID);
					MicroStats.Tick_Merges(secondaryTicket.GroupID, a.AgentID, secondaryTicket.TicketID);

					// log merge on merged and primary tickets
					TicketLog.AddEntry(secondaryTicket.TicketNumber, "ticket merge", string.Format("This ticket was merged into ticket {0} by agent {1}", primaryTicket.TicketNumber, a.UserName));
					TicketLog.AddEntry(primaryTicket.TicketNumber, "ticket merge", string.Format("Ticket {0} was merged into this ticket by agent {1}", secondaryTicket.TicketNumber, a.UserName));
				}
				catch (Exception e)
				{
					exceptions.Add(e);
				}
			}

			// An empty array means every secondary merged without error.
			return exceptions.ToArray(typeof(Exception)) as Exception[];
		}

		private static DataTable ExecuteSql(string mssql, string mysql, ArrayList SqlParameters)
		{
			SqlParameter[] sqlParamArray = SqlParameters.ToArray(typeof(SqlParameter)) as SqlParameter[];
			using (DataLayerImpersonate impersonate = new DataLayerImpersonate())
			{
				DataSet ds = null;
				switch (EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						DataLayerGenerator_Settings.ConvertedMySqlDirectData mysqlquery = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(mysql, sqlParamArray);
						// For MySQL the statement text is used as given, with the converted
						// parameters.
						ds = MySQLDirectHelper.ExecuteDataset(new MySqlConnection(EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.DBSTRING), CommandType.Text, mysql, mysqlquery.parameters);
						break;
					default:
						ds = SqlHelper.ExecuteDataset(EvbeDex.SmarterTicket.Data.DataLayerGenerator_Settings.DBSTRING, CommandType.Text, mssql, sqlParamArray);
						break;
				}
				// Only a result with exactly one table is returned. Updates and deletes produce
				// none and yield null, which the callers ignore.
				return (null != ds) && (ds.Tables.Count == 1) ? ds.Tables[0] : null;
			}
		}

		/// <summary>
		/// This returns a fresh list for each statement, so parameters never carry over between
		/// queries.
		/// </summary>
		private static ArrayList ResetParams() { return new ArrayList(); }

		private static void Change_TicketResolution(string primaryTicketNumber, string secondaryTicketNumber)
		{
			string sqlquery;
			sqlquery = "select ResolutionText from SmarterTicket_TicketResolution where TicketNumber = @TicketNumber";

			ArrayList alist = ResetParams();
			alist.Add(new SqlParameter("@TicketNumber", primaryTicketNumber));
			string primaryResolution;
			// The primary's resolution, or empty, is joined to the secondary's with a newline. For
			// example, "Reboot" and "Reinstall" become "Reboot\nReinstall". The secondary's row is
			// then deleted. If the primary has no row, the secondary's row is moved to it instead.
			DataTable table = ExecuteSql(sqlquery, sqlquery, alist);
			bool primaryExists = table.Rows.Count > 0;
			if (table.Rows.Count > 0)
				primaryResolution = table.Rows[0]["ResolutionText"] as string;
			else
				primaryResolution = String.Empty;

			alist = ResetParams();
			alist.Add(new SqlParameter("@TicketNumber", secondaryTicketNumber));
			table = ExecuteSql(sqlquery, sqlquery, alist);
			if (table.Rows.Count > 0)
				primaryResolution = primaryResolution + "\n" + (table.Rows[0]["ResolutionText"] as string);

			if (primaryExists)
			{
				sqlquery = "update SmarterTicket_TicketResolution set ResolutionText = @ResolutionText where TicketNumber = @TicketNumber";
				alist = ResetParams();
				alist.Add(new SqlParameter("@TicketNumber", primaryTicketNumber));
				alist.Add(new SqlParameter("@ResolutionText", primaryResolution));
			}
			else
			{
				sqlquery = "update SmarterTicket_TicketResolution set TicketNumber = @TicketNumber where TicketNumber = @SecondaryTicketNumber";
				alist = ResetParams();
				alist.Add(new SqlParameter("@TicketNumber", primaryTicketNumber));
				alist.Add(new SqlParameter("@SecondaryTicketNumber", secondaryTicketNumber));
			}
			ExecuteSql(sqlquery, sqlquery, alist);

			alist = ResetParams();
			alist.Add(new SqlParameter("@TicketNumber", secondaryTicketNumber));
			// The secondary's resolution is removed once copied, so the purge finds nothing left
			// to delete.
			sqlquery = "delete from SmarterTicket_TicketResolution where TicketNumber = @TicketNumber";
			ExecuteSql(sqlquery, sqlquery, alist);
		}

		private static void Change_TicketRead_Clean(int ticketID)
		{
			string sqlquery;
			ArrayList alist = ResetParams();
			alist.Add(new SqlParameter("@TicketID", ticketID));
			sqlquery = "delete from SmarterTicket_TicketRead where TicketID = @TicketID";
			ExecuteSql(sqlquery, sqlquery, alist);
		}

		private static void Change_TicketNote(string primaryTicketNumber, string secondaryTicketNumber)
		{
			string sqlquery;
			sqlquery = "select NoteText from SmarterTicket_TicketNote where TicketNumber = @TicketNumber";

			ArrayList alist = ResetParams();
			alist.Add(new SqlParameter("@TicketNumber", primaryTicketNumber));
			string primaryNote;
			// Notes merge the same way as resolutions. The note of each ticket is joined with a
			// newline onto the primary and the secondary's row is deleted. If the primary has no
			// note, the secondary's row is moved to it instead.
			DataTable table = ExecuteSql(sqlquery, sqlquery, alist);
			bool primaryExists = table.Rows.Count > 0;
			if (table.Rows.Count > 0)
				primaryNote = table.Rows[0]["NoteText"] as string;
			else
				primaryNote = String.Empty;

			alist = ResetParams();
			alist.Add(new SqlParameter("@TicketNumber", secondaryTicketNumber));
			table = ExecuteSql(sqlquery, sqlquery, alist);
			if (table.Rows.Count > 0)
				primaryNote = primaryNote + "\n" + (table.Rows[0]["NoteText"] as string);

			if (primaryExists)
			{
				sqlquery = "update SmarterTicket_TicketNote set NoteText = @NoteText where TicketNumber = @TicketNumber";
				alist = ResetParams();
				alist.Add(new SqlParameter("@TicketNumber", primaryTicketNumber));
				alist.Add(new SqlParameter("@NoteText", primaryNote));
			}
			else
			{
				sqlquery = "update SmarterTicket_TicketNote set TicketNumber = @TicketNumber where TicketNumber = @SecondaryTicketNumber";
				alist = ResetParams();
				alist.Add(new SqlParameter("@TicketNumber", primaryTicketNumber));
				alist.Add(new SqlParameter("@SecondaryTicketNumber", secondaryTicketNumber));
			}
			ExecuteSql(sqlquery, sqlquery, alist);

			alist = ResetParams();
			alist.Add(new SqlParameter("@TicketNumber", secondaryTicketNumber));
			sqlquery = "delete from SmarterTicket_TicketNote where TicketNumber = @TicketNumber";
			ExecuteSql(sqlquery, sqlquery, alist);
		}

		private static void Change_TicketLog(string primaryTicketNumber, string secondaryTicketNumber)
		{
			string sqlquery;
			ArrayList alist = ResetParams();
			alist.Add(new SqlParameter("@PrimaryTicketNumber", primaryTicketNumber));
			alist.Add(new SqlParameter("@SecondaryTicketNumber", secondaryTicketNumber));
			// This reassigns every log row of the secondary to the primary number in one update.
			sqlquery = "update SmarterTicket_TicketLog set TicketNumber = @PrimaryTicketNumber where TicketNumber = @SecondaryTicketNumber";
			ExecuteSql(sqlquery, sqlquery, alist);
		}

		private static void Change_TicketReply(string primaryTicketNumber, string secondaryTicketNumber)
		{
			string sqlquery;
			ArrayList alist = ResetParams();
			alist.Add(new SqlParameter("@PrimaryTicketNumber", primaryTicketNumber));
			alist.Add(new SqlParameter("@SecondaryTicketNumber", secondaryTicketNumber));
			sqlquery = "update SmarterTicket_Reply set TicketNumber = @PrimaryTicketNumber where TicketNumber = @SecondaryTicketNumber";
			ExecuteSql(sqlquery, sqlquery, alist);
		}

		private static void Change_TicketMicroStats(int primaryTicketID, int secondaryTicketID)
		{
			string sqlquery;
			ArrayList alist = ResetParams();
			alist.Add(new SqlParameter("@PrimaryTicketID", primaryTicketID));
			alist.Add(new SqlParameter("@SecondaryTicketID", secondaryTicketID));
			// Stats are keyed by TicketID rather than number, so they follow the primary's id.
			sqlquery = "update SmarterTicket_MicroStats set TicketID = @PrimaryTicketID where TicketID = @SecondaryTicketID";
			ExecuteSql(sqlquery, sqlquery, alist);
		}

		private static void Change_TicketActionLog(string primaryTicketNumber, string secondaryTicketNumber)
		{
			string sqlquery;
			ArrayList alist = ResetParams();
			alist.Add(new SqlParameter("@PrimaryTicketNumber", primaryTicketNumber));
			alist.Add(new SqlParameter("@SecondaryTicketNumber", secondaryTicketNumber));
			sqlquery = "update SmarterTicket_ActionLog set TicketNumber = @PrimaryTicketNumber where TicketNumber = @SecondaryTicketNumber";
			ExecuteSql(sqlquery, sqlquery, alist);
		}

		private static void Change_Ticket_OpenDate(string ticketNumber, DateTime newOpenTime)
		{
			string sqlquery;
			ArrayList alist = ResetParams();
			alist.Add(new SqlParameter("@TicketNumber", ticketNumber));
			alist.Add(new SqlParameter("@NewOpenTime", newOpenTime));
			sqlquery = "update SmarterTicket_Ticket set OpenDate = @NewOpenTime where TicketNumber = @TicketNumber";
			ExecuteSql(sqlquery, sqlquery, alist);
		}

		private static void Change_Ticket_CloseDate(string ticketNumber, DateTime newCloseTime)
		{
			string sqlquery;
			ArrayList alist = ResetParams();
			alist.Add(new SqlParameter("@TicketNumber", ticketNumber));
			alist.Add(new SqlParameter("@NewCloseTime", newCloseTime));
			sqlquery = "update SmarterTicket_Ticket set InitialCloseTime = @NewCloseTime where TicketNumber = @TicketNumber";
			ExecuteSql(sqlquery, sqlquery, alist);
		}

		#region SearchInfo Class
		/// <summary>
		/// Type of time-based query
		/// </summary>
		public enum TimeQueryType
		{
			Hourly,
			Daily,
			Weekly,
			Monthly
		}
		/// <summary>
		/// Simple container to hold search information. Seems to make more sense than passing all these different parameters into functions;
		/// cleans up the code, and makes it easier to change one piece of seach functionality if need be.
		/// </summary>
		public class TicketSearchInfo
		{
			// Simple variables
			public string SearchString;
			public TicketSearchType SearchType;

			public int DepartmentID;
			public int GroupID;
			public int AgentID;
			/// <summary>
			/// MinValue means unset. When the range is used it is clamped into the database range.
			/// </summary>
			public DateTime StartDate = DateTime.MinValue;
			public DateTime EndDate = DateTime.MinValue;

			// Scondary variables that are affected by the type of search or will affect the query (are used by advanced search mostly)
			private SortByOptions sortBy = SortByOptions.NewestFirst;
			public SortByOptions SortBy
			{
				get
				{
					// The search type decides most options. Quick, single-field and date searches
					// force fixed values, and only Advanced honours what was set. SortBy is always
					// NewestFirst except for Advanced.
					if (SearchType == TicketSearchType.QuickSearch) return SortByOptions.NewestFirst;
					if (SearchType == TicketSearchType.Advanced) return sortBy;
					return SortByOptions.NewestFirst;
				}
				set { sortBy = value; }
			}

			private bool includeResolutions = false;
			public bool IncludeResolutions
			{
				get
				{
					// A quick search always looks in resolutions and notes, whatever was set.
					if (SearchType == TicketSearchType.QuickSearch) return true;
					else if (SearchType == TicketSearchType.Advanced) return includeResolutions;
					return false;
				}
				set { includeResolutions = value; }
			}

			private bool includeNotes = false;
			/// <summary>
			/// Search notes when performing text search
			/// </summary>
			public bool IncludeNotes
			{
				get
				{
					if (SearchType == TicketSearchType.QuickSearch) return true;
					else if (SearchType == TicketSearchType.Advanced) return includeNotes;
					return false;
				}
				set { includeNotes = value; }
			}

			private bool includeBodyText = false;
			/// <summary>
			/// Search body text when performing text search
			/// </summary>
			public bool IncludeBodyText
			{
				get
				{
					// A Body search always searches body text. Only Advanced otherwise honours the
					// stored flag.
					if (SearchType == TicketSearchType.Body) return true;
					else if (SearchType == TicketSearchType.Advanced) return includeBodyText;
					return false;
				}
				set { includeBodyText = value; }
			}

			private bool includeTicketNumber = false;
			/// <summary>
			/// Search ticket numbers when performing text search
			/// </summary>
			public bool IncludeTicketNumber
			{
				get
				{
					if (SearchType == TicketSearchType.QuickSearch || SearchType == TicketSearchType.TicketNumber) return true;
					else if (SearchType == TicketSearchType.Advanced) return includeTicketNumber;
					return false;
				}
				set { includeTicketNumber = value; }
			}

			private bool includeSubject = false;
			/// <summary>
			/// Search ticket subject when performing text search
			/// </summary>
			public bool IncludeSubject
			{
				get
				{
					if (SearchType == TicketSearchType.QuickSearch || SearchType == TicketSearchType.Subject) return true;
					else if (SearchType == TicketSearchType.Advanced) return includeSubject;
					return false;
				}
				set { includeSubject = value; }
			}
			private bool includeEmailAddress = false;
			/// <summary>
			/// Search from/to address fields when performing text search
			/// </summary>
			public bool IncludeEmailAddress
			{
				get
				{
					if(SearchType == TicketSearchType.QuickSearch || SearchType == TicketSearchType.EmailAddress) return true;
					else if (SearchType == TicketSearchType.Advanced) return includeEmailAddress;
					return false;
				}
				set { includeEmailAddress = value; }
			}

			private bool includeDateRange = false;
			/// <summary>
			/// Param to use if user wants to use a date range field in search criteria.
			/// Can be forced to be true in some searches (those ones should not have a chance to enter the search criteria for a date!)
			/// </summary>
			public bool IncludeDateRange
			{
				get
				{
					// A Date search always applies the range. Other non-advanced searches never
					// do.
					if (SearchType == TicketSearchType.Date) return true;
					if (SearchType == TicketSearchType.Advanced) return includeDateRange;
					return false;
				}
				set { includeDateRange = value; }
			}

			private bool includeDeletedItems = false;
			public bool IncludeDeletedItems
			{
				get
				{
					// Deleted items and resolution-only filtering are possible only in an Advanced
					// search.
					if (SearchType == TicketSearchType.Advanced) return includeDeletedItems;
					return false;
				}
				set { includeDeletedItems = value; }
			}

			private bool ticketsWithResolutionsOnly = false;
			public bool TicketsWithResolutionsOnly
			{
				get
				{
					if (SearchType == TicketSearchType.Advanced) return ticketsWithResolutionsOnly;
					return false;
				}
				set { ticketsWithResolutionsOnly = value; }
			}

			private  bool openTickets = false;
			public bool OpenTickets
			{
				get 
				{ 
					// Non-advanced searches include every state. An Advanced search with none set
					// returns all false.
					if(SearchType != TicketSearchType.Advanced) return true;
					return openTickets;
				}
				set { openTickets = value; }
			}
			
			private  bool waitingTickets = false;
			public bool WaitingTickets
			{
				get 
				{
					if (SearchType != TicketSearchType.Advanced) return true;
					return waitingTickets;
				}
				set { waitingTickets = value; }
			}

			private bool closedTickets = false;
			public bool ClosedTickets
			{
				get 
				{
					if (SearchType != TicketSearchType.Advanced) return true;
					return closedTickets;
				}
				set { closedTickets = value; }
			}
		}
		#endregion
	}
}
