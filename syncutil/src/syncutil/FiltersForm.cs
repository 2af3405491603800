/*
 * Shows a borderless dialog where the user picks which products, categories and languages to
 * synchronise, and saves that choice through CSyncCore. On construction the designer layout is
 * built, the texts are loaded from OpatchRes, and PopulateFilters reads the server type and the
 * saved settings to fill two image-based tree views and a grid of language check boxes. Tree check
 * state lives only in each node's ImageIndex (0 unchecked, 1 checked, 2 mixed, 3 grayed). A click
 * on a node's image flips its subtree and then recomputes its ancestors. ApplyFilters turns the
 * trees and check boxes back into ID arrays and saves them, refusing when any of the three lists
 * is empty. When the server is WSUS, bIsWSUS locks the top-level "Microsoft" product, the category
 * tree and every language box except "English".
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Forms;

namespace syncutil
{
	public class FiltersForm : Form
	{
        /// <summary>
        /// Hit-test message and its replies; answering HT_CAPTION makes Windows treat any point of
        /// the form as title bar.
        /// </summary>
        private const int WM_NCHITTEST = 132;
        private const int HT_CLIENT = 1;
        private const int HT_CAPTION = 2;
        /// <summary>
        /// Set by PopulateFilters from the server type and read by the click, expand and subtree
        /// handlers to keep the "Microsoft" product node fixed.
        /// </summary>
        public Boolean bIsWSUS;

        private TabControl m_tabControlPM;
        private TabPage tabProducts;
        private TabPage tabCategories;
        private TabPage tabLanguages;
        private TreeView m_treeView_products;
        private TreeView m_Treeview_Categories;
        private RadioButton m_Rbtn_selected_lang;
        private RadioButton m_Rbtn_all_lang;
        private Label m_Lbl_Languages_text;
        private Panel m_Panel_Languages;
        private Button m_Btn_Apply;
        private Button m_Btn_Close;
        private Label m_Stc_Copyright_Filter;
        private Label m_Stc_Filter_Header;
        private Button m_Btn_Minimise;
        private ImageList m_imageList_checkbox;
        private IContainer components = null;

        /// <summary>
        /// The form has no border, so every hit-test reply is rewritten to HT_CAPTION after the
        /// base handling, which lets the user drag the window from anywhere.
        /// </summary>
        protected override void WndProc(ref Message m)
        {
            base.WndProc(ref m);
            if (m.Msg == WM_NCHITTEST) m.Result = (IntPtr)HT_CAPTION;
        }
    

        /// <summary>
        /// Order matters: InitControls and PopulateFilters both touch controls that only exist once
        /// InitializeComponent has run.
        /// </summary>
        public FiltersForm()
		{
			this.InitializeComponent();
			this.InitControls();
			this.PopulateFilters();
		}

		/// <summary>
		/// Replaces the designer's default texts with localised strings from the OpatchRes resource
		/// manager.
		/// </summary>
		public void InitControls()
		{
			this.CenterToScreen();
			this.Text = OpatchRes.ResourceManager.GetString("STR_PATCH_FILTERS");
            this.m_Btn_Apply.Text = OpatchRes.ResourceManager.GetString("STR_APPLY_BTN");
			this.tabProducts.Text = OpatchRes.ResourceManager.GetString("STR_PRODUCTS_TAB");
			this.tabCategories.Text = OpatchRes.ResourceManager.GetString("STR_CATEGORIES_TAB");
			this.tabLanguages.Text = OpatchRes.ResourceManager.GetString("STR_LANGUAGES_TAB");
			this.m_Lbl_Languages_text.Text = OpatchRes.ResourceManager.GetString("STR_SELECT_LANGUAGE");
			this.m_Rbtn_all_lang.Text = OpatchRes.ResourceManager.GetString("STR_SELECT_ALL_LANGUAGE");
			this.m_Rbtn_selected_lang.Text = OpatchRes.ResourceManager.GetString("STR_SELECTED_LANGUAGES");
			this.m_Stc_Copyright_Filter.Text = OpatchRes.ResourceManager.GetString("STR_COPYRIGHT");
			this.m_Stc_Filter_Header.Text = OpatchRes.ResourceManager.GetString("STR_FILTER_HEADER");
		}

		private bool PopulateFilters()
		{
			bool bGotSettings;
			uint uiErrCode = 0u;
			bool result;
			try
			{
				CSyncCore cSyncCore = new CSyncCore();
				// UssTypeCurrent, read below, is set by the server info lookup.
				cSyncCore.GetPatchServerInfoCore(new PatchServerInfo());
				SyncSettings syncSettings = new SyncSettings();
				// A false return leaves all three lists empty, and the form shows without any
				// filters.
				bGotSettings = cSyncCore.GetPatchSyncSettingsCore(syncSettings, 0L, out uiErrCode);
				if (!bGotSettings)
				{
					result = false;
				}
				else
				{
					// Each Populate call gets the full list from the server along with the IDs
					// saved in the sync configuration, so the saved selection can be marked on the
					// new controls.
					this.PopulateProductsList(syncSettings.Products, syncSettings.SyncConfig.Products);
					this.PopulateCategories(syncSettings.Categories, syncSettings.SyncConfig.Categories);
					this.PopulateLanguages(syncSettings.Languages, syncSettings.SyncConfig.Languages);
                    // Under WSUS the category tree and the all-languages option are disabled, and
                    // every language box except "English" is disabled too.
                    if (cSyncCore.UssTypeCurrent == PMTypes.USSType.WSUS)
                    {
                        bIsWSUS = true;
                        m_Treeview_Categories.Enabled = false;
                        m_Rbtn_all_lang.Enabled = false;
                        for (int i = 0; i < m_Panel_Languages.Controls.Count; ++i)
                        {
                            if (!m_Panel_Languages.Controls[i].Text.Equals("English"))
                            {
                                m_Panel_Languages.Controls[i].Enabled = false;
                            }
                        }

                        // Only the direct children of the product root are checked; a grayed image
                        // (3) stays 3 through GetChangedImageIndex, so clicks can't toggle it.
                        for (int iCount = 0; iCount < m_treeView_products.Nodes[0].Nodes.Count; ++iCount)
                        {
                            if (m_treeView_products.Nodes[0].Nodes[iCount].Text.Equals("Microsoft"))
                            {
                                m_treeView_products.Nodes[0].Nodes[iCount].ForeColor = Color.Gray;
                                m_treeView_products.Nodes[0].Nodes[iCount].ImageIndex
                                = m_treeView_products.Nodes[0].Nodes[iCount].SelectedImageIndex = 3;
                            }
                        }
                    }
                    else
                    {
                        bIsWSUS = false;
                    }
                    // Nodes[0] is always present because both Populate methods add their root
                    // before their own try block.
                    m_treeView_products.Nodes[0].Expand();
					m_Treeview_Categories.Nodes[0].Expand();
					result = true;
				}
			}
			catch (Exception)
			{
				// Any exception during loading is turned into a false result rather than escaping
				// the constructor.
				result = false;
			}
			return result;
		}

		/// <summary>
		/// Builds one check box per language in a grid inside the panel and ticks those found in
		/// the saved ID list.
		/// </summary>
		private void PopulateLanguages(PMTypes.SyncLanguage[] LangData, int[] iCheckedLanguages)
		{
			int iPanelWidth = this.m_Panel_Languages.Size.Width;
			int iPanelHeight = this.m_Panel_Languages.Size.Height;
			int iXPos = 10;
			int iYPos = 10;
			try
			{
				// The selected-languages option is the default; a saved ID of 0 below switches to
				// the all-languages option, and because both buttons share a container, the other
				// one clears.
				this.m_Rbtn_selected_lang.Checked = true;
				for (int i = 0; i < LangData.Count<PMTypes.SyncLanguage>(); i++)
				{
					// The entry named "all" gets no check box of its own; it is expressed by the
					// radio button.
					if (!("all" == LangData[i].LangName))
					{
						CheckBox checkBox = new CheckBox();
						checkBox.Text = LangData[i].LangName;
						// The language ID is kept as text in Name and parsed back by ApplyFilters.
						checkBox.Name = LangData[i].LangID.ToString();
						checkBox.Size = new Size(105, 30);
						checkBox.Location = new Point(iXPos, iYPos);
						this.m_Panel_Languages.Controls.Add(checkBox);
						iXPos += 105;
						// Boxes are 105 wide and a row wraps once the next one would pass the
						// panel edge. With a width of 567, boxes sit at x 10, 115, 220, 325 and
						// 430; then 535 + 110 = 645 > 567, so the next row starts at x 10, 35
						// lower.
						if (iXPos + 110 > iPanelWidth)
						{
							iYPos += 35;
							iXPos = 10;
						}
						for (int j = 0; j < iCheckedLanguages.Count<int>(); j++)
						{
							if (iCheckedLanguages[j] == 0)
							{
								this.m_Rbtn_all_lang.Checked = true;
							}
							if (LangData[i].LangID.Equals(iCheckedLanguages[j]))
							{
								checkBox.Checked = true;
							}
						}
					}
				}
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Fills the category tree as a flat list under one "All Categories" root, where image 1
		/// marks a category as saved.
		/// </summary>
		private void PopulateCategories(PMTypes.SyncCategory[] CategoryData, Guid[] CheckedCategories)
		{
            TreeNode rootNode = this.m_Treeview_Categories.Nodes.Add("All Categories");
			rootNode.Name = "Root";
			rootNode.Tag = new PrTreeNode(Guid.Empty, Guid.Empty, "All Categories", "Root");
			try
			{
				int iCategoryCount = CategoryData.Count<PMTypes.SyncCategory>();
				for (int i = 0; i < iCategoryCount; i++)
				{
					TreeNode categoryNode = rootNode.Nodes.Add(CategoryData[i].CatName);
					// The category ID is kept as a string in Name. GetCheckedCategoryNodeList
					// parses it back and skips the node named "Root".
					categoryNode.Name = CategoryData[i].CatID.ToString();
					categoryNode.Text = CategoryData[i].CatName;
					categoryNode.ImageIndex = categoryNode.SelectedImageIndex = 0;
					// A null or empty selection leaves every category at image 0.
					if (CheckedCategories != null && CheckedCategories.Count<Guid>() != 0)
					{
						for (int j = 0; j < CheckedCategories.Count<Guid>(); j++)
						{
							if (CheckedCategories[j].Equals(CategoryData[i].CatID))
							{
								categoryNode.ImageIndex = categoryNode.SelectedImageIndex = 1;
								
								break;
							}
						}
					}
				}
				// The root state comes from comparing counts, not the IDs themselves. When the
				// counts differ and some category is checked, the root shows mixed.
				int iCheckedCount = (CheckedCategories == null) ? 0 : CheckedCategories.Count<Guid>();
				// With no categories and no saved IDs, both counts are zero and the root is drawn
				// checked.
				if (iCategoryCount == iCheckedCount)
				{
					rootNode.ImageIndex = rootNode.SelectedImageIndex = 1;
                }
				else if (iCheckedCount > 0)
				{
					rootNode.ImageIndex = rootNode.SelectedImageIndex = 2;
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// Builds the product tree in two passes: top-level products go straight under the root,
		/// while the rest wait in a list until AddSubProductsNodes attaches them to their parents.
		/// </summary>
		private void PopulateProductsList(PMTypes.SyncProducts[] ProductData, Guid[] CheckedProductList)
		{
            TreeNode rootNode = m_treeView_products.Nodes.Add("All Products");
			rootNode.Name = "Root";
			rootNode.Tag = new PrTreeNode(Guid.Empty, Guid.Empty, "All Products", "Root");
			try
			{
				List<TreeNode> treeNodeList = new List<TreeNode>();
				int iProductCount = ProductData.Length;
				for (int i = 0; i < iProductCount; i++)
				{
					TreeNode productNode;
					// Because the attaching happens after every node exists, a child may come
					// before its parent in the array. A node whose ParentID matches no product is
					// never added to the tree.
					if (ProductData[i].ParentID == Guid.Empty)
					{
						productNode = rootNode.Nodes.Add(ProductData[i].ProdName);
					}
					else
					{
						productNode = new TreeNode(ProductData[i].ProdName);
						treeNodeList.Add(productNode);
					}
					productNode.Tag = new PrTreeNode(ProductData[i].ProdID, ProductData[i].ParentID, ProductData[i].ProdName, ProductData[i].ProdType);
					productNode.Name = ProductData[i].ProdName;
					productNode.ImageIndex = 0;
					
				}
				this.AddSubProductsNodes(rootNode, treeNodeList);
				this.PopulateMarkedProducts(CheckedProductList);
				// If every product is saved, the root is checked. SetStateFromChildren then
				// recomputes it, and it can only change the root when at least one child is
				// checked or mixed.
				if (iProductCount == CheckedProductList.Count<Guid>())
				{
					rootNode.ImageIndex = rootNode.SelectedImageIndex = 1;
				}
                this.SetStateFromChildren(rootNode);
			}
			catch (Exception)
			{
			}
		}

		/// <summary>
		/// Runs a full tree search for each saved GUID, so the cost grows with the saved count
		/// times the node count.
		/// </summary>
		private void PopulateMarkedProducts(Guid[] CheckedProductList)
		{
			for (int i = 0; i < CheckedProductList.Count<Guid>(); i++)
			{
                foreach (TreeNode node in this.m_treeView_products.Nodes)
                {
                    this.CheckMatchedNodeWithCheckedGuid(node, CheckedProductList[i]);
                }
                
			}
		}

		/// <summary>
		/// Walks the tree depth first looking for the node whose tag holds the GUID. On a match the
		/// node is checked and every ancestor not already checked becomes mixed, whatever its other
		/// children are; the search does not go into the matched node's children.
		/// </summary>
		private void CheckMatchedNodeWithCheckedGuid(TreeNode node, Guid CheckedGuid)
		{
			PrTreeNode prTreeNode = (PrTreeNode)node.Tag;
			if (CheckedGuid.Equals(prTreeNode.ProdId))
			{
                node.ImageIndex = node.SelectedImageIndex = 1;
				for (TreeNode treeNode = node.Parent; treeNode != null; treeNode = treeNode.Parent)
				{
					if (treeNode.ImageIndex != 1)
					{
						treeNode.ImageIndex = treeNode.SelectedImageIndex = 2;
					}
				}
			}
			else
			{
				foreach (TreeNode childNode in node.Nodes)
				{
                    this.CheckMatchedNodeWithCheckedGuid(childNode, CheckedGuid);
                }
			}
		}

		/// <summary>
		/// For each child of Node, moves the pending nodes that name it as parent underneath it,
		/// then recurses into that child so grandchildren find their parents too. Each attached
		/// node leaves the pending list, so the list shrinks as the tree grows.
		/// </summary>
		private void AddSubProductsNodes(TreeNode Node, List<TreeNode> TreeNodeList)
		{
			for (int i = 0; i < Node.Nodes.Count; i++)
			{
				List<TreeNode> attachedNodes = new List<TreeNode>();
				PrTreeNode parentTag = (PrTreeNode)Node.Nodes[i].Tag;
				foreach (TreeNode treeNode in TreeNodeList)
				{
					PrTreeNode pendingTag = (PrTreeNode)treeNode.Tag;
					if (parentTag.ProdId.Equals(pendingTag.ParentId))
					{
						Node.Nodes[i].Nodes.Add(treeNode);
						attachedNodes.Add(treeNode);
						
					}
				}
				// Removal happens after the foreach, since changing a List while it is being
				// enumerated throws.
				for (int j = 0; j < attachedNodes.Count<TreeNode>(); j++)
				{
					TreeNodeList.Remove(attachedNodes[j]);
				}
				attachedNodes.Clear();
				this.AddSubProductsNodes(Node.Nodes[i], TreeNodeList);
			}
		}

		/// <summary>
		/// Wired only to the selected-languages button, whose CheckedChanged fires both when it
		/// gains and when it loses the check. A disabled panel keeps its boxes ticked, and
		/// ApplyFilters still reads them.
		/// </summary>
		private void OnRdBtnSelectionChangeForLanguage(object sender, EventArgs e)
		{
			if (this.m_Rbtn_selected_lang.Checked)
			{
				this.m_Panel_Languages.Enabled = true;
			}
			else
			{
				this.m_Panel_Languages.Enabled = false;
            }
		}

        /// <summary>
        /// Collects the ID of every checked node, including the descendants of a checked node.
        /// Mixed nodes add nothing but are still searched, and the root is skipped because its
        /// ProdId is Guid.Empty.
        /// </summary>
        private void GetCheckedProductNodeList(TreeNode nNode, List<Guid> SyncProducts)
        {
            if (nNode.ImageIndex == 1)
            {
                PrTreeNode prTreeNode = (PrTreeNode)nNode.Tag;
                if (!prTreeNode.ProdId.Equals(Guid.Empty))
                {
                    SyncProducts.Add(prTreeNode.ProdId);
                }
            }
            foreach (TreeNode node in nNode.Nodes)
            {
                this.GetCheckedProductNodeList(node, SyncProducts);
            }
        }

        /// <summary>
        /// The root is skipped by name, because its Name can't be parsed as a Guid; other nodes
        /// parse their Name back into the category ID.
        /// </summary>
        private void GetCheckedCategoryNodeList(TreeNode nNode, List<Guid> SyncCategories)
        {
            if (nNode.ImageIndex == 1 && !nNode.Name.Equals("Root"))
            {
                Guid catValue = Guid.Parse(nNode.Name);
                if (catValue != Guid.Empty)
                {
                    SyncCategories.Add(catValue);
                }
            }
            foreach (TreeNode node in nNode.Nodes)
            {
                this.GetCheckedCategoryNodeList(node, SyncCategories);
            }
        }

        /// <summary>
        /// Maps the result to a message: an empty filter and a failed save get separate errors, and
        /// success closes the form through the close handler.
        /// </summary>
        private void OnApplyFilters(object sender, EventArgs e)
        {
            bool ret;
            uint iErrorcode;
            ret = this.ApplyFilters(out iErrorcode);
            if (!ret)
            {
                if (iErrorcode == (uint)PMTypes.SyncSettingsRetCode.SyncSettingsRetCode_NOFILTER)
                {
                    MessageBox.Show(OpatchRes.ResourceManager.GetString("STR_MSG_NO_FILTER_SELECTED"), OpatchRes.ResourceManager.GetString("STR_FILTER_HEADER"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                else
                {
                    MessageBox.Show(OpatchRes.ResourceManager.GetString("STR_FAIL_FILTER_SAVE"), OpatchRes.ResourceManager.GetString("STR_FILTER_HEADER"), MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else
            {
                MessageBox.Show(OpatchRes.ResourceManager.GetString("STR_FILTER_SAVE_SUCCESS"), OpatchRes.ResourceManager.GetString("STR_FILTER_HEADER"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                this.m_Btn_Close_Click(sender, e);
            }
        }

        /// <summary>
        /// Reads the current tree and check box state into three ID arrays and saves them;
        /// iErrorcode carries either the save call's code or a NOFILTER or GENERAL code.
        /// </summary>
        public bool ApplyFilters(out uint iErrorcode)
		{
            try
            {
                iErrorcode = 0;
                CSyncCore cSyncCore = new CSyncCore();
                List<int> languageIds = new List<int>();
                List<Guid> productIds = new List<Guid>();
                List<Guid> categoryIds = new List<Guid>();
                PMTypes.SyncStartConfig syncConfig = new PMTypes.SyncStartConfig();
                foreach (TreeNode nNode in this.m_treeView_products.Nodes)
                {
                    this.GetCheckedProductNodeList(nNode, productIds);
                }
                foreach (TreeNode nNode in this.m_Treeview_Categories.Nodes)
                {
                    this.GetCheckedCategoryNodeList(nNode, categoryIds);
                }
                // ID 0 stands for all languages, the same value PopulateLanguages reads back to
                // select the all-languages option.
                if (m_Rbtn_all_lang.Checked)
                {
                    languageIds.Add(0);
                }
            
                foreach (CheckBox checkBox in this.m_Panel_Languages.Controls.OfType<CheckBox>())
                {
                    if (checkBox.Checked)
                    {
                        languageIds.Add(int.Parse(checkBox.Name));
                    }

                }
                // A save needs at least one product, one category and one language.
                if (productIds.Count == 0 || categoryIds.Count == 0 || languageIds.Count == 0)
                {
                    iErrorcode = (uint)PMTypes.SyncSettingsRetCode.SyncSettingsRetCode_NOFILTER;
                    return false;
                }
                syncConfig.Products = productIds.ToArray();
                syncConfig.Categories = categoryIds.ToArray();
                syncConfig.Languages = languageIds.ToArray();
                bool bSaved = cSyncCore.SetSyncSettingsCore(syncConfig, out iErrorcode);
                if (!bSaved)
                {
                    return false;
                }
            }
            catch (Exception)
            {
                // A failed parse of a category or language Name also lands here.
                iErrorcode = (uint)PMTypes.SyncSettingsRetCode.SyncSettingsRetCode_GENERAL;
                return false;
            }
            return true;
		}
    
        /// <summary>
        /// Runs whatever closed the form, so the owner window comes back.
        /// </summary>
        private void OnFormClosing(object sender, FormClosingEventArgs e)
        {
            if (Owner != null)
            {
                Owner.Show();
            }
        }

        /// <summary>
        /// Close also raises FormClosing, which shows the owner again as well.
        /// </summary>
        private void m_Btn_Close_Click(object sender, EventArgs e)
        {
            Owner.Show();
            Close();
        }

        /// <summary>
        /// KeyPreview is set, so Ctrl+A reaches the form even when a child control has focus.
        /// </summary>
        private void OnKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Control && e.KeyCode == Keys.A)
            {
                this.OnApplyFilters(sender, e);
            }
        }

        private void OnMinimizedBtnClick(object sender, EventArgs e)
        {
            this.WindowState = FormWindowState.Minimized;
        }

        /// <summary>
        /// Toggle rule for a clicked image: unchecked (0) or mixed (2) becomes checked (1), checked
        /// becomes unchecked (0), and grayed (3) stays grayed.
        /// </summary>
        private int GetChangedImageIndex(int iImage)
        {
            if(iImage == 0 || (2 == iImage))
            {
                return 1;
            }
            else if(3 == iImage)
            {
                return 3;
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Sets the whole subtree to one image. Under WSUS the walk stops at a node named
        /// "Microsoft", leaving that node and its children as they were.
        /// </summary>
        private void UpdateAllSubNodes(TreeNode node, int iImageIndex)
        {
            if (this.bIsWSUS && node.Text.Equals("Microsoft"))
            {
                return;
            }
            node.ImageIndex = node.SelectedImageIndex = iImageIndex;
            for (int i = 0; i < node.Nodes.Count; ++i)
            {
                UpdateAllSubNodes(node.Nodes[i], iImageIndex);
            }
        }

        /// <summary>
        /// On uncheck the parent is cleared first so that SetStateFromChildren can rebuild it from its
        /// children. On check the parent is only raised. Either way the walk goes on up to the
        /// root.
        /// </summary>
        private void UpdateParentNodes(TreeNode node, int iImageIndex)
        {
            if (node.Parent != null)
            {
                if (iImageIndex == 0)
                {
                    node.Parent.ImageIndex = node.Parent.SelectedImageIndex = 0;
                }
                SetStateFromChildren(node.Parent);
                UpdateParentNodes(node.Parent, iImageIndex);
            }
        }

        /// <summary>
        /// Derives a node's image from its direct children: any mixed child makes it mixed at once;
        /// all checked makes it checked; some checked makes it mixed. For example, children 1, 1, 0
        /// give 2, and 1, 1, 1 give 1. With no checked or mixed child the node keeps its image, and
        /// a node with no children counts as all checked.
        /// </summary>
        private void SetStateFromChildren(TreeNode node)
        {
            int childCountCheck =0;
            for (int i = 0; i < node.Nodes.Count; i++)
            {
                if (1 == node.Nodes[i].ImageIndex)
                {
                     childCountCheck = childCountCheck+1;
                }
                if (2 == node.Nodes[i].ImageIndex)
                {
                    node.ImageIndex = node.SelectedImageIndex = 2;
                    return;
                }
            }
            
            if (childCountCheck == node.Nodes.Count )
            {
                node.ImageIndex = node.SelectedImageIndex = 1;
                return;
            }else if(childCountCheck != 0 ){
                node.ImageIndex = node.SelectedImageIndex = 2;
                return;
            }
        }

        /// <summary>
        /// Only clicks on the node's image toggle it. The subtree is updated first, because
        /// UpdateParentNodes rebuilds each ancestor from the new child images.
        /// </summary>
        private void OnItemClickProducts(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeViewHitTestInfo myInfo = this.m_treeView_products.HitTest(e.X, e.Y);
            if (myInfo != null)
            {
                if (myInfo.Location.ToString().Equals("Image"))
                {
                    if (bIsWSUS && e.Node.Text.Equals("Microsoft"))
                    {
                        return;
                    }
                    int iImageIndex = GetChangedImageIndex(e.Node.ImageIndex);
                    UpdateAllSubNodes(e.Node, iImageIndex);
                    UpdateParentNodes(e.Node, iImageIndex);
                }
            }
        }

        /// <summary>
        /// Same toggle logic as the products tree. Under WSUS the whole category tree is already
        /// disabled.
        /// </summary>
        private void OnItemClickCategories(object sender, TreeNodeMouseClickEventArgs e)
        {
            TreeViewHitTestInfo myInfo=this.m_Treeview_Categories.HitTest(e.X,e.Y);
            if(myInfo != null)
            {
                if(myInfo.Location.ToString().Equals("Image"))
                {
                    if (bIsWSUS && e.Node.Text.Equals("Microsoft"))
                    {
                        return;
                    }
                    int iImageIndex = GetChangedImageIndex(e.Node.ImageIndex);
                    UpdateAllSubNodes(e.Node, iImageIndex);
                    UpdateParentNodes(e.Node, iImageIndex);
                }
            }
        }

        /// <summary>
        /// Wired only to the products tree: under WSUS a "Microsoft" node collapses again as soon
        /// as it is expanded.
        /// </summary>
        private void AfterExpandCheck(object sender, TreeViewEventArgs e)
        {
            if(this.bIsWSUS && e.Node.Text.Equals("Microsoft"))
            {
                e.Node.Collapse();
            }             
        }

        /// <summary>
        /// The components container owns the checkbox image list, so disposing it releases that
        /// list.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && this.components != null)
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The image list keys map indices 0 to 3 to unchecked, checked, mix and
        /// grayed, the values every ImageIndex test in this form relies on.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new Container();
            ComponentResourceManager resources = new ComponentResourceManager(typeof(FiltersForm));
            this.m_tabControlPM = new TabControl();
            this.tabProducts = new TabPage();
            this.m_treeView_products = new TreeView();
            this.m_imageList_checkbox = new ImageList(this.components);
            this.tabCategories = new TabPage();
            this.m_Treeview_Categories = new TreeView();
            this.tabLanguages = new TabPage();
            this.m_Lbl_Languages_text = new Label();
            this.m_Panel_Languages = new Panel();
            this.m_Rbtn_selected_lang = new RadioButton();
            this.m_Rbtn_all_lang = new RadioButton();
            this.m_Btn_Apply = new Button();
            this.m_Btn_Close = new Button();
            this.m_Stc_Copyright_Filter = new Label();
            this.m_Stc_Filter_Header = new Label();
            this.m_Btn_Minimise = new Button();
            this.m_tabControlPM.SuspendLayout();
            this.tabProducts.SuspendLayout();
            this.tabCategories.SuspendLayout();
            this.tabLanguages.SuspendLayout();
            this.SuspendLayout();
            // 
            // m_tabControlPM
            // 
            this.m_tabControlPM.Controls.Add(this.tabProducts);
            this.m_tabControlPM.Controls.Add(this.tabCategories);
            this.m_tabControlPM.Controls.Add(this.tabLanguages);
            this.m_tabControlPM.Location = new Point(13, 80);
            this.m_tabControlPM.Name = "m_tabControlPM";
            this.m_tabControlPM.SelectedIndex = 0;
            this.m_tabControlPM.Size = new Size(586, 307);
            this.m_tabControlPM.TabIndex = 0;
            // 
            // tabProducts
            // 
            this.tabProducts.Controls.Add(this.m_treeView_products);
            this.tabProducts.Location = new Point(4, 25);
            this.tabProducts.Name = "tabProducts";
            this.tabProducts.Padding = new Padding(3);
            this.tabProducts.Size = new Size(578, 278);
            this.tabProducts.TabIndex = 0;
            this.tabProducts.Text = "Products";
            this.tabProducts.UseVisualStyleBackColor = true;
            // 
            // m_treeView_products
            // 
            this.m_treeView_products.ImageKey = "unchecked.png";
            this.m_treeView_products.ImageList = this.m_imageList_checkbox;
            this.m_treeView_products.Location = new Point(0, 0);
            this.m_treeView_products.Name = "m_treeView_products";
            this.m_treeView_products.SelectedImageIndex = 0;
            this.m_treeView_products.Size = new Size(572, 271);
            this.m_treeView_products.TabIndex = 0;
            this.m_treeView_products.AfterExpand += new TreeViewEventHandler(this.AfterExpandCheck);
            this.m_treeView_products.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.OnItemClickProducts);
            // 
            // m_imageList_checkbox
            // 
            this.m_imageList_checkbox.ImageStream = (ImageListStreamer)resources.GetObject("m_imageList_checkbox.ImageStream");
            this.m_imageList_checkbox.TransparentColor = Color.Transparent;
            this.m_imageList_checkbox.Images.SetKeyName(0, "unchecked.png");
            this.m_imageList_checkbox.Images.SetKeyName(1, "checked.png");
            this.m_imageList_checkbox.Images.SetKeyName(2, "mix.png");
            this.m_imageList_checkbox.Images.SetKeyName(3, "grayed.png");
            // 
            // tabCategories
            // 
            this.tabCategories.Controls.Add(this.m_Treeview_Categories);
            this.tabCategories.Location = new Point(4, 25);
            this.tabCategories.Name = "tabCategories";
            this.tabCategories.Padding = new Padding(3);
            this.tabCategories.Size = new Size(578, 278);
            this.tabCategories.TabIndex = 1;
            this.tabCategories.Text = "Categories";
            this.tabCategories.UseVisualStyleBackColor = true;
            // 
            // m_Treeview_Categories
            // 
            this.m_Treeview_Categories.ImageIndex = 0;
            this.m_Treeview_Categories.ImageList = this.m_imageList_checkbox;
            this.m_Treeview_Categories.Location = new Point(3, 0);
            this.m_Treeview_Categories.Name = "m_Treeview_Categories";
            this.m_Treeview_Categories.SelectedImageIndex = 0;
            this.m_Treeview_Categories.Size = new Size(567, 263);
            this.m_Treeview_Categories.TabIndex = 0;
            this.m_Treeview_Categories.NodeMouseClick += new TreeNodeMouseClickEventHandler(this.OnItemClickCategories);
            // 
            // tabLanguages
            // 
            this.tabLanguages.Controls.Add(this.m_Lbl_Languages_text);
            this.tabLanguages.Controls.Add(this.m_Panel_Languages);
            this.tabLanguages.Controls.Add(this.m_Rbtn_selected_lang);
            this.tabLanguages.Controls.Add(this.m_Rbtn_all_lang);
            this.tabLanguages.Location = new Point(4, 25);
            this.tabLanguages.Name = "tabLanguages";
            this.tabLanguages.Padding = new Padding(3);
            this.tabLanguages.Size = new Size(578, 278);
            this.tabLanguages.TabIndex = 2;
            this.tabLanguages.Text = "Languages";
            this.tabLanguages.UseVisualStyleBackColor = true;
            // 
            // m_Lbl_Languages_text
            // 
            this.m_Lbl_Languages_text.AutoSize = true;
            this.m_Lbl_Languages_text.Location = new Point(9, 10);
            this.m_Lbl_Languages_text.Name = "m_Lbl_Languages_text";
            this.m_Lbl_Languages_text.Size = new Size(409, 16);
            this.m_Lbl_Languages_text.TabIndex = 3;
            this.m_Lbl_Languages_text.Text = "Select the languages for the patches for microsoft applications. ";
            // 
            // m_Panel_Languages
            // 
            this.m_Panel_Languages.AutoScroll = true;
            this.m_Panel_Languages.BorderStyle = BorderStyle.FixedSingle;
            this.m_Panel_Languages.ForeColor = Color.Black;
            this.m_Panel_Languages.Location = new Point(3, 102);
            this.m_Panel_Languages.Name = "m_Panel_Languages";
            this.m_Panel_Languages.Size = new Size(567, 163);
            this.m_Panel_Languages.TabIndex = 2;
            // 
            // m_Rbtn_selected_lang
            // 
            this.m_Rbtn_selected_lang.AutoSize = true;
            this.m_Rbtn_selected_lang.Location = new Point(15, 69);
            this.m_Rbtn_selected_lang.Name = "m_Rbtn_selected_lang";
            this.m_Rbtn_selected_lang.Size = new Size(323, 20);
            this.m_Rbtn_selected_lang.TabIndex = 1;
            this.m_Rbtn_selected_lang.Text = "Doanload patches in below selected languages";
            this.m_Rbtn_selected_lang.UseVisualStyleBackColor = true;
            this.m_Rbtn_selected_lang.CheckedChanged += new EventHandler(this.OnRdBtnSelectionChangeForLanguage);
            // 
            // m_Rbtn_all_lang
            // 
            this.m_Rbtn_all_lang.AutoSize = true;
            this.m_Rbtn_all_lang.Checked = true;
            this.m_Rbtn_all_lang.Location = new Point(15, 40);
            this.m_Rbtn_all_lang.Name = "m_Rbtn_all_lang";
            this.m_Rbtn_all_lang.Size = new Size(245, 20);
            this.m_Rbtn_all_lang.TabIndex = 0;
            this.m_Rbtn_all_lang.TabStop = true;
            this.m_Rbtn_all_lang.Text = "Download patches in all languages";
            this.m_Rbtn_all_lang.UseVisualStyleBackColor = true;
            // 
            // m_Btn_Apply
            // 
            this.m_Btn_Apply.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.m_Btn_Apply.Location = new Point(20, 393);
            this.m_Btn_Apply.Name = "m_Btn_Apply";
            this.m_Btn_Apply.Size = new Size(90, 30);
            this.m_Btn_Apply.TabIndex = 4;
            this.m_Btn_Apply.Text = "&Apply";
            this.m_Btn_Apply.UseVisualStyleBackColor = true;
            this.m_Btn_Apply.Click += new EventHandler(this.OnApplyFilters);
            // 
            // m_Btn_Close
            // 
            this.m_Btn_Close.BackColor = Color.Transparent;
            this.m_Btn_Close.FlatAppearance.BorderColor = Color.White;
            this.m_Btn_Close.FlatAppearance.BorderSize = 0;
            this.m_Btn_Close.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.m_Btn_Close.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.m_Btn_Close.FlatStyle = FlatStyle.Flat;
            this.m_Btn_Close.ForeColor = Color.Transparent;
            this.m_Btn_Close.Image = (Image)resources.GetObject("m_Btn_Close.Image");
            this.m_Btn_Close.Location = new Point(589, 2);
            this.m_Btn_Close.Name = "m_Btn_Close";
            this.m_Btn_Close.Size = new Size(19, 20);
            this.m_Btn_Close.TabIndex = 5;
            this.m_Btn_Close.UseVisualStyleBackColor = false;
            this.m_Btn_Close.Click += new EventHandler(this.m_Btn_Close_Click);
            // 
            // m_Stc_Copyright_Filter
            // 
            this.m_Stc_Copyright_Filter.AutoSize = true;
            this.m_Stc_Copyright_Filter.ForeColor = SystemColors.ControlDarkDark;
            this.m_Stc_Copyright_Filter.Location = new Point(16, 449);
            this.m_Stc_Copyright_Filter.Name = "m_Stc_Copyright_Filter";
            this.m_Stc_Copyright_Filter.Size = new Size(46, 16);
            this.m_Stc_Copyright_Filter.TabIndex = 6;
            this.m_Stc_Copyright_Filter.Text = "label1";
            // 
            // m_Stc_Filter_Header
            // 
            this.m_Stc_Filter_Header.AutoSize = true;
            this.m_Stc_Filter_Header.BackColor = Color.Transparent;
            this.m_Stc_Filter_Header.Font = new Font("Arial", 16F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.m_Stc_Filter_Header.ForeColor = Color.White;
            this.m_Stc_Filter_Header.Location = new Point(63, 18);
            this.m_Stc_Filter_Header.Name = "m_Stc_Filter_Header";
            this.m_Stc_Filter_Header.Size = new Size(297, 26);
            this.m_Stc_Filter_Header.TabIndex = 7;
            this.m_Stc_Filter_Header.Text = "Patch Synchronization Filter";
            // 
            // m_Btn_Minimise
            // 
            this.m_Btn_Minimise.BackColor = Color.Transparent;
            this.m_Btn_Minimise.FlatAppearance.BorderColor = Color.White;
            this.m_Btn_Minimise.FlatAppearance.BorderSize = 0;
            this.m_Btn_Minimise.FlatAppearance.MouseDownBackColor = Color.Transparent;
            this.m_Btn_Minimise.FlatAppearance.MouseOverBackColor = Color.Transparent;
            this.m_Btn_Minimise.FlatStyle = FlatStyle.Flat;
            this.m_Btn_Minimise.ForeColor = Color.Transparent;
            this.m_Btn_Minimise.Image = (Image)resources.GetObject("m_Btn_Minimise.Image");
            this.m_Btn_Minimise.Location = new Point(569, 1);
            this.m_Btn_Minimise.Name = "m_Btn_Minimise";
            this.m_Btn_Minimise.Size = new Size(19, 20);
            this.m_Btn_Minimise.TabIndex = 8;
            this.m_Btn_Minimise.UseVisualStyleBackColor = false;
            this.m_Btn_Minimise.Click += new EventHandler(this.OnMinimizedBtnClick);
            // 
            // FiltersForm
            // 
            this.AutoScaleDimensions = new SizeF(7F, 16F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.BackgroundImage = (Image)resources.GetObject("$this.BackgroundImage");
            this.BackgroundImageLayout = ImageLayout.Center;
            this.ClientSize = new Size(610, 488);
            this.Controls.Add(this.m_Btn_Minimise);
            this.Controls.Add(this.m_Stc_Filter_Header);
            this.Controls.Add(this.m_Stc_Copyright_Filter);
            this.Controls.Add(this.m_Btn_Close);
            this.Controls.Add(this.m_Btn_Apply);
            this.Controls.Add(this.m_tabControlPM);
            this.Font = new Font("Arial", 10F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = FormBorderStyle.None;
            this.Icon = (Icon)resources.GetObject("$this.Icon");
            this.KeyPreview = true;
            this.MaximumSize = new Size(610, 488);
            this.Name = "FiltersForm";
            this.Text = "Patch Filters";
            this.FormClosing += new FormClosingEventHandler(this.OnFormClosing);
            this.KeyDown += new KeyEventHandler(this.OnKeyDown);
            this.m_tabControlPM.ResumeLayout(false);
            this.tabProducts.ResumeLayout(false);
            this.tabCategories.ResumeLayout(false);
            this.tabLanguages.ResumeLayout(false);
            this.tabLanguages.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
