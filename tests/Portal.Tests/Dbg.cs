using System.Text.RegularExpressions;
using EvbeDex.Tests.Shared;
using Xunit;
using Xunit.Abstractions;
namespace Portal.Tests
{
	public class Dbg
	{
		private readonly ITestOutputHelper o;
		public Dbg(ITestOutputHelper o) { this.o = o; }
		[Fact]
		public void D()
		{
			WebSession s = new WebSession();
			s.Get("Default.aspx");
			o.WriteLine(Regex.Match(s.Html, @"<input[^>]*name=""([^""]*" + Regex.Escape("SubmitTicketImage") + @")""[^>]*>", RegexOptions.IgnoreCase).Value);
			o.WriteLine(Regex.Match(s.Html, @"<input[^>]*name=""([^""]*SubmitTicketImage)""", RegexOptions.IgnoreCase).Value);
			o.WriteLine(Regex.Match(s.Html, @"<input type=""image"" name=""SubmitTicketImage""", RegexOptions.IgnoreCase).Value);
		}
	}
}
