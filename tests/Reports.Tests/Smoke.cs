using EvbeDex.Tests.Shared;
using Xunit;
namespace Reports.Tests
{
	public class Smoke
	{
		[Fact]
		public void Setup()
		{
			WebSession s = AppSetup.Admin();
			Assert.Contains("frm", s.Url);
		}
	}
}
