using System;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	/// <summary>
	/// Database connection string helper class - can be used to manually create full ConnectionStrings
	/// in more of an object-oriented package
	/// </summary>
	public class ConnectionString : ICloneable
	{
		/// <summary>
		/// The database type to make the connection with
		/// </summary>
		public Data.DataLayerGenerator_DatabaseType DatabaseType = Data.DataLayerGenerator_DatabaseType.Microsoft_Sql_Server;
		/// <summary>
		/// The database catalog 
		/// </summary>
		public string InitialCatalog = String.Empty;
		/// <summary>
		/// The database source (server)
		/// </summary>
		public string DataSource = String.Empty;
		/// <summary>
		/// The database username
		/// </summary>
		public string UserID = String.Empty;
		/// <summary>
		/// The username password
		/// </summary>
		public string Password = String.Empty;
		/// <summary>
		/// If the user ID is a local windows account, set this to true to have it authenticate through windows credentials
		/// </summary>
		public string IntegratedSecurity = String.Empty;
		/// <summary>
		/// The database network port
		/// </summary>
		public string Port = String.Empty;
		/// <summary>
		/// If the connection should be made in unicode (default is false)
		/// </summary>
		public bool UseUnicode = false;

		/// <summary>
		/// Default constructor
		/// </summary>
		public ConnectionString()
		{
		}

		/// <summary>
		/// Parameterized constructor
		/// </summary>
		/// <param name="dbType">DataLayerGenerator_DatabaseType enum specifying the type of database to connect to</param>
		/// <param name="initialCatalog">The database catalog name</param>
		/// <param name="dataSource">The data source name (server)</param>
		/// <param name="userID">The username to gain access to the database</param>
		/// <param name="password">The password to gain access to the database</param>
		/// <param name="useUnicode">true if the connection should be made with unicode, false otherwise</param>
		public ConnectionString(Data.DataLayerGenerator_DatabaseType dbType, string initialCatalog, string dataSource, string userID, string password, bool useUnicode)
		{
			UseUnicode = useUnicode;
			DatabaseType = dbType;
			InitialCatalog = initialCatalog;
			DataSource = dataSource;
			UserID = userID;
			Password = password;

			if ((DatabaseType == Data.DataLayerGenerator_DatabaseType.MSDE || DatabaseType == Data.DataLayerGenerator_DatabaseType.Microsoft_Sql_Server) && UserID.IndexOf("\\") > 0)
				IntegratedSecurity = "SSPI";
			else
				IntegratedSecurity = String.Empty;
		}

		/// <summary>
		/// Gets a representation of a ConnectionString based on each database connection variable
		/// </summary>
		/// <returns>String with the combined connection string variables</returns>
		public override string ToString()
		{
			// The Port field is not passed on; a port reaches the output only when it is written
			// into DataSource.
			return GenerateConnectionString(DatabaseType, InitialCatalog, DataSource, UserID, Password, IntegratedSecurity, UseUnicode);
		}

		/// <summary>
		/// Static way to manually generate a connection string based on each individual
		/// connection string component
		/// </summary>
		/// <param name="dbType">DataLayerGenerator_DatabaseType enum specifying the type of database to generate connection string for</param>
		/// <param name="initialCatalog">The database catalog name</param>
		/// <param name="dataSource">The data source name (server)</param>
		/// <param name="userID">The username to gain access to the database</param>
		/// <param name="password">The password to gain access to the database</param>
		/// <param name="integratedSecurity">Set to SSPI 'is local windows account' in whatever string is passed</param>
		/// <param name="useUnicode">true if the connection should be made with unicode, false otherwise</param>
		/// <returns>The fully generated connection string</returns>
		public static string GenerateConnectionString(Data.DataLayerGenerator_DatabaseType dbType, string initialCatalog, string dataSource, string userID, string password, string integratedSecurity, bool useUnicode)
		{
			// MSDE and SQL Server output differ only in the semicolon after Integrated Security. A
			// null integratedSecurity throws for those types.
			if (dbType == Data.DataLayerGenerator_DatabaseType.MySQLDirect)
			{
				string unicodeValue = "";
				if (useUnicode)
					unicodeValue = ";UNICODE=true";

				// Exactly two pieces are taken as server and port, e.g. "db1:3306" gives
				// SERVER=db1 and PORT=3306. Any other count keeps DataSource whole.
				string[] splitServerPort = dataSource.Split(new char[] { ',', ';', ':' });
				if (splitServerPort.Length == 2)
					return String.Format("SERVER={1};DATABASE={0};PORT={4};USER={2};PASSWORD={3}{5}", initialCatalog, splitServerPort[0], userID, password, splitServerPort[1], unicodeValue);
				else
					return String.Format("SERVER={1};DATABASE={0};USER={2};PASSWORD={3}{4}", initialCatalog, dataSource, userID, password, unicodeValue);
			}
			else if (dbType == Data.DataLayerGenerator_DatabaseType.MSDE)
				return String.Format("Initial Catalog={0};Data source={1};UID={2};PWD={3};{4}", initialCatalog, dataSource, userID, password, integratedSecurity.Length > 0 ? "Integrated Security=SSPI;" : "");
			else
				return String.Format("Initial Catalog={0};Data source={1};UID={2};PWD={3};{4}", initialCatalog, dataSource, userID, password, integratedSecurity.Length > 0 ? "Integrated Security=SSPI" : "");
		}

		/// <summary>
		/// Keyed by the exact input text, so the same settings spaced or ordered differently are
		/// stored separately. Entries are never removed.
		/// </summary>
		private static System.Collections.Hashtable connectionStringCache = new System.Collections.Hashtable();

		/// <summary>
		/// Is the given connection string valid
		/// </summary>
		/// <param name="connString">Connection string to test</param>
		/// <returns>true if the connection string is valid, false otherwise</returns>
		public static bool IsValid(string connString)
		{
			try
			{
				Parse(connString);
				return true;
			}
			catch
			{
				return false;
			}
		}

		/// <summary>
		/// Parse a connection string into a ConnectionString object
		/// </summary>
		/// <param name="connString">The connection string (Data Source=.\\,1433;Initial Catalog=data;UID=user;PWD=pass;Unicode=True)</param>
		/// <returns>A ConnectionString object</returns>
		public static ConnectionString Parse(string connString)
		{
			// A null connString makes the Hashtable lookup throw, which IsValid reports as false.
			// Every call returns a copy of the stored entry.
			ConnectionString result = connectionStringCache[connString] as ConnectionString;

			if (result == null)
			{
				result = new ConnectionString();

				System.Collections.ArrayList connectionStringParts = new System.Collections.ArrayList();
				foreach (string part in connString.Split(';'))
					if (part.Trim().Length > 0)
						connectionStringParts.Add(part);

				// Fewer than four non-blank parts are rejected before any value is read.
				if (connectionStringParts.Count < 4)
					throw new Exception("Invalid connection string (less than 4 parts)");

				foreach (string part in connectionStringParts)
					ParseConnectionStringVariable(part, result);

				//save in a cache for fast loading next time...
				connectionStringCache[connString] = result;

				// The cached entry is this same object, so the SSPI setting below is stored with
				// it. Text with missing fields is cached too; later calls clone it and fail the
				// final check again.
				if (result.InitialCatalog.Length > 0 && result.DataSource.Length > 0 && result.UserID.Length > 0)
				{
					if ((result.DatabaseType == Data.DataLayerGenerator_DatabaseType.MSDE || result.DatabaseType == Data.DataLayerGenerator_DatabaseType.Microsoft_Sql_Server) && result.UserID.IndexOf("\\") > 0)
						result.IntegratedSecurity = "SSPI";
					else
						result.IntegratedSecurity = String.Empty;
				}
			}
			result = result.Clone() as ConnectionString;

			if (result.InitialCatalog.Length > 0 && result.DataSource.Length > 0 && result.UserID.Length > 0)
				return result;
			else
				throw new Exception("Invalid connection string (missing fields)");
		}

		private static void ParseConnectionStringVariable(string part, ConnectionString cs)
		{
            // The key is the text before the first '=', trimmed and lowercased; unknown keys are
            // ignored. A known key with no '=' throws on the missing value and fails the parse.
            switch (part.Split(new char[] { '=' }, 2)[0].ToLower(System.Globalization.CultureInfo.InvariantCulture).Trim())
			{
				case "driver":
					// The value is compared untrimmed, so only this exact driver text selects
					// MySQL.
					if(part.Split(new char[] { '=' }, 2)[1].ToLower(System.Globalization.CultureInfo.InvariantCulture) == "{mysql odbc 3.51 driver}")
						cs.DatabaseType = Data.DataLayerGenerator_DatabaseType.MySQLDirect;
					break;
				case "database":
                    cs.InitialCatalog = part.Split(new char[] { '=' }, 2)[1].Trim();
					break;
				case "initial catalog":
                    cs.InitialCatalog = part.Split(new char[] { '=' }, 2)[1].Trim();
					// Parts are applied in order, so DatabaseType is set by whichever of "initial
					// catalog" or "user" comes last; "uid" leaves it unchanged.
					cs.DatabaseType = Data.DataLayerGenerator_DatabaseType.Microsoft_Sql_Server;
					if(part.Split(new char[] { '=' }, 2)[1].IndexOf("\\") >= 0)
						cs.DatabaseType = Data.DataLayerGenerator_DatabaseType.MSDE;
					break;
				case "server":
                    cs.DataSource = part.Split(new char[] { '=' }, 2)[1].Trim();
					break;
				case "data source":
					cs.DataSource = part.Split(new char[] { '=' }, 2)[1].Trim();
					break;
				case "user":
                    cs.UserID = part.Split(new char[] { '=' }, 2)[1].Trim();
					cs.DatabaseType = Data.DataLayerGenerator_DatabaseType.MySQLDirect;
					break;
				case "uid":
					cs.UserID = part.Split(new char[] { '=' }, 2)[1].Trim();
					break;
				case "port":
                    cs.Port = part.Split(new char[] { '=' }, 2)[1].Trim();
					break;
				case "password":
				case "pwd":
					cs.Password = part.Split(new char[] { '=' }, 2)[1].Trim();
					break;
				case "unicode":
                    // Only "true" or "false", in any case, are accepted; other text throws and
                    // fails the parse.
                    cs.UseUnicode = Convert.ToBoolean(part.Split(new char[] { '=' }, 2)[1].Trim());
					break;
			}
		}

		/// <summary>
		/// Clones the ConnectionString properties to a new object
		/// </summary>
		/// <returns>The cloned ConnectionString</returns>
		public object Clone()
		{
			// Every field must be copied here, or cache hits come back without it.
			ConnectionString result = new ConnectionString();
			result.DatabaseType = this.DatabaseType;
			result.DataSource = this.DataSource;
			result.InitialCatalog = this.InitialCatalog;
			result.IntegratedSecurity = this.IntegratedSecurity;
			result.Password = this.Password;
			result.Port = this.Port;
			result.UserID = this.UserID;
			result.UseUnicode = this.UseUnicode;

			return result;
		}
	}
}
