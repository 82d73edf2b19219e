// Stand-in for the ComponentArt Web.UI menu: a server control rendering nested lists of links, with item selection posted back.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Text;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml;

namespace ComponentArt.Web.UI
{
	public enum ContextMenuType
	{
		None,
		ContextMenuOnControlClick
	}

	public enum GroupOrientation
	{
		Horizontal,
		Vertical
	}

	public enum SlideType
	{
		None
	}

	public enum TransitionType
	{
		None,
		RevealVertical
	}

	/// <summary>
	/// How an item looks: its CSS classes and icons.
	/// </summary>
	public class ItemLook
	{
		public string ActiveCssClass { get; set; } = "";
		public string CssClass { get; set; } = "";
		public string HoverCssClass { get; set; } = "";
		public string ImageUrl { get; set; } = "";
		public string LeftIconUrl { get; set; } = "";
		public string RightIconUrl { get; set; } = "";
		public int LabelPaddingLeft { get; set; }
		public int LabelPaddingRight { get; set; }
		public int LeftIconWidth { get; set; }
		public int LeftIconHeight { get; set; }
	}

	public class MenuItem
	{
		private readonly AttributeCollection attributes = new AttributeCollection(new StateBag(true));
		private readonly MenuItemCollection items = new MenuItemCollection();
		private readonly ItemLook look = new ItemLook();
		internal bool? autoPostBack;

		public string ID { get; set; } = "";
		public string Text { get; set; } = "";
		public string NavigateUrl { get; set; } = "";
		public string ClientSideCommand { get; set; } = "";
		public string CssClass { get; set; } = "";
		public string LookId { get; set; } = "";
		public bool Enabled { get; set; } = true;
		public bool Visible { get; set; } = true;
		public bool TextWrap { get; set; } = true;

		/// <summary>
		/// Every attribute the item had in the menu XML, the custom ones (such as Requires)
		/// included.
		/// </summary>
		public AttributeCollection Attributes
		{
			get { return attributes; }
		}

		/// <summary>
		/// Whether choosing the item posts back (raising Menu.ItemSelected). Unset, the item
		/// follows the menu's setting.
		/// </summary>
		public bool AutoPostBackOnSelect
		{
			get { return autoPostBack ?? false; }
			set { autoPostBack = value; }
		}

		public MenuItemCollection Items
		{
			get { return items; }
		}

		public ItemLook Look
		{
			get { return look; }
		}
	}

	public class MenuItemCollection : IEnumerable
	{
		private readonly List<MenuItem> list = new List<MenuItem>();

		public void Add(MenuItem item)
		{
			list.Add(item);
		}

		public void Clear()
		{
			list.Clear();
		}

		public int Count
		{
			get { return list.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	public class MenuItemEventArgs : EventArgs
	{
		private readonly MenuItem item;

		public MenuItemEventArgs(MenuItem item)
		{
			this.item = item;
		}

		public MenuItem Item
		{
			get { return item; }
		}
	}

	/// <summary>
	/// A menu of nested item lists. Sub-lists open when the pointer is over their item; a
	/// context menu stays hidden until its client object's ShowContextMenu(x, y) is called.
	/// </summary>
	public class Menu : WebControl, IPostBackEventHandler
	{
		public delegate void ItemSelectedEventHandler(object sender, MenuItemEventArgs e);

		public event ItemSelectedEventHandler ItemSelected;

		private readonly MenuItemCollection items = new MenuItemCollection();
		private readonly ItemLook defaultItemLook = new ItemLook();

		public bool AutoPostBackOnSelect { get; set; }
		public string BaseUrl { get; set; } = "";
		public string ImagesBaseUrl { get; set; } = "";
		/// <summary>
		/// This stub only stores CollapseDelay, CollapseDuration, CollapseSlide,
		/// CollapseTransition, ExpandDelay and ExpandOnClick and never reads them. Its sub-lists
		/// open and close at once on mouse over and mouse out. ComponentArt's menu uses these
		/// settings for its expand and collapse timing, its animations and opening on click.
		/// </summary>
		public int CollapseDelay { get; set; }
		public int CollapseDuration { get; set; }
		public SlideType CollapseSlide { get; set; }
		public TransitionType CollapseTransition { get; set; }
		public string ContextControlId { get; set; } = "";
		public ContextMenuType ContextMenu { get; set; }
		public string DefaultGroupCssClass { get; set; } = "";
		public string DefaultItemLookId { get; set; } = "";
		public int ExpandDelay { get; set; }
		public bool ExpandOnClick { get; set; }
		public GroupOrientation Orientation { get; set; }
		/// <summary>
		/// Stored but never read when rendering in this stub, so top-level items get no extra
		/// spacing. ComponentArt's menu applies this spacing between top group items.
		/// </summary>
		public Unit TopGroupItemSpacing { get; set; }

		public Menu() : base(HtmlTextWriterTag.Div)
		{
		}

		public MenuItemCollection Items
		{
			get { return items; }
		}

		public ItemLook DefaultItemLook
		{
			get { return defaultItemLook; }
		}

		/// <summary>
		/// The name of the menu's client-side object, which has ShowContextMenu(x, y).
		/// </summary>
		public string ClientObjectId
		{
			get { return ClientID + "_Menu"; }
		}

		/// <summary>
		/// Replaces the items with those of the menu XML text: every element under the root is
		/// an item, nested elements are its sub-items. Attributes naming an item property
		/// (Text, ID, NavigateUrl, ClientSideCommand, Enabled, ...) or a look property with a
		/// "Look-" prefix set it; every attribute is also kept in the item's Attributes.
		/// </summary>
		public void LoadXml(string xml)
		{
			XmlDocument doc = new XmlDocument();
			doc.LoadXml(xml);
			items.Clear();
			LoadItems(doc.DocumentElement, items);
		}

		private static void LoadItems(XmlElement parent, MenuItemCollection target)
		{
			foreach (XmlNode node in parent.ChildNodes)
			{
				XmlElement element = node as XmlElement;
				if (element == null)
					continue;
				MenuItem item = new MenuItem();
				foreach (XmlAttribute a in element.Attributes)
				{
					item.Attributes[a.Name] = a.Value;
					if (a.Name.StartsWith("Look-", StringComparison.OrdinalIgnoreCase))
						SetMember(item.Look, a.Name.Substring(5), a.Value);
					else
						SetMember(item, a.Name, a.Value);
				}
				target.Add(item);
				LoadItems(element, item.Items);
			}
		}

		private static void SetMember(object target, string name, string value)
		{
			PropertyInfo property = target.GetType().GetProperty(name, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
			if (property != null && property.CanWrite)
				property.SetValue(target, Convert.ChangeType(value, property.PropertyType, CultureInfo.InvariantCulture), null);
		}

		/// <summary>
		/// The first item with that ID, searched depth first, or null.
		/// </summary>
		public MenuItem FindItemById(string id)
		{
			return Find(items, id);
		}

		private static MenuItem Find(MenuItemCollection list, string id)
		{
			foreach (MenuItem item in list)
			{
				if (item.ID == id)
					return item;
				MenuItem found = Find(item.Items, id);
				if (found != null)
					return found;
			}
			return null;
		}

		/// <summary>
		/// The post-back argument names the chosen item by its ID. Items are rebuilt on each
		/// request; an ID no longer in the menu still reaches the handler.
		/// </summary>
		public void RaisePostBackEvent(string eventArgument)
		{
			MenuItem item = eventArgument.Length > 0 ? FindItemById(eventArgument) : null;
			if (item == null)
			{
				item = new MenuItem();
				item.ID = eventArgument;
			}
			if (ItemSelected != null)
				ItemSelected(this, new MenuItemEventArgs(item));
		}

		protected override void OnPreRender(EventArgs e)
		{
			base.OnPreRender(e);
			if (Page != null)
			{
				Page.ClientScript.GetPostBackEventReference(this, "");
				Page.ClientScript.RegisterClientScriptBlock(typeof(Menu), "ComponentArtMenu", Script, true);
			}
		}

		private const string Script =
			"function caMenuShow(li, show) { for (var c = li.firstChild; c; c = c.nextSibling) if (c.tagName == 'UL') c.style.display = show ? 'block' : 'none'; }\n" +
			"function caMenuHover(a, cls) { if (a.getAttribute(cls)) a.className = a.getAttribute(cls); }\n" +
			"function caMenuContext(id, x, y) { var m = document.getElementById(id);\n" +
			" m.style.left = x + 'px'; m.style.top = y + 'px'; m.style.display = 'block';\n" +
			" setTimeout(function() { document.onclick = function() { m.style.display = 'none'; document.onclick = null; }; }, 0); }\n";

		protected override void AddAttributesToRender(HtmlTextWriter writer)
		{
			base.AddAttributesToRender(writer);
			if (ContextMenu == ContextMenuType.ContextMenuOnControlClick)
			{
				// Placed at the pointer (window coordinates) when shown.
				writer.AddStyleAttribute(HtmlTextWriterStyle.Position, "fixed");
				writer.AddStyleAttribute(HtmlTextWriterStyle.Display, "none");
				writer.AddStyleAttribute(HtmlTextWriterStyle.ZIndex, "1000");
			}
		}

		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderGroup(writer, items, AutoPostBackOnSelect, true);
			// The client object written here has only ShowContextMenu, whereas ComponentArt's
			// client-side menu object has a wider script API.
			writer.Write("<script type=\"text/javascript\">var {0} = {{ ShowContextMenu: function(x, y) {{ caMenuContext('{1}', x, y); }} }};</script>", ClientObjectId, ClientID);
		}

		private void RenderGroup(HtmlTextWriter writer, MenuItemCollection list, bool postBack, bool top)
		{
			bool horizontal = top && Orientation == GroupOrientation.Horizontal && ContextMenu == ContextMenuType.None;
			string style = "list-style:none;margin:0;padding:0;";
			if (!top)
				style += "display:none;position:absolute;z-index:1000;";
			writer.Write("<ul class=\"{0}\" style=\"{1}\">", HttpUtility.HtmlAttributeEncode(DefaultGroupCssClass), style);
			foreach (MenuItem item in list)
			{
				if (!item.Visible)
					continue;
				bool itemPostBack = item.autoPostBack ?? postBack;
				writer.Write("<li style=\"position:relative;{0}\"", horizontal ? "display:inline-block;" : "");
				if (item.Items.Count > 0)
					writer.Write(" onmouseover=\"caMenuShow(this, true)\" onmouseout=\"caMenuShow(this, false)\"");
				writer.Write(">");
				RenderItem(writer, item, itemPostBack);
				if (item.Items.Count > 0)
					RenderGroup(writer, item.Items, postBack, false);
				writer.Write("</li>");
			}
			writer.Write("</ul>");
		}

		private void RenderItem(HtmlTextWriter writer, MenuItem item, bool postBack)
		{
			string css = First(item.Look.CssClass, item.CssClass, defaultItemLook.CssClass);
			string hover = First(item.Look.HoverCssClass, defaultItemLook.HoverCssClass);
			string style = item.TextWrap ? "" : "white-space:nowrap;";
			if (item.Look.LabelPaddingLeft > 0 || item.Look.LabelPaddingRight > 0)
				style += string.Format(CultureInfo.InvariantCulture, "padding-left:{0}px;padding-right:{1}px;", item.Look.LabelPaddingLeft, item.Look.LabelPaddingRight);

			if (!item.Enabled)
			{
				writer.Write("<span class=\"{0}\" style=\"display:block;{1}\">{2}</span>", HttpUtility.HtmlAttributeEncode(css), style, HttpUtility.HtmlEncode(item.Text));
				return;
			}

			StringBuilder click = new StringBuilder();
			if (item.ClientSideCommand.Length > 0)
				click.Append(item.ClientSideCommand).Append("; ");
			if (postBack)
				click.Append(Page.ClientScript.GetPostBackEventReference(this, item.ID, true)).Append("; ");
			string href = item.NavigateUrl.Length > 0 ? ResolveItemUrl(BaseUrl, item.NavigateUrl) : "#";
			if (href == "#" || click.Length > 0)
				click.Append("return false;");

			writer.Write("<a href=\"{0}\" class=\"{1}\" style=\"display:block;{2}\"", HttpUtility.HtmlAttributeEncode(href), HttpUtility.HtmlAttributeEncode(css), style);
			if (hover.Length > 0)
				writer.Write(" data-hover=\"{0}\" data-normal=\"{1}\" onmouseover=\"caMenuHover(this, 'data-hover')\" onmouseout=\"caMenuHover(this, 'data-normal')\"", HttpUtility.HtmlAttributeEncode(hover), HttpUtility.HtmlAttributeEncode(css));
			if (click.Length > 0)
				writer.Write(" onclick=\"{0}\"", HttpUtility.HtmlAttributeEncode(click.ToString()));
			writer.Write(">");
			string icon = First(item.Look.LeftIconUrl, item.Look.ImageUrl);
			if (icon.Length > 0)
			{
				writer.Write("<img src=\"{0}\" border=\"0\" align=\"absmiddle\"", HttpUtility.HtmlAttributeEncode(ResolveItemUrl(ImagesBaseUrl, icon)));
				if (item.Look.LeftIconWidth > 0)
					writer.Write(" width=\"{0}\"", item.Look.LeftIconWidth);
				if (item.Look.LeftIconHeight > 0)
					writer.Write(" height=\"{0}\"", item.Look.LeftIconHeight);
				writer.Write(" alt=\"\" /> ");
			}
			writer.Write(HttpUtility.HtmlEncode(item.Text));
			if (item.Look.RightIconUrl.Length > 0)
				writer.Write(" <img src=\"{0}\" border=\"0\" align=\"absmiddle\" alt=\"\" />", HttpUtility.HtmlAttributeEncode(ResolveItemUrl(ImagesBaseUrl, item.Look.RightIconUrl)));
			writer.Write("</a>");
		}

		/// <summary>
		/// "~/" URLs are resolved, absolute ones ("/...", "http:", "javascript:") kept, and
		/// relative ones put under the base URL.
		/// </summary>
		private string ResolveItemUrl(string baseUrl, string url)
		{
			if (url.StartsWith("~"))
				return ResolveUrl(url);
			if (url.StartsWith("/") || url.IndexOf(':') > 0 || baseUrl.Length == 0)
				return url;
			return baseUrl.TrimEnd('/') + "/" + url;
		}

		private static string First(params string[] values)
		{
			foreach (string v in values)
				if (!string.IsNullOrEmpty(v))
					return v;
			return "";
		}
	}
}
