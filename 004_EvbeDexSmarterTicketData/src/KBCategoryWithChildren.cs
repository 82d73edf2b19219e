/*
 * Turns the flat list from KBCategory.GetAll into a tree of copies, each holding its subcategories
 * in Children, and returns the top-level nodes. GetHeirarchy makes repeated passes over the list
 * and places a category only once its parent has been placed. Categories that can never be placed
 * become top-level nodes.
 */
using System.Collections;
using System.Data.SqlClient;
using EvbeDex.SmarterTicket.Data;
using EvbeDex.Common.Data;

namespace EvbeDex.SmarterTicket.Data
{
    public class KBCategoryWithChildren : KBCategory
    {
        /// <summary>
        /// Holds the nodes that GetHeirarchy attaches beneath this one; a new copy starts empty.
        /// </summary>
        public ArrayList Children = new ArrayList();

        private KBCategoryWithChildren()
        {
        }

        /// <summary>
        /// Copies the five category fields into a node that can take part in the tree, with
        /// Children left empty.
        /// </summary>
        private KBCategoryWithChildren(KBCategory cat)
        {
            CategoryID = cat.CategoryID;
            DisplayOrder = cat.DisplayOrder;
            ParentCategoryID = cat.ParentCategoryID;
            Private = cat.Private;
            Title = cat.Title;
        }

        public static KBCategoryWithChildren[] GetHeirarchy()
        {
            // Maps CategoryID to the node already placed. A category found here is skipped on
            // later passes, so each ID is placed once and a repeated ID keeps its first entry.
            Hashtable ht = new Hashtable();
            KBCategory[] cats = KBCategory.GetAll();
            ArrayList heirarchy = new ArrayList();
            bool done = false;
            while (!done)
            {
                done = true;
                // Stays true when a pass places nothing, which tells the check below that the
                // remaining parents will never appear.
                bool nomatch = true;
                foreach (KBCategory cat in cats)
                {
                    KBCategoryWithChildren ch = new KBCategoryWithChildren(cat);
                    if (ht[ch.CategoryID] == null)
                    {
                        if (ch.ParentCategoryID == 0)
                        {
                            nomatch = false;
                            heirarchy.Add(ch);
                            ht[ch.CategoryID] = ch;
                        }
                        else
                        {
                            // The parent may come later in the list or not exist, so another pass
                            // is needed. For example, with [2 under 1, 1 as root], pass one places
                            // 1 and pass two attaches 2.
                            if (ht[ch.ParentCategoryID] == null) //No Parent Made
                                done = false;
                            else
                            {
                                nomatch = false;
                                ((KBCategoryWithChildren)ht[ch.ParentCategoryID]).Children.Add(ch);
                                ht[ch.CategoryID] = ch;
                            }
                        }
                    }
                }
                if (nomatch && !done) //No category added in 1 loop through.  Uh oh.  Missing parent categories.  Just add to array.
                {
                    // Any category still unplaced, such as one with an absent parent, one in a
                    // parent loop (3 under 4, 4 under 3) or a child of these, becomes a top-level
                    // node. Setting done ends the outer loop.
                    done = true;
                    foreach (KBCategory cat in cats)
                    {
                        KBCategoryWithChildren ch = new KBCategoryWithChildren(cat);
                        if (ht[ch.CategoryID] == null)
                        {
                            heirarchy.Add(ch);
                            ht[ch.CategoryID] = ch;
                        }
                    }
                }
            }
            return (KBCategoryWithChildren[])heirarchy.ToArray(typeof(KBCategoryWithChildren));
        }
    }
}
