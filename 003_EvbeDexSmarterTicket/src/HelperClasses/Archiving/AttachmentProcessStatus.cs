namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{
	internal class AttachmentProcessStatus
	{
		//This class is used to keep track of attachments when processing them using a multithreaded approach
		//and can become invalid when compression or deletion fails
		private string _directory;
		private string _filename;
		private bool _succeeded;
		private string _details;

		/// <summary>
		/// Succeeded holds the compression result as passed in. Details carries the accompanying
		/// explanation.
		/// </summary>
		public AttachmentProcessStatus(string attachmentsDirectory, string attachmentFilename, bool compressionSucceeded, string details)
		{
			_directory = attachmentsDirectory;
			_filename = attachmentFilename;
			_succeeded = compressionSucceeded;
			_details = details;
		}

		/// <summary>
		/// Joins with a backslash, so a directory ending in a separator yields a doubled one.
		/// </summary>
		public string PhysicalPath
		{
			get { return _directory + "\\" + _filename; }
		}

		public string Filename
		{
			get
			{
				return _filename;
			}
		}

		public bool Succeeded
		{ 
			get
			{ 
				return _succeeded;
			}
		}

		public string Details
		{ 
			get
			{ 
				return _details;
			}
		}	
	}
}
