using System;
using System.Reflection;
using System.Web.UI.WebControls;
using EvbeDex.SmarterTicket.HelperClasses;
using EvbeDex.SmarterTicket.SystemAdmin;
using Xunit;

namespace SmarterTicket.Tests
{
	[Collection("Database")]
	public class LicensingTests : IClassFixture<AppDatabase>
	{
		/// <summary>Stands for the class ASP.NET generates from frmActivation.aspx.</summary>
		public class ActivationPage : frmActivation
		{
		}

		private readonly AppDatabase db;

		public LicensingTests(AppDatabase db)
		{
			this.db = db;
		}

		[Fact]
		public void EmptyKeyIsTheFreeEditionWithOneAgent()
		{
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
			key.Text = " 12345-ABCDEF ";
			typeof(frmActivation).GetField("txtLKey", flags).SetValue(page, key);

			typeof(frmActivation).GetMethod("Activate", flags).Invoke(page, new object[] { true });

			Assert.Equal(page.PageString("ErrorInvalidLicenseKey"), page.ResultFailure);
			Assert.Equal("", Licensing.CurrentLicenseKey);
			Assert.True(Licensing.IsFreeVersion);
		}
	}
}
