/*
 * Gives a checkbox its label text from a resource lookup instead of a fixed string. ResourceIDPage
 * and ResourceIDGlobal share one resourceID field, and the pageLevel flag records which of them
 * set it. At render time, design mode draws a placeholder. Otherwise Text is filled from
 * ResourceManager.GetGlobalResourceString using, in this order of precedence, a page-scoped key, a
 * global key, or an auto key built from ID plus "+". If none of these applies, the existing Text
 * is shown, and failing that the ID. AutoCheckbox forces the auto path.
 */
using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// GlobalizedCheckbox
	/// </summary>
	[
		DefaultProperty("Text"),
		ToolboxData("<{0}:GlobalizedCheckbox runat=server ResourceIDPage=\"\"></{0}:GlobalizedCheckbox>")
	]
	public class GlobalizedCheckbox : CheckBox
	{
		/// <summary>
		/// This is the base namespace for all pages that use this control *UGLY WORKAROUND*
		/// </summary>
		public static string BaseNamespace = "SMWeb.";

		#region Properties

		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string ResourceIDPage
		{
			// Returns the shared resourceID only when it was set as a page-level key; otherwise it
			// returns an empty string.
			get
			{
				if(pageLevel)
					return resourceID;
				else
					return "";
			}

			set
			{
				// A null or empty value is ignored, so it never clears a key set through
				// ResourceIDGlobal; whichever of the two setters last received a non-empty value
				// decides the mode.
				if(value != null && value.Length > 0)
				{
					pageLevel = true;
					resourceID = value;
				}
			}
		}

		[
			Category("Appearance"),
			DefaultValue(""),
			Bindable(true)
		]
		public string ResourceIDGlobal
		{
			get
			{
				if(!pageLevel)
					return resourceID;
				else
					return "";
			}

			set
			{
				if(value != null && value.Length > 0)
				{
					pageLevel = false;
					resourceID = value;
				}
			}
		}


		/// <summary>
		/// Selects which of ResourceIDPage and ResourceIDGlobal currently owns resourceID.
		/// </summary>
		private bool pageLevel = false;
		private string resourceID;

		[
			Category("Appearance"),
			DefaultValue("false"),
			Bindable(true),
			CLSCompliant(false)
		]
		public bool Auto
		{
			get { return auto; }
			set { auto = value; }
		}

		/// <summary>
		/// Is the ResourceID = this.ID + "+" ?
		/// </summary>
		protected internal bool auto = false;

		#endregion

		/// <summary>
		/// Renders the control.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			// Hack for Design mode
			if(Site != null && Site.DesignMode)
			{
				if(auto)
				{
					output.Write(" <div style=\"border: 1px solid black; background-color:cyan; color: black\"><input type=checkbox> [<i>$" + ID + "+</i>]</div> ");
					return;
				}
				else
				{
					output.Write(" <div style=\"border: 1px solid black; background-color:cyan; color: black\"><input type=checkbox> [<i>" + (pageLevel ? "$" : "") + resourceID + "</i>]</div> ");
					return;
				}
			}

			string strNamespace;
			string pageLevelResourceIDBase;
			// An explicit resource key wins over auto; auto is only consulted when resourceID is
			// null or empty.
			if(resourceID!=null && resourceID.Length > 0)
			{
				if(pageLevel)
				{
					strNamespace = BaseNamespace;
					// For example, a page base type "SMWeb.Admin.Users" with key "Save" gives the
					// lookup key "Admin.Users_Save".
					pageLevelResourceIDBase = Page.GetType().BaseType.ToString();
					if(pageLevelResourceIDBase.StartsWith(strNamespace)) // Takes out SMWeb.
					{
						pageLevelResourceIDBase = pageLevelResourceIDBase.Substring(strNamespace.Length);
					}
					Text = ResourceManager.GetGlobalResourceString(pageLevelResourceIDBase + "_" + resourceID, pageLevelResourceIDBase + "_");
					base.Render(output);
					return;
				}

				Text = ResourceManager.GetGlobalResourceString(resourceID);
				base.Render(output);
				return;
			}

			if(auto)
			{
				strNamespace = BaseNamespace;
				pageLevelResourceIDBase = Page.GetType().BaseType.ToString();
				if(pageLevelResourceIDBase.StartsWith(strNamespace)) // Takes out SMWeb.
				{
					pageLevelResourceIDBase = pageLevelResourceIDBase.Substring(strNamespace.Length);
				}

				// For example, ID "chkAgree" yields the key suffix "chkAgree+".
				string rID = ID + "+";

				Text = ResourceManager.GetGlobalResourceString(pageLevelResourceIDBase + "_" + rID, pageLevelResourceIDBase + "_");
				base.Render(output);
				return;
			}
	
			if(Text.Length > 0)
			{
				base.Render(output);
				return;
			}

			// Set to client ID
			string saveText = Text;
			// The ID is shown for this render only; Text is restored afterwards, so its stored
			// value stays empty.
			Text = ID;
			base.Render(output);
			Text = saveText;
		}

	}

	/// <summary>
	/// Auto GlobalizedCheckbox
	/// </summary>
	[
		DefaultProperty("ID"),
		ToolboxData("<{0}:AutoCheckbox runat=server />")
	]

	public class AutoCheckbox : GlobalizedCheckbox
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AutoCheckbox()
		{
			// Render sets auto again, so setting Auto to false on this subclass has no effect when
			// it renders.
			auto = true;
		}

		/// <summary>
		/// Changes the "ResourceID" based on a unique ClientID.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			auto = true;
			base.Render(output);
		}
	}
}
