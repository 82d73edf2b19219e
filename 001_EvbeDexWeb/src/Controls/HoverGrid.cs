using EvbeDex.Web;
using System;
using System.ComponentModel;
using System.Data;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Text;
using System.Globalization;

namespace EvbeDex.Web.Controls
{
    /// <summary>
    /// A datagrid that allows the whole row to be clickable
    /// </summary>
    [DefaultProperty("ClassSetName"), ToolboxData("<{0}:HoverGrid runat=server></{0}:HoverGrid>")]
    public class HoverGrid : DataGrid 
    {
        /// <summary>
        /// Set only by the item-created handler, for Item and AlternatingItem rows. Reset in OnInit
        /// and DataBind. Render reads it to choose between the grid and the empty-message table.
        /// </summary>
        protected bool hasrecords = false;
        /// <summary>
        /// Collects one JavaScript function per clickable row while items are created. ManualRender
        /// emits it in a single script block, so it must be filled before OnPreRender runs.
        /// </summary>
        private StringBuilder functionsToRender = new StringBuilder();
        /// <summary>
        /// Row counter that makes the generated function names unique within one instance. It grows
        /// across every data row created during the request and is never reset.
        /// </summary>
        private int id = 0;
        /// <summary>
        /// Parsed exclusion list, cached on the first data row. Changes to
        /// HG_ColumnExclusionIndexes after that point have no effect for this request.
        /// </summary>
        private int[] theseExclusions;
        #region Public Properties
        /// <summary>
        /// Class set name
        /// </summary>
        [DefaultValue("datagrid"), Description("Sets classes to *header, *footer, *item, and *altitem"), Category("HoverGrid"), Bindable(true)]
        public string HG_ClassSetName
        {
            get {
                string tmpString = (string)ViewState["_HG_ClassSetName"];
                // A null or empty stored value falls back to "datagrid". The header, footer, item
                // and altitem suffixes are appended to the result, for example "datagridheader".
                if (tmpString == null || tmpString.Length == 0)
                {
                    return(@"datagrid");
                }
                else
                {
                    return(tmpString);
                }
            }
            set {
                if (value == null || value.Length == 0)
                {
                    // Blank input is stored as the default, so the getter and the stored value
                    // always agree.
                    value = @"datagrid";
                }
                ViewState["_HG_ClassSetName"] = value;
            }
        }
        /// <summary>
        /// Instance name
        /// </summary>
        [DefaultValue("a"), Description("Each hovergrid on a page must have a unique instance ID"), Category("HoverGrid"), Bindable(true)]
        public string HG_InstanceName
        {
            get {
                // The result is appended to the generated JavaScript function names (navover,
                // navout1_, gotodest, nav) and to the script block keys. Two grids that share a
                // value therefore share those names.
                string tmpString = (string)ViewState["_HG_InstanceName"];
                if (tmpString == null || tmpString.Length == 0)
                {
                    return(@"a");
                }
                else
                {
                    return(tmpString);
                }
            }
            set {
                if (value == null || value.Length == 0)
                {
                    value = @"a";
                }
                ViewState["_HG_InstanceName"] = value;
            }
        }
        /// <summary>
        /// Edit item field
        /// </summary>
        [DefaultValue(""), Description("If the hovergrid contains clickable rows, this column in the dataset represents the URL"), Category("HoverGrid"), Bindable(true)]
        public string HG_EditURLField
        {
            get {
                string tmpString = (string)ViewState["_HG_EditURLField"];
                // Empty means rows have no URL column. Cells then get navNoEdit() on click, and
                // hover uses the "itemhovernoclick" class.
                if (tmpString == null || tmpString.Length == 0)
                {
                    return(@"");
                }
                else
                {
                    return(tmpString);
                }
            }
            set {
                ViewState["_HG_EditURLField"] = value;
            }
        } // HG_EditURLField
        /// <summary>
        /// Text displayed when no data available
        /// </summary>
        [DefaultValue("@NoItemsInThisView"), Description("Text displayed when no items are available"), Category("HoverGrid"), Bindable(true)]
        public string HG_NoItemsInThisViewResourceKey
        {
            get {
                // Render passes this key to ResourceManager.GetGlobalResourceString and writes the
                // result as the empty-grid message.
                string tmpString = (string)ViewState["_HG_NoItemsInThisViewResourceKey"];
                if (tmpString == null || tmpString.Length == 0)
                {
                    return(@"@NoItemsInThisView");
                }
                else
                {
                    return(tmpString);
                }
            }
            set {
                ViewState["_HG_NoItemsInThisViewResourceKey"] = value;
            }
        }
        /// <summary>
        /// Column Exclusions
        /// </summary>
        [DefaultValue(""), Description("Column indexes that are ignored (comma separated)"), Category("HoverGrid"), Bindable(true)]
        public string HG_ColumnExclusionIndexes
        {
            get {
                object tmpString = ViewState["_HG_ColumnExclusionIndexes"];
                // Only a missing entry falls back to empty. An empty string that was explicitly
                // stored is returned as it is.
                if (tmpString == null)
                {
                    return(@"");
                }
                else
                {
                    return((string)tmpString);
                }
            }
            set {
                ViewState["_HG_ColumnExclusionIndexes"] = value;
            }
        } // HG_ColumnExclusionIndexes
        /// <summary>
        /// Column exclusions value
        /// </summary>
        private int[] HG_ColumnExclusionIndexesVal
        {
            get 
            {
                // A blank or whitespace-only setting yields an empty array, so every cell receives
                // an onclick handler.
                if (HG_ColumnExclusionIndexes == null || HG_ColumnExclusionIndexes.Trim().Length == 0)
                {
                    return new int[0];
                }

                // For example, "0,2" gives [0,2]. Each entry is parsed as a whole number, and
                // surrounding spaces are allowed by int.Parse. An empty or non-numeric entry, as
                // in "1,", makes int.Parse throw a FormatException.
                string[] ret = HG_ColumnExclusionIndexes.Split(',');
                int[] intVal = new int[ret.Length];
                for (int i = 0; i < ret.Length; i++)
                {
                    intVal[i] = int.Parse(ret[i], CultureInfo.InvariantCulture);
                }
                return intVal;
            }
        }
        /// <summary>
        /// Edit item target
        /// </summary>
        [DefaultValue(""), Description("If the hovergrid contains clickable rows, this is the window name of the target"), Category("HoverGrid"), Bindable(true)]
        public string HG_EditURLTarget
        {
            get {
                // Chooses the navigation script in ManualRender. Empty navigates the current
                // window, "_new" or "_blank" opens an unnamed window, and any other value opens a
                // window with that name.
                string tmpString = (string)ViewState["_HG_EditURLTarget"];
                if (tmpString == null || tmpString.Length == 0)
                {
                    return(@"");
                }
                else
                {
                    return(tmpString);
                }
            }
            set {
                ViewState["_HG_EditURLTarget"] = value;
            }
        } // HG_EditURLTarget
        /// <summary>
        /// Hover message resource
        /// </summary>
        [DefaultValue("@ClickToEditItem"), Description("Text displayed in status bar on hover"), Category("HoverGrid"), Bindable(true)]
        public string HG_HoverMessageResourceKey
        {
            get {
                // Passed through EncodeScriptString and written into window.status by the navover
                // function when the mouse is over a row.
                string tmpString = (string)ViewState["_HG_HoverMessageResourceKey"];
                if (tmpString == null || tmpString.Length == 0)
                {
                    return(@"@ClickToEditItem");
                }
                else
                {
                    return(tmpString);
                }
            }
            set {
                ViewState["_HG_HoverMessageResourceKey"] = value;
            }
        }
        /// <summary>
        /// Standard HG Settings
        /// </summary>
        [DefaultValue("True"), Description("a 'true' value will set border, padding, etc."), Category("HoverGrid"), Bindable(true)]
        public bool HG_StandardSettings
        {
            get {
                object tmpString = ViewState["_HG_StandardSettings"];
                // Unset means true. Standard settings then overwrite border, grid lines, padding
                // and spacing at Init.
                if (tmpString == null)
                {
                    return(true);
                }
                else
                {
                    return((bool)tmpString);
                }
            }
            set {
                ViewState["_HG_StandardSettings"] = value;
            }
        } // HG_StandardSettings
        /// <summary>
        /// Hover enabled
        /// </summary>
        [DefaultValue("True"), Description("a 'true' value will show a selection hover bar under cursor"), Category("HoverGrid"), Bindable(true)]
        public bool HG_HoverEnabled
        {
            get {
                // Unset means true. When false, no scripts or row handlers are produced, though
                // row CSS classes are still applied.
                object tmpString = ViewState["_HG_HoverEnabled"];
                if (tmpString == null)
                {
                    return(true);
                }
                else
                {
                    return((bool)tmpString);
                }
            }
            set {
                ViewState["_HG_HoverEnabled"] = value;
            }
        }
        #endregion

        #region Overridden Methods
        /// <summary>
        /// Reset the record flag before databinding
        /// </summary>
        public override void DataBind()
        {
            // Clears the flag so that a rebind producing no rows renders the empty-message table
            // instead of keeping a stale true.
            hasrecords = false;
            base.DataBind ();
        }
        /// <summary>
        /// Capture create item events
        /// </summary>
        /// <param name="e">Event Arguments</param>
        protected override void OnInit(EventArgs e)
        {
            hasrecords = false;
            // Subscribing here means the handler is in place before any items are created, whether
            // they come from DataBind or are rebuilt from view state on postback.
            this.ItemCreated += new DataGridItemEventHandler(_grid_ItemCreated);
            // Set before view state tracking starts: Mono's DataGrid cannot read a changed style
            // back from view state on postback.
            if(HG_StandardSettings)
            {
                BorderWidth = Unit.Pixel(0);
                GridLines = GridLines.None;
                this.CellPadding = 3;
                this.CellSpacing = 0;
            }
            base.OnInit(e);
        }
        /// <summary>
        /// Render the control
        /// </summary>
        /// <param name="writer">Output stream</param>
        protected override void Render(HtmlTextWriter writer)
        {
            // When at least one data row was created, the normal DataGrid output is used
            // unchanged.
            if (hasrecords)
            {
                base.Render (writer);
                return;
            }

            writer.WriteBeginTag ("TABLE");
            writer.WriteAttribute ("class", CssClass);
            writer.WriteAttribute("cellspacing", this.CellSpacing.ToString(CultureInfo.InvariantCulture));
            if (!this.BorderWidth.IsEmpty)
            {
                writer.WriteAttribute("border", this.BorderWidth.ToString(CultureInfo.InvariantCulture));
            }

            if (!this.Width.IsEmpty)
            {
                writer.WriteAttribute("width", this.Width.ToString(CultureInfo.InvariantCulture));
            }
            writer.Write ('>');

            // The header placeholder is a single cell with a space, using the same header class
            // the real grid rows would get.
            if(base.ShowHeader)
            {
                writer.WriteBeginTag ("TR");
                writer.WriteAttribute ("class", HG_ClassSetName + "header");
                writer.WriteAttribute ("align", "Left");

                writer.Write ('>');
                writer.WriteBeginTag ("TD");
                writer.Write ('>');
                writer.Write("&nbsp");
                writer.WriteEndTag ("TD");
                writer.WriteEndTag ("TR");
            }

            // The message row always appears, centred, with the item class of the class set.
            writer.WriteBeginTag ("TR");
            writer.WriteAttribute ("class", HG_ClassSetName + "item");
            writer.WriteAttribute ("align", "Center");

            writer.Write ('>');
            writer.WriteBeginTag ("TD");
            writer.WriteAttribute ("align", "Center");
            writer.Write ('>');
            writer.Write(ResourceManager.GetGlobalResourceString(HG_NoItemsInThisViewResourceKey));
            writer.WriteEndTag ("TD");
            writer.WriteEndTag ("TR");

            // A footer row is also shown when paging is on, so the table keeps the shape a paged
            // grid would have.
            if(ShowFooter || base.AllowPaging || base.AllowCustomPaging)
            {
                writer.WriteBeginTag ("TR");
                writer.WriteAttribute ("class", HG_ClassSetName + "footer");
                writer.WriteAttribute ("align", "Left");

                writer.Write ('>');
                writer.WriteBeginTag ("TD");
                writer.Write ('>');
                writer.Write("&nbsp");
                writer.WriteEndTag ("TD");
                writer.WriteEndTag ("TR");
            }

            writer.WriteEndTag ("TABLE");
        } // Render
        /// <summary>
        /// Register the client scripts
        /// </summary>
        private void ManualRender()
        {
            // Defaults to true. Any failure while reading the session, such as Session being null
            // or a non-bool value, leaves animations on.
            bool enableAnimations = true;
            try
            {
                System.Object tmpObj = HttpContext.Current.Session["enableAnimations"];
                if(tmpObj != null)
                {
                    enableAnimations = (bool)tmpObj;
                }
            }
            catch
            {
            }

            
            // With hover turned off, only the buffered onclick functions below can be registered,
            // and in that case the buffer is empty because the handler returns early.
            if(HG_HoverEnabled)
            {
                // Registered under a fixed key, so every HoverGrid on the page shares one copy. A
                // second registration under the same key is ignored by the page. It defines
                // navNoEdit, which cells without a URL call on click, and SetClasses, which the
                // animated handlers use to change the row class.
                this.Page.RegisterClientScriptBlock ("EvbeDex.Web.Controls.HoverGrid_RootScripts", 
                    String.Format(CultureInfo.InvariantCulture, "<script language=\"javascript\"><!--" +
                    "\r\n\tvar nav982764 = false;" +
	                "\r\n\tfunction navNoEdit()" +
	                "\r\n\t{{" +
		            "\r\n\t\t/* if (!nav982764) {{" +
		            "\r\n\t\t\talert('{0}');" + 
		            "\r\n\t\t\tnav982764 = true;" +
		            "\r\n\t\t}} */" +
	                "\r\n\t}}" +
                    "\r\n\tfunction SetClasses(node, classname) {{" +
                    "\r\n\t\tif (node.className != classname)" +
                    "\r\n\t\t\tnode.className = classname;" +
                    "\r\n\t}}" +
                    "\r\n\t// --></script>", "Items in this view cannot be edited"));

                // Holds the gotodest function that the per-row nav functions call. It is embedded
                // in the per-instance script block below.
                String tmpscript = "";
                // Route functions
                if(this.HG_EditURLTarget.Length == 0)
                {
                    // With no target, the clicked row's URL replaces the current page.
                    tmpscript = String.Format(CultureInfo.InvariantCulture, 
                        "\tfunction gotodest{0}(webpage) {{ window.location = webpage; }} \r\n",
                        this.HG_InstanceName);
                }
                else if(String.Compare (this.HG_EditURLTarget, "_new", true, CultureInfo.InvariantCulture) == 0 || 
                    String.Compare (this.HG_EditURLTarget, "_blank", true, CultureInfo.InvariantCulture) == 0)
                {
                    // "_new" and "_blank" are matched without regard to case and open an unnamed
                    // window. If the new window has no opener, it is given one and navigated
                    // again, then focused.
                    tmpscript = String.Format(CultureInfo.InvariantCulture, 
                        "\tfunction gotodest{0}(webpage) " +
                        "\t{{ " +
                        "\t\tvar hWnd = window.open(webpage, \"\", \"\"); " +
                        "\t\tif (hWnd != null)  " +
                        "\t\t{{ " +
                        "\t\t\tif (hWnd.opener == null)  " +
                        "\t\t\t{{ " +
                        "\t\t\t\thWnd.opener = self;  " +
                        "\t\t\t\thWnd.location.href=webpage; " +
                        "\t\t\t}} " +
                        "\t\t\thWnd.focus(); " +
                        "\t\t}} " +
                        "\t}} \r\n", this.HG_InstanceName);
                }
                else
                {
                    // A named target reuses a window of that name. If the opened window has no
                    // opener, this page's window is also given the target name before navigating.
                    tmpscript = String.Format(CultureInfo.InvariantCulture, 
                        "\tfunction gotodest{1}(webpage) " +
                        "\t{{ " +
                        "\t\tvar hWnd = window.open(webpage, \"{0}\", \"\"); " +
                        "\t\tif (hWnd != null)  " +
                        "\t\t{{ " +
                        "\t\t\tif (hWnd.opener == null)  " +
                        "\t\t\t{{ " +
                        "\t\t\t\thWnd.opener = self;  " +
                        "\t\t\t\twindow.name = \"{0}\";  " +
                        "\t\t\t\thWnd.location.href=webpage; " +
                        "\t\t\t}} " +
                        "\t\t\thWnd.focus(); " +
                        "\t\t}} " +
                        "\t}} \r\n", this.HG_EditURLTarget, this.HG_InstanceName);
                }

                
                // Without animations, mouse over and out only set or clear the status text and
                // leave the row class alone.
                if(!enableAnimations)
                {
                    this.Page.RegisterClientScriptBlock ("EvbeDex.Web.Controls.HoverGrid_RootScripts_" + this.HG_InstanceName, 
                       String.Format(CultureInfo.InvariantCulture, "<script language=\"javascript\"><!--" +
                       "\r\n\tfunction navout1_{0}(node) {{ window.status=''; }}" +
                       "\r\n\tfunction navout2_{0}(node) {{ window.status=''; }}" +
                       "\r\n\tfunction navover{0}(node) {{ window.status='{1}'; }} \r\n" +
                       "{2}\t// --> </script>", this.HG_InstanceName, 
                       EncodeScriptString(ResourceManager.GetGlobalResourceString(this.HG_HoverMessageResourceKey) ?? ""), tmpscript));
                }
                else // use animations
                {
                    // With animations, navout1_ and navout2_ restore the item and altitem classes.
                    // navover sets "itemhover" when HG_EditURLField is set, or "itemhovernoclick"
                    // when it is not, whether or not the individual row has a URL.
                    this.Page.RegisterClientScriptBlock ("EvbeDex.Web.Controls.HoverGrid_RootScripts_" + this.HG_InstanceName, 
                       String.Format(CultureInfo.InvariantCulture, "<script language=\"javascript\"><!--" +
                       "\r\n\tfunction navout1_{0}(node) {{ window.status=''; SetClasses(node, '{1}item'); }}" +
                       "\r\n\tfunction navout2_{0}(node) {{ window.status=''; SetClasses(node, '{1}altitem'); }}" +
                       "\r\n\tfunction navover{0}(node) {{ window.status='{2}'; SetClasses(node, '{1}{3}'); }} \r\n" + 
                       "{4}\t// --> </script>", this.HG_InstanceName, HG_ClassSetName,
                       EncodeScriptString(ResourceManager.GetGlobalResourceString(this.HG_HoverMessageResourceKey) ?? ""),
                       HG_EditURLField.Length > 0 ? "itemhover" : "itemhovernoclick", tmpscript));
                }
            }

            // Check for onclick functions
            if(functionsToRender.Length > 0)
            {
                // Keyed by instance name, so each grid emits its own nav functions. The keys match
                // the onclick names set in the item-created handler.
                this.Page.RegisterClientScriptBlock ("readurl" + HG_InstanceName,
                    "<script language=\"javascript\"><!--\r\n" +
                    functionsToRender.ToString() +
                    "\t// --> </script>");
            }
        }
        /// <summary>
        /// Prerender event, handle manual rendering
        /// </summary>
        /// <param name="e">Event Arguments</param>
        protected override void OnPreRender(EventArgs e)
        {
            // Runs after data binding in the page cycle, so functionsToRender already holds every
            // row function when the scripts are registered.
            base.OnPreRender (e);
            ManualRender ();
        } // OnPreRender
        #endregion

        #region Private Methods
        /// <summary>
        /// Handle event, capture headers and rows for onclick methods
        /// </summary>
        /// <param name="sender">Sending grid</param>
        /// <param name="e">Grid item event args</param>
        private void _grid_ItemCreated(object sender, DataGridItemEventArgs e)
        {
            // Classes are applied first, before the hover check, so rows are styled even when
            // hover is off. The header, footer, item and altitem classes correspond to the four
            // class-set suffixes.
            switch(e.Item.ItemType)
            {
                case ListItemType.Header:
                    e.Item.HorizontalAlign = HorizontalAlign.Left;
                    e.Item.CssClass = HG_ClassSetName + "header";
                    // The header class is pushed down to each cell and to every WebControl inside
                    // it, for example sort links. Literal text in a cell is left untouched.
                    foreach(TableCell tc in e.Item.Controls)
                    {
                        ((WebControl)tc).CssClass = e.Item.CssClass;
                        foreach(Object io in tc.Controls)
                        {
                            WebControl wc = io as WebControl;
                            if(wc != null)
                            {
                                wc.CssClass = e.Item.CssClass;
                            }
                        }
                    }
                    break;
                case ListItemType.Footer:
                    e.Item.HorizontalAlign = HorizontalAlign.Left;
                    e.Item.CssClass = HG_ClassSetName + "footer";
                    break;
                case ListItemType.Item:
                    // Any Item or AlternatingItem marks the grid as having records, which makes
                    // Render use the base output.
                    hasrecords = true;
                    e.Item.HorizontalAlign = HorizontalAlign.Left;
                    e.Item.CssClass = HG_ClassSetName + "item";
                    break;
                case ListItemType.AlternatingItem:
                    hasrecords = true;
                    e.Item.HorizontalAlign = HorizontalAlign.Left;
                    e.Item.CssClass = HG_ClassSetName + "altitem";
                    break;
            }
           
            // If hover is disabled
            if (!HG_HoverEnabled) 
                return;

            // Only capture item and alternatingitem
            if(e.Item.ItemType == ListItemType.Item || e.Item.ItemType == ListItemType.AlternatingItem)
            {
                // Handle column exclusions
                if (theseExclusions == null)
                {
                    // Parsed once here rather than per row. A bad exclusion string throws at the
                    // first data row.
                    theseExclusions = HG_ColumnExclusionIndexesVal; 
                }

                // Get ID
                id++;

                // Get the url for this row
                string editurlfield = "";
                // If DataItem is not a DataRowView, the column is absent, or the item is rebuilt
                // on postback with no data item, the read throws. The empty catch leaves the URL
                // empty, and the row falls back to navNoEdit.
                if(HG_EditURLField.Length > 0)
                {
                    try
                    {
                        editurlfield = ((DataRowView)e.Item.DataItem).Row[HG_EditURLField].ToString();
                    }
                    catch
                    {
                    }
                }

                // Item rows use navout1_ and alternating rows use navout2_, so the animated
                // mouse-out restores the matching class.
                e.Item.Attributes["onmouseover"] = "navover" + HG_InstanceName + "(this);";
                if(e.Item.ItemType == ListItemType.Item)
                    e.Item.Attributes["onmouseout"] = "navout1_" + this.HG_InstanceName + "(this);";
                else if(e.Item.ItemType == ListItemType.AlternatingItem)
                    e.Item.Attributes["onmouseout"] = "navout2_" + this.HG_InstanceName + "(this);";
                // Only rows with a non-empty URL get their own nav function. The other rows share
                // navNoEdit.
                if(editurlfield.Length > 0)
                {
                    functionsToRender.AppendFormat("\tfunction nav{2}_{1}() {{ gotodest{2}('{0}'); }}\r\n",  
                        EncodeScriptString(editurlfield.Replace("'", "%27")), id, this.HG_InstanceName);
                    // Every cell whose index is not in the exclusion list gets the same onclick,
                    // so clicking anywhere on the row except an excluded column navigates.
                    for(int j = 0; j < e.Item.Cells.Count; j++)
                    {
                        bool excluded = false;
                        // A linear scan of the exclusion list. Duplicate or out-of-range indexes
                        // do no harm, because only an exact match with j excludes a cell.
                        foreach(int i in theseExclusions)
                        {
                            if(j == i)
                            {
                                excluded = true;
                            }
                        }
                        if(!excluded)
                        {
                            e.Item.Cells[j].Attributes["onclick"] = String.Format(CultureInfo.InvariantCulture, "nav{1}_{0}();", id, this.HG_InstanceName); 
                        }
                    }
                }
                else
                {
                    // Rows without a URL still get a click handler on non-excluded cells, but it
                    // calls navNoEdit.
                    for(int j = 0; j < e.Item.Cells.Count; j++)
                    {
                        bool excluded = false;
                        foreach(int i in theseExclusions)
                        {
                            if(j == i)
                            {
                                excluded = true;
                            }
                        }
                        if(!excluded)
                        {
                            e.Item.Cells[j].Attributes["onclick"] = "navNoEdit();";
                        }
                    }
                }
            }

        } // _grid_ItemCreated
        /// <summary>
        /// Encode text for use inside a single-quoted script string literal
        /// </summary>
        /// <param name="value">Text to encode</param>
        /// <returns>Encoded text</returns>
        private static string EncodeScriptString(string value)
        {
            StringBuilder sb = new StringBuilder(value.Length);
            foreach (char c in value)
            {
                if ((c >= 'a' && c <= 'z') || (c >= 'A' && c <= 'Z') || (c >= '0' && c <= '9') ||
                    "/:.?=&-_%#~+,;@!*()$ ".IndexOf(c) >= 0)
                {
                    sb.Append(c);
                }
                else
                {
                    sb.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                }
            }
            return sb.ToString();
        }
        #endregion

    } // public class HoverGrid
}
