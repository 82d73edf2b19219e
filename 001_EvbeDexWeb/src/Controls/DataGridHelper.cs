using System;
using System.Web.UI.WebControls;

namespace EvbeDex.Web.Controls
{
	/// <summary>
	/// Helper class designed to make skinning of datagrids easy.
	/// </summary>
	public class DataGridHelper
	{
		/// <summary>
		/// Outer datagrid helper handler for when the ItemCreated event for a grid is fired.  Used to
		/// set class styles with skinning in mind.
		/// </summary>
		/// <exception cref="ArgumentNullException">Thrown if e is null.</exception>
		public static void ItemCreatedOuter(object sender, DataGridItemEventArgs e)
		{
			ItemCreated(sender, e, false);
		}

		/// <summary>
		/// Inner datagrid helper handler for when the ItemCreated event for a grid is fired.  Used to
		/// set class styles with skinning in mind.
		/// </summary>
		/// <exception cref="ArgumentNullException">Thrown if e is null.</exception>
		public static void ItemCreatedInner(object sender, DataGridItemEventArgs e)
		{
			ItemCreated(sender, e, true);
		}
		
		/// <summary>
		/// Generalized datagrid helper for when the ItemCreated event for a grid is fired.  Used to
		/// set class styles with skinning in mind.
		/// </summary>
		/// <param name="inner">Flag to determine if this datagrid is an inner or outer grid.</param>
		/// <exception cref="ArgumentNullException">Thrown if e is null.</exception>
		public static void ItemCreated(object sender, DataGridItemEventArgs e, bool inner)
		{
			if(e == null)
				throw new ArgumentNullException("e");

			// Takes the first cell of the row; assumes the row always has at least one cell.
			TableCell baseTableCell = (TableCell)e.Item.Controls[0];
			string className = String.Empty;
			// A CSS class already set on the row takes precedence over the default names below.
			if(baseTableCell.Parent is WebControl)
				className = ((WebControl)baseTableCell.Parent).CssClass;

			switch(e.Item.ItemType)
			{
				case ListItemType.Pager:
				{
					// Inner and outer grids get distinct pager classes so a skin can style nested
					// grids separately.
					if(className.Length == 0)
						className = inner ? "pager" : "pagerouter";
					foreach(object baseControl in baseTableCell.Controls)
					{
						// Only the link buttons in the pager cell get the class; other controls
						// keep theirs.
						if(baseControl is LinkButton)
						{
							((WebControl)baseControl).CssClass = className;
						}
					}
					break;
				}
				case ListItemType.Footer:
				{
					if(className.Length == 0)
						className = "datagridfooter";

					// Each cell and every web control inside it share the row class so skins apply
					// uniformly.
					foreach(TableCell tableCell in e.Item.Controls)
					{
						tableCell.CssClass = className;

						foreach(object baseControl in tableCell.Controls)
						{
							if(baseControl is WebControl)
							{
								((WebControl)baseControl).CssClass = className;
							}
						}
					}
					break;
				}
				case ListItemType.Header:
				{
					if(className.Length == 0)
						className = "datagridheader";

					foreach(TableCell tableCell in e.Item.Controls)
					{
						tableCell.CssClass = className;

						foreach(object baseControl in tableCell.Controls)
						{
							if(baseControl is WebControl)
							{
								((WebControl)baseControl).CssClass = className;
							}
						}
					}
					break;
				}
				case ListItemType.AlternatingItem:
				{
					if(className.Length == 0)
						className = "datagridaltitem";

					foreach(TableCell tableCell in e.Item.Controls)
					{
						tableCell.CssClass = className;
						
						foreach(object baseControl in tableCell.Controls)
						{
							if(baseControl is WebControl)
							{
								((WebControl)baseControl).CssClass = className;
							}
						}
					}
					break;
				}
				case ListItemType.Item:
				{
					if(className.Length == 0)
						className = "datagriditem";

					foreach(TableCell tableCell in e.Item.Controls)
					{
						tableCell.CssClass = className;
						
						foreach(object baseControl in tableCell.Controls)
						{
							if(baseControl is WebControl)
							{
								((WebControl)baseControl).CssClass = className;
							}
						}
					}
					break;
				}
			}
		}
	}
}
