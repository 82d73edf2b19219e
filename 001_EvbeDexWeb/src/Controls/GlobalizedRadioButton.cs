using System;
using System.Web;
using System.ComponentModel;
using System.Web.SessionState;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.HtmlControls;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// GlobalizedRadioButton
	/// </summary>
	[
		DefaultProperty("Text"),
		ToolboxData("<{0}:GlobalizedRadioButton runat=server ResourceIDPage=\"\"></{0}:GlobalizedRadioButton>")
	]
	public class GlobalizedRadioButton : RadioButton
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
			get
			{
				if(pageLevel)
					return resourceID;
				else
					return "";
			}

			set
			{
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


		private bool pageLevel = false;
		private string resourceID;

		/// <summary>
		/// If this GlobalizedRadioButton has not rID set, then an rID of this.ID + "+" is used.
		/// </summary>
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
		/// If this GlobalizedRadioButton has not rID set, then an rID of this.ID + "+" is used.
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
					output.Write(" <div style=\"border: 1px solid black; background-color:cyan; color: black\"><input type=radio> [<i>$" + this.ID + "+</i>]</div> ");
					return;
				}
				else
				{
					output.Write(" <div style=\"border: 1px solid black; background-color:cyan; color: black\"><input type=radio> [<i>" + (pageLevel ? "$" : "") + resourceID + "</i>]</div> ");
					return;
				}
			}

			string strNamespace;
			string pageLevelResourceIDBase;
			// An explicit resource ID takes priority over Auto, and Auto over literal Text.
			if(resourceID!=null && resourceID.Length > 0)
			{
				if(pageLevel)
				{
					strNamespace = BaseNamespace;
					// Uses the page's base type name, with the namespace prefix removed, as the
					// key prefix; a page type in SMWeb.Orders gives "Orders_".
					pageLevelResourceIDBase = Page.GetType().BaseType.ToString();
					if(pageLevelResourceIDBase.StartsWith(strNamespace)) // Takes out SMWeb.
					{
						pageLevelResourceIDBase = pageLevelResourceIDBase.Substring(strNamespace.Length);
					}
					this.Text = ResourceManager.GetGlobalResourceString(pageLevelResourceIDBase + "_" + resourceID, pageLevelResourceIDBase + "_");
					base.Render(output);
					return;
				}

				this.Text = ResourceManager.GetGlobalResourceString(resourceID);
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

				// Auto keys use the control ID plus "+", e.g. ID "rbYes" gives "Orders_rbYes+".
				string rID = this.ID + "+";

				this.Text = ResourceManager.GetGlobalResourceString(pageLevelResourceIDBase + "_" + rID, pageLevelResourceIDBase + "_");
				base.Render(output);
				return;
			}
	
			if(this.Text.Length > 0)
			{
				base.Render(output);
				return;
			}

			// Set to client ID
			string saveText = this.Text;
			// Shows the ID as text only during this render, then restores the empty Text.
			this.Text = this.ID;
			base.Render(output);
			this.Text = saveText;

		}

	}

	/// <summary>
	/// Auto GlobalizedRadioButton
	/// </summary>
	[
	DefaultProperty("ID"), 
	ToolboxData("<{0}:AutoRadioButton runat=server />")
	]

	public class AutoRadioButton : GlobalizedRadioButton
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AutoRadioButton()
		{
			auto = true;
		}

		/// <summary>
		/// Changes the "ResourceID" based on a unique ClientID.
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
			// Set both here and in the constructor so Auto cannot be turned off for this type.
			auto = true;
			base.Render(output);
		}
	}
}
