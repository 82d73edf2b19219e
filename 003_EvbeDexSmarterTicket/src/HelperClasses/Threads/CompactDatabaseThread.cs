/*
 * Re-saves stored replies through SetFullMimeDecodedWithLimit, using the configured raw-content
 * size limit, and reports progress through Status and PercentageDone. A single shared instance is
 * reached through Current. Its ThreadFunc is given to the base class through TS. The shouldAbort
 * flag is checked before and after each costly step, so a cancel ends the work between steps with
 * Status set to "Cancelled".
 */
using System;
using System.Threading;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses.Threads {
	/// <summary>
	/// Background thread for converting mime to text
	/// </summary>
	internal class CompactDatabaseThread:BackgroundProcessThread {
		#region Singleton stuff

		protected CompactDatabaseThread():base() {
			this.Name="CompactDatabaseThread";
		}

		private static CompactDatabaseThread mainobject=new CompactDatabaseThread();
		public static CompactDatabaseThread Current {
			get {
				return mainobject;
			}
		}

		#endregion

		protected override ThreadStart TS {
			get {
				// A new delegate is made on each read, always bound to this instance's ThreadFunc.
				return new ThreadStart(this.ThreadFunc);
			}
		}

		/// <summary>
		/// Function that performs thread work.  Called by base class.
		/// </summary>
		private void ThreadFunc() {
			try {
				Status="Examining";
				long[] reply_id=Reply.GetAllNotConverted(Global.Settings.DB_MaxRawContentSizeKB);
				if(shouldAbort) {
					Status="Cancelled";
					PercentageDone=100;
					return;
				}

				Status="ProcessingMimeText";
				for(int i=0;i<reply_id.Length;i++) {
					// The value is clamped to 1 to 99 so that 100 only appears once work ends. For
					// 200 replies, i=1 gives 0, which becomes 1, and i=199 gives 99.
					int percent=(i*100)/reply_id.Length;
					if(percent<1) {
						percent=1;
					}
					if(percent>99) {
						percent=99;
					}
					PercentageDone=percent;

					// Perform this conversion - it can be costly
					try {
						Reply candidate=EvbeDex.SmarterTicket.Data.Reply.Get(reply_id[i]);

						if(shouldAbort) {
							Status="Cancelled";
							PercentageDone=100;
							return;
						}

						candidate.SetFullMimeDecodedWithLimit(candidate.FullMimeDecoded,Global.Settings.DB_MaxRawContentSizeKB);
						if(shouldAbort) {
							Status="Cancelled";
							PercentageDone=100;
							return;
						}

						candidate.Save();
					}
					catch {}

					// Check to see if the thread is supposed to be aborted
					if(shouldAbort) {
						Status="Cancelled";
						PercentageDone=100;
						return;
					}
				}

				System.Threading.Thread.Sleep(10);
				Status="Success";
				PercentageDone=100;
			}
			catch(Exception ex) {
				Status="Problem";
				PercentageDone=100;
				ProblemHandler.ReportProblem(ex,"Problem compacting database");
			}
		}

	}
}
