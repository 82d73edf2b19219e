namespace EvbeDex.SmarterTicket.Data
{
	/// <summary>
	/// Enumerates the key global settings. For example, GlobalSettings.Item[(int)GlobalSettingKeys.Alert_SMTPServer]
	/// returns the SMTP Server setting.
	/// </summary>
	public enum GlobalSettingKeys
	{
		/// <summary>
		/// SMTP Server used for sending email notifications
		/// </summary>
		Alert_SMTPServer,

		/// <summary>
		/// Address used as the from address for email notifications
		/// </summary>
		Alert_FromAddress,

		/// <summary>
		/// Name used as the from name for email notifications
		/// </summary>
		Alert_FromName,

		/// <summary>
		/// The EvbeDex license key
		/// </summary>
		LicenseKey,

		/// <summary>
		/// The EvbeDex activation key
		/// </summary>
		ActivationKey,

		/// <summary>
		/// True if the SMTP server requires authentication. False if not.
		/// </summary>
		Alert_SmtpAuthEnabled,

		/// <summary>
		/// Username to use for SMTP Authentication when sending email.
		/// </summary>
		Alert_SmtpAuthUsername,

		/// <summary>
		/// Password to use for SMTP Authentication when sending email.
		/// </summary>
		Alert_SmtpAuthPassword,

		/// <summary>
		/// Automatically delete tickets true/false.
		/// </summary>
		AutoDelete_Enabled,

		/// <summary>
		/// Auto delete tickets from database after this number of days.
		/// </summary>
		AutoDelete_Expiration_Days,

		/// <summary>
		/// Only auto-delete tickets that do not have resolutions
		/// </summary>
		AutoDelete_ExcludeTixWithResolutions,

		/// <summary>
		/// Deprecated. Previously Included ViewOnline link for auto responses.
		/// </summary>
		AutoResp_ViewOnline_Enabled,

		/// <summary>
		/// Deprecated. Previously ViewOnline link text.
		/// </summary>
		/// <remarks>Example: "http://localhost/smartertickets/TicketView.aspx?ID=ViewOnLink" produces http://localhost/AspWebMailPublish/TicketView.aspx?ID=ViewOnLink</remarks>
		AutoResp_ViewOnline_Text,

		/// <summary>
		/// The web-based support system's email encoding.
		/// </summary>
		TextEncoding,

		/// <summary>
		/// The web-based support system's email composition mode.
		/// </summary>
		ComposeMode,

		/// <summary>
		/// The web-based support system's selected display skin.
		/// </summary>
		SelectedSkin,

		/// <summary>
		/// The web-based support system's customized header.
		/// </summary>
		WebSupportHeader,

		/// <summary>
		/// Keys take implicit values from 0 in declaration order, so the integer for each key
		/// depends on its position. Inserting, removing or reordering members shifts every later
		/// value and breaks lookups of stored settings by (int)key; add new keys only at the end.
		/// </summary>
		WebSupportNews,

		/// <summary>
		/// Used for quick reference in the "Request a Ticket" email.
		/// </summary>
		CompanyName,

		/// <summary>
		/// The maximum raw content size that emails in kilobytes.
		/// </summary>
		MaxRawContentSizeKB,

		/// <summary>
		/// True allows the viewing of public knowledgebase items
		/// </summary>
		KBEnabledPublic,

		/// <summary>
		/// True allows the viewing and searching of private knowledgebase items
		/// </summary>
		KBEnabledPrivate,

		/// <summary>
		/// The maximum number of knowledgebase items a search will result in
		/// </summary>
		KBMaxSearchResults,

		/// <summary>
		/// The maximum number of recent items to be displayed on the knowledgebase tab
		/// </summary>
		KBMaxRecentlyChanged,

		/// <summary>
		/// The maximum number of popular items to be displayed on the knowledgebase tab
		/// </summary>
		KBMaxPopularItems,

		/// <summary>
		/// Should the external ticket submission system ask for a CAPTCHA
		/// </summary>
		SubmitTickets_RequireCaptcha,

		/// <summary>
		/// Should attachments be allowed from the external ticket submission system
		/// </summary>
		SubmitTickets_AllowAttachments,

		/// <summary>
		/// List of quick links to customer support locations
		/// </summary>
		QuickLinks,

		/// <summary>
		/// These three keys, like WebSupportNews above, have no description; their meaning comes
		/// from the code that reads and writes them, so keep their positions unchanged.
		/// </summary>
		LastLeaseExpirationNotificationDate,
		NextLeaseAutomaticActivation,
		LastActivationResult,

		/// <summary>
		/// If true allows for issue classifications to be assigned to the ticket.
		/// </summary>
		EnableIssueClassifications,

		/// <summary>
		/// Its value is one more than EnableIssueClassifications; new keys belong after the last
		/// key.
		/// </summary>
		ExpirationNotification,
		/// <summary>
		/// "&lt;license key&gt; &lt;expiration date&gt;" of a lease or trial key found expired.
		/// </summary>
		ProdLicenseKeyInvalidInfo
	}
}
