/*
 * Holds active and inactive agent counts; Total sums them and ToString shows active over total, so
 * 3 active and 2 inactive prints "3/5".
 */
using System.Data.SqlClient;
using System.Data.OracleClient;
using CoreLab.MySql;


namespace EvbeDex.SmarterTicket.Data
{
	public class AgentStatus
	{
		public int ActiveCount = 0;
		public int InactiveCount = 0;

		public AgentStatus()
		{
		}

		public AgentStatus(int activeCount, int inactiveCount)
		{
			ActiveCount = activeCount;
			InactiveCount = inactiveCount;
		}

		public int Total
		{
			get { return ActiveCount + InactiveCount; }
		}

		public override string ToString()
		{
			return string.Format("{0}/{1}", ActiveCount, Total);
		}
	}
}
