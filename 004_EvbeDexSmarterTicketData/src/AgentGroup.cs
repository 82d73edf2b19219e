/*
 * Queries and updates agent groups. Each method picks SQL text for SQL Server/MSDE (with [dbo]
 * prefixes) or for other databases from DataLayerGenerator_Settings, then hands it to the base
 * class's GetListFromQuery. Deletion is soft: a deleted group is flagged and renamed, and the list
 * methods hide flagged rows unless includeDeleted is true. The response-time average reads ticket
 * rows directly, through the MySQL provider when IsMySQLDirect is set and through SqlHelper
 * otherwise.
 */
using System;
using System.Data;
using System.Xml.Serialization;
using System.Xml.Xsl;
using System.Data.SqlClient;
using Microsoft.ApplicationBlocks.Data;
using CoreLab.MySql;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Custom table class.
	/// </summary>
	public class AgentGroup : AgentGroupBase
	{
		public AgentGroup()
        {
        }
        /// <summary>
        /// Delegates to Agent.GetByGroupID with this instance's GroupID, so the group must already
        /// carry its ID.
        /// </summary>
        public Agent[] GetAgents()
        {
            return Agent.GetByGroupID(this.GroupID);
        }
        /// <summary>
        /// The default overload excludes soft-deleted groups.
        /// </summary>
        public static AgentGroup[] GetAll()
        {
            return(AgentGroup.GetAll(false));
        }

        public static AgentGroup[] GetAll(bool includeDeleted)
        {
            string sqlAll;

            if (DataLayerGenerator_Settings.IsSQLorMSDE)
                sqlAll = "select * from [dbo].[SmarterTicket_AgentGroup] {0} order by GroupName";
            else
                sqlAll = "select * from SmarterTicket_AgentGroup {0} order by GroupName";

            // The {0} slot takes either nothing or a WHERE clause. For example, includeDeleted
            // false gives "... SmarterTicket_AgentGroup  where IsDeleted = 0 order by GroupName".
            sqlAll = String.Format(sqlAll, (includeDeleted ? string.Empty : " where IsDeleted = 0"));

            // The query needs no parameters; the empty array keeps the same GetListFromQuery call
            // shape as the filtered queries.
            return AgentGroup.GetListFromQuery(sqlAll, new SqlParameter[0]);
        }

        public static AgentGroup[] GetByDepartment(int departmentID)
        {
            return (GetByDepartment(departmentID, false));
        }

        public static AgentGroup[] GetByDepartment(int departmentID, bool includeDeleted)
        {
            string sqlByDept;

            if (DataLayerGenerator_Settings.IsSQLorMSDE)
                sqlByDept = "select * from [dbo].[SmarterTicket_AgentGroup] where DepartmentID=@departmentid{0} order by GroupName";
            else
                sqlByDept = "select * from SmarterTicket_AgentGroup where DepartmentID=@departmentid{0} order by GroupName";

            // Here the slot follows an existing WHERE, so the filter starts with "and" rather than
            // "where".
            sqlByDept = String.Format(sqlByDept, (includeDeleted ? string.Empty : " and IsDeleted = 0"));

            SqlParameter paramDeptID = new SqlParameter("@departmentid", departmentID);

            return (AgentGroup.GetListFromQuery(sqlByDept, new SqlParameter[] { paramDeptID }));
        }

        /// <summary>
        /// Soft delete: the row stays in the table with IsDeleted set, DeletionDate stamped and "
        /// (deleted)" appended to the name, so "Sales" becomes "Sales (deleted)". Default queries
        /// then skip it. The suffix is appended on each call.
        /// </summary>
        public static void DeleteGroup(int groupID)
        {
            AgentGroup grp = AgentGroup.Get(groupID);
            grp.IsDeleted = true;
            grp.DeletionDate = DateTime.Now;
            grp.GroupName = grp.GroupName + " (deleted)";
            grp.Save();
        }

        /// <summary>
        /// Agent choice is left entirely to AssignmentHelper.GetBestAgent; the instance overload
        /// below only supplies its own GroupID.
        /// </summary>
        public static Agent GetAvailableAgent(int groupId)
        {
            return AssignmentHelper.GetBestAgent(groupId);
        }

        public Agent GetAvailableAgent()
        {
            return AgentGroup.GetAvailableAgent(this.GroupID);
        }

        /// <summary>
        /// Defaults are inclusive true and deleted groups excluded.
        /// </summary>
        public static AgentGroup[] GetByAgent(int agentID)
        {
            return (AgentGroup.GetByAgent(agentID, true));
        }
        public static AgentGroup[] GetByAgent(int agentID, bool inclusive)
        {
            return (AgentGroup.GetByAgent(agentID, inclusive, false));
        }
        public static AgentGroup[] GetByAgent(int agentID, bool inclusive, bool includeDeleted)
        {
            //The 'inclusive' flag is retained for backwards-compatibility, but is not currently implemented.
            string sqlByAgent;
            if (DataLayerGenerator_Settings.IsSQLorMSDE)
                sqlByAgent = @"SELECT     GRP.*
				FROM         [dbo].[SmarterTicket_AgentGroup] GRP INNER JOIN
							[dbo].[SmarterTicket_GroupAgentRelation] REL ON GRP.GroupID = REL.GroupID
				WHERE     (REL.AgentID = @agentid)";
            else
                sqlByAgent = @"SELECT     GRP.*
				FROM         SmarterTicket_AgentGroup GRP INNER JOIN
							SmarterTicket_GroupAgentRelation REL ON GRP.GroupID = REL.GroupID
				WHERE     (REL.AgentID = @agentid)";
            
            // This is appended after the closing parenthesis of the WHERE clause, so it is
            // combined with the agent condition by AND.
            if (!includeDeleted)
                sqlByAgent += " and IsDeleted = 0";

            SqlParameter paramAgentID = new SqlParameter("@agentid", agentID);

            return (AgentGroup.GetListFromQuery(sqlByAgent, new SqlParameter[]{paramAgentID}));
        }

        /// <summary>
        /// Returns the average of nonzero ResponseTime_Sec, in whole seconds, over the group's
        /// tickets opened within the department's AutoRespTime_min window. TimeSpan.MinValue means
        /// "no data": it comes back when no ticket qualifies and AVG yields NULL, so callers must
        /// test for it before using the value.
        /// </summary>
        public static TimeSpan GetAverageResponseTime(AgentGroup group, Department dept)
        {
            TimeSpan ts = TimeSpan.MinValue;
            DateTime start = DateTime.Now;
            // The window starts at now minus AutoRespTime_min minutes. With 30, a ticket opened 20
            // minutes ago counts and one opened 45 minutes ago does not.
            start = start.AddMinutes(dept.AutoRespTime_min * -1);
			if(DataLayerGenerator_Settings.IsMySQLDirect)
			{
				// The ResponseTime_Sec > 0 condition leaves zero values out of the average.
				string sqlResponseTie = @"select avg(ResponseTime_Sec) as average
					from SmarterTicket_Ticket
					where ResponseTime_Sec > 0
					and OpenDate > @starttime
					and GroupID = @groupid";
				MySqlParameter paramStart = new MySqlParameter("@starttime", start);
				MySqlParameter paramGroupid = new MySqlParameter("@groupid", group.GroupID);
				MySqlConnection cn = null;
				MySqlCommand cmd = null;
				MySqlDataReader rdr = null;
				try
				{
					cn = new  MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					cn.Open();
					cmd = new MySqlCommand(sqlResponseTie, cn);                   
					cmd.CommandType = CommandType.Text;
					cmd.Parameters.Add(paramStart);
					cmd.Parameters.Add(paramGroupid);
					rdr = cmd.ExecuteReader();
					// AVG over no rows still returns one row, holding NULL, so the DBNull test
					// rather than Read alone decides whether ts is set.
					if (rdr.Read() && rdr["average"] != DBNull.Value)					
						ts = new TimeSpan(0,0,0, Convert.ToInt32(rdr["average"]),0);
				}
				finally
				{
					// Closes the reader, command and connection in reverse order of creation; each
					// null check covers a failure that happened before that object was made.
					if(null != rdr)
					{
						rdr.Close();
						rdr.Dispose();
					}
					if (null != cmd)
						cmd.Dispose();
					if (null != cn)
					{
						cn.Close();
						cn.Dispose();
					}
				}
			}
			else
			{
				string sqlResponseTime;
				if(DataLayerGenerator_Settings.IsSQLorMSDE)
					sqlResponseTime = @"select avg(ResponseTime_Sec) as average
					from [dbo].[SmarterTicket_Ticket]
					where ResponseTime_Sec > 0
					and OpenDate > @starttime
					and GroupID = @groupid";
				else
					sqlResponseTime= @"select avg(ResponseTime_Sec) as average
					from SmarterTicket_Ticket
					where ResponseTime_Sec > 0
					and OpenDate > @starttime
					and GroupID = @groupid";
            
				SqlParameter paramStart = new SqlParameter("@starttime", start); 
				SqlParameter paramGroupid = new SqlParameter("@groupid", group.GroupID);

				// The SqlHelper call runs inside a DataLayerImpersonate scope that ends with the
				// using block.
				using (DataLayerImpersonate launch = new DataLayerImpersonate())
				{
					using (SqlDataReader datareader = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, sqlResponseTime, new SqlParameter[]{paramStart, paramGroupid}))
					{
						if(datareader.Read() && datareader["average"] != DBNull.Value)
							ts = new TimeSpan(0,0,0, Convert.ToInt32(datareader["average"]), 0);
						datareader.Close();
					}
				}
			}
            return (ts);
        }
        /// <summary>
        /// Gets or sets the Alert Option in an enumerated format.
        /// </summary>
        public GroupAlertOptions AlertOption
        {
            get
            {
                // Maps the stored Int16 GroupAlertOption to and from the GroupAlertOptions enum by
                // plain casts, so stored numbers must match enum values.
                return (GroupAlertOptions)this.GroupAlertOption;
            }
            set
            {
                this.GroupAlertOption = (Int16)value;
            }
        }
    }
}
