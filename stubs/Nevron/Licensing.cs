// Stand-in for Nevron's licence manager: takes the licence the application sets and does nothing else with it.
namespace Nevron
{
	public class NLicense
	{
		private readonly string key;

		public NLicense(string key)
		{
			this.key = key;
		}
	}

	public class NLicenseManager
	{
		private static readonly NLicenseManager instance = new NLicenseManager();
		private NLicense license;

		public static NLicenseManager Instance
		{
			get { return instance; }
		}

		public void SetLicense(NLicense license)
		{
			if (!LockLicense)
				this.license = license;
		}

		public bool LockLicense { get; set; }
	}
}

namespace Nevron.UI.WebForm.Controls
{
	/// <summary>
	/// The code imports this namespace; nothing in it is called.
	/// </summary>
	internal class NamespaceMarker
	{
	}
}
