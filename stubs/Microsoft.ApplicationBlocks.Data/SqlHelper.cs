// Stand-in for the data access block's SqlHelper: the connection-string calls the code makes, run on System.Data.SqlClient.
using System;
using System.Data;
using System.Data.SqlClient;

namespace Microsoft.ApplicationBlocks.Data
{
	public sealed class SqlHelper
	{
		private SqlHelper()
		{
		}

		/// <summary>
		/// A command on the open connection; a parameter holding null is sent as DBNull.
		/// </summary>
		private static SqlCommand PrepareCommand(SqlConnection connection, CommandType commandType, string commandText, SqlParameter[] commandParameters)
		{
			SqlCommand cmd = new SqlCommand(commandText, connection);
			cmd.CommandType = commandType;
			if (commandParameters != null)
			{
				foreach (SqlParameter p in commandParameters)
				{
					if (p == null)
						continue;
					if (p.Value == null)
						p.Value = DBNull.Value;
					cmd.Parameters.Add(p);
				}
			}
			return cmd;
		}

		public static int ExecuteNonQuery(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();
				using (SqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters))
				{
					int result = cmd.ExecuteNonQuery();
					// The parameters are let go, so the caller may pass them again.
					cmd.Parameters.Clear();
					return result;
				}
			}
		}

		public static object ExecuteScalar(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();
				using (SqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters))
				{
					object result = cmd.ExecuteScalar();
					cmd.Parameters.Clear();
					return result;
				}
			}
		}

		/// <summary>
		/// The connection stays open while the reader is read and closes with it.
		/// </summary>
		public static SqlDataReader ExecuteReader(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			SqlConnection connection = new SqlConnection(connectionString);
			try
			{
				connection.Open();
				SqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters);
				SqlDataReader reader = cmd.ExecuteReader(CommandBehavior.CloseConnection);
				cmd.Parameters.Clear();
				return reader;
			}
			catch
			{
				connection.Close();
				throw;
			}
		}

		public static DataSet ExecuteDataset(string connectionString, CommandType commandType, string commandText, params SqlParameter[] commandParameters)
		{
			using (SqlConnection connection = new SqlConnection(connectionString))
			{
				connection.Open();
				using (SqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters))
				using (SqlDataAdapter adapter = new SqlDataAdapter(cmd))
				{
					DataSet ds = new DataSet();
					adapter.Fill(ds);
					cmd.Parameters.Clear();
					return ds;
				}
			}
		}
	}
}
