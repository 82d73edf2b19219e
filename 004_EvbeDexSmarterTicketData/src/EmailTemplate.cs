namespace EvbeDex.SmarterTicket.Data 
{
	#region Class - EmailTemplate

	/// <summary>
    /// This is a strongly typed object that represents a Email Template record
    /// as it is defined in the database.
    /// </summary>
	public class EmailTemplate : EmailTemplateBase
	{
		public EmailTemplate()
		{
		}
		
		#region Public Static Methods
		
		/// <summary>
		/// Shortcut function of EmailTemplateBase.GetListFromQuery() to return all EmailTemplates.
		/// </summary>
		public static EmailTemplate[] GetAll()
		{
			string query;
			
			// SQL Server and MSDE need the schema-qualified bracketed name; other databases use
			// the bare table name.
			if(DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				query = "select * from [dbo].[SmarterTicket_EmailTemplates]";
			}
			else
			{
				query = "select * from SmarterTicket_EmailTemplates";
			}
			return GetListFromQuery(query);
		}
		
		#endregion
	}
	#endregion
}
