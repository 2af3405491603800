/*
 * Tree view type whose only member is an empty constructor, so it behaves as a plain TreeView.
 */
using System.Windows.Forms;
namespace syncutil
{
    public class PrTreeView : TreeView
    {
        public PrTreeView()
        {
        }
    }
}
