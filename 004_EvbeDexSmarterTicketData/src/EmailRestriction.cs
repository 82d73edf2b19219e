namespace EvbeDex.SmarterTicket.Data 
{
	using Utility = EvbeDex.Utility;

	#region EmailRestriction

	public class EmailRestriction : EmailRestrictionBase
	{
		public enum Restriction
		{
			None = 0,
			DisableAutoResponse = 1
		};

		public EmailRestriction()
		{
		}

		#region Public Statics
		
		/// <summary>
		/// Creates a new email restriction with known enumeration and pattern.
		/// </summary>
		/// <param name="restriction">The enumeration of the type of restriction.</param>
		/// <param name="pattern">The pattern to check against.</param>
		public EmailRestriction(Restriction restriction, string pattern)
		{
			// Stored as the enum's integer value, which is what the queries filter on.
			this.RestrictionType = (int)restriction;
			this.Email = pattern;
		}

		/// <summary>
		/// Returns an exportable list of email restrictions.
		/// </summary>
		/// <param name="restriction">The restriction type to look for.</param>
		/// <param name="delimiter">The delimiter to use between each entry.</param>
		/// <returns>A long string containing each pattern.</returns>
		public static string RestrictionList(EmailRestriction.Restriction restriction, string delimiter)
		{
			EmailRestriction[] restrictionArray = GetAll((int)restriction);
			System.Text.StringBuilder builder = new System.Text.StringBuilder();
		
			for(int i = 0; i < restrictionArray.Length; i++)
			{
				// Patterns are lowered on the way out, whatever case they were stored in.
				builder.Append(Utility.StringUtilities.GlobalToLower(restrictionArray[i].Email));
				// Delimiter only goes between entries, so no trailing delimiter; zero restrictions
				// give an empty string.
				if(i < restrictionArray.Length - 1)
				{
					builder.Append(Utility.StringUtilities.GlobalToLower(delimiter));
				}
			}
			return builder.ToString();
		}

		/// <summary>
		/// Return a string array of all the restriction patterns of a particular type.
		/// </summary>
		/// <param name="restriction">The enumeration of the restriction type to return.</param>
		/// <returns>The patterns of this type as an array.</returns>
		public static string[] RestrictionList(EmailRestriction.Restriction restriction)
		{
			EmailRestriction[] restrictionArray = GetAll((int)restriction);
			string[] stringArray = new string[restrictionArray.Length];

			for(int i = 0; i < restrictionArray.Length; i++)
				stringArray[i] = Utility.StringUtilities.GlobalToLower(restrictionArray[i].Email);

			return stringArray;
		}

		/// <summary>
		/// Refreshes the database for a list of restrictions of a particular type.
		/// </summary>
		/// <param name="restriction">The restriction type to save to database.</param>
		/// <param name="patterns">The list of patterns to save.</param>
		/// <returns>The new list of patterns as a string Array.</returns>
		public static string[] RefreshRestrictionList(EmailRestriction.Restriction restriction, string[] patterns)
		{
			// A null or empty array returns at once without touching the database, so the stored
			// list for this type is kept rather than cleared.
			if(patterns == null || patterns.Length == 0)
				return patterns;

			System.Collections.ArrayList patternList = new System.Collections.ArrayList();

			foreach(string p in patterns)
			{
				// Entries are saved trimmed and with their original case; whitespace-only
				// entries are skipped. A null entry throws here.
				if(p.Trim().Length > 0)
				{
					patternList.Add(p.Trim());
				}
			}

			SaveNewPatterns(restriction, patternList);

			return RestrictionList(restriction);
		}

		/// <summary>
		/// Refreshes the database for a list of restrictions of a particular type.
		/// </summary>
		/// <param name="restriction">The restiction type to edit.</param>
		/// <param name="patternList">A delimited list of patterns.</param>
		/// <param name="delimiter">The delimiter to seperate restriction patterns.</param>
		/// <returns>The new list of patterns as a long string.</returns>
		public static string RefreshRestrictionList(EmailRestriction.Restriction restriction, string patternList, string delimiter)
		{
			// Both text and delimiter are lowered before splitting, and every character of the
			// delimiter splits on its own, so ";," splits on ';' or ','.
			System.Collections.ArrayList patternArray = new System.Collections.ArrayList(Utility.StringUtilities.GlobalToLower(patternList).Split(Utility.StringUtilities.GlobalToLower(delimiter).ToCharArray()));
		
			// Split always yields at least one element, so this early return only covers a count
			// of zero; an empty string still reaches the save below and clears the type.
			if(patternArray.Count == 0)
				return patternList;

			// Walk backwards so RemoveAt does not shift entries not yet visited; each entry is
			// trimmed and blank ones (e.g. from "a;;b" or a trailing delimiter) are dropped.
			for(int i = patternArray.Count - 1; i >= 0; i--)
			{
				patternArray[i] = patternArray[i].ToString().Trim();
				if(patternArray[i].ToString().Length == 0)
				{
					patternArray.RemoveAt(i);
				}
			}

			SaveNewPatterns(restriction, patternArray);

			return RestrictionList(restriction, delimiter);
		}

		/// <summary>
		/// Replaces every stored pattern of this type: all rows of the type are deleted first, then
		/// one row is saved per pattern. A failed delete is ignored and the inserts still run.
		/// </summary>
		private static void SaveNewPatterns(EmailRestriction.Restriction restriction, System.Collections.ArrayList patterns)
		{
			DeleteRestrictions((int)restriction);

			foreach(string pattern in patterns)
			{
				EmailRestriction r = new EmailRestriction(restriction, pattern);
				r.Save();
			}
		}

		/// <summary>
		/// Determines whether an email pattern is already implemented.
		/// </summary>
		/// <param name="restriction">The restriction type to search.</param>
		/// <param name="pattern">The pattern to check</param>
		/// <returns>True or False</returns>
		public static bool ImplementsPattern(EmailRestriction.Restriction restriction, string pattern)
		{
			EmailRestriction[] restrictions = GetAll((int)restriction);

			foreach(EmailRestriction r in restrictions)
			{
				// Compared with the ignore-case flag set, so stored case does not matter for a
				// match.
				if(Utility.StringUtilities.GlobalAreEqual(r.Email, pattern, true))
					return true;
			}
			return false;
		}
		
		#endregion

		private static EmailRestriction[] GetAll(int restrictionType)
		{
			string query;

			// SQL Server and MSDE use the schema-qualified bracketed table name; every other
			// database gets the bare name.
			if(DataLayerGenerator_Settings.IsSQLorMSDE)
			{
				query = "select * from [dbo].[SmarterTicket_EmailRestrictions] where RestrictionType = " + restrictionType;
			}
			else
			{
				query = "select * from SmarterTicket_EmailRestrictions where RestrictionType = " + restrictionType;
			}
			
			return EmailRestriction.GetListFromQuery(query);
		}

		private static bool Delete(int[] ids)
		{
			return DeleteRestrictions(ids);
		}

		/// <summary>
		/// Builds an "in (...)" list from the ids; an empty array yields an empty list in the
		/// statement, which then fails and returns false.
		/// </summary>
		private static bool DeleteRestrictions(int[] restrictionIDs)
		{
			using (new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:

						return DeleteRestrictions_MySQLDirect("delete from SmarterTicket_EmailRestrictions where RestrictionID in (" + Utility.StringUtilities.ToList(restrictionIDs, ",") + ")");
					default:

						return DeleteRestrictions_SQL("delete from [dbo].[SmarterTicket_EmailRestrictions] where RestrictionID in (" + Utility.StringUtilities.ToList(restrictionIDs, ",") + ")");
				}
			}
		}

		private static bool DeleteRestrictions(int restrictionType)
		{
			using (new DataLayerImpersonate())
			{
				switch(DataLayerGenerator_Settings.type)
				{
					case DataLayerGenerator_DatabaseType.MySQLDirect:

						return DeleteRestrictions_MySQLDirect("delete from SmarterTicket_EmailRestrictions where RestrictionType = " + restrictionType);
					default:

						return DeleteRestrictions_SQL("delete from [dbo].[SmarterTicket_EmailRestrictions] where RestrictionType = " + restrictionType);
				}
			}
		}

		/// <summary>
		/// Any exception is swallowed and reported only as false, so callers learn nothing of the
		/// cause.
		/// </summary>
		public static bool DeleteRestrictions_SQL(string query)
		{
			try
			{
				Microsoft.ApplicationBlocks.Data.SqlHelper.ExecuteNonQuery(DataLayerGenerator_Settings.DBSTRING, System.Data.CommandType.Text, query);
				return true;
			}
			catch 
			{
				return false;
			}
		}

		/// <summary>
		/// Same contract as the SQL variant: true on success, false on any exception.
		/// </summary>
		public static bool DeleteRestrictions_MySQLDirect(string query)
		{
			try
			{
				EvbeDex.SmarterTicket.Data.DataLayerShortcut.ExecuteNonQuery(query);
				return true;
			}
			catch 
			{
				return false;
			}
		}
	}

	#endregion
}
