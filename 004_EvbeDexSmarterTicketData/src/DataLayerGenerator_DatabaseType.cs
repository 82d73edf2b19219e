using CoreLab.MySql;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Enumeration used to specify the database type
	/// </summary>
	public enum DataLayerGenerator_DatabaseType
	{
		/// <summary>
		/// Use Microsoft Sql Server
		/// </summary>
		Microsoft_Sql_Server = 0,
		/// <summary>
		/// Use MySQL directly
		/// </summary>
		MySQLDirect = 1,
		/// <summary>
		/// Use MSDE database
		/// </summary>
		MSDE = 2
	}
}
