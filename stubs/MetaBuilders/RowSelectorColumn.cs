// Stand-in for the MetaBuilders RowSelectorColumn: a DataGrid column with a selector per row and the indexes of the rows chosen.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace MetaBuilders.WebControls
{
	/// <summary>
	/// One check box per row (SelectionMode Multiple), or one radio button per row of which one
	/// can be chosen (SelectionMode Single). SelectedIndexes gives the ItemIndex of each row
	/// chosen in the form posted back, in row order.
	/// </summary>
	public class RowSelectorColumn : DataGridColumn
	{
		public ListSelectionMode SelectionMode { get; set; } = ListSelectionMode.Multiple;

		public int[] SelectedIndexes
		{
			get
			{
				List<int> selected = new List<int>();
				string[] values = Owner == null || Owner.Page == null || !Owner.Page.IsPostBack ? null : Owner.Page.Request.Form.GetValues(FieldName);
				if (values != null)
				{
					foreach (string v in values)
					{
						int index;
						if (int.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) && !selected.Contains(index))
							selected.Add(index);
					}
				}
				selected.Sort();
				return selected.ToArray();
			}
		}

		/// <summary>
		/// One form field name for the whole column, so that radio buttons form one group.
		/// </summary>
		private string FieldName
		{
			get { return Owner.UniqueID + "$RowSelector" + Owner.Columns.IndexOf(this).ToString(CultureInfo.InvariantCulture); }
		}

		public override void InitializeCell(TableCell cell, int columnIndex, ListItemType itemType)
		{
			base.InitializeCell(cell, columnIndex, itemType);
			if (itemType == ListItemType.Item || itemType == ListItemType.AlternatingItem || itemType == ListItemType.SelectedItem || itemType == ListItemType.EditItem)
				cell.Controls.Add(new Selector(this));
		}

		/// <summary>
		/// The input of one row; it stays checked when the form comes back with it chosen.
		/// </summary>
		private class Selector : Control
		{
			private readonly RowSelectorColumn column;

			public Selector(RowSelectorColumn column)
			{
				this.column = column;
			}

			protected override void Render(HtmlTextWriter writer)
			{
				DataGridItem item = NamingContainer as DataGridItem;
				int index = item == null ? -1 : item.ItemIndex;
				bool chosen = Array.IndexOf(column.SelectedIndexes, index) >= 0;
				writer.Write("<input type=\"{0}\" name=\"{1}\" value=\"{2}\"{3} />",
					column.SelectionMode == ListSelectionMode.Single ? "radio" : "checkbox",
					column.FieldName, index, chosen ? " checked=\"checked\"" : "");
			}
		}
	}
}
