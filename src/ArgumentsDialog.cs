/*
 * Lets the user edit a list of arguments held as a tree: each top-level node is an argument and
 * its child nodes are alternatives to it, with an ArgumentNumberInfo as every node's Tag. Init
 * loads the tree from a collection, and the ArgumentNumberInfos property builds a new collection
 * from whatever the tree holds afterwards. Selecting a node fills a seven-row property list.
 * Activating a row edits it through one shared AlphaPad, a DataTypeDialog or an overlay combo box,
 * and each edit writes straight into the selected tag. After every change treeView1_AfterSelect
 * runs again to redraw the rows and menu states.
 */
namespace DRAVEVIO.Robotics.Tps.Controls
{
    using System;
    using System.Diagnostics;
    using System.Drawing;
    using System.Windows.Forms;
    using DRAVEVIO.Robotics.Dcl.Rapid;
    using DRAVEVIO.Robotics.Dcl;
    using Rsys = DRAVEVIO.Robotics.Tps.Resources;
    using Rso = DRAVEVIO.Robotics.Tps.Windows.Forms;

    /// <summary>
    /// ArgumentsDialog, inherited from DRAVEVIO.Robotics.Tps.Windows.Forms.GTPUMasterDialog.
    /// </summary>
    internal class ArgumentsDialog : Rso.GTPUMasterDialog
    {
        /// <summary>
        /// Holds two images: index 0 is a closed folder and index 1 an open folder, which
        /// InitializeComponent sets as the tree's selected image.
        /// </summary>
        System.Windows.Forms.ImageList imageList1;
        /// <summary>
        /// Each node's Tag is an ArgumentNumberInfo, and node Text mirrors the tag's Name;
        /// IsUniqueName compares node Text, so the two must be changed together.
        /// </summary>
        Rso.TreeView treeView1;
        /// <summary>
        /// Shows the selected node's properties as seven rows, and a row's position alone decides
        /// which editor activating it opens.
        /// </summary>
        Rso.ListView listView;
        Rso.MainMenu mainMenu1;
        Rso.MenuItem miView;
        Rso.MenuItem miAddNew;
        Rso.MenuItem miAddOptional;
        Rso.MenuItem miNewMutalParam;
        Rso.MenuItem miDelete;
        Rso.MenuItem miUpArrow;
        Rso.MenuItem miDownArrow;
        /// <summary>
        /// Column 0 is 313 wide and lies under the 320-wide tree view, which InitializeComponent
        /// brings to the front; the visible label and value sit in columns 1 and 2, so each row's
        /// own text stays empty.
        /// </summary>
        Rso.ColumnHeader coloumn0;
        Rso.ColumnHeader coloumn1;
        Rso.ColumnHeader coloumn2;
        Rsys.TpsResourceManager _tpsRM;
        /// <summary>
        /// Created on first use and reused for naming new arguments and for renaming; each caller
        /// attaches a Closing and Closed pair that the Closed handler detaches again.
        /// </summary>
        Rso.AlphaPad alphaPad;
        /// <summary>
        /// Overlay editor for the mode row; it is a child of MainPanel only while that row is being
        /// edited.
        /// </summary>
        Rso.ComboBox _cbParamMode;
        /// <summary>
        /// Overlay editor for the dimensions row, shown and hidden the same way as the mode combo
        /// box.
        /// </summary>
        Rso.ComboBox _cbDimension;
        /// <summary>
        /// Passed unchanged to DataTypeDialog whenever the data type row is edited.
        /// </summary>
        string _scopeUrl = string.Empty;

        public ArgumentsDialog(string scopeUrl)
        {
            // _tpsRM and imageList1 must exist before InitializeComponent, which reads strings and
            // images from the one and assigns the other to the tree view.
            _tpsRM = new DRAVEVIO.Robotics.Tps.Resources.TpsResourceManager();
            _scopeUrl = scopeUrl;

            imageList1 = new System.Windows.Forms.ImageList();
            imageList1.ImageSize = new System.Drawing.Size(24, 24);
            imageList1.Images.Add(_tpsRM.GetImage("TpsOpenSaveClosedFolder.png"));
            imageList1.Images.Add(_tpsRM.GetImage("TpsOpenSaveOpenFolder24x24.png"));

            InitializeComponent();
            this.Text = _tpsRM.GetString("VIEWRCO_TXT_ARGDLG_CAP");
            this.ActionItemEnabled = true;
            this.CancelItemEnabled = true;
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        [System.Diagnostics.DebuggerNonUserCode()]
        protected override void Dispose(bool disposing)
        {
            // The IsDisposed guard turns a second Dispose call into a no-op.
            if (!IsDisposed)
            {
                // alphaPad and the combo boxes are released here directly because they are not
                // always children of MainPanel; each field is nulled after release.
                if (disposing)
                {
                    if (this.alphaPad != null) this.alphaPad.Dispose();
                    this.alphaPad = null;
                    if (this.listView != null) this.listView.Dispose();
                    this.listView = null;
                    if (this.treeView1 != null) this.treeView1.Dispose();
                    this.treeView1 = null;
                    if (this._cbParamMode != null) this._cbParamMode.Dispose();
                    this._cbParamMode = null;
                    if (this._cbDimension != null) this._cbDimension.Dispose();
                    this._cbDimension = null;
                    if (this.imageList1 != null) this.imageList1.Dispose();
                    this.imageList1 = null;
                }
                base.Dispose(disposing);
            }
        }

        /// <summary>
        /// Builds a fresh collection from the tree rather than from the input to Init: each
        /// top-level node becomes one new entry with copied fields, and each of its child nodes is
        /// copied into a new entry added to it as an alternative. Later changes to the tags are
        /// therefore not seen through the returned entries. Alternatives come from child nodes, not
        /// from any list kept inside a tag.
        /// </summary>
        public ArgumentNumberInfoCollection ArgumentNumberInfos
        {
            get
            {
                ArgumentNumberInfoCollection argInfoCollectionPassedBackToInterface = new ArgumentNumberInfoCollection();
                try
                {
                    ArgumentNumberInfo tempArgumentNumberInfo;
                    // Entry order is the tree's top-level order, which the up and down arrows
                    // change.
                    for (int i = 0; i < this.treeView1.Nodes.Count; i++)
                    {
                        tempArgumentNumberInfo = (ArgumentNumberInfo)treeView1.Nodes[i].Tag;
                        ArgumentNumberInfo argumentNumberInfoToAdd = new ArgumentNumberInfo();
                        argumentNumberInfoToAdd.Name = tempArgumentNumberInfo.Name;
                        argumentNumberInfoToAdd.DataType = tempArgumentNumberInfo.DataType;
                        argumentNumberInfoToAdd.Required = tempArgumentNumberInfo.Required;
                        argumentNumberInfoToAdd.ArgNo = tempArgumentNumberInfo.ArgNo;
                        argumentNumberInfoToAdd.AltNo = tempArgumentNumberInfo.AltNo;
                        argumentNumberInfoToAdd.Mode = tempArgumentNumberInfo.Mode;
                        argumentNumberInfoToAdd.Dimensions = tempArgumentNumberInfo.Dimensions;
                        for (int j = 0; j < this.treeView1.Nodes[i].Nodes.Count; j++)
                        {
                            tempArgumentNumberInfo = (ArgumentNumberInfo)treeView1.Nodes[i].Nodes[j].Tag;
                            ArgumentNumberInfo argumentNumberInfoAltToAdd = new ArgumentNumberInfo();
                            argumentNumberInfoAltToAdd.Name = tempArgumentNumberInfo.Name;
                            argumentNumberInfoAltToAdd.DataType = tempArgumentNumberInfo.DataType;
                            argumentNumberInfoAltToAdd.Required = tempArgumentNumberInfo.Required;
                            argumentNumberInfoAltToAdd.ArgNo = tempArgumentNumberInfo.ArgNo;
                            argumentNumberInfoAltToAdd.AltNo = tempArgumentNumberInfo.AltNo;
                            argumentNumberInfoAltToAdd.Mode = tempArgumentNumberInfo.Mode;
                            argumentNumberInfoAltToAdd.Dimensions = tempArgumentNumberInfo.Dimensions;
                            argumentNumberInfoToAdd.Add(argumentNumberInfoAltToAdd);
                        }
                        argInfoCollectionPassedBackToInterface.Add(argumentNumberInfoToAdd);
                    }
                }
                catch (Exception ex)
                {
                    ExceptionHelp.GenerateException(this, "get_Parameters", ex);
                }
                return argInfoCollectionPassedBackToInterface;
            }
        }

        /// <summary>
        /// Loads the dialog: empties the property list, disables Delete, takes the overlay editors
        /// away and rebuilds the tree. Each node's Tag is the result of Clone on the matching
        /// entry, and all later edits are made on those tags; the result is read back through
        /// ArgumentNumberInfos.
        /// </summary>
        public void Init(ArgumentNumberInfoCollection argNoCol)
        {
            try
            {
                miDelete.Enabled = false;
                this.listView.Items.Clear();
                HideComboboxes();
                // BeginUpdate holds redrawing until EndUpdate, after all nodes have been added.
                treeView1.BeginUpdate();
                treeView1.Nodes.Clear();
                for (int i = 0; i < argNoCol.Count; i++)
                {
                    TreeNode tempNode = new TreeNode();
                    ArgumentNumberInfo tempArg = argNoCol[i].Clone();
                    tempNode.Text = tempArg.Name;
                    tempNode.Tag = tempArg;
                    // Child nodes are built from the cloned entry's own items, which are the
                    // alternatives to this argument.
                    for (int j = 0; j < tempArg.Count; j++)
                    {
                        TreeNode tempChildNode = new TreeNode();
                        ArgumentNumberInfo tempChildArg = tempArg[j].Clone();
                        tempChildNode.Text = tempChildArg.Name;
                        tempChildNode.Tag = tempChildArg;
                        tempNode.Nodes.Add(tempChildNode);
                    }
                    treeView1.Nodes.Add(tempNode);
                }
                treeView1.EndUpdate();
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "Init", ex);
            }
        }

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		void InitializeComponent() 
		{
			this.treeView1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.TreeView();
			this.listView = new DRAVEVIO.Robotics.Tps.Windows.Forms.ListView();
			this.mainMenu1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.MainMenu();
			this.miView = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this.miAddNew = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this.miAddOptional = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this.miNewMutalParam = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this.miDelete = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
			this.coloumn0 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
			this.coloumn1 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
			this.coloumn2 = new DRAVEVIO.Robotics.Tps.Windows.Forms.ColumnHeader();
            this._cbParamMode = new DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox();
            this._cbDimension = new DRAVEVIO.Robotics.Tps.Windows.Forms.ComboBox();
            this.miUpArrow = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();
            this.miDownArrow = new DRAVEVIO.Robotics.Tps.Windows.Forms.MenuItem();

            this._cbDimension.Items.Add(_tpsRM.GetString("0"));
            this._cbDimension.Items.Add(_tpsRM.GetString("1"));
            this._cbDimension.Items.Add(_tpsRM.GetString("2"));
            this._cbDimension.Items.Add(_tpsRM.GetString("3"));
            
            this._cbParamMode.Items.Add(_tpsRM.GetString("VIEWRCO_TXT_PARAMMODEIN"));
            this._cbParamMode.Items.Add(_tpsRM.GetString("VIEWRCO_TXT_PARAMMODEINOUT"));
            this._cbParamMode.Items.Add(_tpsRM.GetString("VIEWRCO_TXT_PARAMMODEVAR"));
            this._cbParamMode.Items.Add(_tpsRM.GetString("VIEWRCO_TXT_PARAMMODEPERS"));

			// treeView1
			// 
			this.treeView1.Location = new System.Drawing.Point(0, 25);
            this.treeView1.Size = new System.Drawing.Size(320, 303);
			this.treeView1.ShowPlusMinus = true ;
			this.treeView1.SelectedImageIndex = 1;            
			this.treeView1.ImageList = imageList1;
			this.treeView1.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(treeView1_AfterSelect);
			// coloumn0
			// 
			this.coloumn0.Text = _tpsRM.GetString("VIEWRCO_TXT_LVCOL_PARAM");
			this.coloumn0.Width = 313;
			// coloumn1
			// 
			this.coloumn1.Text = _tpsRM.GetString("VIEWRCO_TXT_LVCOL_PROP");
			this.coloumn1.Width = 120;
			// coloumn2
			// 
			this.coloumn2.Text = _tpsRM.GetString("VIEWRCO_TXT_LVCOL_VAL");
			this.coloumn2.Width = 200;
			// listView
			// 
			this.listView.Location = new System.Drawing.Point(0, 0);
			this.listView.Size = new System.Drawing.Size(640, 324);
			this.listView.Columns.Add(this.coloumn0);
			this.listView.Columns.Add(this.coloumn1);
			this.listView.Columns.Add(this.coloumn2);
			this.listView.View = System.Windows.Forms.View.Details;
			this.listView.ShowSelection = true ;
			this.listView.Scrollable = false;
			this.listView.ItemActivate += new System.EventHandler(listView_ItemActivate);
            this.mainMenu1.MenuItems.Add(this.miView);
            this.mainMenu1.MenuItems.Add(this.miDelete);
            this.mainMenu1.MenuItems.Add(this.miUpArrow);
            this.mainMenu1.MenuItems.Add(this.miDownArrow);
			// miView
			// 
			this.miView.MenuItems.Add(this.miAddNew);
			this.miView.MenuItems.Add(this.miAddOptional);
			this.miView.MenuItems.Add(this.miNewMutalParam);
			this.miView.Text = _tpsRM.GetString("VIEWRCO_TXT_MI_ADD");
			this.miView.PopUp += new System.EventHandler(miView_PopUp);
            // 
            // miUpArrow
            // 
            this.miUpArrow.Text = "";
            this.miUpArrow.Image = _tpsRM.GetImage("UpArrow.png");
            this.miUpArrow.Width = 60;
            this.miUpArrow.Click += new EventHandler(this.miUpArrow_Click);
            this.miUpArrow.Enabled = false;
            // 
            // miDownArrow
            // 
            this.miDownArrow.Text = "";
            this.miDownArrow.Image = _tpsRM.GetImage("DownArrow.png");
            this.miDownArrow.Width = 60;
            this.miDownArrow.Click += new EventHandler(this.miDownArrow_Click);
            this.miDownArrow.Enabled = false;

			// miAddNew
			// 
			this.miAddNew.Text = _tpsRM.GetString("VIEWRCO_TXT_MI_ADDPARAM");
			this.miAddNew.Click += new System.EventHandler(miAddNew_Click);
			// miAddOptional
			// 
			this.miAddOptional.Text = _tpsRM.GetString("VIEWRCO_TXT_MI_ADDOPTPARAM");
			this.miAddOptional.Click += new System.EventHandler(this.miAddOptional_Click);
			// miNewMutalParam
			// 
			this.miNewMutalParam.Text = _tpsRM.GetString("VIEWRCO_TXT_MI_ADDOPTMUTPARAM");
			this.miNewMutalParam.Click += new System.EventHandler(this.miNewMutalParam_Click);
            // 
            // miDelete
            // 
            this.miDelete.Text = _tpsRM.GetString("VIEWRCO_TXT_MI_DELETE");
            this.miDelete.Click += new EventHandler(this.miDelete_Click);
            this.miDelete.Width = 80;
            
            this.ClientSize = new System.Drawing.Size(640, 390);
			this.MainPanel.Controls.Add(this.listView);
			this.MainPanel.Controls.Add(this.treeView1);
			this.Menu = this.mainMenu1;
			this.treeView1.BringToFront();
		}

        /// <summary>
        /// Creates the shared AlphaPad only when none exists, so every editing path reuses the same
        /// instance and its handlers must be detached after each use.
        /// </summary>
        private void CreateAlphapad()
        {
            try
            {
                if (this.alphaPad == null) alphaPad = new DRAVEVIO.Robotics.Tps.Windows.Forms.AlphaPad();
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "miAddNew_Click", ex);
            }
        }

        /// <summary>
        /// Runs three checks on the trimmed name, in order: Rapid.IsValidIdentifier must return
        /// OKAY, the name must not be a reserved word, and no node at any depth may already carry
        /// it as Text. The first failed check shows an error box over parentMsg and returns false.
        /// </summary>
        bool IsValidName(System.Windows.Forms.Control parentMsg, string paramName)
        {
            try
            {
                paramName = paramName.Trim();
                Dcl.Rapid.ValidIdentifierResult validIdReturn = Dcl.Rapid.Rapid.IsValidIdentifier(paramName);
                if (validIdReturn != Dcl.Rapid.ValidIdentifierResult.OKAY)
                {
                    Rso.GTPUMessageBox.Show(parentMsg, null,
                        string.Format(_tpsRM.GetString("VIEWRCO_TXT_ERRPARAMNAME"), paramName),
                        _tpsRM.GetString("VIEWRCO_TXT_ERRROUTCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    return false;
                }
                // Reserved words check
                if (Dcl.Rapid.Rapid.IsReservedWord(paramName))
                {
                    Rso.GTPUMessageBox.Show(parentMsg, null,
                        string.Format(_tpsRM.GetString("VIEWRDA_TXT_RESERVEDWORD"), paramName),
                        _tpsRM.GetString("VIEWRCO_TXT_ERRROUTCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    return false;
                }

                // Top-level arguments and alternatives share one name space, because IsUniqueName
                // recurses into child nodes.
                if (!IsUniqueName(paramName, treeView1.Nodes))
                {
                    Rso.GTPUMessageBox.Show(parentMsg, null,
                        string.Format(_tpsRM.GetString("VIEWRCO_TXT_ERRPARAMNAME"), paramName),
                        _tpsRM.GetString("VIEWRCO_TXT_ERRROUTCAPTION"), MessageBoxIcon.Error, MessageBoxButtons.OK);
                    return false;
                }
                return true;
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "IsValidName", ex);
            }
            return false;
        }

        /// <summary>
        /// Depth-first search that returns false as soon as any node at any depth has Text equal to
        /// name, an exact case-sensitive comparison, and true for an empty collection. Example: for
        /// a node "a" with child "b", asking for "b" compares against "a", recurses into the child,
        /// gets false and stops.
        /// </summary>
        bool IsUniqueName(string name, TreeNodeCollection nodes)
        {
            bool isUnique = true;
            try
            {
                foreach (TreeNode node in nodes)
                {
                    if (node.Text == name)
                    {
                        isUnique = false;
                    }
                    else
                    {
                        isUnique = IsUniqueName(name, node.Nodes);
                    }
                    // Without this break a later sibling would overwrite a false found earlier
                    // with true.
                    if (!isUnique) break;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "IsValidName", ex);
            }
            return isUnique;
        }

        /// <summary>
        /// Tries param0, param1 and so on, and returns the first name not yet in the tree; with
        /// param0 and param1 present the loop stops at i = 2 and returns param2.
        /// </summary>
        string GetUniqueName()
        {
            string tempParamName = "param";
            string tempParam = string.Empty;
            try
            {
                int i = 0;
                tempParam = string.Format("{0}{1}", tempParamName, i.ToString());
                while (!IsUniqueName(tempParam, treeView1.Nodes))
                {
                    i++;
                    tempParam = string.Format("{0}{1}", tempParamName, i.ToString());
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "IsValidName", ex);
            }
            return tempParam;
        }

        /// <summary>
        /// Detaches each combo box's change handler before taking it off MainPanel, so setting its
        /// SelectedIndex later cannot write into a tag. Removing a handler that is not attached
        /// does nothing, so this may run when no combo box is shown.
        /// </summary>
        void HideComboboxes()
        {
            try
            {
                if (this._cbParamMode != null)
                {
                    this._cbParamMode.SelectedIndexChanged -= new EventHandler(this._cbParamMode_SelectedIndexChanged);
                    if (MainPanel.Controls.Contains(this._cbParamMode))
                    {
                        MainPanel.Controls.Remove(this._cbParamMode);
                    }
                }
                if (this._cbDimension != null)
                {
                    this._cbDimension.SelectedIndexChanged -= new EventHandler(this._cbDimension_SelectedIndexChanged);
                    if (MainPanel.Controls.Contains(this._cbDimension))
                    {
                        MainPanel.Controls.Remove(this._cbDimension);
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "HideComboboxes", ex);
            }
        }

        /// <summary>
        /// Runs before the AlphaPad closes: only on OK is the typed name checked, and a failed
        /// check sets Cancel, which keeps the pad open so the user can correct it; any other result
        /// closes it unchecked.
        /// </summary>
        private void alphaPad_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            try
            {
                if (alphaPad.DialogResult == DialogResult.OK)
                {
                    e.Cancel = !IsValidName(this.alphaPad, this.alphaPad.SelectedText.Trim());
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "alphaPad_Closing", ex);
            }
        }

        /// <summary>
        /// Prefills a free name and attaches alpha_Closed plus the shared Closing check;
        /// alpha_Closed detaches both in its finally, so handlers never pile up on the reused pad.
        /// </summary>
        private void miAddNew_Click(object sender, EventArgs e)
        {
            try
            {
                this.CreateAlphapad();
                this.alphaPad.SelectedText = GetUniqueName();
                this.alphaPad.Closed += new System.EventHandler(this.alpha_Closed);
                this.alphaPad.Closing += new System.ComponentModel.CancelEventHandler(this.alphaPad_Closing);
                this.alphaPad.ShowMe(this);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "miAddNew_Click", ex);
            }
        }

        /// <summary>
        /// Same flow as miAddNew_Click, except that the Closed handler adds an optional argument.
        /// </summary>
        private void miAddOptional_Click(object sender, EventArgs e)
        {
            try
            {
                this.CreateAlphapad();
                this.alphaPad.SelectedText = GetUniqueName();
                this.alphaPad.Closed += new System.EventHandler(this.alpha_optional_Closed);
                this.alphaPad.Closing += new System.ComponentModel.CancelEventHandler(this.alphaPad_Closing);
                this.alphaPad.ShowMe(this);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "miAddNew_Click", ex);
            }
        }

        /// <summary>
        /// Same flow for an alternative; miView_PopUp enables this item only when the selected node
        /// is not required.
        /// </summary>
        private void miNewMutalParam_Click(object sender, EventArgs e)
        {
            try
            {
                this.CreateAlphapad();
                this.alphaPad.SelectedText = GetUniqueName();
		this.alphaPad.Closed += new System.EventHandler(this.alpha_mutual_Closed);
                this.alphaPad.Closing += new System.ComponentModel.CancelEventHandler(this.alphaPad_Closing);
                this.alphaPad.ShowMe(this);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "miNewMutalParam_Click", ex);
            }
        }

        /// <summary>
        /// Only asks for confirmation; the removal happens in MsgBoxDeleteCallBack. Reading the
        /// selected tag throws when no node is selected, which sends the call to the exception
        /// handler before any question is shown.
        /// </summary>
        private void miDelete_Click(object sender, EventArgs e)
        {
            try
            {
                string treeNodeText = ((ArgumentNumberInfo)this.treeView1.SelectedNode.Tag).Name;
                Rso.GTPUMessageBox.Show(this, new Rso.MessageBoxEventHandler(MsgBoxDeleteCallBack),
                    _tpsRM.GetString("VIEWRCO_TXT_DELETE_QUEST"),
                    _tpsRM.GetString("VIEWRCO_TXT_MI_DELETE"),
                    MessageBoxIcon.Question, MessageBoxButtons.YesNo);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "miDelete_Click", ex);
            }
        }

        /// <summary>
        /// On Yes, removes the selected node together with its alternatives and renumbers the rest:
        /// each top-level tag gets ArgNo i + 1, and when it has alternatives its own AltNo becomes
        /// 1 while child j gets the parent's ArgNo and AltNo j + 2. Example: deleting X from [X, Y
        /// with alternative Z] gives Y ArgNo 1 and AltNo 1, and Z ArgNo 1 and AltNo 2.
        /// </summary>
        private void MsgBoxDeleteCallBack(object sender, Rso.MessageBoxEventArgs e)
        {
            try
            {
                if (e.DialogResult == DialogResult.Yes)
                {
                    this.treeView1.SelectedNode.Remove();

                    for (int i = 0; i < treeView1.Nodes.Count; i++)
                    {
                        ArgumentNumberInfo argNoInfo = ((ArgumentNumberInfo)(this.treeView1.Nodes[i].Tag));
                        argNoInfo.ArgNo = i + 1;
                        for (int j = 0; j < treeView1.Nodes[i].Nodes.Count; j++)
                        {
                            // Set only inside the child loop, so an argument without alternatives
                            // keeps the AltNo it already had.
                            argNoInfo.AltNo = 1;
                            ArgumentNumberInfo argNoInfoAlt = ((ArgumentNumberInfo)(this.treeView1.Nodes[i].Nodes[j].Tag));
                            argNoInfoAlt.ArgNo = argNoInfo.ArgNo;
                            argNoInfoAlt.AltNo = j + 2;
                        }
                    }

                    // The first remaining node is selected and its rows redrawn; with none left
                    // the property list is emptied and Delete disabled, as there is nothing left
                    // to delete.
                    if (treeView1.Nodes != null && treeView1.Nodes.Count > 0)
                    {
                        treeView1.SelectedNode = treeView1.Nodes[0];
                        treeView1_AfterSelect(null, null);
                    }
                    else
                    {
                        listView.Items.Clear();
                        treeView1.SelectedNode = null;
                        miDelete.Enabled = false;
                    }
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "MsgBoxDeleteCallBack", ex);
            }
        }

        /// <summary>
        /// On OK, adds an optional In alternative that takes its data type and ArgNo from the
        /// top-level argument it joins: the selected node if it is top-level, otherwise the
        /// selected node's parent. AltNo is that parent's child count before the add plus 2, so
        /// with one alternative already present the new one gets 3.
        /// </summary>
        private void alpha_mutual_Closed(object sender, EventArgs e)
        {
            try
            {
                if (this.alphaPad.DialogResult == DialogResult.OK)
                {
                    ArgumentNumberInfo argToAdd = new ArgumentNumberInfo();
                    argToAdd.Name = this.alphaPad.SelectedText.Trim();
                    argToAdd.Required = false;
                    argToAdd.Mode = SymbolTransferMode.In;
                    TreeNode tempNode = new TreeNode(argToAdd.Name);
                    if (this.treeView1.SelectedNode.Parent == null)
                    {
                        argToAdd.ArgNo = this.treeView1.SelectedNode.Index + 1;
                        argToAdd.AltNo = this.treeView1.SelectedNode.Nodes.Count + 2;
                        argToAdd.DataType = ((ArgumentNumberInfo)this.treeView1.SelectedNode.Tag).DataType;
                        this.treeView1.SelectedNode.Nodes.Add(tempNode);
                    }
                    else
                    {
                        argToAdd.ArgNo = this.treeView1.SelectedNode.Parent.Index + 1;
                        argToAdd.AltNo = this.treeView1.SelectedNode.Parent.Nodes.Count + 2;
                        argToAdd.DataType = ((ArgumentNumberInfo)this.treeView1.SelectedNode.Parent.Tag).DataType;
                        this.treeView1.SelectedNode.Parent.Nodes.Add(tempNode);
                    }
                    // The new node becomes the selection, and its rows are drawn at once.
                    tempNode.Tag = argToAdd;
                    this.treeView1.SelectedNode = tempNode;
                    treeView1_AfterSelect(null, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "alpha_optional_Closed", ex);
            }
            finally
            {
                // Detaching in finally leaves the shared pad without handlers for the next
                // command, whether or not the user pressed OK.
                this.alphaPad.Closed -= new System.EventHandler(this.alpha_mutual_Closed);
                this.alphaPad.Closing -= new System.ComponentModel.CancelEventHandler(this.alphaPad_Closing);
            }
        }

        /// <summary>
        /// On OK, appends an optional top-level argument with ArgNo one past the current count,
        /// AltNo 1, data type num and mode In.
        /// </summary>
        private void alpha_optional_Closed(object sender, EventArgs e)
        {
            try
            {
                if (this.alphaPad.DialogResult == DialogResult.OK)
                {
                    ArgumentNumberInfo argToAdd = new ArgumentNumberInfo();
                    argToAdd.Name = this.alphaPad.SelectedText.Trim();
                    argToAdd.ArgNo = this.treeView1.Nodes.Count + 1;
                    argToAdd.AltNo = 1;
                    argToAdd.Required = false;
                    argToAdd.DataType = "num";
                    argToAdd.Mode = SymbolTransferMode.In;
                    TreeNode tempNode = new TreeNode(argToAdd.Name);
                    tempNode.Tag = argToAdd;
                    this.treeView1.Nodes.Add(tempNode);
                    this.treeView1.SelectedNode = tempNode;
                    treeView1_AfterSelect(null, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "alpha_optional_Closed", ex);
            }
            finally
            {
                this.alphaPad.Closed -= new System.EventHandler(this.alpha_optional_Closed);
                this.alphaPad.Closing -= new System.ComponentModel.CancelEventHandler(this.alphaPad_Closing);
            }
        }

        /// <summary>
        /// On OK, appends a required top-level argument: ArgNo is the count before the add plus 1,
        /// so with two present it gets 3; AltNo is 0, data type num, mode In. In this dialog
        /// required arguments start with AltNo 0 and optional ones with 1.
        /// </summary>
        private void alpha_Closed(object sender, EventArgs e)
        {
            try
            {
                if (this.alphaPad.DialogResult == DialogResult.OK)
                {
                    ArgumentNumberInfo argToAdd = new ArgumentNumberInfo();
                    argToAdd.Name = this.alphaPad.SelectedText.Trim();
                    argToAdd.ArgNo = this.treeView1.Nodes.Count + 1;
                    argToAdd.AltNo = 0;
                    argToAdd.Required = true;
                    argToAdd.DataType = "num";
                    argToAdd.Mode = SymbolTransferMode.In;
                    TreeNode tempNode = new TreeNode(argToAdd.Name);
                    tempNode.Tag = argToAdd;
                    this.treeView1.Nodes.Add(tempNode);
                    this.treeView1.SelectedNode = tempNode;
                    treeView1_AfterSelect(null, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "alpha_Closed", ex);
            }
            finally
            {
                this.alphaPad.Closed -= new System.EventHandler(this.alpha_Closed);
                this.alphaPad.Closing -= new System.ComponentModel.CancelEventHandler(this.alphaPad_Closing);
            }
        }

        /// <summary>
        /// Writes the new name to both the tag and the node Text: ArgumentNumberInfos reads the
        /// tag, while IsUniqueName compares node Text.
        /// </summary>
        private void alphaPad_ChangeName_Closed(object sender, EventArgs e)
        {
            try
            {
                if (this.alphaPad.DialogResult == DialogResult.OK)
                {
                    ((ArgumentNumberInfo)this.treeView1.SelectedNode.Tag).Name = this.alphaPad.SelectedText.Trim();
                    this.treeView1.SelectedNode.Text = this.alphaPad.SelectedText.Trim();
                    treeView1_AfterSelect(null, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "alphaPad_ChangeName_Closed", ex);
            }
            finally
            {
                this.alphaPad.Closed -= new System.EventHandler(this.alphaPad_ChangeName_Closed);
                this.alphaPad.Closing -= new System.ComponentModel.CancelEventHandler(this.alphaPad_Closing);
            }
        }

        /// <summary>
        /// Rebuilds the property list for the selected node. Many handlers call it with null
        /// arguments after a change, so it reads treeView1.SelectedNode rather than e. The rows
        /// come in a fixed order, name 0, data type 1, ArgNo 2, AltNo 3, Required 4, mode 5,
        /// dimensions 6, which listView_ItemActivate relies on; the label goes into sub-item 1 and
        /// the value into sub-item 2.
        /// </summary>
        private void treeView1_AfterSelect(object sender, System.Windows.Forms.TreeViewEventArgs e)
        {
            try
            {
                // An open combo box belongs to the previous rows, so it is taken away before they
                // are cleared.
                HideComboboxes();
                this.listView.SuspendLayout();
                this.listView.Items.Clear();
                Rso.ListViewItem item;
                ArgumentNumberInfo tempArg = (ArgumentNumberInfo)this.treeView1.SelectedNode.Tag;
                #region LISTVIEW
                //Name
                item = new Rso.ListViewItem();
                item.SubItems.Add(_tpsRM.GetString("VIEWRCO_TXT_LVI_NAME"));
                item.SubItems.Add(tempArg.Name);
                this.listView.Items.Add(item);
                //Type
                item = new Rso.ListViewItem();
                item.SubItems.Add(_tpsRM.GetString("VIEWRCO_TXT_LVI_DT"));
                item.SubItems.Add(tempArg.DataType);
                this.listView.Items.Add(item);
                //Argno
                item = new Rso.ListViewItem();
                item.SubItems.Add(_tpsRM.GetString("VIEWRCO_TXT_LVI_ARGNO"));
                item.SubItems.Add(tempArg.ArgNo.ToString());
                // ArgNo, AltNo and Required are shown disabled, and listView_ItemActivate has no
                // editor for rows 2 to 4.
                item.Enabled = false;
                this.listView.Items.Add(item);
                //Altno
                item = new Rso.ListViewItem();
                item.SubItems.Add(_tpsRM.GetString("VIEWRCO_TXT_LVI_ALTNO"));
                item.SubItems.Add(tempArg.AltNo.ToString());
                item.Enabled = false;
                this.listView.Items.Add(item);
                //Required
                item = new Rso.ListViewItem();
                item.SubItems.Add(_tpsRM.GetString("VIEWRCO_TXT_LVI_REQ"));
                item.SubItems.Add(tempArg.Required.ToString());
                item.Enabled = false;
                this.listView.Items.Add(item);
                //Parameter mode
                item = new Rso.ListViewItem();
                item.SubItems.Add(_tpsRM.GetString("VIEWRCO_TXT_LVI_MODE"));
                item.SubItems.Add(tempArg.Mode.ToString());
                item.Enabled = true;
                this.listView.Items.Add(item);
                //Dimensions
                item = new Rso.ListViewItem();
                item.SubItems.Add(_tpsRM.GetString("VIEWRCO_TXT_LVI_DIM"));
                item.SubItems.Add(tempArg.Dimensions.ToString());
                item.Enabled = true;
                this.listView.Items.Add(item);
                #endregion
                this.listView.ResumeLayout();
                // A node is selected by this point, so Delete can be offered.
                miDelete.Enabled = true;
                // The arrows move only top-level nodes, and only when a neighbour exists in that
                // direction. They are cleared first, so an alternative never keeps them enabled.
                this.miUpArrow.Enabled = false;
                this.miDownArrow.Enabled = false;
                if (treeView1.Nodes.Count > 1 && this.treeView1.SelectedNode.Parent == null)
                {
                    if (this.treeView1.SelectedNode.Index > 0)
                        this.miUpArrow.Enabled = true;
                    if (this.treeView1.SelectedNode.Index < (this.treeView1.Nodes.Count - 1))
                        this.miDownArrow.Enabled = true;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "treeView1_AfterSelect", ex);
            }
        }

        /// <summary>
        /// Runs as the Add menu opens: an alternative may only be added beside an argument that is
        /// not required, and never with no selection.
        /// </summary>
        private void miView_PopUp(object sender, EventArgs e)
        {
            try
            {
                if (this.treeView1.SelectedNode != null)
                {
                    this.miNewMutalParam.Enabled = !((ArgumentNumberInfo)this.treeView1.SelectedNode.Tag).Required;
                }
                else
                {
                    this.miNewMutalParam.Enabled = false;
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "miView_PopUp", ex);
            }
        }

        /// <summary>
        /// Opens the editor that matches the activated property row.
        /// </summary>
        private void listView_ItemActivate(object sender, EventArgs e)
        {
            try
            {
                HideComboboxes();

                HideComboboxes();
                // Index 0 renames through the AlphaPad, 1 opens DataTypeDialog, 5 and 6 show an
                // overlay combo box; any other row does nothing.
                int sel = this.listView.SelectedIndex;
                if (sel == 0)
                {
                    this.CreateAlphapad();
                    // Sub-item 2 holds the current name, so the pad starts with it.
                    this.alphaPad.SelectedText = this.listView.SelectedItem.SubItems[2].Text;
                    this.alphaPad.Closed += new System.EventHandler(this.alphaPad_ChangeName_Closed);
                    this.alphaPad.Closing += new System.ComponentModel.CancelEventHandler(this.alphaPad_Closing);
                    this.alphaPad.ShowMe(this);
                }
                else if (sel == 1)
                {

                    ArgumentNumberInfo tempArg = (ArgumentNumberInfo)this.treeView1.SelectedNode.Tag;
                    // The first argument is true when the tag is not required; the chosen type
                    // arrives in DataTypeDialog_Closed.
                    DataTypeDialog dlg = new DataTypeDialog(!tempArg.Required, _scopeUrl);
                    dlg.Closed += new System.EventHandler(this.DataTypeDialog_Closed);
                    dlg.ShowMe(this);
                }
                else if (sel == 5)
                {
                    // The combo box is laid over the value cell, as wide as column 2 and as tall
                    // as the row, at x = listView.Left + column 0 + column 1 + 1; with the sizes
                    // from InitializeComponent that is 0 + 313 + 120 + 1 = 434, with width 200.
                    _cbParamMode.Size = new Size(this.listView.Columns[2].Width, this.listView.SelectedItem.Bounds.Height);
                    this._cbParamMode.Location = new Point(
                        this.listView.Left + this.listView.Columns[0].Width + this.listView.Columns[1].Width + 1,
                        this.listView.SelectedItem.Bounds.Top + 0);
                    ArgumentNumberInfo tempArg = (ArgumentNumberInfo)this.treeView1.SelectedNode.Tag;
                    // Default and In both show as the first entry; a mode outside these cases
                    // leaves the previous selection.
                    switch (tempArg.Mode)
                    {
                        case DRAVEVIO.Robotics.Dcl.Rapid.SymbolTransferMode.Default:
                        case DRAVEVIO.Robotics.Dcl.Rapid.SymbolTransferMode.In:
                            this._cbParamMode.SelectedIndex = 0;
                            break;
                        case DRAVEVIO.Robotics.Dcl.Rapid.SymbolTransferMode.InOut:
                            this._cbParamMode.SelectedIndex = 1;
                            break;
                        case DRAVEVIO.Robotics.Dcl.Rapid.SymbolTransferMode.Var:
                            this._cbParamMode.SelectedIndex = 2;
                            break;
                        case DRAVEVIO.Robotics.Dcl.Rapid.SymbolTransferMode.PersistentInOut:
                            this._cbParamMode.SelectedIndex = 3;
                            break;
                    }
                    this.MainPanel.Controls.Add(this._cbParamMode);
                    this._cbParamMode.BringToFront();
                    // The handler is attached only after SelectedIndex is set, so showing the
                    // current value does not count as a change.
                    this._cbParamMode.SelectedIndexChanged += new EventHandler(this._cbParamMode_SelectedIndexChanged);
                }
                else if (sel == 6)
                {
                    this._cbDimension.Size = new Size(this.listView.Columns[2].Width, this.listView.SelectedItem.Bounds.Height);
                    this._cbDimension.Location = new Point(
                        this.listView.Left + this.listView.Columns[0].Width + this.listView.Columns[1].Width + 1,
                        this.listView.SelectedItem.Bounds.Top + 0);
                    ArgumentNumberInfo tempArg = (ArgumentNumberInfo)this.treeView1.SelectedNode.Tag;
                    // The combo box index is the stored Dimensions value, so this expects 0 to 3,
                    // one per item added in InitializeComponent.
                    this._cbDimension.SelectedIndex = tempArg.Dimensions;
                    this.MainPanel.Controls.Add(this._cbDimension);
                    this._cbDimension.BringToFront();
                    this._cbDimension.SelectedIndexChanged += new EventHandler(this._cbDimension_SelectedIndexChanged);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "listView_ItemActivate", ex);
            }
        }
        
        /// <summary>
        /// Acts once per opening: it detaches itself and takes the combo box away, then maps the
        /// chosen index back to a mode in the order used when showing it. Any index outside 0 to 3
        /// leaves Mode unchanged.
        /// </summary>
        private void _cbParamMode_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this._cbParamMode.SelectedIndexChanged -= new EventHandler(this._cbParamMode_SelectedIndexChanged);
                MainPanel.Controls.Remove(this._cbParamMode);
                ArgumentNumberInfo tempArg = (ArgumentNumberInfo)this.treeView1.SelectedNode.Tag;
                switch (this._cbParamMode.SelectedIndex)
                {
                    case 0:
                        tempArg.Mode = SymbolTransferMode.In;
                        break;
                    case 1:
                        tempArg.Mode = SymbolTransferMode.InOut;
                        break;
                    case 2:
                        tempArg.Mode = SymbolTransferMode.Var;
                        break;
                    case 3:
                        tempArg.Mode = SymbolTransferMode.PersistentInOut;
                        break;
                }

                treeView1_AfterSelect(null, null);
            }
            catch (Exception ex)
            {
                ExceptionHelp.HandleException(this, "_cbParamMode_SelectedIndexChanged", ex);
            }
        }

        /// <summary>
        /// On OK copies the chosen type into the selected tag and redraws the rows; the dialog is
        /// disposed in finally whatever the result.
        /// </summary>
        private void DataTypeDialog_Closed(object sender, EventArgs e)
        {
            DataTypeDialog dataTypeDlg = null;
            try
            {
                dataTypeDlg = sender as DataTypeDialog;
                if (dataTypeDlg.DialogResult == DialogResult.OK)
                {
                    ((ArgumentNumberInfo)this.treeView1.SelectedNode.Tag).DataType = dataTypeDlg.Type;
                    treeView1_AfterSelect(null, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "DataTypeDialog_Closed", ex);
            }
            finally
            {
                if (dataTypeDlg != null)
                    dataTypeDlg.Dispose();
            }
        }

        /// <summary>
        /// Like the mode combo box, acts once per opening and stores the chosen index itself as
        /// Dimensions.
        /// </summary>
        private void _cbDimension_SelectedIndexChanged(object sender, EventArgs e)
        {
            try
            {
                this._cbDimension.SelectedIndexChanged -= new EventHandler(this._cbDimension_SelectedIndexChanged);
                MainPanel.Controls.Remove(this._cbDimension);
                ((ArgumentNumberInfo)this.treeView1.SelectedNode.Tag).Dimensions = this._cbDimension.SelectedIndex;
                treeView1_AfterSelect(null, null);
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "DataTypeDialog_Closed", ex);
            }
        }
        
        /// <summary>
        /// Swaps the selected top-level node with the one below it by removing it and inserting it
        /// again. Then every top-level tag's ArgNo, and its alternatives', is set to its new 1-based
        /// position.
        /// </summary>
        private void miDownArrow_Click(object sender, EventArgs e)
        {
            try
            {
                int action = this.treeView1.SelectedNode.Index;
                // The last node cannot move down; the arrow is already disabled then, and this
                // check also covers any other caller.
                if (action < this.treeView1.Nodes.Count - 1)
                {
                    TreeNode tn = this.treeView1.SelectedNode;
                    this.treeView1.Nodes.Remove(tn);
                    // The insert goes into the list already shortened by the removal: for [A, B,
                    // C] with A selected, removal leaves [B, C] and inserting at 1 gives [B, A,
                    // C].
                    this.treeView1.Nodes.Insert(action + 1, tn);
                    this.treeView1.SelectedNode = this.treeView1.Nodes[action + 1];
                    // Only ArgNo changes here; alternatives move with their parent, and AltNo
                    // values are left as they are.
                    foreach (TreeNode node in this.treeView1.Nodes)
                    {
                        ArgumentNumberInfo argNoInfo = ((ArgumentNumberInfo)(node.Tag));
                        argNoInfo.ArgNo = node.Index + 1;
                        foreach (TreeNode alt in node.Nodes) ((ArgumentNumberInfo)alt.Tag).ArgNo = argNoInfo.ArgNo;
                    }
                    // Redraws the rows so the shown ArgNo and the arrow states match the new
                    // position.
                    treeView1_AfterSelect(null, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "miDownArrow_Click", ex);
            }
        }

        /// <summary>
        /// Swaps the selected top-level node with the one above it. Then every top-level tag's
        /// ArgNo, and its alternatives', is set to its new 1-based position.
        /// </summary>
        private void miUpArrow_Click(object sender, EventArgs e)
        {
            try
            {
                int action = this.treeView1.SelectedNode.Index;
                // The first node cannot move up.
                if (action > 0)
                {
                    TreeNode tn = this.treeView1.SelectedNode;
                    this.treeView1.Nodes.Remove(tn);
                    // For [A, B, C] with C selected, removal leaves [A, B] and inserting at 1
                    // gives [A, C, B].
                    this.treeView1.Nodes.Insert(action - 1, tn);
                    this.treeView1.SelectedNode = this.treeView1.Nodes[action - 1];
                    foreach (TreeNode node in this.treeView1.Nodes)
                    {
                        ArgumentNumberInfo argNoInfo = ((ArgumentNumberInfo)(node.Tag));
                        argNoInfo.ArgNo = node.Index + 1;
                        foreach (TreeNode alt in node.Nodes) ((ArgumentNumberInfo)alt.Tag).ArgNo = argNoInfo.ArgNo;
                    }
                    // Redraws the rows so the shown ArgNo and the arrow states match the new
                    // position.
                    treeView1_AfterSelect(null, null);
                }
            }
            catch (Exception ex)
            {
                ExceptionHelp.GenerateException(this, "miUpArrow_Click", ex);
            }
        }
    }
}
