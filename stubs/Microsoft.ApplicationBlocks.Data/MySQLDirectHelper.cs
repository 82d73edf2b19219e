// Stand-in for MySQLDirectHelper, SqlHelper's MySQL counterpart: runs its calls through the CoreLab.MySql stand-in.
using System;
using System.Data;
using CoreLab.MySql;

namespace Microsoft.ApplicationBlocks.Data
{
	public sealed class MySQLDirectHelper
	{
		private MySQLDirectHelper()
		{
		}

		private static MySqlCommand PrepareCommand(MySqlConnection connection, CommandType commandType, string commandText, MySqlParameter[] commandParameters)
		{
			MySqlCommand cmd = new MySqlCommand(commandText, connection);
			cmd.CommandType = commandType;
			if (commandParameters != null)
			{
				foreach (MySqlParameter p in commandParameters)
				{
					if (p != null)
						cmd.Parameters.Add(p);
				}
			}
			return cmd;
		}

		/// <summary>
		/// Runs on the caller's open connection, which the caller closes.
		/// </summary>
		public static MySqlDataReader ExecuteReader(MySqlConnection connection, CommandType commandType, string commandText, params MySqlParameter[] commandParameters)
		{
			MySqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters);
			return cmd.ExecuteReader();
		}

		/// <summary>
		/// One table per result set. A connection that is not open yet is opened here and closed
		/// again.
		/// </summary>
		public static DataSet ExecuteDataset(MySqlConnection connection, CommandType commandType, string commandText, params MySqlParameter[] commandParameters)
		{
			bool mustClose = connection.State != ConnectionState.Open;
			if (mustClose)
				connection.Open();
			try
			{
				DataSet ds = new DataSet();
				using (MySqlCommand cmd = PrepareCommand(connection, commandType, commandText, commandParameters))
				using (MySqlDataReader reader = cmd.ExecuteReader())
				{
					do
					{
						if (reader.FieldCount == 0)
							continue;
						DataTable table = ds.Tables.Add();
						for (int i = 0; i < reader.FieldCount; i++)
							table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
						object[] values = new object[reader.FieldCount];
						while (reader.Read())
						{
							reader.GetValues(values);
							table.Rows.Add(values);
						}
					} while (reader.NextResult());
				}
				return ds;
			}
			finally
			{
				if (mustClose)
					connection.Close();
			}
		}
	}
}
