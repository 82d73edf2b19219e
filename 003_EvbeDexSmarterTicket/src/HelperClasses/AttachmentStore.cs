using System.IO;

using EvbeDex.Web;
using EvbeDex.SmarterTicket.Utility;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	/// <summary>
	/// Helper class to store attachments
	/// </summary>
	public class AttachmentStore
	{
		/// <summary>
		/// Base attachment path on disk
		/// </summary>
		public static string AttPath 
		{
			get
			{
				// Computed on first use and kept for the life of the process. Concurrent first
				// calls compute the same string.
				if (_AttPath.Length == 0)
				{
					_AttPath = WebPath.PhysicalAppPath + "Attachments\\";
				}
				return _AttPath;
			}
		}

		private static string _AttPath = string.Empty;

		/// <summary>
		/// Returns the full path to an attachment from the database
		/// </summary>
		/// <param name="att">Attachment</param>
		/// <returns>Full physical path to file</returns>
		public static string GetFullAttachmentPath(Attachment att)
		{
			// RenderedFileName is appended as it stands, with no separator added.
			return AttPath + att.RenderedFileName;
		}
		
		/// <summary>
		/// Returns a path to an attacment from the database to be used in the WebClient or WebManager html
		/// </summary>
		/// <param name="att">Attachment</param>
		/// <returns>Website URL to file in the Attachments folder of the current website</returns>
		public static string GetAttachmentLinkPath(Attachment att)
		{
			// Only spaces are escaped. Other characters go into the URL unchanged.
			return WebPath.VirtualAppPath + "Attachments/" + att.RenderedFileName.Replace(" ", "%20");
		}
		
		/// <summary>
		/// Saves an attachment to disk
		/// </summary>
		/// <param name="att">Attachment</param>
		/// <param name="stm">Stream containing data</param>
		public static void SaveAttachment(Attachment att, Stream stm)
		{
			string path = GetFullAttachmentPath(att);

			// FileMode.Create replaces any existing file of the same name.
			FileStream filestm = new FileStream(path, FileMode.Create);

			byte[] buffer = new byte[8192];

			// Write contents of uploaded file
			stm.Seek(0, SeekOrigin.Begin);
			int count;
			while ((count = stm.Read(buffer, 0, buffer.Length)) > 0)
			{
				filestm.Write(buffer, 0, count);
			}
			filestm.Close();
		}

		/// <summary>
		/// Generates a prefix for a custom rendered filename string
		/// </summary>
		/// <returns>Rendered file prefix</returns>
		public static string GeneratePrefix()
		{
			// Built from the current ticks, so calls within the same tick give the same prefix.
			return NumberStringConversion.Encode(System.DateTime.Now.Ticks, NumberStringConversion.StringTypes.FullAlphaNumericLowercase);
		}
	}
}
