using System;
using System.ComponentModel;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// Designer for the globalized control
	/// </summary>
	public class GlobalizedLabelDesigner : System.Web.UI.Design.ControlDesigner
	{
		/// <summary>
		/// HTML for rendering the design time.
		/// </summary>
		public override string GetDesignTimeHtml()
		{
			GlobalizedLabel cntrl;
			cntrl = (GlobalizedLabel)this.Component;
			
			// Hack for Design mode
			if(cntrl.auto)
				return string.Format(System.Globalization.CultureInfo.InvariantCulture, " <div style=\"border: 1px solid black; background-color:cyan; color: black\">[<i>${0}+</i>]</div> ", cntrl.ID);
			else
                return string.Format(System.Globalization.CultureInfo.InvariantCulture, " <div style=\"border: 1px solid black; background-color:cyan; color: black\">[<i>{0}{1}</i>]</div> ", cntrl.pageLevel ? "$" : "", cntrl.resourceID);
		}
	}

	/// <summary>
	/// GlobalizedLabel
	/// </summary>
	[
	DefaultProperty("Text"), 
	ToolboxData("<{0}:GlobalizedLabel runat=server ResourceIDPage=\"\" />"),
	Designer(typeof(GlobalizedLabelDesigner))
	]
	public class GlobalizedLabel : Label
	{
		/// <summary>
		/// Default constructor
		/// </summary>
		public GlobalizedLabel()
		{
			// View state is off because the text is looked up again on every render.
			EnableViewState = false;
		}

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

		/// <summary>
		/// If this GlobalizedLabel has not rID set, then an rID of this.ID + "+" is used.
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
		/// Is the component a page level or global component?
		/// </summary>
		protected internal bool pageLevel = false;
		/// <summary>
		/// Resource ID
		/// </summary>
		protected internal string resourceID;

		/// <summary>
		/// Is the ResourceID = " + this.ID + "+" ?
		/// </summary>
		protected internal bool auto = false;

		/// <summary>
		/// This is the base namespace for all pages that use this control *UGLY WORKAROUND*
		/// </summary>
		public static string BaseNamespace = "SMWeb.";

		/// <summary>
		/// Renders the content to a string
		/// </summary>
		protected override void Render(HtmlTextWriter output)
		{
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
					// Writes the looked-up text directly, without the span that Label would
					// normally render.
					output.Write(ResourceManager.GetGlobalResourceString(pageLevelResourceIDBase + "_" + resourceID, pageLevelResourceIDBase + "_"));
					return;
				}

				output.Write(ResourceManager.GetGlobalResourceString(resourceID));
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

				// Auto keys use the control ID plus "+", e.g. ID "lblName" gives
				// "Orders_lblName+".
				string rID = this.ID + "+";
				output.Write(ResourceManager.GetGlobalResourceString(pageLevelResourceIDBase + "_" + rID, pageLevelResourceIDBase + "_"));
				return;
			}
	
			if(Text.Length > 0)
			{
				output.Write(Text);
				return;
			}

			// Set to client ID
			output.Write(ID);
		}

	}

	/// <summary>
	/// Auto GlobalizedLabel
	/// </summary>
	[
		DefaultProperty("ID"),
		ToolboxData("<{0}:AutoLabel runat=server />"),
		Designer(typeof(GlobalizedLabelDesigner))
	]

	public class AutoLabel : GlobalizedLabel
	{
		/// <summary>
		/// Constructor
		/// </summary>
		public AutoLabel()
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
