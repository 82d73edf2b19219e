using System;
using System.Security.Cryptography;
using System.Collections;
using System.Web;
using CoreLab.MySql;
using System.Data;
using System.Data.SqlClient;
using EvbeDex.Common;
using Microsoft.ApplicationBlocks.Data;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>	
	/// The Department object is used to work with, to add or update the department
	/// for the application. The Department class inherits from the
	/// DepartmentBase class, which provides the basic implementation of reading and
	/// saving the object.
	/// </summary>
	[Serializable]
	public class Department : DepartmentBase
	{
		/// <summary>
		/// Default constructor - creates a new instance of the Department class.
		/// </summary>
		public Department()
		{
			AllowNewPopTickets = true;
		}

		/// <summary>
		/// Gets all departments, excluding deleted ones, ordered by name.
		/// </summary>
		/// <returns>An array of all the Department objects that are not deleted.</returns>
		public static Department[] GetAll()
		{
			// false value means departments flagged as deleted are excluded
			return GetAll(false);
		}

		/// <summary>
		/// Gets the department of a ticket based on the ticket number.
		/// </summary>
		/// <param name="ticketNumber">The number of the ticket to get the department for.</param>
		/// <returns>A Department object if found; null otherwise.</returns>
		public static Department GetByTicket(string ticketNumber)
		{
		    // A ticket reaches its department only through its group, so a ticket with no matching
		    // group gives null. Deleted departments are still returned.
		    string sSQLQuery = (DataLayerGenerator_Settings.IsSQLorMSDE) ? "SELECT [dbo].[SmarterTicket_Department].*\r\n" +
						"\t\t\t\tFROM     [dbo].[SmarterTicket_Ticket] INNER JOIN\r\n" +
						"\t\t\t\t\t\t [dbo].[SmarterTicket_AgentGroup] ON [dbo].[SmarterTicket_Ticket].GroupID = [dbo].[SmarterTicket_AgentGroup].GroupID INNER JOIN\r\n" +
						"\t\t\t\t\t\t [dbo].[SmarterTicket_Department] ON [dbo].[SmarterTicket_AgentGroup].DepartmentID = [dbo].[SmarterTicket_Department].DepartmentID\r\n" +
						"\t\t\t\tWHERE\t ([dbo].[SmarterTicket_Ticket].TicketNumber = @ticketnumber)" : "SELECT SmarterTicket_Department.*\r\n" +
						"\t\t\t\tFROM     SmarterTicket_Ticket INNER JOIN\r\n" +
						"\t\t\t\t\t\t SmarterTicket_AgentGroup ON SmarterTicket_Ticket.GroupID = SmarterTicket_AgentGroup.GroupID INNER JOIN\r\n" +
						"\t\t\t\t\t\t SmarterTicket_Department ON SmarterTicket_AgentGroup.DepartmentID = SmarterTicket_Department.DepartmentID\r\n" +
						"\t\t\t\tWHERE\t (SmarterTicket_Ticket.TicketNumber = @ticketnumber)";
			SqlParameter[] sqlParams = new SqlParameter[] { new SqlParameter("@ticketnumber", ticketNumber) };
			return GetItemFromQuery(sSQLQuery, sqlParams);
		}

		/// <summary>
		/// Gets all departments ordered by name.
		/// </summary>
		/// <param name="includeDeleted">If true, includes deleted departments.</param>
		/// <returns>An array of all the Department objects.</returns>
		public static Department[] GetAll(bool includeDeleted)
        {
            // With includeDeleted false the MySQL text is "select * from SmarterTicket_Department
            // where IsDeleted = 0 order by DepartmentName". With true, {0} is empty.
            string sSQLQuery = string.Format((DataLayerGenerator_Settings.IsSQLorMSDE) ? "select * from [dbo].[SmarterTicket_Department] {0} order by DepartmentName" : "select * from SmarterTicket_Department{0} order by DepartmentName", 
				(includeDeleted) ? string.Empty : " where IsDeleted = 0");
			return GetListFromQuery(sSQLQuery, new SqlParameter[0]);
		}

        /// <summary>
        /// Gets all of the departments that the agent has access to.
        /// </summary>
        /// <param name="agentId">The ID of the agent whose list to return.</param>
        /// <returns>An array of Department objects that the agent has access to. Never null.</returns>
        public static Department[] GetByAgentId(int agentId)
        {
            // Departments flagged as deleted are not filtered out here.
            string sSQLQuery = (DataLayerGenerator_Settings.IsSQLorMSDE) ? "SELECT [dbo].[SmarterTicket_Department].*\r\n" +
						"\t\t\t\tFROM     [dbo].[SmarterTicket_GroupAgentRelation] INNER JOIN\r\n" +
						"                         [dbo].[SmarterTicket_Agent] ON [dbo].[SmarterTicket_GroupAgentRelation].AgentID = [dbo].[SmarterTicket_Agent].AgentID INNER JOIN\r\n" +
						"                         [dbo].[SmarterTicket_Department] INNER JOIN\r\n" +
						"                         [dbo].[SmarterTicket_AgentGroup] ON [dbo].[SmarterTicket_Department].DepartmentID = [dbo].[SmarterTicket_AgentGroup].DepartmentID ON \r\n" +
						"                         [dbo].[SmarterTicket_GroupAgentRelation].GroupID = [dbo].[SmarterTicket_AgentGroup].GroupID\r\n" +
						"\t\t\t\tWHERE    ([dbo].[SmarterTicket_Agent].AgentID = @agentid)" :
						"SELECT SmarterTicket_Department.*\r\n" +
						"FROM SmarterTicket_Department\r\n" +
						"INNER JOIN SmarterTicket_AgentGroup ON SmarterTicket_Department.DepartmentID = SmarterTicket_AgentGroup.DepartmentID\r\n" +
						"INNER JOIN SmarterTicket_GroupAgentRelation ON SmarterTicket_GroupAgentRelation.GroupID = SmarterTicket_AgentGroup.GroupID\r\n" +
						"INNER JOIN SmarterTicket_Agent ON SmarterTicket_GroupAgentRelation.AgentID = SmarterTicket_Agent.AgentID\r\n" +
						"WHERE (SmarterTicket_Agent.AgentID = @agentid)";
            //Hashtable is used to join the results nicely
            System.Collections.Hashtable departmentHash = new System.Collections.Hashtable();
            foreach (Department department in GetListFromQuery(sSQLQuery, new SqlParameter("@agentid", agentId)))
            {
                // The join yields one row per group the agent belongs to, so keying by
                // DepartmentID keeps each department once. An agent in three groups of one
                // department gets a single entry for it.
                departmentHash[department.DepartmentID] = department;
            }
            Department[] departmentList = new Department[departmentHash.Count];
            int i = 0;
            // The array follows Hashtable order, not DepartmentName order. With no rows the result
            // is an empty array, never null.
            foreach (Department department in departmentHash.Values)
            {
                departmentList[i++] = department;
            }
            departmentHash.Clear();
            departmentHash = null;
            return departmentList;
        }

		/// <summary>
		/// Gets the department for the specified group ID.
		/// </summary>
		/// <returns>A Department object if found; null otherwise.</returns>
		public static Department GetByGroupId(int groupId)
		{
		    string sSQLQuery = (DataLayerGenerator_Settings.IsSQLorMSDE) ? "SELECT [dbo].[SmarterTicket_Department].*\r\n" +
						"\t\t\t\tFROM     [dbo].[SmarterTicket_Department] INNER JOIN\r\n" +
						"\t\t\t\t\t     [dbo].[SmarterTicket_AgentGroup] ON [dbo].[SmarterTicket_Department].DepartmentID = [dbo].[SmarterTicket_AgentGroup].DepartmentID\r\n" +
						"\t\t\t\tWHERE    ([dbo].[SmarterTicket_AgentGroup].GroupID = @groupid)" :
						"SELECT SmarterTicket_Department.*\r\n" +
						"FROM SmarterTicket_Department \r\n" +
						"INNER JOIN SmarterTicket_AgentGroup ON SmarterTicket_Department.DepartmentID = SmarterTicket_AgentGroup.DepartmentID\r\n" +
						"WHERE (SmarterTicket_AgentGroup.GroupID = @groupid)";
            return GetItemFromQuery(sSQLQuery, new SqlParameter("@groupid", groupId));
		}

		/// <summary>
		/// Marks a department as deleted. This is a soft-delete, as the record is not actually removed from the database.
		/// </summary>
		public static void DeleteDepartment(int departmentID)
		{
			Department d = Department.Get(departmentID);
			// Every call appends the suffix again, so deleting twice gives "Name (deleted)
			// (deleted)".
			d.DepartmentName = d.DepartmentName + " (deleted)";
			d.IsDeleted = true;
			// DeletionDate is stored in server local time.
			d.DeletionDate = DateTime.Now;
			d.Save();
		}

		/// <summary>
		/// Retrieves all AgentGroups that are within this department.
		/// </summary>
		public AgentGroup[] GetGroups()
		{
			return AgentGroup.GetByDepartment(this.DepartmentID);
		}

		/// <summary>
		/// Gets the average time it took for tickets to be responded to (in this department) by an agent in the given date range.
		/// </summary>
		public TimeSpan GetAverageResponseTime(DateTime startDate, DateTime endDate)
		{
			return GetAverageResponseTime(this.DepartmentID, startDate, endDate);
		}

		/// <summary>
		/// Gets the average time it took for tickets to be responded to (in this department) by an agent in the given date range.
		/// </summary>
		public static TimeSpan GetAverageResponseTime(int departmentID, DateTime startDate, DateTime endDate)
		{
			return GetAverageResponseTime(departmentID, startDate, endDate, false);
		}

		/// <summary>
		/// Gets the average time it took for tickets to be responded to (in this department) by an agent in the given date range.
		/// </summary>
		public static TimeSpan GetAverageResponseTime(int departmentID, DateTime startDate, DateTime endDate, bool includeDeleted)
		{
		    string sSQLQuery;
		    int iRet = 0;

		    // The MySQL check comes first and returns early, so the query below only runs for the
		    // other providers.
		    if (DataLayerGenerator_Settings.IsMySQLDirect)
            {
                // Only tickets with responsetime_sec above zero count, so tickets with no recorded
                // response do not pull the average down. opendate is start-inclusive and
                // end-exclusive, so 1 Jan 00:00 to 2 Jan 00:00 covers exactly one day.
                sSQLQuery = "select\t\tavg(SmarterTicket_Ticket.responsetime_sec) as avg_resp_sec\r\n" +
					"\t\t\t\t\tfrom\t\tSmarterTicket_Ticket inner join SmarterTicket_AgentGroup on SmarterTicket_Ticket.GroupID = SmarterTicket_AgentGroup.GroupID\r\n" +
					"\t\t\t\t\twhere\t\tSmarterTicket_Ticket.responsetime_sec > 0 and\r\n" +
					"\t\t\t\t\t\t\t\tSmarterTicket_AgentGroup.DepartmentID = @departmentid and\r\n" +
					"\t\t\t\t\t\t\t\topendate >= @startdate and\r\n" +
					"\t\t\t\t\t\t\t\topendate < @enddate";
                // The filter is appended after the last date condition and is joined to it with
                // AND.
                if (!includeDeleted)
                {
                    sSQLQuery += " and IsDeleted = 0";
                }
                MySqlConnection objCon = null;
                MySqlCommand cmd = null;
                MySqlDataReader reader = null;

                try
                {
                    // Create the DB connection, command, and structure
                    objCon = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
                    objCon.Open();
                    cmd = new MySqlCommand(sSQLQuery, objCon);
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add(new MySqlParameter("@departmentid", departmentID));
                    cmd.Parameters.Add(new MySqlParameter("@startdate", startDate));
                    cmd.Parameters.Add(new MySqlParameter("@enddate", endDate));

                    reader = cmd.ExecuteReader();

                    if (reader.Read())
                    {
                        try
                        {
                            // MySQL AVG can return a fractional value, which Convert.ToInt32
                            // rounds to even: 90.5 becomes 90 and 91.5 becomes 92. With no
                            // matching tickets AVG is NULL, the conversion throws, and the catch
                            // leaves iRet at 0.
                            iRet = Convert.ToInt32(reader["avg_resp_sec"]);
                        }
                        catch
                        {
                            // should not happen
                        }
                    }
                }
                finally
                {
                    // Each object is null-checked because an exception may come before later
                    // objects are created. They are released in reverse order of creation.
                    if (reader != null)
                    {
                        reader.Close();
                        reader.Dispose();
                    }
                    if (cmd != null)
                    {
                        cmd.Dispose();
                    }
                    if (objCon != null)
                    {
                        objCon.Close();
                        objCon.Dispose();
                    }
                }
                return TimeSpan.FromSeconds(iRet);
		    }

		    // The SQL Server text uses [dbo]-qualified names with aliases. The other text uses
		    // plain table names. Both keep the same filters and column alias.
		    sSQLQuery = (DataLayerGenerator_Settings.IsSQLorMSDE) ? 
            "select\tavg(TICKET.responsetime_sec) as avg_resp_sec\r\n" +
					"\t\t\t\t\tfrom\t\t[dbo].[SmarterTicket_Ticket] TICKET \r\n" +
					"\t\t\t\t\t\t\t\tinner join [dbo].[SmarterTicket_AgentGroup] GRP on TICKET.GroupID = GRP.GroupID\r\n" +
					"\t\t\t\t\twhere\t\tTICKET.responsetime_sec > 0 and\r\n" +
					"\t\t\t\t\t\t\t\tGRP.DepartmentID = @departmentid and\r\n" +
					"\t\t\t\t\t\t\t\topendate >= @startdate and\r\n" +
					"\t\t\t\t\t\t\t\topendate < @enddate" : 
            "select\t\tavg(SmarterTicket_Ticket.responsetime_sec) as avg_resp_sec\r\n" +
					"\t\t\t\t\tfrom\t\tSmarterTicket_Ticket inner join SmarterTicket_AgentGroup on SmarterTicket_Ticket.GroupID = SmarterTicket_AgentGroup.GroupID\r\n" +
					"\t\t\t\t\twhere\t\tSmarterTicket_Ticket.responsetime_sec > 0 and\r\n" +
					"\t\t\t\t\t\t\t\tSmarterTicket_AgentGroup.DepartmentID = @departmentid and\r\n" +
					"\t\t\t\t\t\t\t\topendate >= @startdate and\r\n" +
					"\t\t\t\t\t\t\t\topendate < @enddate";
            if (!includeDeleted)
            {
                sSQLQuery += " and IsDeleted = 0";
            }

		    using (new DataLayerImpersonate())
		    {
		        var reader = SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, sSQLQuery,
		                                             new SqlParameter("@departmentid", departmentID),
		                                             new SqlParameter("@startdate", startDate),
		                                             new SqlParameter("@enddate", endDate));

		        if (reader.Read())
		        {
		            try
		            {
		                // The unboxing cast succeeds only when the value is exactly an Int32. A
		                // NULL average, when no tickets match, throws here and leaves iRet at 0.
		                iRet = (int)reader["avg_resp_sec"];
		            }
		            catch
		            {
		                // should not happen
		            }
		        }
		        reader.Close();
		    }
		    // A zero TimeSpan means either an average of zero or no responded tickets in the
		    // range.
		    return TimeSpan.FromSeconds(iRet);
		}
	}
}
