/*
 * Checks licensing. With no key stored, the app runs as the free edition. Activation turns down a
 * malformed key and a key the service does not know without storing either one. The free edition
 * caps the number of agents. The page classes are subclassed empty so they can be created, and a
 * new TextBox or DropDownList is put into their private control fields by reflection before a
 * handler is invoked. The agent-limit check runs in HostedApp's separate application domain,
 * because login and the page need a request context. AgentLimit, inside that domain, builds its
 * own TestDatabase and settings and reports its outcome as one pipe-separated string.
 */
using System;
using System.IO;
using System.Reflection;
using System.Web.UI.WebControls;
using EvbeDex.Licensing;
using EvbeDex.SmarterTicket;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.SystemAdmin;
using Xunit;

namespace SmarterTicket.Tests
{
	[Collection("Database")]
	public class LicensingTests : IClassFixture<AppDatabase>, IClassFixture<HostedApp>
	{
		/// <summary>Stands for the class ASP.NET generates from frmActivation.aspx.</summary>
		public class ActivationPage : frmActivation
		{
		}

		/// <summary>Stands for the class ASP.NET generates from frmAddAgentToGroup.aspx.</summary>
		public class AddAgentToGroupPage : frmAddAgentToGroup
		{
		}

		private readonly AppDatabase db;
		private readonly HostedApp app;

		/// <summary>
		/// xUnit makes both fixtures once for the class and hands the same instances to every test.
		/// </summary>
		public LicensingTests(AppDatabase db, HostedApp app)
		{
			this.db = db;
			this.app = app;
		}

		[Fact]
		public void EmptyKeyIsTheFreeEditionWithOneAgent()
		{
			// After StartApp, with no key stored, licensing reports the free edition, already
			// activated, with one user allowed.
			db.StartApp();

			Assert.Equal("", Licensing.CurrentLicenseKey);
			Assert.True(Licensing.IsFreeVersion);
			Assert.True(Licensing.IsLicenseActivated);
			Assert.Equal(1, Licensing.ProductLicense.MaxUsers);
		}

		[Fact]
		public void ActivationRefusesMalformedKeyBeforeStoringIt()
		{
			db.StartApp();
			ActivationPage page = new ActivationPage();
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			TextBox key = new TextBox();
			// A key with spaces around it and the wrong shape. The expected invalid-key error,
			// with no key stored afterwards, shows the shape is checked before anything is saved.
			key.Text = " 12345-ABCDEF ";
			typeof(frmActivation).GetField("txtLKey", flags).SetValue(page, key);

			typeof(frmActivation).GetMethod("Activate", flags).Invoke(page, new object[] { true });

			Assert.Equal(page.PageString("ErrorInvalidLicenseKey"), page.ResultFailure);
			Assert.Equal("", Licensing.CurrentLicenseKey);
			Assert.True(Licensing.IsFreeVersion);
		}
	
		[Fact]
		public void ActivationStepOneAsksTheServiceWhichRefusesTheKey()
		{
			db.StartApp();
			// The logger is attached so the service lookup writes to Config\ActivationLog.txt. The
			// file is deleted first so only this run's lines are searched.
			License.logDelegate = new ActivationLogDelegate(Global.ActivationLogger);
			string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "ActivationLog.txt");
			File.Delete(log);
			ActivationPage page = new ActivationPage();
			BindingFlags flags = BindingFlags.NonPublic | BindingFlags.Instance;
			TextBox key = new TextBox();
			// A key in the accepted shape that the service reports as unknown.
			key.Text = "0A1B2C-3D4E5F-6A7B8C-9D0E1F-2A3B4C-5D6E7F";
			typeof(frmActivation).GetField("txtLKey", flags).SetValue(page, key);

			typeof(frmActivation).GetMethod("btnActivationStep1_Click", flags).Invoke(page, new object[] { null, EventArgs.Empty });

			Assert.Equal(page.PageString("ErrorKeyDoesNotExist"), page.ResultFailure);
			Assert.Contains("GetLicenseInformation 0A1B2C-3D4E5F-6A7B8C-9D0E1F-2A3B4C-5D6E7F: unknown key", File.ReadAllText(log));
			Assert.Equal("", Licensing.CurrentLicenseKey);
			Assert.True(Licensing.IsFreeVersion);
			Assert.True(Licensing.IsLicenseActivated);
		}

		[Fact]
		public void FreeEditionTakesOneAgentBesidesThePrimaryAdmin()
		{
			// Expected trace: agent-one logs in, a new agent is refused with the license-limit
			// error, one agent is counted, and once a second agent is saved directly, login fails.
			Assert.Equal("first login: agent-one|new agent refused: True|agents: 1|login with two agents: Number of users exceeded",
				app.Call(typeof(LicensingTests), "AgentLimit"));
		}

		public static string AgentLimit()
		{
			// The database and settings are made inside the hosted domain, because static fields
			// there are separate from the test domain's.
			using (new TestDatabase())
			{
				Global.Settings = new Settings();
				// Only the connection string is set before Licensing.Refresh, so no license key is
				// stored.
				Global.Settings.ConnectionString = DataLayerGenerator_Settings.DBSTRING;
				Licensing.Refresh();
				AddAgent("agent-one");
				string result = "first login: " + EvbeDex.SmarterTicket.Login.DoLogin("agent-one", "secret", false).UserName;

				AddAgentToGroupPage page = new AddAgentToGroupPage();
				DropDownList agents = new DropDownList();
				// The list's only item, with value "NEW", is what a DropDownList selects by
				// default, so the handler takes the new-agent path.
				agents.Items.Add(new ListItem("New agent", "NEW"));
				typeof(frmAddAgentToGroup).GetField("lstAgents", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(page, agents);
				typeof(frmAddAgentToGroup).GetMethod("SaveTextImageButton_Click", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(page, new object[] { null, EventArgs.Empty });
				// Appends whether the page's failure text equals the license-limit message, then
				// the activated-agent count.
				result += "|new agent refused: " + (page.ResultFailure == page.PageString("ErrorLicenseLimitExceeded")) + "|agents: " + Agent.GetActivatedAgentCount();

				// Two agents stand only where the limit was passed some other way: then no agent logs in.
				AddAgent("agent-two");
				try
				{
					EvbeDex.SmarterTicket.Login.DoLogin("agent-one", "secret", false);
				}
				catch (Exception e)
				{
					// The exception message from DoLogin becomes the last part of the result.
					result += "|login with two agents: " + e.Message;
				}
				return result;
			}
		}

		private static void AddAgent(string userName)
		{
			// The password "secret" is what DoLogin is given above.
			Agent agent = new Agent();
			agent.UserName = userName;
			agent.Password = "secret";
			agent.RealName = userName;
			agent.Save();
		}
	}
}
