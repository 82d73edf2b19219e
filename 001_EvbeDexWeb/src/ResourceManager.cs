namespace EvbeDex.Web
{
	#region Using Directives
	
	using System;
	using System.Collections;
	using System.Data;
	using System.Xml;
	using System.Web.Configuration;
	using System.Threading;
	using System.Globalization;
	using System.Web;
	using System.IO;
	using System.Text;
    
	#endregion

	#region public class ResourceManager: IDisposable
	/// <summary>
	/// Summary description for ResourceManager.
	/// </summary>
	public class ResourceManager: IDisposable
	{
		#region Private Member Variables
		
		/// <summary>
		/// Static, so one lock guards the tables of every instance.
		/// </summary>
		private static ReaderWriterLock rwl = new ReaderWriterLock();

		private FileSystemWatcher fsw;

		/// <summary>
		/// Set from the watcher's thread and checked on the next GetString, so a file edit takes
		/// effect on the next lookup.
		/// </summary>
		private bool Reload;

		#endregion

		#region Constructors/Destructors

		/// <summary>
		/// The protected constructor to build the resource manager
		///	</summary>
		/// <param name="langFolder">The languages folder for the server</param>
		protected ResourceManager(string langFolder)
		{
			LangFolder = langFolder;
			LoadTables();
			SetWatcher();
		} 

		#endregion

		#region Public Properties

		/// <summary>
		///	Instance of the resource manager for the application
		///	</summary>
		public static ResourceManager MRM
		{
			get
			{
				// Built on first access from Skins\_languages under the application folder.
				if( _mrm == null)
					_mrm = new ResourceManager(WebPath.PhysicalAppPath + @"Skins\_languages");
				return _mrm;
			}
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Get a localized string..
		///	</summary>
		/// <param name="id">string id, which should be present in the resource file</param>
		///	<remarks>You should be carefull while using this method, as this is not the recommended way of getting the localized strings; The recommended way is to instantiate this class once and reuse it as many times as you like;</remarks>
		public static string GetGlobalResourceStringNoReplaceIfNotPresent(string id)
		{
			string val = MRM.GetString(id);
			// If an id is missing or blank, the id itself is returned. The marker "-NONE-" stands
			// for a deliberately empty string.
			if(val == null || val.Trim().Length==0)
				val = id;
			else if(val == "-NONE-")
				val = "";
			
			// The same replacement is applied to every returned string.
			val = val.Replace("EvbeDex.Web.CustomPageBase_", "$");

			return val;
		}
		

		/// <summary>
		/// Get a localized string..
		///	</summary>
		/// <param name="id">string id, which should be present in the resource file</param>
		///	<remarks>You should be carefull while using this method, as this is not the recommended way of getting the localized strings; The recommended way is to instantiate this class once and reuse it as many times as you like;</remarks>
		public static string GetGlobalResourceString(string id)
		{
			string val = MRM.GetString(id);
			if(val == null || val.Trim().Length==0)
				val = "<font color=red>[" + id + "]</font>";
			else if(val == "-NONE-")
				val = "";
			
			val = val.Replace("EvbeDex.Web.CustomPageBase_", "$");

			return val;
		}
		
		/// <summary>
		/// Get a localized string..
		///	</summary>
		/// <param name="id">string id, which should be present in the resource file</param>
		/// <param name="charsToStripOffId">string, which contains chars to strip off the id before showing the tags</param>
		///	<remarks>You should be carefull while using this method, as this is not the recommended way of getting the localized strings; The recommended way is to instantiate this class once and reuse it as many times as you like;</remarks>
		public static string GetGlobalResourceString(string id, string charsToStripOffId)
		{
			ResourceManager rsm = MRM;
			string val = rsm.GetString(id, charsToStripOffId);
			if(val == null || val.Trim().Length==0)
				val = "<font color=red>[" + id + "]</font>";
			else if(val == "-NONE-")
				val = "";
			
			val = val.Replace("EvbeDex.Web.CustomPageBase_", "$");

			return val;
		}
	
		/// <summary>
		///	This method should be used to get localized strings..
		///	</summary>
		///	<param name="id">The string id, which should be present in the respective language resource file</param>
		public string GetString(string id)
		{
			return this.GetString(id, "");
		}

		/// <summary>
		///	This method should be used to get localized strings..
		///	</summary>
		///	<param name="id">The string id, which should be present in the respective language resource file</param>
		///	<param name="charsToStripOffId">chars to strip off from 'id' the before showin, useful while showing testing tags for localization..</param>
		public string GetString(string id, string charsToStripOffId)
		{
			if (charsToStripOffId == null)
			{
				charsToStripOffId = "";
			}

			if(id== null)
				throw new ArgumentNullException("id");

			// Keys are stored lower-cased in LoadTable, so lookups ignore case.
			id = id.ToLower(CultureInfo.InvariantCulture);
			
			Hashtable ht = null;
			string val = null;
			
			if (this.Reload)
			{
					this.LoadTables();
			}

			string prefix = "";
			string suffix = "";
			// A named thread slot holding "test" or "showtags" wraps each string in a span marked
			// with its id. The first mode puts the id in a title, and the second shows it in the
			// text.
			LocalDataStoreSlot lds =Thread.GetNamedDataSlot("resourcetest");
			object objtestMode = Thread.GetData(lds);
			if(objtestMode != null && objtestMode.ToString() == "test")
			{
				// Only the length of charsToStripOffId is used, so it must not be longer than id,
				// or Substring throws.
				if(charsToStripOffId.Length >0)
					prefix = System.String.Format(CultureInfo.CurrentCulture,"<span title=${0} class=trans>", id.Substring(charsToStripOffId.Length));
				else
					prefix = System.String.Format(CultureInfo.CurrentCulture,"<span title={0} class=trans>", id);
				prefix = prefix.Replace("EvbeDex.Web.CustomPageBase_", "$");
				suffix = "</span>";
			}
			else if(objtestMode != null && objtestMode.ToString() == "showtags")
			{
				if(charsToStripOffId.Length >0)
					prefix =  System.String.Format(CultureInfo.CurrentCulture,"<span class=trans><font class=transtag>[${0}]</font> ",id.Substring(charsToStripOffId.Length));
				else
					prefix =  System.String.Format(CultureInfo.CurrentCulture,"<span class=trans><font class=transtag>[{0}]</font> ",id);
				prefix = prefix.Replace("EvbeDex.Web.CustomPageBase_", "$");
				suffix = "</span>";
			}

			try
			{
				// The -1 timeout waits indefinitely.
				rwl.AcquireReaderLock(-1);
				
				ht = this.htThisLang();
				if (ht != null)
				{
					val = ht[id] as string;
				}

				if(val != null && val.Length >0)
					return prefix + val + suffix;

				// The order is exact culture, then parent language, then "en". For example,
				// "en-US" tries "en-us", then "en", then "en". Names of two characters or fewer
				// skip the parent step.
				if(Thread.CurrentThread.CurrentUICulture.Name.Length > 2)
				{
					ht = this.htParentLang();
					if (ht != null)
					{
						val = ht[id] as string;
					}

					if(val != null && val.Length >0)
						return prefix + val + suffix;
				}
			
				ht = this.htDefaultLang();
				if (ht != null)
				{
					val = ht[id] as string;
				}
			
				// Outside test modes a string found nowhere comes back as an empty string.
				if(val != null && val.Length >0)
					return prefix + val + suffix;
				else
					return prefix + suffix;
			}	
			finally
			{
				rwl.ReleaseReaderLock();
			}                       
		}

		#endregion

		#region Private Methods
		
		/// <summary>	
		/// Get language resource file for the culture thread
		/// </summary>
		private Hashtable htThisLang()
		{
			return (Hashtable)this.HTLanguages[System.Threading.Thread.CurrentThread.CurrentUICulture.Name.ToLower(CultureInfo.InvariantCulture)];
		}
 
		/// <summary>
		/// Get language resource file for the culture thread (parent, i.e: for en-US, it will get en)
		/// </summary>
		private Hashtable htParentLang()
		{
			return (Hashtable)this.HTLanguages[System.Threading.Thread.CurrentThread.CurrentUICulture.Name.Split('-')[0].ToLower(CultureInfo.InvariantCulture)];
		}

		/// <summary>
		/// Get language resource file for the default i.e., "en" 
		/// </summary>
		private Hashtable htDefaultLang()
		{
			return (Hashtable)this.HTLanguages["en"];
		}

		/// <summary>
		/// populate hash table for each locale 
		/// </summary>
		private void LoadTables()
		{
			try
			{
				// The writer lock keeps readers out while tables are merged.
				rwl.AcquireWriterLock(-1);
				DirectoryInfo dInfo = new DirectoryInfo(LangFolder);
				FileInfo[] files = dInfo.GetFiles("*.xml");
				foreach(FileInfo fInfo in files)
				{
					// languages.xml is not a string table. Every other file's name without its
					// extension becomes the locale key.
					if(string.Compare(fInfo.Name, "languages.xml", true, CultureInfo.InvariantCulture) != 0)
					{
						LoadTable(fInfo.Name.Substring(0, fInfo.Name.Length - fInfo.Extension.Length), fInfo.FullName); 
					}
				}
			}
			catch{}
			finally
			{
				rwl.ReleaseWriterLock();
				// Reload is cleared even when loading fails, so a failed load is retried only
				// after another file change.
				this.Reload = false;
			}
		}

		/// <summary>
		/// Loads the Hashtable with the appropriate values.
		/// </summary>
		/// <param name="locale">The culture the hash table is for, i.e. 'en-US'.</param>
		/// <param name="path">The path to the file to load.</param>
		private void LoadTable(string locale, string path)
		{
			try
			{
				Hashtable htResourceManager = null;
				// An existing table is reused. Entries from the file overwrite matching keys, and
				// keys that are no longer in the file stay.
				object htTemp = this.HTLanguages[locale.ToLower(CultureInfo.InvariantCulture)];
				if(htTemp == null)
				{
					htResourceManager = new Hashtable(1024);
				    this.HTLanguages[locale.ToLower(CultureInfo.InvariantCulture)] = htResourceManager;
				}
				else
				{
					htResourceManager = (Hashtable)htTemp;
				}
				
				XmlDocument doc = new XmlDocument(); 
				// A null resolver stops external resources from being fetched while loading.
				doc.XmlResolver = null;
				doc.Load(path);
				foreach (XmlNode nodey in doc.SelectSingleNode("root").ChildNodes)
				{
					if(nodey.NodeType == XmlNodeType.Comment)
						continue;

					// Every non-comment child of root needs a name attribute. Otherwise the
					// exception below drops the whole locale.
					htResourceManager[nodey.Attributes["name"].Value.ToLower(CultureInfo.InvariantCulture)] = nodey.InnerText;
				}       			
			} 
			catch(Exception)
			{
				// On any error the locale is removed, and lookups fall back to the parent language
				// or "en".
				HTLanguages.Remove(locale.ToLower(CultureInfo.InvariantCulture));
			}
		}

		/// <summary>
		///	Automatically reset the Hash tables when the underlying XML files are modified..
		///	</summary>
		private void SetWatcher()
		{
			try
			{
				fsw = new FileSystemWatcher(this.LangFolder, "*.xml");
				fsw.Changed += new FileSystemEventHandler(fsw_Event);
				
				// we need to watch for last write..
				fsw.NotifyFilter = NotifyFilters.LastWrite;
				// Only Changed events on LastWrite are handled, so new, renamed or deleted files
				// do not set Reload.
				fsw.IncludeSubdirectories = false;
				fsw.EnableRaisingEvents = true; 
			}
			catch
			{}
		}

		/// <summary>
		///	Trigger when there is any change in the underlying language file..
		///	</summary>
		private void fsw_Event(object sender, System.IO.FileSystemEventArgs e)
		{
			this.Reload = true;
		}
		#endregion

		#region IDisposable interface

		public void Dispose()
		{
			// Dispose of resources held by this instance.
			this.Dispose(true);

			// Suppress finalization of this disposed instance.
			GC.SuppressFinalize(this);
		}

		// Dispose(bool disposing) executes in two distinct scenarios.
		// If disposing equals true, the method has been called directly
		// or indirectly by a user's code. Managed and unmanaged resources
		// can be disposed.
		// If disposing equals false, the method has been called by the 
		// runtime from inside the finalizer and you should not reference 
		// other objects. Only unmanaged resources can be disposed.
	
		protected virtual void Dispose(bool disposing)
		{
			if(disposing)
			{
				if(this.fsw != null)
				{
					this.fsw.Dispose();
					this.fsw = null;
				}

				// Disposing any instance also disposes the shared instance. _mrm is cleared before
				// Dispose, so the nested call cannot reach this block again, and the next MRM
				// access builds a fresh one.
				if(_mrm != null)
				{
					ResourceManager mrm = _mrm;
					_mrm = null;
					mrm.Dispose();
				}
			}

			// This also runs from the finalizer.
			this.HTLanguages.Clear();
		}

		~ResourceManager()
		{
			this.Dispose(false);
		}
		#endregion

		#region Private Static Member Variables

		private static ResourceManager _mrm = null;

		#endregion

		#region Private Member Variables

		private string LangFolder = string.Empty;
		private Hashtable HTLanguages = new Hashtable(16);

		#endregion
	}
	#endregion
}
