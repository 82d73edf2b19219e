using System.Threading;

namespace EvbeDex.SmarterTicket.HelperClasses.Threads
{
	/// <summary>
	/// Runs one long job on a background thread. Stop only sets shouldAbort, so the job ends early
	/// only if the subclass's work checks that flag.
	/// </summary>
	internal class BackgroundProcessThread
	{
		public string Status = "";
		protected Thread thd = null;
		protected bool shouldAbort = false;
		protected string Name = "BackgroundThread";
		public ThreadPriority Priority = ThreadPriority.Normal;

		//this is declared volatile so its value can never be cached
		protected volatile int _percentageDone = 0;

		protected BackgroundProcessThread()
		{
		}

		/// <summary>
		/// Set and Get Threadsafe method to provide how close to done the archiving is on a scale of 0-100
		/// </summary>
		public virtual int PercentageDone
		{
			set
			{
				Interlocked.Exchange(ref _percentageDone, value);
			}
			get
			{
				return _percentageDone;
			}
		}

		public bool Running
		{
			get
			{
				if (thd == null)
				{
					return false;
				}
				return thd.IsAlive;
			}
		}

		protected virtual ThreadStart TS
		{
			get{ return new ThreadStart(DoNothing); }
		}

		protected void DoNothing()
		{ }

		public void Start()
		{
			// threadlocker is static, so Start on every instance shares one lock.
			lock(threadlocker)
			{			
				if(Running)
					return;
			
				// reset counters and flags
				Status = "";
				PercentageDone = 0;
				shouldAbort = false;
        
				// start actual thread
				thd = new Thread(TS);
				// A background thread does not keep the process alive when it shuts down.
				thd.IsBackground = true;
				thd.Name = Name;
				thd.Priority = Priority;
				thd.Start();
			}
		}

		public void Stop()
		{
			shouldAbort = true;
		}

		public void Abort()
		{
			shouldAbort = true;
			// Gives the job one second to notice shouldAbort before the thread is aborted.
			Thread.Sleep(1000);
			thd.Abort();
		}

		protected static object threadlocker = new object();
	}
}
