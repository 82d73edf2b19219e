// Stand-in for the CoreLab MySQLDirect provider: the types the code calls, handed on to MySqlConnector.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Connector = MySqlConnector;

namespace CoreLab.Common
{
	/// <summary>
	/// The code imports this namespace; nothing in it is called.
	/// </summary>
	internal class NamespaceMarker
	{
	}
}

namespace CoreLab.MySql
{
	/// <summary>
	/// The provider's connection is an ADO.NET connection (a DbConnection). This stub class
	/// implements only IDisposable and wraps a MySqlConnector connection, so it cannot be passed
	/// where an IDbConnection or DbConnection is expected.
	/// </summary>
	public class MySqlConnection : IDisposable
	{
		internal readonly Connector.MySqlConnection inner;

		public MySqlConnection(string connectionString)
		{
			inner = new Connector.MySqlConnection(ToConnectorString(connectionString));
		}

		/// <summary>
		/// The code writes UNICODE=true for servers newer than 4.0; MySqlConnector knows no such key
		/// and takes the character set instead.
		/// </summary>
		internal static string ToConnectorString(string connectionString)
		{
			DbConnectionStringBuilder builder = new DbConnectionStringBuilder();
			builder.ConnectionString = connectionString;
			object unicode;
			if (builder.TryGetValue("unicode", out unicode))
			{
				builder.Remove("unicode");
				if (string.Equals(Convert.ToString(unicode), "true", StringComparison.OrdinalIgnoreCase))
					builder["CharacterSet"] = "utf8mb4";
			}
			return builder.ConnectionString;
		}

		public string ServerVersion { get { return inner.ServerVersion; } }

		public ConnectionState State { get { return inner.State; } }

		public void Open() { inner.Open(); }

		public void Close() { inner.Close(); }

		public void Dispose() { inner.Dispose(); }
	}

	public class MySqlParameter
	{
		public MySqlParameter(string parameterName, object value)
		{
			ParameterName = parameterName;
			Value = value;
		}

		public string ParameterName { get; set; }

		public object Value { get; set; }
	}

	public class MySqlParameterCollection : IEnumerable
	{
		readonly List<MySqlParameter> items = new List<MySqlParameter>();

		public MySqlParameter Add(MySqlParameter parameter)
		{
			items.Add(parameter);
			return parameter;
		}

		public MySqlParameter Add(string parameterName, object value)
		{
			return Add(new MySqlParameter(parameterName, value));
		}

		public IEnumerator GetEnumerator() { return items.GetEnumerator(); }
	}

	/// <summary>
	/// The provider's command is an ADO.NET DbCommand. This stub implements only IDisposable and
	/// keeps its own parameter list. BindParameters copies that list into the MySqlConnector
	/// command at each Execute call, so parameters added after a call take effect only on the next
	/// call.
	/// </summary>
	public class MySqlCommand : IDisposable
	{
		readonly Connector.MySqlCommand inner;
		readonly MySqlParameterCollection parameters = new MySqlParameterCollection();

		public MySqlCommand(string commandText, MySqlConnection connection)
		{
			inner = new Connector.MySqlCommand(commandText, connection.inner);
		}

		public CommandType CommandType
		{
			get { return inner.CommandType; }
			set { inner.CommandType = value; }
		}

		public MySqlParameterCollection Parameters { get { return parameters; } }

		/// <summary>
		/// The id the server gave the row of the last INSERT this command ran.
		/// </summary>
		public long InsertId { get { return inner.LastInsertedId; } }

		void BindParameters()
		{
			inner.Parameters.Clear();
			foreach (MySqlParameter p in parameters)
				inner.Parameters.AddWithValue(p.ParameterName, p.Value ?? DBNull.Value);
		}

		public int ExecuteNonQuery()
		{
			BindParameters();
			return inner.ExecuteNonQuery();
		}

		public object ExecuteScalar()
		{
			BindParameters();
			return inner.ExecuteScalar();
		}

		public MySqlDataReader ExecuteReader()
		{
			BindParameters();
			return new MySqlDataReader(inner.ExecuteReader());
		}

		public void Dispose() { inner.Dispose(); }
	}

	/// <summary>
	/// A reader over the rows a command returned; the code hands it on as IDataReader.
	/// </summary>
	public class MySqlDataReader : DbDataReader
	{
		readonly Connector.MySqlDataReader inner;

		internal MySqlDataReader(Connector.MySqlDataReader inner)
		{
			this.inner = inner;
		}

		public override object this[string name] { get { return inner[name]; } }
		public override object this[int ordinal] { get { return inner[ordinal]; } }
		public override int Depth { get { return inner.Depth; } }
		public override int FieldCount { get { return inner.FieldCount; } }
		public override bool HasRows { get { return inner.HasRows; } }
		public override bool IsClosed { get { return inner.IsClosed; } }
		public override int RecordsAffected { get { return inner.RecordsAffected; } }

		public override bool Read() { return inner.Read(); }
		public override bool NextResult() { return inner.NextResult(); }
		public override void Close() { inner.Close(); }

		protected override void Dispose(bool disposing)
		{
			if (disposing)
				inner.Dispose();
			base.Dispose(disposing);
		}

		public override bool GetBoolean(int ordinal) { return inner.GetBoolean(ordinal); }
		public override byte GetByte(int ordinal) { return inner.GetByte(ordinal); }
		public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override char GetChar(int ordinal) { return inner.GetChar(ordinal); }
		public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
		public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
		public override DateTime GetDateTime(int ordinal) { return inner.GetDateTime(ordinal); }
		public override decimal GetDecimal(int ordinal) { return inner.GetDecimal(ordinal); }
		public override double GetDouble(int ordinal) { return inner.GetDouble(ordinal); }
		public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
		public override float GetFloat(int ordinal) { return inner.GetFloat(ordinal); }
		public override Guid GetGuid(int ordinal) { return inner.GetGuid(ordinal); }
		public override short GetInt16(int ordinal) { return inner.GetInt16(ordinal); }
		public override int GetInt32(int ordinal) { return inner.GetInt32(ordinal); }
		public override long GetInt64(int ordinal) { return inner.GetInt64(ordinal); }
		public override string GetName(int ordinal) { return inner.GetName(ordinal); }
		public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
		public override string GetString(int ordinal) { return inner.GetString(ordinal); }
		public override object GetValue(int ordinal) { return inner.GetValue(ordinal); }
		public override int GetValues(object[] values) { return inner.GetValues(values); }
		public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal); }
		public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
		public override IEnumerator GetEnumerator() { return ((IEnumerable)inner).GetEnumerator(); }
	}
}
