/*
 * Reads and deletes knowledge base categories in SmarterTicket_KBCategory, where each row points
 * to its parent through ParentCategoryID. The table name form follows IsSQLorMSDE.
 */
namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// This is an instance object for the KBCategory class.
	/// </summary>
	public class KBCategory : KBCategoryBase
	{
		public static KBCategory[] GetAll()
		{
			// Ordering by ParentCategoryID and then Title places siblings next to each other,
			// sorted alphabetically.
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBCategory] order by ParentCategoryID, Title"
				: "select * from SmarterTicket_KBCategory order by ParentCategoryID, Title");
			return KBCategory.GetListFromQuery(qry);
		}

		/// <summary>
		/// Returns only the direct children of this category, one level down, by matching
		/// ParentCategoryID to this object's CategoryID.
		/// </summary>
		public KBCategory[] GetChildren()
		{
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBCategory] where ParentCategoryID=@categoryid order by ParentCategoryID, Title"
				: "select * from SmarterTicket_KBCategory where ParentCategoryID=@categoryid order by ParentCategoryID, Title");
			System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																										  new System.Data.SqlClient.SqlParameter("@categoryid", CategoryID)
																									  };
			return KBCategory.GetListFromQuery(qry, parameters);
		}

		/// <summary>
		/// Removes only this category's row; child categories whose ParentCategoryID points at it,
		/// and articles with its CategoryID, are not changed by this statement.
		/// </summary>
		public static void Delete(int categoryID)
		{
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_KBCategory] where CategoryID = @categoryid"
				: "delete from SmarterTicket_KBCategory where CategoryID = @categoryid");
			System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																										  new System.Data.SqlClient.SqlParameter("@categoryid", categoryID)
																									  };
			DataLayerShortcut.ExecuteNonQuery(qry, parameters);
		}
	}
}
