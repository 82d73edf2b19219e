/*
 * Edits one knowledge-base category, or creates a new one when no edit id is given. On the first
 * request Page_Load fills the parent list from the category hierarchy and, when editing, loads the
 * stored values into the form. SaveButton_Click copies the form back into a KBCategory and rejects
 * a parent that is the category itself or lies anywhere beneath it. Otherwise it saves and
 * redirects to the category list. ParentIsDescendant and IsUnder make that check by walking the
 * hierarchy returned by GetHeirarchy.
 */
namespace EvbeDex.SmarterTicket
{
	using System;
	using System.ComponentModel;
	using System.Drawing.Printing;
	using System.Web;
	using System.Web.UI;
	using System.Web.UI.WebControls;
	using System.Web.UI.HtmlControls;
	using System.Web.Security;
	using EvbeDex.SmarterTicket.HelperClasses;

	/// <summary>
	/// Summary description for frmKBCategory.
	/// </summary>
	public class frmKBCategory : CustomPage
	{
		protected EvbeDex.Web.Controls.CustomPageTitle Custompagetitle1;
		protected UserControls.SkinTextImageButton SaveButton;
		protected UserControls.SkinTextImageButton CancelButton;
		protected EvbeDex.Web.Controls.AutoLabel ParentCategoryLabel;
		protected System.Web.UI.WebControls.DropDownList lstParentCategory;
		protected EvbeDex.Web.Controls.AutoLabel TitleLabel;
		protected System.Web.UI.WebControls.TextBox txtTitle;
		protected EvbeDex.Web.Controls.AutoLabel DisplayOrderLabel;
		protected System.Web.UI.WebControls.TextBox txtDisplayOrder;
		protected EvbeDex.Web.Controls.AutoLabel OptionsLabel;
		protected EvbeDex.Web.Controls.AutoCheckbox PrivateCategoryCheckBox;

		public frmKBCategory()
		{
			SkinPart = "Standard";
		}

		private void Page_Load(object sender, System.EventArgs e)
		{
			if(!this.IsPostBack)
			{
				// The default of 1000 is kept only for new categories; LoadCat overwrites it when
				// editing.
				this.txtDisplayOrder.Text = "1000";

				// The list must be filled before LoadCat, because setting SelectedValue to a value
				// that is not among the items throws.
				this.FillParents();

				if(Request.QueryString["edit"] != null && Request.QueryString["edit"] != "")
				{
					// A bad id or a failed load is swallowed, leaving the fields LoadCat did not
					// reach at their defaults.
					try
					{
						this.LoadCat(Int32.Parse(Request.QueryString["edit"]));
					}
					catch
					{
					}
				}
			}
		}

		public void LoadCat(int catID)
		{
			SmarterTicket.Data.KBCategory c = SmarterTicket.Data.KBCategory.Get(catID);
			lstParentCategory.SelectedValue = c.ParentCategoryID.ToString();
			PrivateCategoryCheckBox.Checked = c.Private;
			txtTitle.Text = c.Title;
			txtDisplayOrder.Text = c.DisplayOrder.ToString();
		}

		public void FillParents()
		{
			lstParentCategory.Items.Clear();
			// Value 0 means no parent; SaveButton_Click skips the loop check for it.
			lstParentCategory.Items.Add(new ListItem(PageString("NoParent"), "0"));
			SmarterTicket.Data.KBCategoryWithChildren[] arr = SmarterTicket.Data.KBCategoryWithChildren.GetHeirarchy();
			foreach(SmarterTicket.Data.KBCategoryWithChildren cat in arr)
			{
				this.FillParentRecursive(cat, 0);
			}
		}
		/// <summary>
		/// Items are added depth first, each child right under its parent, using the same indent
		/// scheme as frmKBCategories.
		/// </summary>
		public void FillParentRecursive(SmarterTicket.Data.KBCategoryWithChildren cat, int level)
		{
			string indent = "";
			if(level > 0)
			{
				indent = GlobalString("Special_IndentListLevelRoot");
				for(int i = 0; i < level; i++)
				{
					indent = indent + GlobalString("Special_IndentListLevelN");
				}
			}

			lstParentCategory.Items.Add(new ListItem(indent + " " + cat.Title, cat.CategoryID.ToString()));

			foreach(SmarterTicket.Data.KBCategoryWithChildren child in cat.Children)
				this.FillParentRecursive(child, level+1);
		}

		/// <summary>
		/// Returns true when cat's chosen parent lies below cat in the current tree, which would
		/// form a loop once saved.
		/// </summary>
		private bool ParentIsDescendant(SmarterTicket.Data.KBCategory cat)
		{
			foreach(SmarterTicket.Data.KBCategoryWithChildren root in SmarterTicket.Data.KBCategoryWithChildren.GetHeirarchy())
				if(IsUnder(root, cat.CategoryID, cat.ParentCategoryID, false))
					return true;
			return false;
		}

		/// <summary>
		/// Looks for targetID among the descendants of ancestorID: inside turns true on reaching
		/// the ancestor and stays true for everything under it. The ancestor itself never matches,
		/// because inside is tested before it is set. For example, in the tree 1 &gt; 2 &gt; 3,
		/// moving 1 under 3 goes like this: node 1 sets inside, node 2 does not match, and node 3
		/// matches, so the result is true.
		/// </summary>
		private bool IsUnder(SmarterTicket.Data.KBCategoryWithChildren node, int ancestorID, int targetID, bool inside)
		{
			if(inside && node.CategoryID == targetID)
				return true;
			inside = inside || node.CategoryID == ancestorID;
			foreach(SmarterTicket.Data.KBCategoryWithChildren child in node.Children)
				if(IsUnder(child, ancestorID, targetID, inside))
					return true;
			return false;
		}

		#region Web Form Designer generated code
		override protected void OnInit(EventArgs e)
		{
			//
			// CODEGEN: This call is required by the ASP.NET Web Form Designer.
			//
			InitializeComponent();
			base.OnInit(e);
		}
		
		/// <summary>
		///		Required method for Designer support - do not modify
		///		the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{    
			SaveButton.Click += new System.EventHandler(SaveButton_Click);
			Title = "<font color=red>[$TITLE]</font>";
			this.Load += new System.EventHandler(this.Page_Load);
		}
		#endregion

		private void SaveButton_Click(object sender, System.EventArgs e)
		{
			// Starts as a new category; if the edit id fails to parse or load, this new object is
			// the one that gets saved.
			SmarterTicket.Data.KBCategory cat = new SmarterTicket.Data.KBCategory();

			if(Request.QueryString["edit"] != null && Request.QueryString["edit"] != "")
			{	// edit
				try
				{
					cat = SmarterTicket.Data.KBCategory.Get(Int32.Parse(Request.QueryString["edit"]));
				}
				catch
				{
				}
			}

			// Int32.Parse throws when the display order text is not an integer.
			cat.DisplayOrder = Int32.Parse(this.txtDisplayOrder.Text);
			cat.ParentCategoryID = Int32.Parse(this.lstParentCategory.SelectedValue);
			cat.Private = this.PrivateCategoryCheckBox.Checked;
			cat.Title = this.txtTitle.Text.Trim();

			// Choosing no parent (0) always passes; otherwise the parent may be neither the
			// category itself nor one of its descendants.
			if((cat.CategoryID == cat.ParentCategoryID || ParentIsDescendant(cat)) && cat.ParentCategoryID != 0)
			{
				ResultFailure = PageString("ErrorSameCategoryID");
				return;
			}

			cat.Save();
			Response.Redirect("frmKBCategories.aspx");
		}
	}
}
