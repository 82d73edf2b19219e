// Stand-in for the ComponentArt Web.UI tree: a server control rendering nested lists of linked nodes.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;

namespace ComponentArt.Web.UI
{
	public class TreeViewNode
	{
		private readonly AttributeCollection attributes = new AttributeCollection(new StateBag(true));
		private readonly TreeViewNodeCollection nodes = new TreeViewNodeCollection();

		public string Text { get; set; } = "";
		public string ImageUrl { get; set; } = "";
		public string NavigateUrl { get; set; } = "";

		/// <summary>
		/// With a template set, the node's UnreadItems attribute is shown beside its text.
		/// </summary>
		public string ClientTemplateId { get; set; } = "";

		public AttributeCollection Attributes
		{
			get { return attributes; }
		}

		public TreeViewNodeCollection Nodes
		{
			get { return nodes; }
		}
	}

	public class TreeViewNodeCollection : IEnumerable
	{
		private readonly List<TreeViewNode> list = new List<TreeViewNode>();

		public void Add(TreeViewNode node)
		{
			list.Add(node);
		}

		internal int Count
		{
			get { return list.Count; }
		}

		public IEnumerator GetEnumerator()
		{
			return list.GetEnumerator();
		}
	}

	/// <summary>
	/// A tree shown fully expanded: each node an icon and a link, sub-nodes indented below it.
	/// </summary>
	public class TreeView : WebControl
	{
		private readonly TreeViewNodeCollection nodes = new TreeViewNodeCollection();

		public string CollapseImageUrl { get; set; } = "";
		public string ExpandImageUrl { get; set; } = "";
		public string LeafNodeImageUrl { get; set; } = "";
		public string ParentNodeImageUrl { get; set; } = "";
		public string LineImagesFolderUrl { get; set; } = "";
		public string NodeCssClass { get; set; } = "";
		public string HoverNodeCssClass { get; set; } = "";
		public string SelectedNodeCssClass { get; set; } = "";
		public int DefaultImageWidth { get; set; }
		public int DefaultImageHeight { get; set; }
		public int ExpandCollapseImageWidth { get; set; }
		public int ExpandCollapseImageHeight { get; set; }
		public int ItemSpacing { get; set; }
		public int NodeIndent { get; set; }
		public int NodeLabelPadding { get; set; }
		public bool DragAndDropEnabled { get; set; }
		public bool NodeEditingEnabled { get; set; }
		public bool KeyboardEnabled { get; set; }
		public bool ShowLines { get; set; }
		public TreeViewNode SelectedNode { get; set; }

		public TreeView() : base(HtmlTextWriterTag.Div)
		{
		}

		public TreeViewNodeCollection Nodes
		{
			get { return nodes; }
		}

		/// <summary>
		/// This stub writes every node as already expanded and reads none of the expand, collapse
		/// or line image settings, ShowLines, or the drag-and-drop, editing and keyboard switches.
		/// The ComponentArt tree, by contrast, lets users expand and collapse nodes in the browser.
		/// </summary>
		protected override void RenderContents(HtmlTextWriter writer)
		{
			RenderNodes(writer, nodes, 0);
		}

		private void RenderNodes(HtmlTextWriter writer, TreeViewNodeCollection list, int indent)
		{
			writer.Write("<ul style=\"list-style:none;margin:0;padding:0 0 0 {0}px;\">", indent);
			foreach (TreeViewNode node in list)
			{
				bool parent = node.Nodes.Count > 0;
				string css = node == SelectedNode && SelectedNodeCssClass.Length > 0 ? SelectedNodeCssClass : NodeCssClass;
				writer.Write("<li style=\"margin-bottom:{0}px;white-space:nowrap;\">", ItemSpacing);
				string image = node.ImageUrl.Length > 0 ? node.ImageUrl : (parent ? ParentNodeImageUrl : LeafNodeImageUrl);
				if (image.Length > 0)
				{
					writer.Write("<img src=\"{0}\" border=\"0\" align=\"absmiddle\" alt=\"\"", HttpUtility.HtmlAttributeEncode(ResolveUrl(image)));
					if (DefaultImageWidth > 0)
						writer.Write(" width=\"{0}\"", DefaultImageWidth);
					if (DefaultImageHeight > 0)
						writer.Write(" height=\"{0}\"", DefaultImageHeight);
					writer.Write(" />");
				}
				writer.Write("<a href=\"{0}\" class=\"{1}\" style=\"padding-left:{2}px;\"", HttpUtility.HtmlAttributeEncode(node.NavigateUrl.Length > 0 ? ResolveUrl(node.NavigateUrl) : "#"), HttpUtility.HtmlAttributeEncode(css), NodeLabelPadding);
				if (HoverNodeCssClass.Length > 0 && node != SelectedNode)
					writer.Write(" onmouseover=\"this.className='{0}'\" onmouseout=\"this.className='{1}'\"", HttpUtility.HtmlAttributeEncode(HoverNodeCssClass), HttpUtility.HtmlAttributeEncode(css));
				writer.Write(">");
				string unread = node.Attributes["UnreadItems"];
				if (node.ClientTemplateId.Length > 0 && !string.IsNullOrEmpty(unread))
					writer.Write("<b>{0} ({1})</b>", HttpUtility.HtmlEncode(node.Text), HttpUtility.HtmlEncode(unread));
				else
					writer.Write(HttpUtility.HtmlEncode(node.Text));
				writer.Write("</a>");
				if (parent)
					RenderNodes(writer, node.Nodes, NodeIndent);
				writer.Write("</li>");
			}
			writer.Write("</ul>");
		}
	}
}
