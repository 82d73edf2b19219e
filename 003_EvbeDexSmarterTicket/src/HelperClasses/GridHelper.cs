/*
 * Styles DataGrid rows as they are created; both public methods match the DataGrid ItemCreated
 * handler signature. The CSS class comes from the row itself when it already has one, and
 * otherwise from a default for the row type. That class is then put on every cell and on every web
 * control inside them, except in pager rows, where only link buttons in the first cell get it. The
 * two methods differ only in their header and footer defaults, and rows of other types, such as
 * edit, selected or separator items, are left unchanged.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;
using EvbeDex.SmarterTicket.Data;

namespace EvbeDex.SmarterTicket.HelperClasses
{
    public class GridHelper
    {
        /// <summary>
        /// Protected so the class is not instantiated directly; both of its methods are static.
        /// </summary>
        protected GridHelper()
        {
        }

        /// <summary>
        /// Uses the "inner" defaults for headers and footers: a header row with no class of its own
        /// gets "standardgrid-innerheader" on each cell, and a footer gets
        /// "standardgrid-innerfooter".
        /// </summary>
        public static void OnItemCreatedHelperInner(object sender, DataGridItemEventArgs e)
        {
            string cssClass = "";
            TableCell t;
            // The first cell's Parent is the row being created. This read needs the row to hold at
            // least one control, and that control must be a TableCell.
            t = (TableCell)(e.Item.Controls[0]);
            // A class already on the row takes precedence: with row class "myrow", every cell in a
            // header row gets "myrow" instead of the default.
            if (t.Parent is WebControl)
                cssClass = ((WebControl)t.Parent).CssClass;

            switch (e.Item.ItemType)
            {
                case ListItemType.Pager:
                    if (cssClass.Length == 0)
                        cssClass = "standardgrid-pager";
                    // Only the pager's first cell is visited, and only LinkButtons in it are
                    // styled; other controls, such as labels, keep their classes.
                    foreach (object o in t.Controls)
                    {
                        if (o is LinkButton)
                            ((LinkButton)o).CssClass = cssClass;
                    }
                    break;
                case ListItemType.Footer:
                    if (cssClass.Length == 0)
                        cssClass = "standardgrid-innerfooter";
                    // Each control in the row is cast to TableCell, so a row holding any other
                    // control type throws here; the same holds for every branch below.
                    foreach (TableCell tt in e.Item.Controls)
                    {
                        tt.CssClass = cssClass;
                        // Web controls inside the cell, such as link buttons, get the same class
                        // as the cell; literal text and other children that are not WebControls
                        // are skipped.
                        foreach (object o in tt.Controls)
                        {
                            if (o is WebControl)
                                ((WebControl)o).CssClass = cssClass;
                        }
                    }
                    break;
                case ListItemType.Header:
                    if (cssClass.Length == 0)
                        cssClass = "standardgrid-innerheader";
                    foreach (TableCell tt in e.Item.Controls)
                    {
                        tt.CssClass = cssClass;
                        foreach (object o in tt.Controls)
                        {
                            if (o is WebControl)
                                ((WebControl)o).CssClass = cssClass;
                        }
                    }
                    break;
                case ListItemType.AlternatingItem:
                    if (cssClass.Length == 0)
                        cssClass = "standardgrid-altitem";
                    foreach (TableCell tt in e.Item.Controls)
                    {
                        tt.CssClass = cssClass;
                        foreach (object o in tt.Controls)
                        {
                            if (o is WebControl)
                                ((WebControl)o).CssClass = cssClass;
                        }
                    }
                    break;
                case ListItemType.Item:
                    if (cssClass.Length == 0)
                        cssClass = "standardgrid-item";
                    foreach (TableCell tt in e.Item.Controls)
                    {
                        tt.CssClass = cssClass;
                        foreach (object o in tt.Controls)
                        {
                            if (o is WebControl)
                                ((WebControl)o).CssClass = cssClass;
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Runs the same steps as OnItemCreatedHelperInner, but a header row with no class of its
        /// own gets "standardgrid-header" and a footer gets "standardgrid-footer". Items,
        /// alternating items and pager links get the same defaults in both methods.
        /// </summary>
        public static void OnItemCreatedHelper(object sender, DataGridItemEventArgs e)
        {
            string cssClass = "";
            TableCell t;
            t = (TableCell)(e.Item.Controls[0]);
            if (t.Parent is WebControl)
                cssClass = ((WebControl)t.Parent).CssClass;

            switch (e.Item.ItemType)
            {
                case ListItemType.Pager:
                    if (cssClass.Length == 0)
                        cssClass = "standardgrid-pager";
                    foreach (object o in t.Controls)
                    {
                        if (o is LinkButton)
                            ((LinkButton)o).CssClass = cssClass;
                    }
                    break;
                case ListItemType.Footer:
                    if (cssClass.Length == 0)
                        cssClass = "standardgrid-footer";
                    foreach (TableCell tt in e.Item.Controls)
                    {
                        tt.CssClass = cssClass;
                        foreach (object o in tt.Controls)
                        {
                            if (o is WebControl)
                                ((WebControl)o).CssClass = cssClass;
                        }
                    }
                    break;
                case ListItemType.Header:
                    if (cssClass.Length == 0)
                        cssClass = "standardgrid-header";
                    foreach (TableCell tt in e.Item.Controls)
                    {
                        tt.CssClass = cssClass;
                        foreach (object o in tt.Controls)
                        {
                            if (o is WebControl)
                                ((WebControl)o).CssClass = cssClass;
                        }
                    }
                    break;
                case ListItemType.AlternatingItem:
                    if (cssClass.Length == 0)
                        cssClass = "standardgrid-altitem";
                    foreach (TableCell tt in e.Item.Controls)
                    {
                        tt.CssClass = cssClass;
                        foreach (object o in tt.Controls)
                        {
                            if (o is WebControl)
                                ((WebControl)o).CssClass = cssClass;
                        }
                    }
                    break;
                case ListItemType.Item:
                    if (cssClass.Length == 0)
                        cssClass = "standardgrid-item";
                    foreach (TableCell tt in e.Item.Controls)
                    {
                        tt.CssClass = cssClass;
                        foreach (object o in tt.Controls)
                        {
                            if (o is WebControl)
                                ((WebControl)o).CssClass = cssClass;
                        }
                    }
                    break;
            }
        }
    }
}
