/*
 * Runs parameterized queries against the app's MySQL database, with HELPDESK_DB overriding the
 * default connection string. Each call opens and closes its own connection.
 */
using System;
using MySqlConnector;

namespace EvbeDex.Tests.Shared
{
	/// <summary>Reads the web app's database (the one Config/SystemSettings.xml names) to check what a job stored.</summary>
	public static class Db
	{
		public static readonly string ConnectionString = Environment.GetEnvironmentVariable("HELPDESK_DB")
			?? "Server=127.0.0.1;Port=3306;Database=smarterticket;User ID=smarterticket;Password=smarterticket;CharSet=utf8mb4";

		public static object Scalar(string sql, params object[] nameValues)
		{
			using (MySqlConnection con = new MySqlConnection(ConnectionString))
			using (MySqlCommand cmd = new MySqlCommand(sql, con))
			{
				// Parameters come as name, value pairs; a trailing name without a value is
				// ignored.
				for (int i = 0; i + 1 < nameValues.Length; i += 2)
					cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
				con.Open();
				object o = cmd.ExecuteScalar();
				// SQL NULL is returned as null rather than DBNull.
				return o == DBNull.Value ? null : o;
			}
		}

		public static long Count(string sql, params object[] nameValues)
		{
			// Convert.ToInt64(null) is 0, so a missing row or a NULL value both count as 0.
			return Convert.ToInt64(Scalar(sql, nameValues));
		}

		public static int Execute(string sql, params object[] nameValues)
		{
			using (MySqlConnection con = new MySqlConnection(ConnectionString))
			using (MySqlCommand cmd = new MySqlCommand(sql, con))
			{
				for (int i = 0; i + 1 < nameValues.Length; i += 2)
					cmd.Parameters.AddWithValue((string)nameValues[i], nameValues[i + 1]);
				con.Open();
				return cmd.ExecuteNonQuery();
			}
		}
	}
}
