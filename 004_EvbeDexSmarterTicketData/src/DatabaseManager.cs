/*
 * Brings the database schema up to MaxDatabaseVersion by running SQL scripts embedded in the
 * assembly, one version per loop pass, reading the current version from constant 1 and treating
 * any read failure as version 0. Each script is split on a marker, and each piece is run as a
 * statement, run with its errors ignored when prefixed by '*', or sent to ExecuteFunction when it
 * starts with '%%'. After the final script, default email templates and, if none exist, a default
 * department with two agent groups are created. ShrinkDatabase is a separate maintenance call that
 * does work only on SQL Server or MSDE.
 */
using System;
using System.IO;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using Microsoft.ApplicationBlocks.Data;

namespace EvbeDex.SmarterTicket.Data
{
    /// <summary>
    /// Manages database creation and upgrades.
    /// </summary>
    public class DatabaseManager
    {
		/// <summary>
		/// A protected constructor since this class primarily has
		/// static methods
		/// </summary>
        protected DatabaseManager()
        { }

        /// <summary>
        /// Gets the current database version number.  This is retrieved from the constants table, where the
        /// version number is now kept.
        /// </summary>
        public static int CurrentDatabaseVersion
        {
            get
            {
                // Any exception while reading constant 1, such as a missing row or table, yields
                // 0, so the upgrade loop starts with script DB_1.
                try
                {
                    EvbeDex.SmarterTicket.Data.Constant myThing = EvbeDex.SmarterTicket.Data.ConstantBase.Get(1);
                    return myThing.VersionNumber;
                }
                catch
                {
                    return 0;
                }
            }
        }

        /// <summary>
        /// The database version that the upgrade scripts bring the database up to.
        /// </summary>
		public static int MaxDatabaseVersion = 18;

		/// <summary>
		/// The last query that was run during an upgrade.
		/// </summary>
		public static string LastQuery = "";

		/// <summary>
		/// This splits up a string
		/// </summary>
		/// <param name="source">the thing to split up</param>
		/// <param name="splitby">what we're splitting it by</param>
		public static string[] Split(string source, string splitby)
		{
			for(char i = (char)256; i < 10240; i++)
				if (source.IndexOf(i) == -1)
				{
					source = source.Replace(splitby, new string(i, 1));
					return source.Split(i);
				}
			throw new Exception("Query file corrupted.");
		}

        /// <summary>
        /// Creates a database if necessary, then upgrades it.  It checks to see if there is a
        /// table called constants, if not, then it create the database.  Otherwise, it checks
        /// the version number currently in that table and executes all of the queries it needs
        /// to get it up to date.
        /// </summary>
        public static void CreateOrUpgradeDatabase()
        {
            // The parameterless overload always includes the sample data.
            CreateOrUpgradeDatabase(true);
        }
		
		/// <summary>
		/// Executes ether a database upgrade or creation
		/// </summary>
		public static void CreateOrUpgradeDatabase(bool includeSampleData)
		{
			// CurrentDatabaseVersion is re-read on every pass, so each pass applies exactly one
			// script. The loop ends only if each script raises the stored version number;
			// otherwise the same script would be run again.
			while(CurrentDatabaseVersion < MaxDatabaseVersion)
			{
                Stream query_stream = null;
                StreamReader query_reader = null;
				string upgrade_query = "";
				try
				{
					// The captured value later decides whether this pass ran the last script, even
					// if the stored version changes while the script runs.
					int thisVersion = CurrentDatabaseVersion; //Just in case someone else upgrades the database since we started

                    #region open the script
                    // The resource name uses current version plus one; for example, at version 5
                    // it loads DB_6_MySql.sql for MySQL Direct and DB_6.sql otherwise. If the
                    // resource is absent, the stream is null and the StreamReader constructor
                    // throws, ending the upgrade.
                    if (DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MySQLDirect)
                        query_stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EvbeDex.SmarterTicket.Data.Scripts.DB_" + (CurrentDatabaseVersion + 1).ToString() + "_MySql.sql");
                    else
                        query_stream = System.Reflection.Assembly.GetExecutingAssembly().GetManifestResourceStream("EvbeDex.SmarterTicket.Data.Scripts.DB_" + (CurrentDatabaseVersion + 1).ToString() + ".sql");
                    
                    query_reader = new StreamReader(query_stream);
					upgrade_query = query_reader.ReadToEnd();
					#endregion

					string[] queries = Split(upgrade_query, "GO/*!!!*/");
					// Queried once per script, not once per statement.
					bool isSql7 = CheckForSql7();
					foreach(string query in queries)
					{
						bool ignore_errors = false;
						string entry = query.Trim();
						// A directive piece is split on commas and passed whole, so index 0 holds
						// the "%%" token and index 1 the function name.
						if (entry.StartsWith("%%"))
						{
							ExecuteFunction(entry.Split(','));
							continue;
						}

						// The '*' marker is removed before execution so it never reaches the
						// server.
						if (entry.StartsWith("*") && entry.Length > 1)
						{
							ignore_errors = true;
							entry = entry.Substring(1);
						}
						try
						{
                            // Only the exact text "[bigint]" is rewritten; an unbracketed bigint
                            // is left as written.
                            if (isSql7)
                                entry = entry.Replace("[bigint]", "[int]");
							if (entry.Trim().Length > 0)
							{
								// Set before execution, so after a failure it still holds the
								// statement that failed.
								LastQuery = entry.Trim();
								// While the stored version is 6 (that is, while running DB_7),
								// every statement's error is swallowed whatever its marker. The
								// version is re-read per statement, so if a statement changes it,
								// later statements follow the new value.
								if (CurrentDatabaseVersion == 6)
								{
									try
									{
                                        DataLayerShortcut.ExecuteNonQuery(entry);
									}
									catch
									{}
								}
								else
                                    DataLayerShortcut.ExecuteNonQuery(entry);
							}
						}
						catch
						{
							// Errors from unmarked statements end this script and, through the
							// outer rethrow, the whole loop.
							if (!ignore_errors)
								throw;
						}
					}

					// Runs only after the script that started at MaxDatabaseVersion - 1 (17 with
					// the value 18) and only when includeSampleData is true. Templates are added
					// only when missing and the department only when none exist, so a repeat run
					// adds no duplicates.
					if (thisVersion == (MaxDatabaseVersion - 1) && includeSampleData)
					{
						CreateEmailTemplateDefaults();
						Department[] myDepts = Department.GetAll();
						if (myDepts.Length == 0)
							CreateDepartmentDefaults();
					}
				}
				catch(Exception e)
				{
					// The rethrow stops the loop, so later scripts are not attempted.
					e.ToString();
					throw;
				}
                finally
                {
                    // Runs on every pass, including failed ones, so each script's reader and
                    // stream are closed before the next is opened.
                    if (query_reader != null)
                        query_reader.Close();
                    if (query_stream != null)
                        query_stream.Close();
                }

			}

		}

		/// <summary>
		/// Expects parts laid out as [1] function name, [2] table, [3] column, [4] column
		/// definition suffix and [5] temporary column name, as the format strings below use them.
		/// Only "converttontext" (case-insensitive) does anything; other names and arrays with
		/// fewer than two parts are ignored.
		/// </summary>
		private static void ExecuteFunction(string[] parts)
		{
			if (parts.Length < 2)
				return;

			string functionName = parts[1];

			string[] queries = new string[] {};
			switch (functionName.ToLower(CultureInfo.InvariantCulture))
			{
				case "converttontext":
                    // MySQL Direct changes the column in place with a single MODIFY to longtext,
                    // appending parts[4].
                    if (DataLayerGenerator_Settings.IsMySQLDirect)
                    {
                        queries = new string[] {
                                                   "ALTER TABLE {2} MODIFY {3} longtext {4}"
						};

                        try
                        {
                            foreach (string q in queries)
                                DataLayerShortcut.ExecuteNonQuery(string.Format(q, parts));
                        }
                        catch (Exception e)
                        {
                            // Inside this branch IsMySQLDirect is true, so any error from the
                            // ALTER is swallowed.
                            if (!DataLayerGenerator_Settings.IsMySQLDirect)
                                throw e;
                        }

                    }

                    else
                    {
                        //Microsoft SQL version
                        int objectId = DataLayerShortcut.ExecuteScalar("select id from sysobjects where (xtype='U' and name=@name)",
                            new SqlParameter("@name", parts[2]));
                        // cdefault holds the object id of the column's default constraint, or 0
                        // when it has none.
                        int defaultId = DataLayerShortcut.ExecuteScalar("select cdefault from syscolumns where id=@tid and name=@name",
                            new SqlParameter("@name", parts[3]), new SqlParameter("@tid", objectId));

                        // SQL Server refuses to drop a column that has a default constraint, so
                        // the constraint's name is looked up and dropped first.
                        string defaultConstraint = "";
                        DataLayerImpersonate imp = new DataLayerImpersonate();
                        try
                        {
                            using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select name from sysobjects where parent_obj=@tid and id=@cdefault",
                                new SqlParameter("@tid", objectId), new SqlParameter("@cdefault", defaultId)))
                            {
                                if (reader.Read())
                                    defaultConstraint = reader["name"].ToString();
                                reader.Close();
                            }
                        }
                        finally
                        {
                            if (imp != null)
                                imp.Dispose();
                        }

                        if (defaultConstraint != null && defaultConstraint.Length > 0)
                            DataLayerShortcut.ExecuteNonQuery(string.Format("ALTER TABLE [dbo].[{0}] DROP CONSTRAINT [{1}]",parts[2], defaultConstraint));

                        // The type is changed by copying through the temporary column parts[5]:
                        // add it, copy data, drop the original, re-add the original name as ntext,
                        // then copy back. For example, parts
                        // "%%,ConvertToNText,Tickets,Body,NULL,Body_tmp" first run "ALTER TABLE
                        // [dbo].[Tickets] ADD Body_tmp ntext NULL;".
                        queries = new string[] {
                                                   "ALTER TABLE [dbo].[{2}] ADD {5} ntext {4};",
                                                   "UPDATE      [dbo].[{2}] set {5} = {3};",
                                                   "ALTER TABLE [dbo].[{2}] DROP COLUMN {3};",
                                                   "ALTER TABLE [dbo].[{2}] ADD {3} ntext {4};",
                                                   "UPDATE      [dbo].[{2}] set {3} = {5};"
                                               };


                        foreach (string q in queries)
                            DataLayerShortcut.ExecuteNonQuery(string.Format(q, parts));

                        // The temporary column may have received a default from parts[4]; that
                        // constraint is found and dropped the same way before the column itself is
                        // dropped.
                        defaultId = DataLayerShortcut.ExecuteScalar("select cdefault from syscolumns where id=@tid and name=@name",
                            new SqlParameter("@name", parts[5]), new SqlParameter("@tid", objectId));

                        defaultConstraint = "";
                        imp = new DataLayerImpersonate();
                        try
                        {
                            using (SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select name from sysobjects where parent_obj=@tid and id=@cdefault",
                                new SqlParameter("@tid", objectId), new SqlParameter("@cdefault", defaultId)))
                            {
                                if (reader.Read())
                                    defaultConstraint = reader["name"].ToString();
                                reader.Close();
                            }
                        }
                        finally
                        {
                            if (imp != null)
                                imp.Dispose();
                        }

                        if (defaultConstraint != null && defaultConstraint.Length > 0)
                            DataLayerShortcut.ExecuteNonQuery(string.Format("ALTER TABLE [dbo].[{0}] DROP CONSTRAINT [{1}]",parts[2], defaultConstraint));

                        DataLayerShortcut.ExecuteNonQuery(string.Format("ALTER TABLE [dbo].[{2}] DROP COLUMN {5};", parts));
                    }
					break;
			}
		}

		private static bool CheckForSql7()
		{
			bool retVal = false;
			if (DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				string version = "";
				DataLayerImpersonate imp = new DataLayerImpersonate();
				try
				{
					using(SqlDataReader reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select @@Version as ver"))
					{
						if(reader.Read())
							version = reader["ver"].ToString();
					}
				}
				finally
				{
					if (imp != null)
						imp.Dispose();
				}

				if (version.ToLower(CultureInfo.InvariantCulture).IndexOf(" 7.00.") != -1)
					retVal = true;
			}

			return retVal;
		}

		/// <summary>
		/// An exception from Get is taken to mean the template is missing; a default is then built
		/// and saved. Existing templates are left unchanged.
		/// </summary>
		private static void CreateEmailTemplateDefaults()
		{
			EmailTemplate template = null;
			try
			{
				template = EmailTemplateBase.Get("GetTickets");
			}
			catch
			{
				// create it

				template = new EmailTemplate();
				template.TemplateName = "GetTickets";

				template.TemplateSubject = "All Tickets";
				template.TemplateBody = "As requested, here is a list of all tickets you have submitted.  You may click on a ticket to get more information about it.<br><br>[%TicketList%]";
				template.TemplateIsHTML = true;
				template.Save();
			}


			try
			{
				template = null;
				template = EmailTemplateBase.Get("AutoClose");
			}
			catch
			{
				// create it

				template = new EmailTemplate();
				template.TemplateName = "AutoClose";

				template.TemplateSubject = "[%TicketNumber%] Your ticket has been closed";
				template.TemplateBody = "Your ticket (number [%TicketNumber%]) has been closed.  However, if you reply to this message with the ticket number in the subject (including the brackets), it will reopen the issue.<br><br>This is just a notification.  No action is required on your part.";
				template.TemplateIsHTML = true;
				template.Save();
			}
		}

		/// <summary>
		/// The department is saved first so its DepartmentID exists for the groups. It is saved
		/// again after the Level 1 group is saved, so FrontLineGroupID points at that group. Level
		/// 2 belongs to the department but is not its front line.
		/// </summary>
		private static void CreateDepartmentDefaults()
		{
			Department department = new Department();
			department.AutoRespMessage = "<p>Thank you for submitting a ticket to support. \r\nYour ticket number is #TICKETNUMBER#.</p>\r\n<p>Please keep this ticket number for your records and include it in the subject (including brackets) of all future emails regarding this issue.</p>\r\n<p>Thank You,<br>\r\nSupport Staff</p>";
			department.AutoRespTime_min = 480;
			department.DepartmentName = "Support";
			department.DontAutorespond = true;
			department.EmailAddress = "youraddress@yourdomain.com";
			department.EmailPassword = "password";
			department.EmailServer = "mail.yourdomain.com";
			department.EmailSMTPServer = "mail.yourdomain.com";
			department.EmailUserName = "youraddress";
			department.FrontLineGroupID = 0;
			department.IsDeleted = false;
			department.UseSmtpAuth = false;
			department.VisibleToCustomers = true;
			department.AllowNewPopTickets = true;
			department.Save();

			AgentGroup agentGroup = new AgentGroup();
			agentGroup.DepartmentID = department.DepartmentID;
			agentGroup.GroupName = "Level 1";
			agentGroup.GroupDescription = "General support box";
			agentGroup.IsDeleted = false;
			agentGroup.GroupAlertAddress = "";
			agentGroup.GroupAlertOption = 0;
			agentGroup.Save();

			department.FrontLineGroupID = agentGroup.GroupID;
			department.Save();

			agentGroup = new AgentGroup();
			agentGroup.DepartmentID = department.DepartmentID;
			agentGroup.GroupName = "Level 2";
			agentGroup.GroupDescription = "Escalated support issues";
			agentGroup.IsDeleted = false;
			agentGroup.GroupAlertAddress = "";
			agentGroup.GroupAlertOption = 0;
			agentGroup.Save();
		}

        /// <summary>
        /// Shrinks the database.
        /// </summary>
        public static void ShrinkDatabase()
        {
            // The impersonation covers the whole operation; for any database type other than SQL
            // Server or MSDE nothing is run.
            DataLayerImpersonate imp = new DataLayerImpersonate();
            try
            {
                if (DataLayerGenerator_Settings.IsSQLorMSDE)
                {
                    SqlConnection db = null;
                    try
                    {
                        // open connection to DB
                        db = new SqlConnection(DataLayerGenerator_Settings.DBSTRING);
                        db.Open();
        
                        // get the database name from the connection
                        HelperClasses.ConnectionString conStr = HelperClasses.ConnectionString.Parse(DataLayerGenerator_Settings.DBSTRING);
        
                        // shrink the database
                        SqlCommand sqlCmd = new SqlCommand();
                        sqlCmd.Connection = db;
                        // The name comes from Initial Catalog, with ']' doubled so it stays inside
                        // the bracketed identifier; a null catalog gives an empty name. The 10 is
                        // the target percentage of free space left after shrinking.
                        sqlCmd.CommandText = "DBCC SHRINKDATABASE ([" + (conStr.InitialCatalog ?? "").Replace("]", "]]") + "], 10)";
                        sqlCmd.CommandType = CommandType.Text;
                        // Allows up to 600 seconds, since shrinking can run far longer than a
                        // normal command.
                        sqlCmd.CommandTimeout = 600;
                        sqlCmd.ExecuteNonQuery();
                    }
                    finally
                    {
                        if (db != null)
                            db.Close();
                    }
                }
            }
            finally
            {
                if (imp != null)
                    imp.Dispose();
            }
        }
    }
}
