/*
 * Supplies a shared default size of 510 by 200, created anew on each read.
 */
using System.Drawing;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.Reports 
{
	public class ReportConstants
	{
		public ReportConstants()
		{}

		public static Size DefaultSize{ get { return new Size(510, 200);}}
	}
	

}
