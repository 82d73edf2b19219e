/*
 * Maps one row of the SmarterTicket_KBArticle table to public fields and back. It supports SQL
 * Server and MSDE through SqlHelper, and MySQL through the CoreLab provider. Each public entry
 * point runs inside a DataLayerImpersonate scope and switches on DataLayerGenerator_Settings.type
 * to pick a backend-specific method. IsNewRow decides between insert and update: it starts true,
 * Clear sets it back to true, and a completed insert or FillRow sets it false. Every row read by
 * Load or the query methods goes through FillRow, and columns named in an extras list are copied
 * into the case-insensitive htExtras table.
 */
using System;
using System.Collections;
using System.Collections.Specialized;
using System.Data; //needed for IDataReader usage
using System.Data.SqlClient;
using CoreLab.MySql;

namespace EvbeDex.SmarterTicket.Data
{
	public class KBArticleBase
	{
		#region Custom Fields

		/// <summary>
		/// Returns null when no entry has this name; the lookup ignores case because htExtras is
		/// case-insensitive.
		/// </summary>
		public object GetCustomField(string fieldName)
		{
			return htExtras[fieldName];
		}

		public void AddCustomField(string fieldName, object fieldValue)
		{
			// Hashtable.Add throws if the name is already present, ignoring case, so "Subject" and
			// "subject" collide. The query methods write with the indexer instead, which
			// overwrites.
			htExtras.Add(fieldName,fieldValue);
		}

		#endregion

		#region Definition Variables

		public static readonly int DBNOKEY = (int) 0;

		/// <summary>
		/// Both Save paths read this flag: true runs an INSERT and false runs an UPDATE keyed on
		/// ArticleID. A freshly constructed object therefore inserts.
		/// </summary>
		protected bool IsNewRow = true;
		/// <summary>
		/// Holds extra result columns copied in by the query methods' extras lists, alongside
		/// values added through AddCustomField.
		/// </summary>
		protected Hashtable htExtras = CollectionsUtil.CreateCaseInsensitiveHashtable();

		
		/// <summary>
		/// The INSERT statements never send this value; the database assigns it and Save copies it
		/// back. It is used only as the key of an UPDATE.
		/// </summary>
		public int ArticleID = (int) 0; //Primary key
		/// <summary>
		/// Zero means "no category": Save writes it as NULL, and FillRow turns a NULL back into 0.
		/// </summary>
		public int CategoryID = (int) 0;
		public int DisplayOrder = (int) 0;
		public string Subject = string.Empty;
		public string Author = string.Empty;
		public string Body = string.Empty;
		public int Views = (int) 0;
		public DateTime DateCreated = DateTime.MinValue;
		public DateTime DateModified = DateTime.MinValue;
		/// <summary>
		/// Boolean.Parse("False") yields false.
		/// </summary>
		public bool Private = Boolean.Parse("False");
		public string OtherKeywords = string.Empty;
		#endregion Definition Variables

		#region Clear

		/// <summary>
		/// Because IsNewRow becomes true, a Save after Clear inserts a new row instead of updating
		/// the previous ArticleID. Entries in htExtras are left as they are.
		/// </summary>
		public void Clear()
		{
			ArticleID = (int) 0;
			CategoryID = (int) 0;
			DisplayOrder = (int) 0;
			Subject = string.Empty;
			Author = string.Empty;
			Body = string.Empty;
			Views = (int) 0;
			DateCreated = DateTime.MinValue;
			DateModified = DateTime.MinValue;
			Private = Boolean.Parse("False");
			OtherKeywords = string.Empty;

			IsNewRow = true;

		}
		#endregion Clear 

		#region Helper Functions

		/// <summary>
		/// A null array adds nothing. Each parameter object is added to the command as it stands.
		/// </summary>
		protected static void FillMySQLParams(MySqlCommand cmd, params MySqlParameter[] ps)
		{
			if(ps != null)
			{
				foreach(MySqlParameter param in ps)
					cmd.Parameters.Add(param);
			}
		}

		#endregion

		#region Save

		/// <summary>
		/// A type matching none of the cases falls through the switch, and nothing is written.
		/// </summary>
		public void Save()
		{
			using(new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case(DataLayerGenerator_DatabaseType.Microsoft_Sql_Server):
						Save_SQL();
						break;
					case(DataLayerGenerator_DatabaseType.MSDE):
						Save_SQL();
						break;
					case(DataLayerGenerator_DatabaseType.MySQLDirect):
						Save_MySQLDirect();
						break;
				}
			}
		}

		protected void Save_SQL()
		{
			if(IsNewRow)
			{
				// The INSERT and the SCOPE_IDENTITY() select run in one batch. The new key
				// therefore comes back on the same reader and belongs to this insert.
				SqlDataReader rdr =  Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "insert into [dbo].[SmarterTicket_KBArticle] ([CategoryID], [DisplayOrder], [Subject], [Author], [Body], [Views], [DateCreated], [DateModified], [Private], [OtherKeywords]) values (@CategoryID, @DisplayOrder, @Subject, @Author, @Body, @Views, @DateCreated, @DateModified, @Private, @OtherKeywords);  select Scope_Identity() as ArticleID;",  new SqlParameter[]{
					((this.CategoryID == 0)? new SqlParameter("@CategoryID", DBNull.Value) : new SqlParameter("@CategoryID", this.CategoryID)), new SqlParameter("@DisplayOrder", this.DisplayOrder), new SqlParameter("@Subject", this.Subject), new SqlParameter("@Author", this.Author), new SqlParameter("@Body", this.Body), new SqlParameter("@Views", this.Views), new SqlParameter("@DateCreated", this.DateCreated), new SqlParameter("@DateModified", this.DateModified), new SqlParameter("@Private", this.Private), new SqlParameter("@OtherKeywords", this.OtherKeywords)});
				using (rdr)
				{
					// SCOPE_IDENTITY() returns a numeric value rather than an int, so the value is
					// parsed through its string form. For example, 42 becomes "42" and then 42.
					rdr.Read();
					ArticleID = (int) int.Parse(rdr["ArticleID"].ToString());

					
				}
				// After this point, later Saves on this object update the row just created.
				IsNewRow = false;
			}
			else
			{
				// Every column, including DateCreated, is overwritten from the fields. A row that
				// no longer exists is simply not updated, and no error is raised here.
				Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "update [dbo].[SmarterTicket_KBArticle] set [CategoryID]=@CategoryID, [DisplayOrder]=@DisplayOrder, [Subject]=@Subject, [Author]=@Author, [Body]=@Body, [Views]=@Views, [DateCreated]=@DateCreated, [DateModified]=@DateModified, [Private]=@Private, [OtherKeywords]=@OtherKeywords where [ArticleID] = @ArticleID",  new SqlParameter[]{
					((this.CategoryID == 0)? new SqlParameter("@CategoryID", DBNull.Value) : new SqlParameter("@CategoryID", this.CategoryID)), new SqlParameter("@DisplayOrder", this.DisplayOrder), new SqlParameter("@Subject", this.Subject), new SqlParameter("@Author", this.Author), new SqlParameter("@Body", this.Body), new SqlParameter("@Views", this.Views), new SqlParameter("@DateCreated", this.DateCreated), new SqlParameter("@DateModified", this.DateModified), new SqlParameter("@Private", this.Private), new SqlParameter("@OtherKeywords", this.OtherKeywords), new SqlParameter("@ArticleID", this.ArticleID)});
			}
		}

		protected void Save_MySQLDirect()
		{
			MySqlConnection cn = null;
   			MySqlCommand cmd = null;
			try
			{
				if(IsNewRow)
				{
					// Inserts that lock this shared settings object run one at a time, from the
					// insert through reading InsertId.
					lock(DataLayerGenerator_Settings.ensureNoOtherSaves)
					{
						cn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
						cn.Open();
						cmd = new MySqlCommand("insert into SmarterTicket_KBArticle (CategoryID, DisplayOrder, Subject, Author, Body, Views, DateCreated, DateModified, Private, OtherKeywords) values (@CategoryID, @DisplayOrder, @Subject, @Author, @Body, @Views, @DateCreated, @DateModified, @Private, @OtherKeywords)", cn);
						cmd.CommandType = CommandType.Text;
						if(this.CategoryID == 0)
						{
							cmd.Parameters.Add("@CategoryID", DBNull.Value);
						}
						else
						{
							cmd.Parameters.Add("@CategoryID", this.CategoryID);
						}

						cmd.Parameters.Add("@DisplayOrder", this.DisplayOrder);
						cmd.Parameters.Add("@Subject", this.Subject);
						cmd.Parameters.Add("@Author", this.Author);
						cmd.Parameters.Add("@Body", this.Body);
						cmd.Parameters.Add("@Views", this.Views);
						cmd.Parameters.Add("@DateCreated", this.DateCreated);
						cmd.Parameters.Add("@DateModified", this.DateModified);
						// Private is sent as the integer 1 or 0 rather than as a bool.
						cmd.Parameters.Add("@Private", (this.Private == true)?1:0);
						cmd.Parameters.Add("@OtherKeywords", this.OtherKeywords);

						cmd.ExecuteNonQuery();
						// InsertId is read from the same command that did the insert, then
						// converted to int.
						ArticleID = Convert.ToInt32(cmd.InsertId);
					}
					// This is reached only when the insert did not throw; a failed insert leaves
					// IsNewRow true.
					IsNewRow = false;
				}
				else
				{
					cn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
					cn.Open();
					cmd = new MySqlCommand("update SmarterTicket_KBArticle set CategoryID=@CategoryID, DisplayOrder=@DisplayOrder, Subject=@Subject, Author=@Author, Body=@Body, Views=@Views, DateCreated=@DateCreated, DateModified=@DateModified, Private=@Private, OtherKeywords=@OtherKeywords where ArticleID = @ArticleID", cn);
					cmd.CommandType = CommandType.Text;
					// Parameters are matched by name, so adding @ArticleID first does not matter.
					cmd.Parameters.Add("@ArticleID", this.ArticleID);
					if(this.CategoryID == 0)
					{
						cmd.Parameters.Add("@CategoryID", DBNull.Value);
					}
					else
					{
						cmd.Parameters.Add("@CategoryID", this.CategoryID);
					}

					cmd.Parameters.Add("@DisplayOrder", this.DisplayOrder);
					cmd.Parameters.Add("@Subject", this.Subject);
					cmd.Parameters.Add("@Author", this.Author);
					cmd.Parameters.Add("@Body", this.Body);
					cmd.Parameters.Add("@Views", this.Views);
					cmd.Parameters.Add("@DateCreated", this.DateCreated);
					cmd.Parameters.Add("@DateModified", this.DateModified);
					cmd.Parameters.Add("@Private", (this.Private == true)?1:0);
					cmd.Parameters.Add("@OtherKeywords", this.OtherKeywords);

					cmd.ExecuteNonQuery();
				}
			}
			finally
			{
				// The command and connection are released on both success and exception. The null
				// checks cover a failure before they were created.
				if(cmd != null)
					cmd.Dispose();
				if(cn != null)
				{
					cn.Close();
					cn.Dispose();
				}
			}
		}

		#endregion Save

		#region Load

		/// <summary>
		/// If the type matches no case, nothing is read and the fields keep their current values.
		/// </summary>
		public void Load(int ArticleID_in)
		{
			using(new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case(DataLayerGenerator_DatabaseType.Microsoft_Sql_Server):
						Load_SQL(ArticleID_in);
						break;
					case(DataLayerGenerator_DatabaseType.MSDE):
						Load_SQL(ArticleID_in);
						break;
					case(DataLayerGenerator_DatabaseType.MySQLDirect):
						Load_MySQLDirect(ArticleID_in);
						break;
				}
			}
		}

		protected void Load_SQL(int ArticleID_in)
		{
			SqlDataReader rdr =  Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, "select * from [dbo].[SmarterTicket_KBArticle] where [ArticleID] = @ArticleID",  new SqlParameter("@ArticleID", ArticleID_in));
			using(rdr)
			{
				// The throw comes before Clear, so a missing row leaves the object unchanged.
				if(!rdr.Read()) throw(new Exception("No record present in KBArticleBase.Load()"));
				// Clear sets IsNewRow to true, and FillRow then sets it to false, so a loaded
				// object updates on Save.
				Clear();
				FillRow(rdr);
			}
		}

		protected void Load_MySQLDirect(int ArticleID_in)
		{
			MySqlConnection cn = null;
   			MySqlCommand cmd = null;
			MySqlDataReader rdr = null;
			try
			{
				cn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				cn.Open();
				cmd = new MySqlCommand("select * from SmarterTicket_KBArticle where ArticleID = @ArticleID", cn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd, new MySqlParameter("@ArticleID", ArticleID_in));
				rdr = cmd.ExecuteReader();
				
				// As in Load_SQL, a missing row throws before any field changes.
				if(rdr == null || !rdr.Read()) throw(new Exception("No record present in KBArticleBase.Load()"));
				Clear();
				FillRow(rdr);
			}
			finally
			{
				if(rdr != null)
				{
					rdr.Close();
					rdr.Dispose();
				}
				if(cmd != null)
					cmd.Dispose();
				if(cn != null)
				{
					cn.Close();
					cn.Dispose();
				}
			}

		}

		#endregion

		#region Get

		/// <summary>
		/// The object is created and loaded in one call. The exception for a missing row reaches
		/// the caller, so no half-filled object is returned.
		/// </summary>
		public static KBArticle Get(int ArticleID_in)
		{
			KBArticle item = new KBArticle();
			item.Load(ArticleID_in);
			return item;
		}

		#endregion Get

		#region Fill Row-Items
		
		public void FillRow(IDataReader reader)
		{
			object temp;

			// On the MySQL branch every column may be NULL and falls back to its default. The
			// other branch casts directly, so there only CategoryID may be NULL. A NULL in any
			// other column would fail the cast there.
			if(DataLayerGenerator_Settings.IsMySQLDirect)
			{
				temp = reader["ArticleID"];
				// Convert.ToInt32 accepts whatever numeric type the provider returns, for example
				// a long 7 becomes the int 7.
				ArticleID = (temp == DBNull.Value? 0: Convert.ToInt32(temp));
				temp = reader["CategoryID"];
				CategoryID = (temp == DBNull.Value? 0: Convert.ToInt32(temp));
				temp = reader["DisplayOrder"];
				DisplayOrder = (temp == DBNull.Value? 0: Convert.ToInt32(temp));
				temp = reader["Subject"];
				Subject = (temp == DBNull.Value? string.Empty: (string) temp.ToString());
				temp = reader["Author"];
				Author = (temp == DBNull.Value? string.Empty: (string) temp.ToString());
				temp = reader["Body"];
				Body = (temp == DBNull.Value? string.Empty: (string) temp.ToString());
				temp = reader["Views"];
				Views = (temp == DBNull.Value? 0: Convert.ToInt32(temp));
				temp = reader["DateCreated"];
				DateCreated = (temp == DBNull.Value? DateTime.MinValue: (DateTime) temp);
				temp = reader["DateModified"];
				DateModified = (temp == DBNull.Value? DateTime.MinValue: (DateTime) temp);
				temp = reader["Private"];
				// NULL or a missing value gives false; otherwise Convert.ToBoolean applies, so a
				// stored 1 gives true and 0 gives false.
				Private = (temp != DBNull.Value && temp != null && Convert.ToBoolean(temp));
				temp = reader["OtherKeywords"];
				OtherKeywords = (temp == DBNull.Value? string.Empty: (string) temp.ToString());
			}
			else
			{
				ArticleID = (int) reader["ArticleID"];
				temp = reader["CategoryID"];
				CategoryID = (temp == DBNull.Value? 0: (int) temp);
				DisplayOrder = (int) reader["DisplayOrder"];
				Subject = (string) reader["Subject"];
				Author = (string) reader["Author"];
				Body = (string) reader["Body"];
				Views = (int) reader["Views"];
				DateCreated = (DateTime) reader["DateCreated"];
				DateModified = (DateTime) reader["DateModified"];
				// Convert.ToBoolean is used here too, which accepts either a bit or an integer
				// column.
				Private = Convert.ToBoolean(reader["Private"]);
				OtherKeywords = (string) reader["OtherKeywords"];
			}
			// Any row filled from the database counts as existing, so a later Save updates it.
			this.IsNewRow = false;
		}
		#endregion


		#region GetListFromQuery-Methods

		/// <summary>
		/// Without extras, only the fixed columns are read. Every type other than MySQLDirect takes
		/// the SqlHelper path.
		/// </summary>
		public static KBArticle[] GetListFromQuery(string query, params SqlParameter[] parameters)
		{
            KBArticle[] items;
			using(new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case (DataLayerGenerator_DatabaseType.MySQLDirect):
						// The caller passes SqlParameter objects even for MySQL; they are
						// converted inside GetListFromQuery_MySQLDirect.
						items = GetListFromQuery_MySQLDirect(query, new string[]{}, parameters);
						break;
					default:
						items = GetListFromQuery_SQL(query, new string[]{}, parameters);
						break;
				}
			}
			return items;
		}

		public static KBArticle[] GetListFromQuery_SQL(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList al = new ArrayList();
			KBArticle item = null;
			using(SqlDataReader rdr =  Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, CommandType.Text, query, parameters))
			{
				while(rdr.Read())
				{
					item = new KBArticle();
					item.FillRow(rdr);
					// Each extras name must be a column in the result set. Values are stored with
					// the indexer, so a repeated name keeps its last value.
					foreach(string s in extras) item.htExtras[s] = rdr[s];
					al.Add(item);
				}
			}
			// No matching rows gives an empty array, not null.
			return (KBArticle[]) al.ToArray(typeof(KBArticle));
		}

		public static KBArticle[] GetListFromQuery_MySQLDirect(string query, string[] extras, params SqlParameter[] parameters)
		{
			ArrayList al = new ArrayList();
			KBArticle item = null;
			// The query and parameters are rebuilt for MySQL by the settings class, and only the
			// converted cd.query and cd.parameters are run.
			DataLayerGenerator_Settings.ConvertedMySqlDirectData cd = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);

			MySqlConnection cn = null;
   			MySqlCommand cmd = null;
			MySqlDataReader rdr = null;
			try
			{
				cn = new MySqlConnection(DataLayerGenerator_Settings.DBSTRING);
				cn.Open();
				cmd = new MySqlCommand(cd.query, cn);
				cmd.CommandType = CommandType.Text;
				FillMySQLParams(cmd, cd.parameters);
				rdr = cmd.ExecuteReader();
				while(rdr.Read())
				{
					item = new KBArticle();
					item.FillRow(rdr);
					foreach(string s in extras) 
						item.htExtras[s] = rdr[s];
					al.Add(item);
				}
			}
			finally
			{
				if(rdr != null)
				{
					rdr.Close();
					rdr.Dispose();
				}
				if(cmd != null)
					cmd.Dispose();
				if(cn != null)
				{
					cn.Close();
					cn.Dispose();
				}
			}
			// The array is built only after the reader and connection are closed, and it is empty
			// when nothing matched.
			return (KBArticle[]) al.ToArray(typeof(KBArticle));
		}

		/// <summary>
		/// This works like GetListFromQuery but also copies the named extras columns into each
		/// item's htExtras.
		/// </summary>
		public static KBArticle[] GetListFromQueryWithCustomFields(string query, string[] extras, params SqlParameter[] parameters)
        {
			KBArticle[] items;
			using(new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case (DataLayerGenerator_DatabaseType.MySQLDirect):
						items = GetListFromQuery_MySQLDirect(query, extras, parameters);
						break;
					default:
						items = GetListFromQuery_SQL(query, extras, parameters);
						break;
				}
			}
			return items;
		}

		/// <summary>
		/// Unlike GetListFromQuery, this switch has no default case. An unmatched type keeps the
		/// empty array and so returns null.
		/// </summary>
		public static KBArticle GetItemFromQuery(string query, params SqlParameter[] parameters)
		{
			KBArticle[] items = new KBArticle[]{};
			using(new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case (DataLayerGenerator_DatabaseType.Microsoft_Sql_Server):
						items = GetListFromQuery_SQL(query, new string[]{}, parameters);
						break;
					case (DataLayerGenerator_DatabaseType.MSDE):
						items = GetListFromQuery_SQL(query, new string[]{}, parameters);
						break;
					case (DataLayerGenerator_DatabaseType.MySQLDirect):
						items = GetListFromQuery_MySQLDirect(query, new string[]{}, parameters);
						break;
				}
			}

			// The result is null unless exactly one row matched: zero rows and, for example, three
			// rows both give null.
			if(items.Length != 1)
				return null;
			else
				return items[0];
		}
		#endregion GetListFromQuery-Methods
	}
}
