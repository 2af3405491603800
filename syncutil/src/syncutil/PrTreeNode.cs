/*
 * Tree node that carries a product's id, its parent's id, its name and its type; the constructor
 * stores these but leaves the node's Text unset.
 */
using System;
using System.Windows.Forms;
namespace syncutil
{
    public class PrTreeNode : TreeNode
    {
        public PrTreeNode(Guid ProdId, Guid ParentId, string ProdName, string ProdType)
        {
            this.ParentId = ParentId;
            this.ProdId = ProdId;
            this.ProdName = ProdName;
            this.ProdType = ProdType;
        }
        public Guid ParentId { get; set; }
        public Guid ProdId { get; set; }
        public string ProdName { get; set; }
        public string ProdType { get; set; }
    }
}
