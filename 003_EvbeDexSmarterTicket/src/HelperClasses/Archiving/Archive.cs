namespace EvbeDex.SmarterTicket.HelperClasses.Archiving {
	using System;
	using System.Collections;
	using System.Web;
	using System.Xml;
	using System.IO;
	using System.Threading;
	using EvbeDex.SmarterTicket.Data;
	
	/// <summary>
	/// Archive
	/// </summary>
	internal class Archive {
		#region Data Members
		private string _dir;
		private int _currentZipIndex;
		private string _attachmentsDirectory;
		private XmlDocument _info;
		private ArrayList _zippedTickets;
		private ArrayList _zippedAttachments;
		private Status _status;
		#endregion // Data Members

		#region Nested Types
		/// <summary>
		/// Status
		/// </summary>
		public enum Status
		{
			/// <summary>
			/// Invalid
			/// </summary>
			Invalid = 0,
			/// <summary>
			/// NoTickets
			/// </summary>
			NoTickets = 1,
			/// <summary>
			/// Partial
			/// </summary>
			Partial = 2,
			/// <summary>
			/// Complete
			/// </summary>
			Complete = 3
		}
		#endregion


		/// <summary>
		/// GetStatus
		/// </summary>
		/// <returns></returns>
		public Archive.Status GetStatus() {
			return this._status;
		}

		/// <summary>
		/// Archive constructor used for working with an existing archive.
		/// </summary>
		/// <param name="archivesDirectory">Full path of ARCHIVES directory</param>
		/// <param name="name">Archive name</param>
		/// <param name="attachmentsDirectory">Full path of ATTACHMENTS directory</param>
		public Archive(string archivesDirectory, string name, string attachmentsDirectory) {
			// A name containing a slash or backslash is rejected, because it is used as a single
			// folder name.
			if (name.IndexOf(@"\")>=0 || name.IndexOf("/")>=0) {
				throw new Exception(string.Format("'{0}' is invalid name for the archive.",name));
			}
			// The status starts as Partial, so the info.xml written below shows an unfinished
			// archive if processing stops.
			this._status = Status.Partial; //Everything is in the process of being zipped

			// The archive folder must not already exist. Its tmp subfolder holds extracted
			// tickets.
			_dir = new DirectoryInfo(archivesDirectory).FullName + @"\" + name;
			if (Directory.Exists(_dir))
				throw new Exception("Archive '" + name + "' already exists.");
			Directory.CreateDirectory(_dir);
			Directory.CreateDirectory(_dir + @"\tmp");
			_attachmentsDirectory = new DirectoryInfo(attachmentsDirectory).FullName;
			_currentZipIndex = 0;
			
			_info = new XmlDocument();
			// Root attributes hold the name, creation time and status. Cut-off date, scheduled
			// count, deleted flag, waiting-ticket closing data and verification time start empty,
			// zero or false until the UpdateInfoXml overloads fill them.
			_info.LoadXml(string.Format("<?xml version=\"1.0\" encoding=\"utf-8\" ?><a n=\"{0}\" t=\"{1}\" ctd=\"\" st=\"0\" s=\"{2}\" d=\"false\" ct=\"0\" cto=\"\" cta=\"\" vt=\"\"/>",
				name,
				DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"),
				this._status.ToString()));
			SaveInfoXml();

			_zippedTickets = new ArrayList();
			_zippedAttachments = new ArrayList();
		}


		/// <summary>
		/// Name
		/// </summary>
		public string Name {
			get {
				return new DirectoryInfo(_dir).Name;
			}
		}

		#region Closing the waiting tickets
		/// <summary>
		/// CloseWaitingTicketsWithoutReplies
		/// </summary>
		/// <param name="openedBefore"></param>
		/// <param name="latestActivity"></param>
		public void CloseWaitingTicketsWithoutReplies(DateTime openedBefore, DateTime latestActivity) {
			// Execute SQL statement ...
			int count = Ticket.CloseWaitingTicketsWithoutReplies(openedBefore.Date, latestActivity.Date);

			// Write info.xml
			UpdateInfoXml(count, openedBefore.Date, latestActivity.Date);
			SaveInfoXml();
		}
		#endregion // Closing the waiting tickets

		#region Archiving

		/// <summary>
		/// Archives all tickets closed up to the specified date
		/// </summary>
		/// <param name="upToDate">Date</param>
		/// <param name="reportTicketCount">A delegate that receives the total number of tickets to archive</param>
		/// <param name="reportTicketZipped">A ticket zipped delegate used for communication of the zipped tickets</param>
		/// <param name="shouldAbort">An operation abort delegate that tells whether processing should stop</param>
		public void ArchiveClosedTickets(DateTime upToDate, CreateArchiveThread.ReportTotalTicketCountHandler reportTicketCount, CreateArchiveThread.ReportZippedTicketHandler reportTicketZipped, CreateArchiveThread.OperationAbortIndicator shouldAbort) {

			UpdateInfoXml(upToDate);
			SaveInfoXml();
			using (ArchiveZipStream archive = new ArchiveZipStream()) {
				string zipFullPath, infoFileKey;

				// Only the date part of upToDate is used.
				Ticket[] tickets = Ticket.GetAllClosed(upToDate.Date);
				reportTicketCount(tickets.Length);
				UpdateInfoXml(tickets.Length);
				SaveInfoXml();
				
				// With no closed tickets, no zip is opened and the status becomes NoTickets. The
				// return still disposes the stream.
				if (tickets.Length == 0) {
					this._status = Status.NoTickets;
					UpdateInfoXml(this._status);
					SaveInfoXml();
					return;
				}

				ExecuteOpenZipSteps(archive, out zipFullPath, out infoFileKey);
				
				
				//These will let us know if we need to halt the zipping of tickets
				bool aborted = false;
				bool failures = false;

				//Foreach ticket in this iteration, we want to get all of the replies
				//The Reply.GetByTicketIncludeAttachments call ensures that the attachments
				//are read off of disk for inclusion into the archive.
				Reply[] replies;
				foreach (Ticket ticket in tickets) {
					
					try {
						// arch.tmp records the ticket before and after it is added, so its content
						// shows where processing stopped.
						Utilities.WriteToFile(Path.Combine(EvbeDex.Web.WebPath.PhysicalArchivesPath, "arch.tmp"), "Processing ticket " + ticket.TicketNumber);

						replies = Reply.GetByTicketIncludeAttachments(ticket.TicketNumber);

						//If our zip is large enough, it's time to rotate them
						if (archive.CurrentSize >= 10485760 || archive.CurrentFileCount >= 1000) {
							ExecuteCloseZipSteps(archive, zipFullPath, infoFileKey);
							ExecuteOpenZipSteps(archive, out zipFullPath, out infoFileKey);
						}

						//Add our ticket along with the appropriate replies to the zipfile
						ExecuteAddingToZipSteps(archive, ticket, replies, infoFileKey);

						Utilities.WriteToFile(Path.Combine(EvbeDex.Web.WebPath.PhysicalArchivesPath, "arch.tmp"), "Processed ticket " + ticket.TicketNumber);
	                    
	                    //Successfully added a ticket and its replies so call the delegate to update the progress
						reportTicketZipped();
						
						//Since the archive is underway, let's assume that we're partially complete.... until it
						//actually completes 100%
						this._status = Status.Partial;
						
						//Let's determine if we're supposed to stop
						if (shouldAbort()) {
							aborted = true;
							break;
						}
					}
					catch (Exception exc) {
						ProblemHandler.ReportProblem(exc, "Could not archive ticket " + ticket.TicketNumber,true, false);
						failures = true;
					}
				}
				// The last zip is closed and saved after the loop, whether it finished or was
				// aborted.
				ExecuteCloseZipSteps(archive, zipFullPath, infoFileKey);

				// Any failed ticket leaves the status Partial. An abort with no failures also
				// stays Partial, because the loop set it before checking. Only a run with no
				// failures and no abort becomes Complete.
				if (true == failures) {
					this._status = Status.Partial;
				}
				else if (false == aborted) {
					this._status = Status.Complete;
				}

				UpdateInfoXml(this._status); //We have completed all iterations
				SaveInfoXml();
			}
		}

		/// <summary>
		/// Execute steps associated with opening a zip file and naming it appropriately, adding the
		/// file name to the list of zip files, and reporting it all back as well.
		/// </summary>
		/// <param name="archive"></param>
		/// <param name="zipFullPath"></param>
		/// <param name="infoFileKey"></param>
		private void ExecuteOpenZipSteps(ArchiveZipStream archive, out string zipFullPath, out string infoFileKey) {
			// The index is incremented before the name is built, so the first zip is 00000001.zip.
			archive.OpenAddTicket();

			_currentZipIndex++;
			
			zipFullPath = GetCurrentZipFilename();
			// Only the file name is stored, and it is the key of the z element in info.xml.
			infoFileKey = Path.GetFileName(zipFullPath);
			UpdateInfoXml(infoFileKey);
		}

		/// <summary>
		/// Execute steps for adding a ticket and its replies to a given zip file.  This is currently
		/// the meat of what this object does, but is usually called indirectly via ArchiveClosedTickets()
		/// Be sure to verify the open, add, and close the zip file.
		/// </summary>
		/// <param name="archive"></param>
		/// <param name="ticket"></param>
		/// <param name="replies"></param>
		/// <param name="infoFileKey"></param>
		private void ExecuteAddingToZipSteps(ArchiveZipStream archive, Ticket ticket, Reply[] replies, string infoFileKey) {

            // Sleep(0) yields the rest of the thread's time slice between tickets.
            archive.AddTicket(ticket, replies, this._attachmentsDirectory);

			//Let other processes do their things, (because some computers start to take a performance hit if we go too quickly)
			System.Threading.Thread.Sleep(0);

			UpdateInfoXml(infoFileKey, ticket);
		}

		/// <summary>
		/// Close the archive zip file and save the associated info.xml file with respect
		/// to what was just completed in this iteration.  This method will actually do all
		/// of the work of zipping the information to its appropriate file.
		/// </summary>
		/// <param name="archive"></param>
		/// <param name="zipFullPath"></param>
		/// <param name="infoFileKey"></param>
		private void ExecuteCloseZipSteps(ArchiveZipStream archive, string zipFullPath, string infoFileKey) {
			//Closes the file currently being zipped with information from the archive
			archive.CloseAddTicket();
			
			//Update the xml node for saving etc.
			UpdateInfoXml(infoFileKey, archive.CurrentSize);
			
			//Do the actual zipping operation here
			archive.Save(zipFullPath);
            
			//Save the xml document for this iteration.
			SaveInfoXml();
			
			//Keep track of the tickets
			this._zippedTickets.AddRange(archive.SuccessfullyZippedTickets);
			// Only successfully zipped tickets and attachments are collected here.
			// DeleteClosedTickets removes exactly these.
			this._zippedAttachments.AddRange(archive.SuccessfullyZippedAttachments);

		}
		#endregion // Archiving

		#region Verification

		/// <summary>
		/// VerifyArchive
		/// </summary>
		/// <param name="archivesDirectory"></param>
		/// <param name="name"></param>
		/// <param name="testExtensive"></param>
		/// <param name="saveTime"></param>
		public static void VerifyArchive(string archivesDirectory, string name, bool testExtensive, bool saveTime) {
			string dir = archivesDirectory + @"\" + name;
			if (!Directory.Exists(dir))
				throw new Exception("Archive '" + name + "' does not exist.");

			string fileInfo = dir + @"\info.xml";
			XmlDocument info = new XmlDocument();
			info.Load(fileInfo);
			
			string strName = info.DocumentElement.Attributes["n"].Value;
			// The name stored in info.xml must match the folder name, ignoring case.
			if (string.Compare(strName, name, true) != 0)
				throw new Exception(string.Format("Archive name is invalid: expected '{0}', reported '{1}'", strName, name));
			
			XmlNodeList nzips = info.SelectNodes("a/z");
			foreach (XmlNode nzip in nzips)
				ArchiveZipStream.VerifyOpen(dir + @"\" + nzip.Attributes["n"].Value, testExtensive);
			
			// The verification time is written to vt only when saveTime is set.
			if (saveTime) {
				info.DocumentElement.Attributes["vt"].Value = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
				info.Save(fileInfo);
			}

		}
		#endregion // Verification

		#region Deleting
		/// <summary>
		/// Delete closed tickets that have been zipped successfully
		/// </summary>
		public void DeleteClosedTickets() {
			// This deletes only what this instance zipped, so it has an effect only after
			// ArchiveClosedTickets on the same object. Attachment delete failures are ignored, and
			// d is still set to true.
			foreach (string ticketNumber in this._zippedTickets) {
				Ticket.DeleteTicket(ticketNumber, 0, true, false);
			}
			for (int i=0; i<this._zippedAttachments.Count; i++) {
				try {
					File.Delete(this._zippedAttachments[i] as string);
				}
				catch {}
			}
			UpdateInfoXml(true);
			SaveInfoXml();
		}

		/// <summary>
		/// Delete archive zip files from hard disk, but don't touch the db
		/// </summary>
		/// <param name="archivesDirectory"></param>
		/// <param name="name"></param>
		public static void DeleteArchiveFromDisk(string archivesDirectory, string name) {
			// This removes the whole archive folder, including info.xml and tmp. It throws if the
			// folder is missing.
			string dir = archivesDirectory + @"\" + name;
			if (Directory.Exists(dir)) {
				Directory.Delete(dir, true);
				return;
			}

			throw new Exception("Archive '" + name + "' does not exist.");
		}
		#endregion // Deleting

		#region Temporary file name management
		/// <summary>
		/// The index is written as eight uppercase hex digits: 1 gives 00000001.zip, 26 gives
		/// 0000001A.zip and 255 gives 000000FF.zip.
		/// </summary>
		private string GetCurrentZipFilename() { return this._dir + @"\" + this._currentZipIndex.ToString("X8") + ".zip"; }
		#endregion // Temporary file name management


		#region Info.xml management
		private void UpdateInfoXml(string zipFilename) {
			XmlNode n = (XmlNode)this._info.DocumentElement.AppendChild(this._info.CreateElement("z"));
			n.Attributes.Append(this._info.CreateAttribute("n")).Value = zipFilename;
		}

		private void UpdateInfoXml(int waitingTicketsClosed, DateTime openedBefore, DateTime latestActivity) {
			this._info.DocumentElement.Attributes["ct"].Value = waitingTicketsClosed.ToString();
			this._info.DocumentElement.Attributes["cto"].Value = openedBefore.ToString("yyyy-MM-dd");
			this._info.DocumentElement.Attributes["cta"].Value = latestActivity.ToString("yyyy-MM-dd");
		}

		private void UpdateInfoXml(DateTime upToDate) {
			this._info.DocumentElement.Attributes["ctd"].Value = upToDate.ToString("yyyy-MM-dd");
		}

		private void UpdateInfoXml(string zipFilename, Ticket ticket) {
			// The e attribute holds the parsed address, or the raw FromAddress if parsing throws.
			XmlNode n = ((XmlNode)this._info.SelectSingleNode("a/z[@n='" + zipFilename + "']")).AppendChild(this._info.CreateElement("t"));
			n.Attributes.Append(this._info.CreateAttribute("n")).Value = ticket.TicketNumber;
			string email = string.Empty;
			try {
				email = EvbeDex.Common.Text.EmailParser.GetEmailAddress(ticket.FromAddress);
			}
			catch {
				email = ticket.FromAddress;
			}
			n.Attributes.Append(this._info.CreateAttribute("e")).Value = email;
			n.Attributes.Append(this._info.CreateAttribute("g")).Value = ticket.GroupID.ToString();
		}

		private void UpdateInfoXml(string zipFilename, long zipSize) {
			// The zip size becomes the s attribute of that zip's z element.
			XmlNode n = this._info.DocumentElement.SelectSingleNode("z[@n='" + zipFilename + "']");
			n.Attributes.Append(this._info.CreateAttribute("s")).Value = zipSize.ToString();
		}

		private void UpdateInfoXml(Archive.Status status) {
			this._info.DocumentElement.Attributes["s"].Value = status.ToString();
		}

		private void UpdateInfoXml(bool databaseTicketsDeleted) {
			// This writes lowercase "true" or "false", matching the initial d="false".
			this._info.DocumentElement.Attributes["d"].Value = databaseTicketsDeleted.ToString().ToLower(System.Globalization.CultureInfo.InvariantCulture);
		}

		private void UpdateInfoXml(int scheduledTicketsCount) {
			this._info.DocumentElement.Attributes["st"].Value = scheduledTicketsCount.ToString();
		}

		private void SaveInfoXml() {
			this._info.Save(Path.Combine(this._dir, "info.xml"));
		}
		#endregion // Info.xml management


		#region Unzipping
		/// <summary>
		/// UnzipTicket
		/// </summary>
		/// <param name="ticket"></param>
		/// <param name="userSessionID"></param>
		/// <returns></returns>
		public static ExtractedTicket UnzipTicket(TicketInfo ticket, string userSessionID) {
			// Extracted files go under tmp\zip name without extension\session\ticket, for example
			// tmp\00000001\session\ticket. ClearSessionItems can then remove one session's files.
			string fileSystemBasedPath = ticket.ArchiveDirectory + @"\tmp\" + Path.GetFileNameWithoutExtension(ticket.ZipFilename) + @"\" + userSessionID + @"\" + ticket.TicketNumber;
			// This is the same layout as the file path, with forward slashes for use in URLs.
			string urlBasedPath = ticket.ArchiveVirtualDirectory + @"/tmp/" + Path.GetFileNameWithoutExtension(ticket.ZipFilename) + @"/" + userSessionID + @"/" + ticket.TicketNumber;
			
			return ArchiveZipStream.UnzipTicket(ticket.ZipPath, ticket.TicketNumber, fileSystemBasedPath, urlBasedPath);

		}


		/// <summary>
		/// GetTicket
		/// </summary>
		/// <param name="ticket">Information about the Ticket</param>
		public static void GetTicket(TicketInfo ticket) {
			string temporaryDir = Path.Combine(ticket.ArchiveDirectory, ticket.ZipFilename);
			
		}

		#endregion // Unzipping

		#region Clearing caches & temporary directories

		/// <summary>
		/// ClearTempDirectories
		/// </summary>
		/// <param name="archivesDirectory"></param>
		public static void ClearTempDirectories(string archivesDirectory) {
			// Each archive folder is left with an empty tmp folder, created even where none
			// existed. An error ends the pass and is reported.
			try {
				DirectoryInfo[] dirs = new DirectoryInfo(archivesDirectory).GetDirectories();
				foreach (DirectoryInfo dir in dirs) {
					string tmpDirectory = dir.FullName + @"\tmp";
					if (Directory.Exists(tmpDirectory)) {
						Directory.Delete(tmpDirectory, true);
					}
					Directory.CreateDirectory(tmpDirectory);
				}
			}
			catch (Exception exc) {
				ProblemHandler.ReportProblem(exc, "Error occurred while clearing archive temporary files (application).",true, false);
			}
		}

		/// <summary>
		/// ClearSessionItems
		/// </summary>
		/// <param name="archivesDirectory"></param>
		/// <param name="sessionID"></param>
		public static void ClearSessionItems(string archivesDirectory, string sessionID) {
			try {
				DirectoryInfo[] dirs = new DirectoryInfo(archivesDirectory).GetDirectories();
				foreach (DirectoryInfo dir in dirs) {
					string[] directoriesInTemp = Directory.GetDirectories(dir.FullName + @"\tmp");
					foreach (string directoryInTemp in directoriesInTemp) {
						string path = Path.Combine(directoryInTemp, sessionID);
						if (Directory.Exists(path)) {
							// A failed delete for one session folder is reported, and the scan
							// goes on.
							try {
								Directory.Delete(path, true);
							}
							catch (Exception exc) {
								ProblemHandler.ReportProblem(exc, "Error occurred while deleting temporary session files.",true, false);
							}
						}
					}
				}
			}
			catch (Exception exc) {
				ProblemHandler.ReportProblem(exc, "Error occurred while clearing archive temporary files (session).", true, false);
			}
		}
		#endregion // Clearing caches & temporary directories

	}
}
