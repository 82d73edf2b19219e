/*
 * Reads a whole text file into a string and keeps it in the ASP.NET cache, keyed by its absolute
 * path plus a fixed suffix, so repeat calls skip the disk. GetTextFileVirtual only maps a
 * site-relative path to a disk path and hands off to GetTextFileAbsolute.
 */
using System;
using System.IO;
using System.Web;
using System.Web.Caching;

namespace EvbeDex.Web
{
	/// <summary>
	/// CacheHelper is a utility class that provides helper functions for grabbing common
	/// objects from the cache.
	/// </summary>
	public sealed class CacheHelper
	{
		private CacheHelper()
		{
		}

		public static string GetTextFileVirtual(string virtualFileNamePath, int minutesToCache)
		{
			// Unlike GetTextFileAbsolute, this uses HttpContext.Current without a null check, so
			// it needs a live request.
			return GetTextFileAbsolute(HttpContext.Current.Server.MapPath(virtualFileNamePath), minutesToCache);
		}

		public static string GetTextFileAbsolute(string absoluteFileNamePath, int minutesToCache)
		{
			string cacheKey = absoluteFileNamePath + "_1B0DD5DD88564bc095BAE1A2D79BA793";
			object item = null;
			// Outside a request there is no cache, so the file is read from disk on every call.
			if(HttpContext.Current != null && HttpContext.Current.Cache != null)
			{
				item = HttpContext.Current.Cache[cacheKey];
			}
			if( item == null)
			{
				StreamReader sr = null;
				try
				{
					sr = new StreamReader(absoluteFileNamePath);
					item = sr.ReadToEnd();
					
					if(HttpContext.Current != null && HttpContext.Current.Cache != null)
					{
						// The entry is dropped as soon as the file changes (CacheDependency), or
						// after minutesToCache minutes without a read. DateTime.MaxValue disables
						// absolute expiry, which leaves only the sliding expiration.
						HttpContext.Current.Cache.Insert(cacheKey, item, new CacheDependency(absoluteFileNamePath), DateTime.MaxValue, new TimeSpan(0, 0, minutesToCache, 0, 0));
					}
				}
				finally
				{
					if( sr != null )
						sr.Close();
				}
			}

			return (string)item;
		}

	}
}
