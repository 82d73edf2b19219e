using System;
using System.Threading;

using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses.Threads
{
	/// <summary>
	/// Shrink database thread. It is a singleton!
	/// </summary>
	internal class ShrinkDatabaseThread : BackgroundProcessThread
	{
		DateTime started = DateTime.MinValue;
		
		/// <summary>
		/// Constructor
		/// </summary>
		protected ShrinkDatabaseThread()
		{
			Name = "ShrinkDatabaseThread";
		}

		/// <summary>
		/// The current database shrinking thread
		/// </summary>
		public static ShrinkDatabaseThread Current
		{
			get
			{
				return mainobject;
			}
		}
				
		/// <summary>
		/// Gets or sets the percentage done property. This is overridden.
		/// </summary>
		public override int PercentageDone
		{
			get
			{
				if (_percentageDone == 0 || _percentageDone == 100)
					return _percentageDone;
				
				TimeSpan span = DateTime.Now.Subtract(started);
				// While running, this reports a pulse rather than real progress, cycling 1 to 99
				// by elapsed seconds. For example, 150 s gives 150 % 99 + 1 = 52. Stored values 0
				// and 100 are returned as they are.
				return ((int)span.TotalSeconds % 99) + 1;
			}
			set
			{
				// The write is atomic with respect to readers on other threads.
				Interlocked.Exchange(ref _percentageDone ,value);
			}
		}
		
		/// <summary>
		/// Gets the worker thread function 
		/// </summary>
		protected override ThreadStart TS
		{
			get
			{
				return new ThreadStart(ThreadFunc);
			}
		}

		/// <summary>
		/// Executes the "ShrinkDatabase" routine of DatabaseManager.
		/// </summary>
		private void ThreadFunc()
		{
			try
			{
				// Set before PercentageDone so the pulse starts from zero seconds.
				started = DateTime.Now;
				Status = "ShrinkingDB";
				// Any stored value other than 0 or 100 switches the getter to the pulse. Both
				// success and failure set 100 to end it.
				PercentageDone = 1;
				DatabaseManager.ShrinkDatabase();
				Thread.Sleep(10);
				Status = "Success";
				PercentageDone = 100;
			}
			catch(Exception ex)
			{
				Status = "Problem";
				PercentageDone = 100;
				ProblemHandler.ReportProblem(ex, "Problem shrinking database", true, false);
			}
		}

		/// <summary>
		/// Single static instance
		/// </summary>
		private static ShrinkDatabaseThread mainobject = new ShrinkDatabaseThread();
	}
}
