using System;

namespace EvbeDex.SmarterTicket.Data
{
	public class Constants
	{
        public static string SqlConString;
        /// <summary>
        /// The lowest datetime that SQL can handle
        /// </summary>
        public static DateTime SqlMinTime = new DateTime(1753, 1, 1);
        /// <summary>
        /// The highest datetime that SQL can handle
        /// </summary>
        public static DateTime SqlMaxTime = new DateTime(9999, 1, 1);

		public Constants()
		{
		}
	}
}
