/*
 * Concrete Constant type adding nothing beyond its ConstantBase base.
 */
using System.Data.SqlClient;
using EvbeDex.SmarterTicket.Utility;

namespace EvbeDex.SmarterTicket.Data
{
	public class Constant : ConstantBase
	{
		public Constant() : base()
		{
		}
	}
}
