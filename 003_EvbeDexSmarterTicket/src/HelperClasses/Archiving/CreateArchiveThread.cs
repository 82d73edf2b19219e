/*
 * Runs ticket archiving as a single shared background job and publishes its stage and percentage
 * for callers polling from other threads. Instantiate stores the archive name and criteria on the
 * shared instance before ThreadFunc runs. ThreadFunc can close waiting tickets, then zips closed
 * tickets, then can verify the archive and delete the archived tickets. The archive reports its
 * total through ReportTotalTicketCount_CallOnce, raises OnTicketZipped once per ticket and polls
 * ShouldAbortOperation. Abort sets shouldAbort so the run can stop on its own, then forcibly
 * aborts the worker if it is still running after the wait.
 */
using System;
using System.Threading;

using EvbeDex.Web;

namespace EvbeDex.SmarterTicket.HelperClasses.Archiving
{

    internal class CreateArchiveThread : Threads.BackgroundProcessThread
    {
        /// <summary>
        /// Created lazily by Instance; the static helpers and the Error, ArchiveName and
        /// ArchivingCriteria getters all read through it.
        /// </summary>
        private static CreateArchiveThread _instance;

        private string _archiveName;
        private ArchivingCriteria _criteria;
        private Exception _error;

        /// <summary>
        /// Set once per run by ReportTotalTicketCount_CallOnce and used as the divisor for the
        /// percentage.
        /// </summary>
        private int _totalTickets;
        private int _ticketsZipped;
        /// <summary>
        /// Passed straight into ArchiveClosedTickets, so every ticket the archive zips raises it
        /// and runs CreateArchiveThread_OnTicketZipped.
        /// </summary>
        public event ReportZippedTicketHandler OnTicketZipped;
        
        /// <summary>
        /// Written only by ThreadFunc and Reset, and read through Progress.
        /// </summary>
        private ArchivingProgress _progress;
        /// <summary>
        /// NoTicketsToProcess, Aborted, Completed and Failed are the end states ThreadFunc can
        /// leave behind; the others mark the step in progress.
        /// </summary>
        public enum ArchivingProgress
        {
            Idle,
            Initializing,
            NoTicketsToProcess,
            ClosingWaitingTickets,
            ProcessingTickets,
            Aborted,
            VerifyingArchive,
            DeletingTickets,
            Completed,
            Failed
        }

        public delegate void ReportZippedTicketHandler();
        public delegate void ReportTotalTicketCountHandler(int ticketCount);
        public delegate bool OperationAbortIndicator();
        
        /// <summary>
        /// Only Instance calls this, so the handler is subscribed exactly once for the shared
        /// instance.
        /// </summary>
        private CreateArchiveThread()
        {
            Reset();
            
            // Wire internal functions to events
            OnTicketZipped += new ReportZippedTicketHandler(CreateArchiveThread_OnTicketZipped);
        }

        /// <summary>
        /// Also clears the criteria and the archive name, so Instantiate must run again before the
        /// next ThreadFunc, which reads the criteria's properties.
        /// </summary>
        public void Reset()
        {
            Name = "CreateArchiveThread";
            _error = null;
            _totalTickets = 0;
            _ticketsZipped = 0;
            _criteria = null;
            _archiveName = null;
            _percentageDone = 0;
            shouldAbort = false;
            _progress = ArchivingProgress.Idle;
        }

        /// <summary>
        /// Only stores values, creating the instance if needed; it starts nothing.
        /// </summary>
        public static void Instantiate(string archiveName, ArchivingCriteria archiveCriteria)
        {
            Instance._archiveName = archiveName;
            Instance._criteria = archiveCriteria;
        }

        public static CreateArchiveThread Instance
        {
            get
            {
                if (_instance == null)
                    _instance = new CreateArchiveThread();
                return _instance;
            }
        }
        
        public Exception Error
        {
            get { return Instance._error; }
        }

        public string ArchiveName
        {
            get { return Instance._archiveName; }
        }

        private string ArchivesDirectory
        {
            get { return WebPath.PhysicalArchivesPath; }
        }

        private string AttachmentsDirectory
        {
            get { return WebPath.PhysicalAttachmentsPath; }
        }

        public ArchivingCriteria ArchivingCriteria
        {
            get { return Instance._criteria; }
        }

        /// <summary>
        /// Thread start to be used.
        /// </summary>
        protected override ThreadStart TS
        {
            // Each read builds a new delegate that runs ThreadFunc on the shared instance.
            get { return new ThreadStart(ThreadFunc); }
        }
        
        /// <summary>
        /// Runs the whole job on the calling thread instead of a background one.
        /// </summary>
        public static void StaticCall()
        {
            Instance.ThreadFunc();
        }
        
        public ArchivingProgress Progress
        {
            get { return _progress; }
        }

        public void ThreadFunc()
        {
            try
            {
                Archive archive = null;

                _progress = ArchivingProgress.Initializing;
                
                archive = new Archive(ArchivesDirectory, ArchiveName, AttachmentsDirectory);

                if (ArchivingCriteria.CloseWaitingTickets) // Close waiing tickets
                {
                    Utilities.Log("Closing tickets.");
                    _progress = ArchivingProgress.ClosingWaitingTickets;
                    archive.CloseWaitingTicketsWithoutReplies(ArchivingCriteria.LatestDayOfWaitingTicketsOpenDate, ArchivingCriteria.LatestDayOfWaitingTicketsActivity);
                }

                Utilities.Log("Archiving tickets.");
                _progress = ArchivingProgress.ProcessingTickets;
                archive.ArchiveClosedTickets(ArchivingCriteria.LatestDayOfClosedTicketsOpenDate,
                                             ReportTotalTicketCount_CallOnce,
                                             OnTicketZipped,
                                             ShouldAbortOperation);

                Utilities.Log("Tickets archived.");
                
                // Verify any abortions
                if (archive.GetStatus() == Archive.Status.NoTickets && _percentageDone < 100)
                {
                    Utilities.Log("Status=NoTickets; Progress=" + _percentageDone);
                    _progress = ArchivingProgress.NoTicketsToProcess;
                    _percentageDone = 100;
                    return;
                }
                
                // An abort request or an incomplete count ends the run here, before verification
                // and deletion. For example, 40 of 50 zipped gives 80 and leaves the run Aborted.
                if (shouldAbort || _percentageDone < 100)
                {
                    Utilities.Log("Abort=" + shouldAbort.ToString() + "; Progress=" + _percentageDone);
                    _progress = ArchivingProgress.Aborted;
                    return;
                }
                
                // The None method skips verification; any method other than Detailed passes
                // skipZipFiles as true.
                if (archive.GetStatus() != Archive.Status.NoTickets && !shouldAbort && ArchivingCriteria.ArchiveVerificationMethod != ArchivingCriteria.ArchiveVerification.None) // Verify complete archive's validity
                {
                    Utilities.Log("Status=" + archive.GetStatus().ToString() + "; Verification=" + ArchivingCriteria.ArchiveVerificationMethod.ToString());
                    _progress = ArchivingProgress.VerifyingArchive;
                    bool skipZipFiles = false;
                    if (ArchivingCriteria.ArchiveVerificationMethod != ArchivingCriteria.ArchiveVerification.Detailed)
                        skipZipFiles = true;
                    Archive.VerifyArchive(ArchivesDirectory, ArchiveName, skipZipFiles, true);
                }

                Utilities.Log("Testing for deletion.");
                // Deletion depends only on DeleteArchivedTickets, the status and the abort flag,
                // not on the verification method.
                if (archive.GetStatus() != Archive.Status.NoTickets && !shouldAbort && ArchivingCriteria.DeleteArchivedTickets) // Delete the archived tickets
                {
                    Utilities.Log("Status=" + archive.GetStatus().ToString() + "; Abort=" + shouldAbort.ToString() + "; Delete=" + ArchivingCriteria.DeleteArchivedTickets.ToString());
                    _progress = ArchivingProgress.DeletingTickets;
                    archive.DeleteClosedTickets();
                }

                Utilities.Log("End archiving process.");
                _progress = ArchivingProgress.Completed;
            }
            catch (ThreadAbortException tae)
            {
                if (shouldAbort)
                {
                    _progress = ArchivingProgress.Aborted;
                }
                else
                {
                    _progress = ArchivingProgress.Failed;
                    ProblemHandler.ReportProblem(tae, "Archiving process terminated.", true, false);
                }
            }
            catch (Exception ex)
            {
                // Only this path sets _error, so Error stays null after an abort.
                _progress = ArchivingProgress.Failed;
                ProblemHandler.ReportProblem(ex, "Error occurred while creating ticket archive. If the archive is partially created, it may not be realiable.", true, false);
                _error = new Exception("Archiving operation failed.", ex);
            }
        }

        /// <summary>
        /// Keeps the first non-zero count; a call with 0 leaves the total open for a later call.
        /// </summary>
        private void ReportTotalTicketCount_CallOnce(int ticketCount)
        {
            if (_totalTickets == 0)
                _totalTickets = ticketCount;
        }

        private void CreateArchiveThread_OnTicketZipped()
        {
            _ticketsZipped++;
            
            // The integer division happens before Math.Floor, so the result is truncated there.
            // For example, 7 zipped of 9 gives 700 / 9 = 77.
            _percentageDone = (int)Math.Floor((double)((100 * _ticketsZipped) / _totalTickets));
            // Caps the value when more tickets are zipped than were counted; 11 of 10 gives 110,
            // which becomes 100.
            if (_percentageDone > 100) _percentageDone = 100;
        }

        /// <summary>
        /// Handed to ArchiveClosedTickets as its abort poll, so setting shouldAbort lets the
        /// archive stop between tickets.
        /// </summary>
        private bool ShouldAbortOperation()
        {
            if (shouldAbort)
            {
                return true;
            }
            return false;
        }

        public int ProcessedTicketCount
        {
            get { return _ticketsZipped; }
        }

        public int TotalTicketCount
        {
            get { return _totalTickets; }
        }
        
        /// <summary>
        /// wait is in seconds. The flag is set before the aborter thread starts, so ThreadFunc and
        /// the catch block see the stop as requested.
        /// </summary>
        public void Abort(int wait)
        {
            shouldAbort = true;
            new Thread(new ThreadStart(new ThreadAborter(wait, thd).WaitProc)).Start();
        }
        
        /// <summary>
        /// Runs on its own thread, so Abort returns without waiting for the worker.
        /// </summary>
        private class ThreadAborter
        {
            private int _wait;
            private Thread _thread;
            
            public ThreadAborter(int wait, Thread thread)
            {
                _wait = wait;
                _thread = thread;
            }

            public void WaitProc()
            {
                // Join returns false on timeout; a wait of 30 blocks for up to 30000 ms before the
                // forced Abort.
                if (!this._thread.Join(_wait * 1000))
                {
                    this._thread.Abort();
                }
            }
        }
    }
}
