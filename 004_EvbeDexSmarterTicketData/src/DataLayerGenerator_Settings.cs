using System;
using System.Data.SqlClient;
using System.Collections;
using CoreLab.MySql;
using System.Data;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Contains settings for the data layer code generator.
	/// </summary>
	public class DataLayerGenerator_Settings
	{
		/// <summary>
		/// Is the data layer connecting using a MySql direct connection?
		/// </summary>
		public static bool IsMySQLDirect { get { return DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MySQLDirect; } }

		/// <summary>
		/// Is the data layer connecting to a SQL Server or a MSDE server?
		/// </summary>
		public static bool IsSQLorMSDE { get { return DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.Microsoft_Sql_Server || DataLayerGenerator_Settings.type == DataLayerGenerator_DatabaseType.MSDE; } }

		/// <summary>
		/// Used to converted the SqlParameters for a Sql Server query to Mysql parameters and the query to one
		/// that MySql Direct will understand.
		/// </summary>
		/// <param name="query">The query to convert.</param>
		/// <param name="parameters">The SqlParameters to convert.</param>
		/// <returns>A ConvertedMySqlDirectData data structure with the query and parameters.</returns>
		public static ConvertedMySqlDirectData ConvertParametersToMySQLDirect(string query, params SqlParameter[] parameters)
		{
			// Tabs become spaces, and the query is otherwise passed through unchanged, keeping the
			// parameter names.
			query = query.Replace( '\t', ' ' );
			
			ConvertedMySqlDirectData retVal = new ConvertedMySqlDirectData();
			
			ArrayList allParms = new ArrayList();
			
			foreach(SqlParameter p in parameters)
			{
				MySqlParameter myParam;

				// A null value is sent as DBNull.
				if (p.Value == null || p.Value == DBNull.Value)
				{
					myParam = new MySqlParameter(p.ParameterName, DBNull.Value);
				}
				else
				{
					// Booleans are sent as 1 or 0.
					if (p.DbType == DbType.Boolean)
						myParam = new MySqlParameter(p.ParameterName, ((bool)p.Value)? 1 : 0);
					else
						myParam = new MySqlParameter(p.ParameterName, p.Value);
				}
					
				allParms.Add(myParam);
			}
			
			// The parameters keep their input order. No parameters gives an empty array.
			retVal.parameters = (MySqlParameter[])allParms.ToArray(typeof(MySqlParameter));
			retVal.query = query;
			
			return retVal;
		}
		
		/// <summary>
		/// The locker object for the data layer.
		/// </summary>
		public static object ensureNoOtherSaves = new object();

		/// <summary>
		/// The database connection type.
		/// </summary>
		public static DataLayerGenerator_DatabaseType type = DataLayerGenerator_DatabaseType.Microsoft_Sql_Server;

		/// <summary>
		/// The database connection string.
		/// </summary>
		public static string DBSTRING
		{
			get
			{
				// This reads and writes Constants.SqlConString directly, so setting either one
				// changes both.
				return Constants.SqlConString;
			}
			
			set
			{
				Constants.SqlConString = value;
			}
		}

		/// <summary>
		/// Should the data layer use Windows Authentication when connecting to the database?
		/// </summary>
		public static bool useWindowsAuthentication = false;
		
		
		/// <summary>
		/// A structure to contain the SqlParameters and MySqlParamaters used in a database call.
		/// </summary>
		public class ConvertedMySqlDirectData
		{
			/// <summary>
			/// Both fields start out non-null, so an unfilled result still holds an empty array and
			/// an empty query.
			/// </summary>
			public MySqlParameter[]	parameters	= new MySqlParameter[] {};
			public string			query		= "";
		}
	}
}
