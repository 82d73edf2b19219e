namespace EvbeDex.Web
{
	using System;
	using System.Web;
    using System.Globalization;

	#region public sealed class WebPath
	/// <summary>
	///		Gives access to important path information about you application.
	/// </summary>
	public sealed class WebPath
	{
		/// <summary>
		/// An empty string means the value has not been computed yet. The first computed value is
		/// kept for the life of the process.
		/// </summary>
		[System.CLSCompliantAttribute(false)]
		private static string physicalRootPath = "";
		[System.CLSCompliantAttribute(false)]
		private static string physicalAppPath = "";
		[System.CLSCompliantAttribute(false)]
		private static string virtualAppPath = "";
        public const string NOMACHINENAME = "NOMACHINENAMEAVAILABLE";


		private WebPath()
		{
		}

		#region Machine Name

		/// <summary>
		/// Gets the machine name on webserver deployed to.  If the permissions are not present to
		/// get the machine name, it will return NOMACHINENAME.
		/// </summary>
		public static string MachineName
		{
			get
			{
				try
				{
					return System.Environment.MachineName;
				}
				catch
				{
					// Used when reading the machine name throws, for example for lack of
					// permission.
					return NOMACHINENAME;
				}
			}
		}

		#endregion

		#region Physical Paths

		/// <summary>
		/// Gets the physical representation
		/// </summary>
		public static string PhysicalRootPath
		{
			get
			{
				if (physicalRootPath.Length == 0)
				{
					// Needs a current request, and always ends with a backslash.
					physicalRootPath = HttpContext.Current.Server.MapPath("/").Replace('/', '\\');
					if (!physicalRootPath.EndsWith("\\"))
						physicalRootPath += "\\";
				}

				return physicalRootPath;
			}
		}

		/// <summary>
		/// Gets the physical representation
		/// </summary>
		public static string PhysicalRootPathNS
		{
			get
			{
				string path = PhysicalRootPath;
				// NS variants drop the trailing separator, and a path that is only the separator
				// becomes "".
				if(path == @"\")
					return "";
				else
					return path.Substring(0, path.Length-1);
			}
		}

		/// <summary>
		/// Gets the physical representation
		/// </summary>
		public static string PhysicalAppPath
		{
			get
			{
				if (physicalAppPath.Length == 0)
				{
					// Taken from the app domain, so no request is needed. The result always ends
					// with a backslash.
					physicalAppPath = System.AppDomain.CurrentDomain.BaseDirectory.Replace('/', '\\');
					if (!physicalAppPath.EndsWith("\\"))
						physicalAppPath += "\\";
				}

				return physicalAppPath;
			}
		}

		/// <summary>
		/// Gets the physical representation
		/// </summary>
		public static string PhysicalAppPathNS
		{
			get
			{
				string path = PhysicalAppPath;
				if(path == @"\")
					return "";
				else
					return path.Substring(0, path.Length-1);
			}
		}

		/// <summary>
		/// Gets the physical root path plus the skins sub directory
		/// </summary>
		public static string PhysicalSkinPath
		{
			get
			{
				return PhysicalAppPath + @"Skins\";
			}
		}

		/// <summary>
		/// Gets the physical root path plus the archives sub directory
		/// </summary>
		public static string PhysicalArchivesPath
		{
			get
			{
				return PhysicalAppPath + @"Archives\";
			}
		}

		/// <summary>
		/// Gets the physical root path plus the archives sub directory NS
		/// </summary>
		public static string PhysicalArchivesPathNS
		{
			get
			{
				return PhysicalAppPath + @"Archives";
			}
		}

		/// <summary>
		/// Gets the root path plus the archives sub directory
		/// </summary>
		public static string VirtualArchivesPath
		{
			get
			{
				return VirtualAppPath + "Archives/";
			}
		}

		/// <summary>
		/// Gets the root path plus the archives sub directory NS
		/// </summary>
		public static string VirtualArchivesPathNS
		{
			get
			{
				return VirtualAppPath + "Archives";
			}
		}

		/// <summary>
		/// Gets the physical root path plus the attachments sub directory
		/// </summary>
		public static string PhysicalAttachmentsPath
		{
			get
			{
				return PhysicalAppPath + @"Attachments\";
			}
		}

		/// <summary>
		/// Gets the physical root path plus the attachments sub directory NS
		/// </summary>
		public static string PhysicalAttachmentsPathNS
		{
			get
			{
				return PhysicalAppPath + "Attachments";
			}
		}

		/// <summary>
		/// Gets the root path plus the attachments sub directory
		/// </summary>
		public static string VirtualAttachmentsPath
		{
			get
			{
				return VirtualAppPath + "Attachments/";
			}
		}

		/// <summary>
		/// Gets the root path plus the attachments sub directory NS
		/// </summary>
		public static string VirtualAttachmentsPathNS
		{
			get
			{
				return VirtualAppPath + "Attachments";
			}
		}
    
		#endregion

		#region Virtual Paths

		/// <summary>
		/// Gets the path of the current web application relative to the root of the given webserver
		/// </summary>
		public static string VirtualAppPath
		{
			get
			{
				if (virtualAppPath.Length == 0)
				{
					// Inside the site root, the virtual path is derived from the folder
					// difference. For example, root "C:\web\" and app "C:\web\blog\" give
					// "/blog/". Equal paths give "/".
					if (PhysicalAppPath.StartsWith(PhysicalRootPath))
					{
						if (PhysicalAppPath.Length == PhysicalRootPath.Length)
							virtualAppPath = "/";
						else
						{
							virtualAppPath = PhysicalAppPath.Substring(PhysicalRootPath.Length).Replace("\\", "/");
							if (!virtualAppPath.StartsWith("/"))
								virtualAppPath = "/" + virtualAppPath;
							if (!virtualAppPath.EndsWith("/"))
								virtualAppPath += "/";
						}
					}
					else
					{
						// For an application outside the root folder, the request's application
						// path is used, which needs a current request.
						virtualAppPath = HttpContext.Current.Request.ApplicationPath;
						if (!virtualAppPath.StartsWith("/"))
							virtualAppPath = "/" + virtualAppPath;
						if (!virtualAppPath.EndsWith("/"))
							virtualAppPath += "/";
					}
				}

				return virtualAppPath;
			}
		}

		/// <summary>
		/// Gets the path of the current web application relative to the root of the given webserver NS
		/// </summary>
		public static string VirtualAppPathNS
		{
			get
			{
				string path = VirtualAppPath;
				// "/" becomes "", so callers can append "/name" without producing "//".
				if(path == "/")
					return "";
				else
					return path.Substring(0, path.Length-1);
			}
		}

		/// <summary>
		/// Gets the virtual root path plus the skins sub directory
		/// </summary>
		public static string VirtualSkinPath
		{
			get
			{
				return VirtualAppPath + "Skins/";
			}
		}
    
		/// <summary>
		/// Gets the Absolute Root (http://localhost/) based on the current request's URI..
		/// </summary>
		///	<remarks>Also works for SSL pages.</remarks>
		public static string HttpAbsoluteRootPath
		{
			get
			{
				string port = string.Empty;
				if(HttpContext.Current.Request.Url.Port != 80)
				{
					port = ":" + HttpContext.Current.Request.Url.Port.ToString(CultureInfo.InvariantCulture);
				}
				if(HttpContext.Current.Request.IsSecureConnection)
					return "https://" + HttpContext.Current.Request.Url.Host + port + VirtualAppPath;
				
				return "http://" + HttpContext.Current.Request.Url.Host + port + VirtualAppPath;
			}
		}
		
		/// <summary>
		/// Gets the Absolute Root (http://localhost/) based on the current request's URI..
		/// </summary>
		///	<remarks>NS - No Trailing Slash</remarks>
		public static string HttpAbsoluteRootPathNS
		{
			get
			{
				string path = "";
				string port = string.Empty;
				if(HttpContext.Current.Request.Url.Port != 80)
				{
					port = ":" + HttpContext.Current.Request.Url.Port.ToString(CultureInfo.InvariantCulture);
				}
				if(HttpContext.Current.Request.IsSecureConnection)
					path = "https://" + HttpContext.Current.Request.Url.Host + port + VirtualAppPathNS;
				else
					path = "http://" + HttpContext.Current.Request.Url.Host + port + VirtualAppPathNS;
				return path;
			}
		}

		#endregion
    }
}
#endregion
