/*
 * Loads, searches, ranks and deletes knowledge base articles in the SmarterTicket_KBArticle table.
 * The Quick methods run their query through GetListFromQueryQuick, which sends it to SQL Server
 * through SqlHelper or to MySQL through the CoreLab provider, as DataLayerGenerator_Settings.type
 * selects. FillRowQuick turns each row into a KBArticle, reading a fixed set of columns. The
 * search and listing methods build query text whose table name form and row limit depend on
 * IsSQLorMSDE: top N in one form and a trailing LIMIT N in the other. PopularityComparer applies
 * in memory the same ordering, most viewed and then most recently modified, that several queries
 * apply in SQL.
 */
using System;
using System.Collections;
using System.Data;
using System.Data.SqlClient;
using CoreLab.MySql;
using Microsoft.ApplicationBlocks.Data;

namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// This is an instance object for the KBArticle class.
	/// </summary>
	public class KBArticle : KBArticleBase
	{
		/// <summary>
		/// Fills only ArticleID, CategoryID, DisplayOrder, Subject, Author, Views, DateCreated,
		/// DateModified and Private from the current reader row; columns such as Body and
		/// OtherKeywords, which the searches match on, are not read here.
		/// </summary>
		public void FillRowQuick(IDataReader reader)
		{
			object objtmp;
			// The MySQL branch accepts DBNull in every column and substitutes 0, an empty string,
			// DateTime.MinValue or false. It uses Convert.ToInt32, so any numeric type the reader
			// returns is accepted.
			if (DataLayerGenerator_Settings.IsMySQLDirect)
			{
				objtmp = reader["ArticleID"];
				ArticleID = ((objtmp != DBNull.Value) ? Convert.ToInt32(objtmp) : 0);
				objtmp = reader["CategoryID"];
				CategoryID = ((objtmp != DBNull.Value) ? Convert.ToInt32(objtmp) : 0);
				objtmp = reader["DisplayOrder"];
				DisplayOrder = ((objtmp != DBNull.Value) ? Convert.ToInt32(objtmp) : 0);
				objtmp = reader["Subject"];
				Subject = ((objtmp != DBNull.Value) ? objtmp.ToString() : string.Empty);
				objtmp = reader["Author"];
				Author = ((objtmp != DBNull.Value) ? objtmp.ToString() : string.Empty);
				objtmp = reader["Views"];
				Views = ((objtmp != DBNull.Value) ? Convert.ToInt32(objtmp) : 0);
				objtmp = reader["DateCreated"];
				DateCreated = ((objtmp != DBNull.Value) ? (DateTime)objtmp : DateTime.MinValue);
				objtmp = reader["DateModified"];
				DateModified = ((objtmp != DBNull.Value) ? (DateTime)objtmp : DateTime.MinValue);
				objtmp = reader["Private"];
				// A null Private column reads as false, so such an article is loaded as public.
				Private = ((objtmp != DBNull.Value) && Convert.ToBoolean(objtmp));
			}
			else
			{
				// This branch casts directly, so only CategoryID may be DBNull; a DBNull or a
				// value of another type in any other column throws InvalidCastException.
				ArticleID = (int)reader["ArticleID"];
				objtmp = reader["CategoryID"];
				CategoryID = ((objtmp != DBNull.Value) ? (int)objtmp : 0);
				DisplayOrder = (int)reader["DisplayOrder"];
				Subject = (string)reader["Subject"];
				Author = (string)reader["Author"];
				Views = (int)reader["Views"];
				DateCreated = (DateTime)reader["DateCreated"];
				DateModified = (DateTime)reader["DateModified"];
				Private = Convert.ToBoolean(reader["Private"]);
			}
			// Marks the object as filled from an existing row.
			IsNewRow = false;
		}
		#region GetByStuff

		/// <summary>
		/// Runs a query for callers that need no extra columns, passing an empty extras list. Any
		/// DataLayerGenerator_Settings.type other than MySQLDirect goes to the SQL Server path.
		/// </summary>
		public static KBArticle[] GetListFromQueryQuick(string query, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			KBArticle[] results;
			using (new DataLayerImpersonate())
			{
				switch (DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:
						results = KBArticle.GetListFromQueryQuick_MySQLDirect(query, new string[0], parameters);
						break;
					default:
						results = KBArticle.GetListFromQueryQuick_SQL(query, new string[0], parameters);
						break;
				}
			}
			return results;
		}

		/// <summary>
		/// Reads every row through SqlHelper.ExecuteReader on DataLayerGenerator_Settings.DBSTRING;
		/// the using block disposes the reader whether the loop finishes or throws.
		/// </summary>
		public static KBArticle[] GetListFromQueryQuick_SQL(string query, string[] extras, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			System.Collections.ArrayList results = new System.Collections.ArrayList();
			KBArticle item = null;

			using (new DataLayerImpersonate())
			{
				using (System.Data.SqlClient.SqlDataReader reader = Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteReader(DataLayerGenerator_Settings.DBSTRING, System.Data.CommandType.Text, query, parameters))
				{
					while (reader.Read())
					{
						item = new KBArticle();
						item.FillRowQuick(reader);
						// Each name in extras must be a column of the result set, or the reader's
						// indexer throws; the raw value, DBNull included, is stored in htExtras
						// under that name.
						foreach (string extra in extras)
						{
							item.htExtras[extra] = reader[extra];
						}
						results.Add(item);
					}
				}
			}

			// Converts the ArrayList into a typed KBArticle array; when no rows matched, the
			// result is a zero-length array.
			return (KBArticle[])results.ToArray(typeof(KBArticle));
		}

		/// <summary>
		/// Handles rows the same way as the SQL Server path, but first converts the query and
		/// parameters with ConvertParametersToMySQLDirect and runs them on a CoreLab connection
		/// that is opened and disposed here.
		/// </summary>
		public static KBArticle[] GetListFromQueryQuick_MySQLDirect(string query, string[] extras, params System.Data.SqlClient.SqlParameter[] parameters)
		{
			System.Collections.ArrayList results = new System.Collections.ArrayList();
			KBArticle item = null;

			DataLayerGenerator_Settings.ConvertedMySqlDirectData convertedData = DataLayerGenerator_Settings.ConvertParametersToMySQLDirect(query, parameters);
			using (CoreLab.MySql.MySqlConnection connection = new CoreLab.MySql.MySqlConnection(DataLayerGenerator_Settings.DBSTRING))
			{
				connection.Open();
				using (CoreLab.MySql.MySqlCommand command = new CoreLab.MySql.MySqlCommand(convertedData.query, connection))
				{
					command.CommandType = CommandType.Text;
					// Only the converted parameters are added; the original SqlParameter objects
					// are never attached to this command.
					foreach (CoreLab.MySql.MySqlParameter para in convertedData.parameters)
					{
						command.Parameters.Add(para);
					}

					using (CoreLab.MySql.MySqlDataReader reader = command.ExecuteReader())
					{
						while (reader.Read())
						{
							item = new KBArticle();
							item.FillRowQuick(reader);
							foreach (string extra in extras)
							{
								item.htExtras[extra] = reader[extra];
							}
							results.Add(item);
						}
					}

				}
			}

			return (KBArticle[])results.ToArray(typeof(KBArticle));
		}

		#endregion

		#region static class KBArticle

		/// <summary>
		/// This gets all KBArticle objects.
		/// </summary>
		public static KBArticle[] GetAll(bool includePrivate)
		{
			// Unlike GetAllQuick, this calls the base GetListFromQuery, so rows are filled by the
			// base class rather than by FillRowQuick; includePrivate false keeps only rows with
			// Private=0.
			string query;
			if (includePrivate)
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBArticle] order by CategoryID, Subject"
				: "select * from SmarterTicket_KBArticle order by CategoryID, Subject");
			else
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBArticle] where Private=0 order by CategoryID, Subject"
				: "select * from SmarterTicket_KBArticle where Private=0 order by CategoryID, Subject");
			return KBArticle.GetListFromQuery(query);
		}

		/// <summary>
		/// Uses the same queries as GetAll, ordered by CategoryID and then Subject, but builds the
		/// rows with FillRowQuick.
		/// </summary>
		public static KBArticle[] GetAllQuick(bool includePrivate)
		{
			string query;
			if (includePrivate)
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBArticle] order by CategoryID, Subject"
				: "select * from SmarterTicket_KBArticle order by CategoryID, Subject");
			else
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBArticle] where Private=0 order by CategoryID, Subject"
				: "select * from SmarterTicket_KBArticle where Private=0 order by CategoryID, Subject");
			return KBArticle.GetListFromQueryQuick(query);
		}

		/// <summary>
		/// Restricts the list to one category. Unlike Search, a CategoryID of 0 does not mean all
		/// categories; it matches only rows whose CategoryID is 0.
		/// </summary>
		public static KBArticle[] GetAllQuick(int CategoryID, bool includePrivate)
		{
			string query;
			if (includePrivate)
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBArticle] where CategoryID=@categoryid order by CategoryID, Subject"
				: "select * from SmarterTicket_KBArticle where CategoryID=@categoryid order by CategoryID, Subject");
			else
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBArticle] where Private=0 and CategoryID=@categoryid order by CategoryID, Subject"
				: "select * from SmarterTicket_KBArticle where Private=0 and CategoryID=@categoryid order by CategoryID, Subject");
			System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																										  new System.Data.SqlClient.SqlParameter("@categoryid", CategoryID)
																									  };
			return KBArticle.GetListFromQueryQuick(query, parameters);
		}

		#region SearchStuff
		/// <summary>
		/// Matches the keyword anywhere in OtherKeywords, Subject or Body, most viewed first and
		/// then most recently modified. The result is capped at maxresults rows by top or LIMIT
		/// text built into the query.
		/// </summary>
		public static KBArticle[] Search(string keyword, int maxresults, bool includePrivate)
		{
			// tmp holds the keyword as a number when it parses; a failed parse is swallowed and
			// leaves 0, so a keyword of 0 and a non-numeric keyword behave alike.
			int tmp = 0;
			try
			{
				tmp = int.Parse(keyword);
			}
			catch
			{
			}
			string query;
			if (includePrivate)
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select top " + maxresults.ToString() + " * from [dbo].[SmarterTicket_KBArticle] where OtherKeywords like @keywords or Subject like @keywords or Body like @keywords order by Views desc, DateModified desc"
				: "select * from SmarterTicket_KBArticle where OtherKeywords like @keywords or Subject like @keywords or Body like @keywords order by Views desc, DateModified desc LIMIT " + maxresults.ToString());
			else
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select top " + maxresults.ToString() + " * from [dbo].[SmarterTicket_KBArticle] where Private=0 and ( OtherKeywords like @keywords or Subject like @keywords or Body like @keywords) order by Views desc, DateModified desc"
				: "select * from SmarterTicket_KBArticle where Private=0 and ( OtherKeywords like @keywords or Subject like @keywords or Body like @keywords) order by Views desc, DateModified desc LIMIT " + maxresults.ToString());

			// A non-zero number adds an ArticleID test. For example, keyword 42 finds article 42
			// as well as any article whose text contains 42, while keyword help runs only the LIKE
			// tests.
			if (tmp != 0)
			{
				if (includePrivate)
					query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select top " + maxresults.ToString() + " * from [dbo].[SmarterTicket_KBArticle] where OtherKeywords like @keywords or ArticleID=@artid or Subject like @keywords or Body like @keywords order by Views desc, DateModified desc"
					: "select * from SmarterTicket_KBArticle where OtherKeywords like @keywords or ArticleID=@artid or Subject like @keywords or Body like @keywords order by Views desc, DateModified desc LIMIT " + maxresults.ToString());
				else
					query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select top " + maxresults.ToString() + " * from [dbo].[SmarterTicket_KBArticle] where Private=0 and ( OtherKeywords like @keywords or ArticleID=@artid or Subject like @keywords or Body like @keywords) order by Views desc, DateModified desc"
					: "select * from SmarterTicket_KBArticle where Private=0 and ( OtherKeywords like @keywords or ArticleID=@artid or Subject like @keywords or Body like @keywords) order by Views desc, DateModified desc LIMIT " + maxresults.ToString());

				// The keyword is wrapped in % on both sides so it matches as a substring; any % or
				// _ typed in the keyword also act as LIKE wildcards.
				System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																											  new System.Data.SqlClient.SqlParameter("@keywords", "%" + keyword + "%"),
																											  new System.Data.SqlClient.SqlParameter("@artid", tmp)
																										  };
				return KBArticle.GetListFromQueryQuick(query, parameters);
			}
			// This array has no @artid, to match the queries built above, which leave out the
			// ArticleID test.
			System.Data.SqlClient.SqlParameter[] parameters2 = new System.Data.SqlClient.SqlParameter[]{
																											new System.Data.SqlClient.SqlParameter("@keywords", "%" + keyword + "%"),
																										};
			return KBArticle.GetListFromQueryQuick(query, parameters2);
		}

		/// <summary>
		/// A CategoryID of 0 means no category filter and defers to the three-argument Search.
		/// Otherwise the same numeric keyword rule applies, with a CategoryID test added outside
		/// the OR group.
		/// </summary>
		public static KBArticle[] Search(string keyword, int maxresults, int CategoryID, bool includePrivate)
		{
			if (CategoryID == 0)
				return KBArticle.Search(keyword, maxresults, includePrivate);

			int tmp = 0;
			try
			{
				tmp = int.Parse(keyword);
			}
			catch
			{
			}
			string query;
			if (includePrivate)
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select top " + maxresults.ToString() + " * from [dbo].[SmarterTicket_KBArticle] where ( OtherKeywords like @keywords or Subject like @keywords or Body like @keywords) and CategoryID=@categoryid order by Views desc, DateModified desc"
				: "select * from SmarterTicket_KBArticle where ( OtherKeywords like @keywords or Subject like @keywords or Body like @keywords) and CategoryID=@categoryid order by Views desc, DateModified desc LIMIT " + maxresults.ToString());
			else
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select top " + maxresults.ToString() + " * from [dbo].[SmarterTicket_KBArticle] where Private=0 and ( OtherKeywords like @keywords or Subject like @keywords or Body like @keywords) and CategoryID=@categoryid order by Views desc, DateModified desc"
				: "select * from SmarterTicket_KBArticle where Private=0 and ( OtherKeywords like @keywords or Subject like @keywords or Body like @keywords) and CategoryID=@categoryid order by Views desc, DateModified desc LIMIT " + maxresults.ToString());
			if (tmp != 0)
			{
				if (includePrivate)
					query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select top " + maxresults.ToString() + " * from [dbo].[SmarterTicket_KBArticle] where ( OtherKeywords like @keywords or ArticleID=@artid or Subject like @keywords or Body like @keywords) and CategoryID=@categoryid order by Views desc, DateModified desc"
					: "select * from SmarterTicket_KBArticle where ( OtherKeywords like @keywords or ArticleID=@artid or Subject like @keywords or Body like @keywords) and CategoryID=@categoryid order by Views desc, DateModified desc LIMIT " + maxresults.ToString());
				else
					query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select top " + maxresults.ToString() + " * from [dbo].[SmarterTicket_KBArticle] where Private=0 and ( OtherKeywords like @keywords or ArticleID=@artid or Subject like @keywords or Body like @keywords) and CategoryID=@categoryid order by Views desc, DateModified desc"
					: "select * from SmarterTicket_KBArticle where Private=0 and ( OtherKeywords like @keywords or ArticleID=@artid or Subject like @keywords or Body like @keywords) and CategoryID=@categoryid order by Views desc, DateModified desc LIMIT " + maxresults.ToString());

				// The ArticleID test sits inside the bracketed OR group, so a numeric keyword
				// still finds only articles in the requested category.
				System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																											  new System.Data.SqlClient.SqlParameter("@categoryid", CategoryID),
																											  new System.Data.SqlClient.SqlParameter("@keywords", "%" + keyword + "%"),
																											  new System.Data.SqlClient.SqlParameter("@artid", tmp)
																										  };
				return KBArticle.GetListFromQueryQuick(query, parameters);
			}

			System.Data.SqlClient.SqlParameter[] parameters2 = new System.Data.SqlClient.SqlParameter[]{
																											new System.Data.SqlClient.SqlParameter("@categoryid", CategoryID),
																											new System.Data.SqlClient.SqlParameter("@keywords", "%" + keyword + "%")
																										  };
			return KBArticle.GetListFromQueryQuick(query, parameters2);
		}

		/// <summary>
		/// Sorts KBArticle objects by Views, highest first, and then by DateModified, latest first;
		/// the popularity queries request the same order in SQL. For example, an article with 10
		/// views sorts before one with 5, and with equal views the later DateModified comes first.
		/// </summary>
		public class PopularityComparer : IComparer
		{
			#region IComparer Members
			public int Compare(object x, object y)
			{
				KBArticle article1 = x as KBArticle;
				KBArticle article2 = y as KBArticle;
				// If either argument is null or is not a KBArticle, the pair is reported as equal
				// rather than throwing.
				if (article1 == null || article2 == null)
					return 0;
				// first by popularity, then by date modified
				if (article1.Views > article2.Views)
					return -1;
				else if (article1.Views < article2.Views)
					return 1;

				if (article1.DateModified > article2.DateModified)
					return -1;
				else if (article1.DateModified < article2.DateModified)
					return 1;

				// Equal Views and equal DateModified leave no further key, so the pair counts as
				// equal.
				return 0;
			}
			#endregion
		}

		/// <summary>
		/// Orders in SQL with the same keys PopularityComparer uses, so the list arrives already
		/// ranked by popularity.
		/// </summary>
		public static KBArticle[] GetAllQuickByPopularity(int CategoryID, bool includePrivate)
		{

			string query;
			if (includePrivate)
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBArticle] where CategoryID=@categoryid order by Views desc, DateModified desc"
				: "select * from SmarterTicket_KBArticle where CategoryID=@categoryid order by Views desc, DateModified desc");
			else
				query = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select * from [dbo].[SmarterTicket_KBArticle] where CategoryID=@categoryid and Private=0 order by Views desc, DateModified desc"
				: "select * from SmarterTicket_KBArticle where CategoryID=@categoryid and Private=0 order by Views desc, DateModified desc");
			System.Data.SqlClient.SqlParameter[] parameters = new System.Data.SqlClient.SqlParameter[]{
																										  new System.Data.SqlClient.SqlParameter("@categoryid", CategoryID)
																									  };
			return KBArticle.GetListFromQueryQuick(query, parameters);
		}
		#endregion
		#endregion
		/// <summary>
		/// count is written into the query text as top N or LIMIT N, so it caps the result at the N
		/// most recently modified articles.
		/// </summary>
		public static KBArticle[] GetMostRecent(int count, bool includePrivate)
		{
			string qry;
			if (includePrivate)
				qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select top " + count.ToString() + " * from [dbo].[SmarterTicket_KBArticle] order by DateModified desc"
				: "select * from SmarterTicket_KBArticle order by DateModified desc LIMIT " + count.ToString());
			else
				qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "select top " + count.ToString() + " * from [dbo].[SmarterTicket_KBArticle] where Private=0 order by DateModified desc"
				: "select * from SmarterTicket_KBArticle where Private=0 order by DateModified desc LIMIT " + count.ToString());

			return KBArticle.GetListFromQueryQuick(qry);
		}

		/// <summary>
		/// This deletes a row from SmarterTicket_KBArticle by ArticleID
		/// </summary>
		public static void Delete(int articleid)
		{
			// Deletes the matching article row only.
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "delete from [dbo].[SmarterTicket_KBArticle] where ArticleID = @articleid"
				: "delete from SmarterTicket_KBArticle where ArticleID = @articleid");
			System.Data.SqlClient.SqlParameter parameter;
			parameter = new System.Data.SqlClient.SqlParameter("@articleid", articleid);
			DataLayerShortcut.ExecuteNonQuery(qry, parameter);
		}

		/// <summary>
		/// The increment runs in SQL as Views = Views + 1, so concurrent calls each add one without
		/// reading the count first; the Views property of this object keeps its old value.
		/// </summary>
		public void IncViews()
		{
			string qry = (DataLayerGenerator_Settings.IsSQLorMSDE ? "update [dbo].[SmarterTicket_KBArticle] set Views = Views + 1 where ArticleID = @articleid"
				: "update SmarterTicket_KBArticle set Views = Views + 1 where ArticleID = @articleid");
			System.Data.SqlClient.SqlParameter parameter;
			parameter = new System.Data.SqlClient.SqlParameter("@articleid", ArticleID);
			DataLayerShortcut.ExecuteNonQuery(qry, parameter);
		}
	}
}
