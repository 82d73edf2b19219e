using Xunit;
namespace Reports.Tests
{
	[Collection("report data")]
	public class Hold
	{
		public Hold(ReportData d) { }
		[Fact] public void Wait() { System.Threading.Thread.Sleep(90000); }
	}
}
