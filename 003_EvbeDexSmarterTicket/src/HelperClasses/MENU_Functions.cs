using System;
using System.Collections;
using System.Globalization;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using ComponentArt.Web.UI;
using EvbeDex.Licensing;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Web;
using Menu = ComponentArt.Web.UI.Menu;
using MenuItem = ComponentArt.Web.UI.MenuItem;
using MenuItemCollection = ComponentArt.Web.UI.MenuItemCollection;

namespace EvbeDex.SmarterTicket.HelperClasses
{
	/// <summary>
	/// The functions about the menus.
	/// </summary>
	public class MENU_Functions
	{
		#region CSS Class Names
		
		/// <summary>
		/// CSS Top Level Group
		/// </summary>
		protected const string CLASS_TOP_GROUP = "topmenugroup";
		
		/// <summary>
		/// CSS Top Level Group Mouse Over
		/// </summary>
		protected const string CLASS_TOP_GROUP_OVER = "topmenugroupover";

		/// <summary>
		/// CSS Break Item
		/// </summary>
		protected const string CLASS_MENU_BREAK = "menubreak";

		/// <summary>
		/// CSS Break Item - Dark
		/// </summary>
		protected const string CLASS_MENU_BREAK_DARK = "menubreakdark";

		/// <summary>
		/// CSS Menu Group
		/// </summary>
		protected const string CLASS_MENU_GROUP = "menugroup";

		/// <summary>
		/// CSS Menu Item
		/// </summary>
		protected const string CLASS_MENU_ITEM = "menuitem";

		/// <summary>
		/// CSS Menu Item Mouse Over
		/// </summary>
		protected const string CLASS_MENU_ITEM_OVER = "menuitemover";

		#endregion

		/// <summary>
		/// Maps each Requires token to a case number in hasPermissions. It is built once on first
		/// use and shared by all requests.
		/// </summary>
		private static Hashtable reqmap;

		#region Public Functions

		/// <summary>
		/// This function will set up our standard options for the drop down menu.
		/// </summary>
		/// <param name="menu">The menu this function will effect.</param>
		public static void SetupMenu(Menu menu)
		{
			menu.BaseUrl = WebPath.VirtualAppPath;
			menu.ExpandDelay = 200;
			menu.CollapseDelay = 200;
			menu.CollapseDuration = 0;
			menu.CollapseSlide = SlideType.None;
			menu.CollapseTransition = TransitionType.None;
			menu.Orientation = GroupOrientation.Horizontal;
			menu.DefaultGroupCssClass = CLASS_MENU_GROUP;
			menu.DefaultItemLook.CssClass = CLASS_MENU_ITEM;
			menu.DefaultItemLook.HoverCssClass = CLASS_MENU_ITEM_OVER;
			menu.CssClass = CLASS_TOP_GROUP;
			menu.TopGroupItemSpacing = Unit.Pixel(0);
			menu.DefaultItemLookId = "Default";
		}

		/// <summary>
		/// This function will set up our standard options for the drop down menu.
		/// </summary>
		/// <param name="menu">The menu this function will effect.</param>
		public static void SetupMenuContext(Menu menu)
		{
			menu.BaseUrl = WebPath.VirtualAppPath;
			menu.CollapseDelay = 200;
			menu.CollapseDuration = 200;
			menu.CollapseSlide = SlideType.None;
			menu.CollapseTransition = TransitionType.RevealVertical;
			menu.Orientation = GroupOrientation.Vertical;
			menu.DefaultGroupCssClass = CLASS_MENU_GROUP;
			menu.DefaultItemLook.CssClass = CLASS_MENU_ITEM;
			menu.DefaultItemLook.HoverCssClass = CLASS_MENU_ITEM_OVER;
			menu.CssClass = CLASS_TOP_GROUP;
			menu.DefaultItemLookId = "Default";
			menu.ContextMenu = ContextMenuType.ContextMenuOnControlClick;
			menu.ContextControlId = "dummy";
			// This later assignment replaces the CssClass set above, so the context menu renders
			// with "contextmenu".
			menu.CssClass = "contextmenu";
		}

		/// <summary>
		/// This function will set up our standard options for the drop down menu.
		/// </summary>
		/// <param name="menu">The menu this function will effect.</param>
		public static void SetupMenuButtonBar(Menu menu)
		{
			menu.BaseUrl = WebPath.VirtualAppPath;
			menu.ExpandDelay = 100;
			menu.CollapseDelay = 200;
			menu.CollapseDuration = 0;
			menu.CollapseSlide = SlideType.None;
			menu.CollapseTransition = TransitionType.None;
			menu.Orientation = GroupOrientation.Horizontal;
			menu.DefaultGroupCssClass = CLASS_MENU_GROUP;
			menu.DefaultItemLook.CssClass = CLASS_MENU_ITEM;
			menu.DefaultItemLook.HoverCssClass = CLASS_MENU_ITEM_OVER;
			// No DefaultItemLookId is set here, so button-bar items set LookId "Default"
			// themselves.
			menu.CssClass = "datagridbuttonbarlink";
			menu.TopGroupItemSpacing = Unit.Pixel(0);
		}

		/// <summary>
		/// This function add our standard vertical break into the menu.
		/// </summary>
		/// <param name="menu">This is the menu we want to add a break to.</param>
		/// <param name="newGroup">The parent group for this link.</param>
		public static void AddMenuBreak(Menu menu, MenuItem newGroup)
		{
			AddMenuBreak(menu, newGroup, false);
		}

		/// <summary>
		/// This function add our standard vertical break into the menu.
		/// </summary>
		/// <param name="menu">This is the menu we want to add a break to.</param>
		/// <param name="newGroup">The parent group for this link.</param>
		/// <param name="dark">Wether to use dark line or lite line.</param>
		public static void AddMenuBreak(Menu menu, MenuItem newGroup, bool dark)
		{
			if (dark)
			{
				MenuItem break1 = new MenuItem();
				if (newGroup == null)
					menu.Items.Add(break1);
				else
					newGroup.Items.Add(break1);
				break1.CssClass = dark ? CLASS_MENU_BREAK_DARK : CLASS_MENU_BREAK;
				// The break is a disabled item with one class for normal, hover and active states,
				// so it neither reacts to the mouse nor can be selected.
				break1.Look.CssClass = break1.CssClass;
				break1.Look.HoverCssClass = break1.CssClass;
				break1.Look.ActiveCssClass = break1.CssClass;
				break1.Enabled = false;
			}
		}

		/// <summary>
		/// This function is a helper function that will add a top level menu group to the menu.
		/// </summary>
		/// <param name="menu">This is the menu we want to add a group to.</param>
		/// <param name="labelID">The text that will display.</param>
		/// <param name="imagePath">The image that will display underneath the text.</param>
		/// <param name="url">The url for where the link will go.</param>
		/// <returns>Returns the menu item. Which can be used as a parent to other MenuItems.</returns>
		public static MenuItem AddTopMenuGroup(Menu menu, string labelID, string imagePath, string url)
		{
			MenuItem newGroup = AddTopMenuItem(menu, labelID, imagePath, url);
			// Overrides the top-group class that AddTopMenuItem set.
			newGroup.CssClass = CLASS_MENU_GROUP;
			return newGroup;
		}

		/// <summary>
		/// This function is used to add an item that will always show up at the top menu.
		/// </summary>
		/// <param name="menu">This is the menu we want to add a top item to.</param>
		/// <param name="labelID">The text that will display.</param>
		/// <param name="imagePath">The image that will display underneath the text.</param>
		/// <param name="url">The url for where the link will go.</param>
		/// <returns>Returns the menu item. Which can be used as a parent to other MenuItems.</returns>
		public static MenuItem AddTopMenuItem(Menu menu, string labelID, string imagePath, string url)
		{
			MenuItem newGroup = new MenuItem();
			menu.Items.Add(newGroup);
			newGroup.CssClass					= CLASS_TOP_GROUP;
			newGroup.Look.HoverCssClass			= CLASS_TOP_GROUP_OVER;
			newGroup.Look.ActiveCssClass		= CLASS_TOP_GROUP_OVER;
			newGroup.TextWrap					= false;

			// Text and image together put the icon to the left of the text; an image alone uses
			// ImageUrl in place of text; with neither the item is empty. No argument may be null,
			// since .Length is read; pass "" for none.
			if (labelID.Length > 0 && imagePath.Length > 0)
			{
				newGroup.Text = ResourceManager.GetGlobalResourceString(labelID);
				newGroup.Look.LeftIconUrl	= imagePath;
			}
			else if (labelID.Length > 0)
			{
				newGroup.Text				= ResourceManager.GetGlobalResourceString(labelID);
			}
			else if (imagePath.Length > 0)
			{
				newGroup.Look.ImageUrl				= imagePath;
			}

			if (url.Length > 0)
				newGroup.NavigateUrl				= url;
			return newGroup;
		}

		/// <summary>
		/// This function is a helper function that will add a top level menu group to the menu.
		/// </summary>
		/// <param name="menu">This is the menu we want to add a group to.</param>
		/// <param name="parentGroup">The parent group for this link.</param>
		/// <param name="labelID">The text that will display.</param>
		/// <param name="url">The text that will display.</param>
		/// <returns>Returns the menu item. Which can be used as a parent to other MenuItems.</returns>
		public static MenuItem AddMenuItem(Menu menu, MenuItem parentGroup, string labelID, string url)
		{
			// labelID is a resource key here; use AddMenuItemNoResource to show literal text.
			return AddMenuItemNoResource(menu, parentGroup, ResourceManager.GetGlobalResourceString(labelID), url);
		}

		/// <summary>
		/// This function is a helper function that will add a top level menu group to the menu.
		/// </summary>
		/// <param name="menu">This is the menu we want to add a group to.</param>
		/// <param name="parentGroup">The parent group for this link.</param>
		/// <param name="labelID">The text that will display.</param>
		/// <param name="url">The text that will display.</param>
		/// <returns>Returns the menu item. Which can be used as a parent to other MenuItems.</returns>
		public static MenuItem AddMenuItemNoResource(Menu menu, MenuItem parentGroup, string labelID, string url)
		{
			MenuItem newGroup = new MenuItem();
			// A null parent adds the item at the menu's top level.
			if (parentGroup == null)
				menu.Items.Add(newGroup);
			else
				parentGroup.Items.Add(newGroup);

			newGroup.TextWrap					= false;
			newGroup.CssClass					= CLASS_MENU_ITEM;
			newGroup.Look.HoverCssClass			= CLASS_MENU_ITEM_OVER;
			newGroup.Look.ActiveCssClass		= CLASS_MENU_ITEM_OVER;
			// Empty text or URL leaves those properties unset; null throws, so callers pass "".
			if (labelID.Length > 0)
				newGroup.Text = labelID;
			if (url.Length > 0)
				newGroup.NavigateUrl	= url;
			return newGroup;
		}

		/// <summary>
		/// This function is a helper function that will add a top level menu group to the menu.  With a break under it.
		/// </summary>
		/// <param name="menu">This is the menu we want to add a group to.</param>
		/// <param name="parentGroup">The parent group for this link.</param>
		/// <param name="labelID">The text that will display.</param>
		/// <param name="url">The text that will display.</param>
		/// <returns>Returns the menu item. Which can be used as a parent to other MenuItems.</returns>
		public static MenuItem AddMenuItemWithBreak(Menu menu, MenuItem parentGroup, string labelID, string url)
		{
			MenuItem newGroup = AddMenuItem(menu, parentGroup, labelID, url);
			AddMenuBreak(menu, parentGroup);
			return newGroup;
		}

		/// <summary>
		/// This function is a helper function that will add a top level menu group to the menu.  With a break under it.
		/// </summary>
		/// <param name="menu">This is the menu we want to add a group to.</param>
		/// <param name="parentGroup">The parent group for this link.</param>
		/// <param name="labelID">The text that will display.</param>
		/// <param name="url">The text that will display.</param>
		/// <returns>Returns the menu item. Which can be used as a parent to other MenuItems.</returns>
		public static MenuItem AddMenuItemWithBreakNoResource(Menu menu, MenuItem parentGroup, string labelID, string url)
		{
			MenuItem newGroup = AddMenuItemNoResource(menu, parentGroup, labelID, url);
			AddMenuBreak(menu, parentGroup);
			return newGroup;
		}

		/// <summary>
		/// This function will build the menu that will show up above the ticket list.
		/// </summary>
		/// <param name="menu">The menu that we are building the menu at.</param>
		/// <param name="thePage">The page that this menu is for.</param>
		public static void BuildMultipleTicketActionsMenu(Menu menu, CustomPage thePage)
		{
			string virtualAppPath = WebPath.VirtualAppPath;

			MenuItem newParent;
			MenuItem TopGroup = null;

			// Callers change ExpandDelay after this call, since SetupMenuButtonBar sets its own
			// value and the later assignment wins.
			SetupMenuButtonBar(menu);
			// Selecting an action posts back; the top item turns this off below so that opening
			// the drop-down does not.
			menu.AutoPostBackOnSelect = true;
			menu.ExpandOnClick = false;
			menu.ExpandDelay = 200;
			
			/* Data for the menu drop down... :user interface */
			menu.Items.Clear();
			
			/* Top group */
			#region Actions
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_MultiTicketAction_Title", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Icons/DropMenu.gif";
			newParent.Look.RightIconUrl = Global.SelectedSkinVPath + "Images/Misc/ContextMenu.gif";
			newParent.Look.LabelPaddingLeft = 1;
			newParent.Look.LabelPaddingRight = 0;
			newParent.AutoPostBackOnSelect = false;
			newParent.TextWrap = false;

			newParent.Look.CssClass = "datagridbuttonbarlink";
			newParent.Look.HoverCssClass = "datagridbuttonbarlinkhover";
			newParent.Look.ActiveCssClass = "datagridbuttonbarlinkhover";
			TopGroup = newParent;
			#endregion

			#region Ticket Actions
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_MultiTicketAction_Transfer", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/TransferMenu.gif";
			// The ID is the only value that tells these actions apart once one is selected, since
			// none has a URL or client command; keep it stable.
			newParent.ID = "MultiTicketActionTransfer";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_MultiTicketAction_Delete", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/DeleteMenu.gif";
			newParent.ID = "MultiTicketActionDelete";
			newParent.TextWrap = false;
		
			AddMenuBreak(menu, TopGroup, true);
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_MultiTicketAction_MarkActive", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Green.gif";
			newParent.ID = "MultiTicketActionMarkActive";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_MultiTicketAction_MarkWaiting", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Yellow.gif";
			newParent.ID = "MultiTicketActionMarkWaiting";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_MultiTicketAction_MarkClosed", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Red.gif";
			newParent.ID = "MultiTicketActionMarkClosed";
			newParent.TextWrap = false;

			AddMenuBreak(menu, TopGroup, true);

			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_MultiTicketAction_MergeTickets", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/merge.gif";
			newParent.ID = "MultiTicketActionMergeTickets";
			newParent.TextWrap = false;

			#endregion
		}

		/// <summary>
		/// This function will build the ticket send menu.
		/// </summary>
		/// <param name="menu">The menu that we are building the menu at.</param>
		/// <param name="thePage">The page that this menu is for.</param>
		/// <param name="pagename">The name of the page.</param>
		public static void BuildTicketSendMenu(Menu menu, CustomPage thePage, string pagename)
		{
			string virtualAppPath = WebPath.VirtualAppPath;

			MenuItem newParent;
			MenuItem TopGroup = null;

			SetupMenuButtonBar(menu);
			menu.AutoPostBackOnSelect = true;
			menu.ExpandDelay = 500;
			
			/* Data for the menu drop down... :user interface */
			menu.Items.Clear();
			
			/* Top group */
			#region Send Reply Actions
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Send", "");
			newParent.ID = "Send";
			// The Send button uses the "Top" look; the items under it use "Default".
			newParent.LookId = "Top";
			newParent.TextWrap = false;

			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Icons/SendYellow.gif";
			newParent.Look.RightIconUrl = Global.SelectedSkinVPath + "Images/Misc/ContextMenu.gif";
			newParent.Look.LabelPaddingLeft = 1;
			newParent.Look.LabelPaddingRight = 0;

			newParent.Look.LeftIconWidth = 20;
			newParent.Look.LeftIconHeight = 20;

			newParent.Look.HoverCssClass = "datagridbuttonbarlinkhover";
			newParent.Look.ActiveCssClass = "datagridbuttonbarlinkhover";
			// Both branches post back; with UseNiceBox the browser also runs DoSend(), which the
			// page script must define.
			if (Global.Settings.UseNiceBox)
			{
				newParent.AutoPostBackOnSelect = true;
				newParent.ClientSideCommand = "DoSend()";
			}
			else
		{
			newParent.AutoPostBackOnSelect = true;
			}
			TopGroup = newParent;
			#endregion

			#region Ticket Send Actions
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Send_MarkWaiting", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Yellow.gif";
			newParent.ID = "SendMarkWaiting";
			newParent.TextWrap = false;
			if (Global.Settings.UseNiceBox)
			{
				newParent.AutoPostBackOnSelect = true;
				newParent.ClientSideCommand = "DoSend()";
			}
			else
		{
			newParent.AutoPostBackOnSelect = true;
			}
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Send_MarkClosed", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Red.gif";
			newParent.ID = "SendMarkClosed";
			newParent.TextWrap = false;
			if (Global.Settings.UseNiceBox)
			{
				newParent.AutoPostBackOnSelect = true;
				newParent.ClientSideCommand = "DoSend()";
			}
			else
		{
			newParent.AutoPostBackOnSelect = true;
			}

			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Send_LeaveOpen", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Green.gif";
			newParent.ID = "SendLeaveOpen";
			newParent.TextWrap = false;
			if (Global.Settings.UseNiceBox)
			{
				newParent.AutoPostBackOnSelect = true;
				newParent.ClientSideCommand = "DoSend()";
			}
			else
		{
			newParent.AutoPostBackOnSelect = true;
			}
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Send_Transfer", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/TransferMenu.gif";
			newParent.ID = "SendTransfer";
			newParent.TextWrap = false;
			if (Global.Settings.UseNiceBox)
			{
				newParent.AutoPostBackOnSelect = true;
				newParent.ClientSideCommand = "DoSend()";
			}
			else
		{
			newParent.AutoPostBackOnSelect = true;
			}

			#endregion
		}

		/// <summary>
		/// This function will setup changing the location of a page w/o
		/// causing javascript to quit working.
		/// </summary>
		/// <param name="thePage">The page that we are working on.</param>
		public static void NavShortcutFunction(CustomPage thePage)
		{
			// Registered under the fixed key "NavShortcut", so when several menu builders call
			// this on one page the function is emitted once.
			thePage.RegisterClientScriptBlock("NavShortcut", @"
				<script language=""javascript"">
				<!--
					function DoNav(newpath)
					{
						window.location.href = newpath;
					}
				//-->
				</script>
				");

		}

		/// <summary>
		/// This function will build the ticket actions menu.
		/// </summary>
		/// <param name="menu">The menu that we are building the menu at.</param>
		/// <param name="thePage">The page that this menu is for.</param>
		/// <param name="pagename">The name of the page.</param>
		public static void BuildTicketActionMenu(Menu menu, CustomPage thePage, string pagename)
		{
			string virtualAppPath = WebPath.VirtualAppPath;

			MenuItem newParent;
			MenuItem TopGroup = null;

			// Context menu: vertical, and its items carry browser-side DoNav commands instead of
			// postbacks.
			SetupMenuContext(menu);

			/* Data for the menu drop down... :user interface */
			menu.Items.Clear();
			
			/* Top group */
			#region Ticket Actions
			
			NavShortcutFunction(thePage);
			// Makes pagename end in "?" or "&" so "ticketnum=" can be appended directly. Example:
			// "frmTickets.aspx" becomes "frmTickets.aspx?", and "frmTickets.aspx?view=2" becomes
			// "frmTickets.aspx?view=2&".
			if (pagename.IndexOf("?") == -1)
				pagename += "?";
			else
				pagename += "&";

			newParent = AddMenuItem(menu, null, "MENU_Ticket_Transfer", "");
			// Ticket is a script variable read when the item is clicked, not now. The return page
			// is URL-encoded because its own "?" and "&" would otherwise split the transfer page's
			// query string.
			newParent.ClientSideCommand = "DoNav('frmTransferTicket.aspx?ticketnum='+Ticket+'&ret=" + HttpUtility.UrlEncode(pagename) + "')";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/TransferMenu.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.TextWrap = false;

			AddMenuBreak(menu, null, true);
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_MarkAsActive", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Green.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			// Example: with pagename "frmTickets.aspx?" and Ticket 42 in the browser, this
			// navigates to "frmTickets.aspx?ticketnum=42&action=open".
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=open')";
			newParent.ID = "TMMarkAsActive";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_MarkAsWaiting", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Yellow.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=setwaitingtrue')";
			newParent.ID = "TMMarkAsWaiting";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_MarkAsClosed", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Red.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=close')";
			newParent.ID = "TMMarkAsClosed";
			newParent.TextWrap = false;

			AddMenuBreak(menu, null, true);

			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_Urgent", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Urgent_menu.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p100')";
			newParent.ID = "TMUrgent";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_High", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_High_menu.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p75')";
			newParent.ID = "TMHigh";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_Normal", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Normal_menu.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p50')";
			newParent.ID = "TMNormal";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_Low", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Low_menu.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p25')";
			newParent.ID = "TMLow";
			newParent.TextWrap = false;
			
			AddMenuBreak(menu, null, true);
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_PinTicket", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/PinOn.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=pinon')";
			newParent.ID = "TMPinTicket";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_UnPinTicket", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/PinOff.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=pinoff')";
			newParent.ID = "TMUnPinTicket";
			newParent.TextWrap = false;

			#endregion
		}

		/// <summary>
		/// This function will build the ticketstatus menu.
		/// </summary>
		/// <param name="menu">The menu that we are building the menu at.</param>
		/// <param name="thePage">The page that this menu is for.</param>
		/// <param name="pagename">The name of the page.</param>
		public static void BuildTicketStatusMenu(Menu menu, CustomPage thePage, string pagename)
		{
			string virtualAppPath = WebPath.VirtualAppPath;

			MenuItem newParent;

			SetupMenuContext(menu);

			/* Data for the menu drop down... :user interface */
			menu.Items.Clear();
			
			/* Top group */
			#region Ticket Status Actions
			
			NavShortcutFunction(thePage);
			if (pagename.IndexOf("?") == -1)
				pagename += "?";
			else
				pagename += "&";

			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_MarkAsActive", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Green.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=open')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_MarkAsWaiting", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Yellow.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=setwaitingtrue')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_MarkAsClosed", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Red.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=close')";
			newParent.TextWrap = false;

			AddMenuBreak(menu, null, true);

			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_Urgent", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Urgent_menu.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p100')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_High", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_High_menu.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p75')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_Normal", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Normal_menu.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p50')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_Low", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Low_menu.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p25')";
			newParent.TextWrap = false;
			
			AddMenuBreak(menu, null, true);
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_PinTicket", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/PinOn.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=pinon')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_UnPinTicket", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/PinOff.gif";
			newParent.Look.LeftIconWidth = 16;
			newParent.Look.LabelPaddingLeft = 3;
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=pinoff')";
			newParent.TextWrap = false;

			#endregion
		}

		/// <summary>
		/// This function will build the ticketstatusbutton menu.
		/// </summary>
		/// <param name="menu">The menu that we are building the menu at.</param>
		/// <param name="thePage">The page that this menu is for.</param>
		/// <param name="pagename">The name of the page.</param>
		public static void BuildTicketStatusButtonMenu(Menu menu, CustomPage thePage, string pagename)
		{
			string virtualAppPath = WebPath.VirtualAppPath;

			MenuItem newParent;
			MenuItem TopGroup = null;

			SetupMenuButtonBar(menu);
			menu.AutoPostBackOnSelect = true;
			menu.ExpandDelay = 100;
			
			/* Data for the menu drop down... :user interface */
			menu.Items.Clear();
	
			/* Top group */
			#region Actions
					
			newParent = AddMenuItemWithBreak(menu, TopGroup, "@ActionsCap", "");
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Icons/DropMenu.gif";
			newParent.Look.RightIconUrl = Global.SelectedSkinVPath + "Images/Misc/ContextMenu.gif";
			newParent.Look.LabelPaddingLeft = 1;
			newParent.Look.LabelPaddingRight = 0;
			newParent.AutoPostBackOnSelect = false;
			newParent.TextWrap = false;
			newParent.ID = "Actions";

			newParent.Look.CssClass = "datagridbuttonbarlink";
			newParent.Look.HoverCssClass = "datagridbuttonbarlinkhover";
			newParent.Look.ActiveCssClass = "datagridbuttonbarlinkhover";
			TopGroup = newParent;
			#endregion

			#region Ticket Status Actions

			// DoNav must be on the page before any item below runs its command, so this comes
			// before the items are built.
			NavShortcutFunction(thePage);
			if (pagename.IndexOf("?") == -1)
				pagename += "?";
			else
				pagename += "&";

			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_MarkAsActive", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Green.gif";
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=open')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_MarkAsWaiting", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Yellow.gif";
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=setwaitingtrue')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_MarkAsClosed", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Red.gif";
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=close')";
			newParent.TextWrap = false;

			AddMenuBreak(menu, TopGroup, true);

			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_Urgent", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Urgent_menu.gif";
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p100')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_High", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_High_menu.gif";
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p75')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_Normal", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Normal_menu.gif";
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p50')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_Low", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Low_menu.gif";
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=p25')";
			newParent.TextWrap = false;
			
			AddMenuBreak(menu, TopGroup, true);
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_PinTicket", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/PinOn.gif";
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=pinon')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, TopGroup, "MENU_Ticket_UnPinTicket", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/PinOff.gif";
			newParent.ClientSideCommand = "DoNav('" + pagename + "ticketnum='+Ticket+'&action=pinoff')";
			newParent.TextWrap = false;

			#endregion

		}

		/// <summary>
		/// This function will build the ticketpriority menu.
		/// </summary>
		/// <param name="menu">The menu that we are building the menu at.</param>
		/// <param name="thePage">The page that this menu is for.</param>
		public static void BuildTicketPriorityMenu(Menu menu, CustomPage thePage)
		{
			string virtualAppPath = WebPath.VirtualAppPath;

			MenuItem newParent;

			SetupMenuContext(menu);

			/* Data for the menu drop down... :user interface */
			menu.Items.Clear();
			
			/* Top group */
			#region Ticket Priority Actions
			
			NavShortcutFunction(thePage);

			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_Urgent", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Urgent_menu.gif";
			// Always targets frmTickets.aspx, whatever page shows the menu; this builder takes no
			// page name.
			newParent.ClientSideCommand = "DoNav('frmTickets.aspx?ticketnum='+Ticket+'&action=p100')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_High", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_High_menu.gif";
			newParent.ClientSideCommand = "DoNav('frmTickets.aspx?ticketnum='+Ticket+'&action=p75')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_Normal", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Normal_menu.gif";
			newParent.ClientSideCommand = "DoNav('frmTickets.aspx?ticketnum='+Ticket+'&action=p50')";
			newParent.TextWrap = false;
			
			newParent = AddMenuItemWithBreak(menu, null, "MENU_Ticket_Low", "");
			newParent.LookId = "Default";
			newParent.Look.LeftIconUrl = Global.SelectedSkinVPath + "Images/Menu/Priority_Low_menu.gif";
			newParent.ClientSideCommand = "DoNav('frmTickets.aspx?ticketnum='+Ticket+'&action=p25')";
			newParent.TextWrap = false;

			#endregion
		}

		/// <summary>
		/// This function will build the Help menu.
		/// </summary>
		/// <param name="WinXpMenu">The menu that we are building the menu at.</param>
		/// <param name="page">The current page.</param>
		public static void BuildHelpMenu(Menu WinXpMenu, CustomPage page)
		{
			// Holds the menu XML text, not a path; it is passed to LoadXml below.
			string menuPath = CacheHelper.GetTextFileVirtual(WebPath.VirtualAppPath + "Config/MenuHelp.xml", 120);
			SetupMenu(WinXpMenu);
			// Localising, hiding and FindItemById all work on the loaded items, so they must run
			// after LoadXml.
			WinXpMenu.LoadXml(menuPath);
			WinXpMenu.ImagesBaseUrl = Global.SelectedSkinVPath;

			// Localising only changes Text, so the Requires attributes read next are untouched.
			LocalizeItems(WinXpMenu.Items);

			HideNonPermissionedTreeItems(WinXpMenu.Items, UserHelper.CurrentAgent, page);

			MenuItem parent;
			parent = WinXpMenu.FindItemById("OrderNowMenuItem");
			// The item is optional in the XML; when absent nothing is set. {0} is the culture name
			// and {1} the three-part version, so en-US and 3.2.1 give _prg=ST3.2.1 and
			// _lang=en-US.
			if (parent != null)
				parent.ClientSideCommand = string.Format("BringUpHelp('http://www.vendor.example/Products/smarterticket/Pricing.aspx?_prg=ST{1}&_camp=3&_lang={0}')", Thread.CurrentThread.CurrentCulture.ToString(), CustomPage.ApplicationVersion.ToString(3));

			parent = WinXpMenu.FindItemById("EvbeDexSiteMenuItem");
			if (parent != null)
				parent.ClientSideCommand = string.Format("BringUpWindow_SSVersion('http://www.vendor.example/default.aspx?_prg=ST{1}&_camp=3&_lang={0}')", Thread.CurrentThread.CurrentCulture.ToString(), CustomPage.ApplicationVersion.ToString(3));

		}

		/// <summary>
		/// This function will build the Agent menu.
		/// </summary>
		/// <param name="WinXpMenu">The menu that we are building the menu at.</param>
		/// <param name="page">The current page.</param>
		public static void BuildAgentMenu(Menu WinXpMenu, CustomPage page)
		{
			// Menu.xml is read the same way as the help menu's file, then localised and filtered
			// by rights and licence.
			string menuPath = CacheHelper.GetTextFileVirtual(WebPath.VirtualAppPath + "Config/Menu.xml", 120);
			SetupMenu(WinXpMenu);
			WinXpMenu.LoadXml(menuPath);
			WinXpMenu.ImagesBaseUrl = Global.SelectedSkinVPath;
			
			LocalizeItems(WinXpMenu.Items);

			HideNonPermissionedTreeItems(WinXpMenu.Items, UserHelper.CurrentAgent, page);
		}

		/// <summary>
		/// Sets Visible on every item from its Requires attribute, overriding whatever the XML
		/// gave, and wires the help and about items by ID.
		/// </summary>
		private static void HideNonPermissionedTreeItems(MenuItemCollection items, Agent agent, CustomPage page)
		{
			string requires;
			string virtualAppPath = WebPath.VirtualAppPath;
			string helpUrl;
			foreach (MenuItem item in items)
			{
				// Requires comes from the item's attributes in the menu XML and may hold several
				// comma-separated tokens.
				requires = item.Attributes["Requires"];
				if (hasPermissions(requires, agent))
					item.Visible = true;
				else
					item.Visible = false;

				switch (item.ID)
				{
					case "HelpForThisPage":
						item.ClientSideCommand = "BringUpHelp('" + page.HelpURLPage + "')";
						// No postback: the click only opens the help window in the browser.
						item.AutoPostBackOnSelect = false;
						break;
					case "HelpTopics":
						item.ClientSideCommand = "BringUpHelp('" + CustomPage.HelpURLBase + "')";
						item.AutoPostBackOnSelect = false;
						break;
					case "GettingStarted":
						// Example: with version 3.2.1 this gives HelpURLBase +
						// "?p=USR&v=3.2.1&page=GettingStarted". Version.ToString(3) throws if the
						// version has fewer than three parts.
						helpUrl = string.Format("{0}?p={1}&v={2}&page={3}", CustomPage.HelpURLBase, "USR", CustomPage.ApplicationVersion.ToString(3), "GettingStarted");
						item.ClientSideCommand = "BringUpHelp('" + helpUrl + "')";
						item.AutoPostBackOnSelect = false;
						break;
					case "AboutSmarterTicket":
						item.ClientSideCommand = "BringUpAbout('" + virtualAppPath + "About/About.aspx')";
						item.AutoPostBackOnSelect = false;
						break;
				}


				// Children are walked even under a hidden parent, so their Visible flags and
				// commands are always set.
				if (item.Items.Count > 0)
					HideNonPermissionedTreeItems(item.Items, agent, page);
			}
		}

		private static void LocalizeItems(MenuItemCollection items)
		{
			foreach (MenuItem item in items)
			{
				// Only text of the form "@key" is a resource key. "@" alone, or text without the
				// prefix, is shown as written. Example: "@HelpTopics" shows the resource string
				// for "HelpTopics".
				if (item.Text.StartsWith("@") && item.Text.Length > 1)
					item.Text = ResourceManager.GetGlobalResourceString(item.Text.Substring(1));

				item.TextWrap = false;

				if (item.Items.Count > 0)
					LocalizeItems(item.Items);
			}
		}

		/// <summary>
		/// Returns true when every token in req is met. agent may be null; tokens that need an
		/// agent then fail.
		/// </summary>
		private static bool hasPermissions(string req, Agent agent)
		{
			// The table is filled in a local variable and assigned to reqmap only when complete,
			// so a reader sees either null or the full map. Two first callers may each build one;
			// the last assignment stands.
			if (reqmap == null)
			{
				Hashtable m = new Hashtable(20, 0.5f);
				m.Add("ACTIVATED", 0);
				m.Add("AGENT", 1);
				m.Add("SYSADMIN", 2);
				m.Add("KB", 3);
				m.Add("30", 4);
				m.Add("PRIMARYADMIN", 5);
				m.Add("NOTPRIMARYADMIN", 6);
				m.Add("FREEVERSION", 7);
				m.Add("NOTACTIVATED", 8);
				// This is one key, not two alternatives: the split is on commas only, so the pipe
				// stays inside the token.
				m.Add("FREEVERSION|NOTACTIVATED", 9);
				reqmap = m;
			}

			// A null or empty Requires attribute hides nothing, so the item stays visible.
			if (req != null && req.Length > 0)
			{
				// Every comma-separated token must pass; the first one that fails hides the item.
				// Tokens are not trimmed, so in "AGENT, KB" the second token is " KB", which is
				// unknown and passed over.
				foreach (string s in req.Split(','))
				{
					// Invariant upper-casing makes "sysadmin" match "SYSADMIN" and keeps culture
					// casing rules, such as the Turkish dotted i, from changing a token.
					string ss = s.ToUpper(CultureInfo.InvariantCulture);
					// A token missing from reqmap unboxes to null, which matches no case, so an
					// unknown token is passed over and does not hide the item.
					switch ((int?)reqmap[ss])
					{
						case 0: if (!Licensing.IsLicenseActivated) return false; break;
						case 1: if (agent == null) return false; break;
						case 2: if (agent == null || !agent.IsAdministrator) return false; break;
						case 3:
							bool flag1 = false;
							// This case reads UserHelper.CurrentAgent, not the agent argument.
							// With no agent signed in the public KB setting decides; with one, the
							// private setting decides.
							if (UserHelper.CurrentAgent == null && Global.Settings.DB_KBEnabledPublic) flag1 = true;
							if (UserHelper.CurrentAgent != null && Global.Settings.DB_KBEnabledPrivate) flag1 = true;
							if (!flag1) return false;
							break;
						case 4: if (!Global.Enable30Features) return false; break;
						case 5: if (agent == null || !agent.IsPrimaryAdmin) return false; break;
						// Passes when there is no agent; fails only for a primary admin.
						case 6: if (agent != null && agent.IsPrimaryAdmin) return false; break;
						// Passes when the current key is the free key or the licence is not
						// activated; fails only for an activated key that is not the free key.
						case 7: if (Licensing.FreeKey != Licensing.CurrentLicenseKey && Licensing.IsLicenseActivated) return false; break;
						case 8: if (Licensing.IsLicenseActivated) return false; break;
						case 9: //not activated & free version
							// Passes only while the licence is not activated.
							if (Licensing.IsLicenseActivated) return false;
							if (Licensing.FreeKey != Licensing.CurrentLicenseKey && Licensing.IsLicenseActivated) return false;
							break;
					}
				}
			}
			return true;
		}

		#endregion
	}
}
