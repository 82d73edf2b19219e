/*
 * Reads and deletes issue classes in the SmarterTicket_IssueClass table, choosing the table name
 * form by IsSQLorMSDE. GetForDepartment matches issue classes to agent groups in memory rather
 * than in SQL, and it keeps the order the query produced.
 */
namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// This is an instance object for the IssueClass class.
	/// </summary>
	public class IssueClass : IssueClassBase
	{
		#region static class IssueClass
		/// <summary>
		/// This deletes a row from SmarterTicket_IssueClass by IssueClassID
		/// </summary>
		public static void Delete(int IssueClassID)
		{
			// Deletes the matching issue class row only; rows in other tables are not touched by
			// this statement.
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_IssueClass] where IssueClassID = @IssueClassID"
				: "delete from SmarterTicket_IssueClass where IssueClassID = @IssueClassID");
			System.Data.SqlClient.SqlParameter parameter;
			parameter = new System.Data.SqlClient.SqlParameter("@IssueClassID", IssueClassID);
			DataLayerShortcut.ExecuteNonQuery(qry, parameter);
		}
		#endregion

		public static IssueClass[] GetAll()
		{
			// Highest PriorityLevel comes first, and ties are broken alphabetically by
			// Description.
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_IssueClass] order by PriorityLevel desc, Description"
				: "select * from SmarterTicket_IssueClass order by PriorityLevel desc, Description");
			return IssueClass.GetListFromQuery(qry);
		}

		/// <summary>
		/// Keeps an issue class when its GroupID equals the GroupID of some group in the given
		/// department. For example, if groups 3 and 7 belong to department 2, issue classes with
		/// GroupID 3, 5 and 7 reduce to those with 3 and 7, still in priority order.
		/// </summary>
		public static IssueClass[] GetForDepartment(int deptID)
		{
			AgentGroup[] groups = AgentGroup.GetByDepartment(deptID);
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_IssueClass] order by PriorityLevel desc, Description"
				: "select * from SmarterTicket_IssueClass order by PriorityLevel desc, Description");
			IssueClass[] items = IssueClass.GetListFromQuery(qry);
			System.Collections.ArrayList results = new System.Collections.ArrayList(items.Length);
			foreach (IssueClass item in items)
			{
				bool add = false;
				// The cost of this nested scan grows with issue classes times groups; the break
				// stops at the first match, so each class is added at most once.
				foreach (AgentGroup group in groups)
				{
					if (item.GroupID == group.GroupID && group.DepartmentID == deptID)
					{
						add = true;
						break;
					}
				}
				if (add)
					results.Add(item);
			}
			return (IssueClass[])results.ToArray(typeof(IssueClass));
		}
	}
}
