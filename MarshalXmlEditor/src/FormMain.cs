/*
 * Keeps one Configuration in the configuration field and mirrors it in the tree view, where each
 * node's Tag points at the Configuration or Operation it shows. ShowConfiguration rebuilds every
 * node from the model. The Add and Remove handlers instead change the model list and the tree
 * separately, so both must stay in step; OperationsOf maps a node to the list that holds its
 * children. Selecting a node puts its Tag in the property grid, and a grid edit refreshes the
 * selected operation's node text. Run and Plug-ins hand this same configuration object to modal
 * forms.
 */
using Marshal.XmlEditor.Engine;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace Marshal.XmlEditor {
  /// <summary>
  /// The editor window of manual mode: the configuration and its operations as a tree, the
  /// selected item's settings in a property grid.
  /// </summary>
  public partial class FormMain : Form {

    /// <summary>
    /// New and Open replace this object rather than clearing it; the tree and grid only show the
    /// replacement after ShowConfiguration runs.
    /// </summary>
    private Configuration configuration = new Configuration();

    private MenuStrip menuStrip;
    private ToolStripMenuItem fileToolStripMenuItem;
    private ToolStripMenuItem newToolStripMenuItem;
    private ToolStripMenuItem openToolStripMenuItem;
    private ToolStripMenuItem saveToolStripMenuItem;
    private ToolStripMenuItem saveAsToolStripMenuItem;
    private ToolStripMenuItem exitToolStripMenuItem;
    private ToolStripMenuItem operationsToolStripMenuItem;
    private ToolStripMenuItem addToolStripMenuItem;
    private ToolStripMenuItem removeToolStripMenuItem;
    private ToolStripMenuItem toolsToolStripMenuItem;
    private ToolStripMenuItem runToolStripMenuItem;
    private ToolStripMenuItem pluginsToolStripMenuItem;
    private SplitContainer splitContainer;
    private TreeView treeView;
    private PropertyGrid propertyGrid;

    public FormMain() {
      InitializeComponent();
      // One Add entry per operation type; its Tag holds the type to create.
      Operation.Operations().ForEach(delegate(Type type) {
        ToolStripMenuItem item = new ToolStripMenuItem(type.Name);
        item.Tag = type;
        item.Click += new EventHandler(this.addOperation_Click);
        addToolStripMenuItem.DropDownItems.Add(item);
      });
      // This must run after InitializeComponent, because it fills treeView and propertyGrid, which
      // exist only from then on.
      ShowConfiguration();
    }

    /// <summary>
    /// Loads into a new configuration, so the open one stays when the file can't be read.
    /// </summary>
    public void LoadConfiguration(string fileName) {
      Configuration loaded = new Configuration();
      // If Load throws, the exception leaves before the field is replaced, so the window keeps
      // showing the old configuration.
      loaded.Load(fileName);
      configuration = loaded;
      ShowConfiguration();
    }

    private void ShowConfiguration() {
      // A configuration with a null FileName shows "new configuration" in the title.
      this.Text = string.Format("Marshal XmlEditor - {0}", configuration.FileName ?? "new configuration");
      // BeginUpdate and EndUpdate keep the tree from redrawing while every node is removed and
      // re-added.
      treeView.BeginUpdate();
      treeView.Nodes.Clear();
      TreeNode root = treeView.Nodes.Add("Configuration");
      root.Tag = configuration;
      // AddNodes recurses into SubOperations, so tree nesting matches model nesting: a FindNodes
      // holding one SetConstant gives the root one node with one child.
      AddNodes(root.Nodes, configuration.RootOperations);
      treeView.ExpandAll();
      treeView.EndUpdate();
      // The grid is also set directly below, so it shows the configuration even if no AfterSelect
      // event fires here.
      treeView.SelectedNode = root;
      propertyGrid.SelectedObject = configuration;
    }

    private void AddNodes(TreeNodeCollection nodes, List<Operation> operations) {
      operations.ForEach(delegate(Operation operation) {
        TreeNode node = nodes.Add(operation.ToString());
        node.Tag = operation;
        AddNodes(node.Nodes, operation.SubOperations);
      });
    }

    /// <summary>
    /// The list that holds the children of a node: an operation's sub-operations, or the root
    /// operations for the configuration's node.
    /// </summary>
    private List<Operation> OperationsOf(TreeNode node) {
      // Any node whose Tag is not an Operation maps to RootOperations. The list returned is the
      // live list, so adding or removing through it changes the model.
      return node.Tag is Operation ? (node.Tag as Operation).SubOperations : configuration.RootOperations;
    }

    private void SaveConfiguration(string fileName) {
      try {
        configuration.Save(fileName);
        // The title is read back from configuration.FileName after Save returns, not taken from
        // the argument.
        this.Text = string.Format("Marshal XmlEditor - {0}", configuration.FileName);
      }
      catch (Exception ex) {
        // Any save error is shown and swallowed. The title is only updated when Save returns
        // normally.
        MessageBox.Show(ex.Message, "Error saving configuration", MessageBoxButtons.OK, MessageBoxIcon.Hand);
      }
    }

    private void newToolStripMenuItem_Click(object sender, EventArgs e) {
      configuration = new Configuration();
      ShowConfiguration();
    }

    private void openToolStripMenuItem_Click(object sender, EventArgs e) {
      OpenFileDialog dlogOpen = new OpenFileDialog();
      dlogOpen.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
      if (dlogOpen.ShowDialog() == DialogResult.OK) {
        try {
          // A file that fails to load leaves the current configuration in place, and the message
          // names the file.
          LoadConfiguration(dlogOpen.FileName);
        }
        catch (Exception ex) {
          MessageBox.Show(string.Format("The file {0} could not be loaded:\r\n\r\n{1}", dlogOpen.FileName, ex.Message), "Error loading configuration", MessageBoxButtons.OK, MessageBoxIcon.Hand);
        }
      }
    }

    private void saveToolStripMenuItem_Click(object sender, EventArgs e) {
      // With no file name yet, Save works as Save As and asks for one; cancelling that dialog
      // saves nothing.
      if (string.IsNullOrEmpty(configuration.FileName)) {
        saveAsToolStripMenuItem_Click(sender, e);
      }
      else {
        SaveConfiguration(null);
      }
    }

    private void saveAsToolStripMenuItem_Click(object sender, EventArgs e) {
      SaveFileDialog dlogSave = new SaveFileDialog();
      dlogSave.Filter = "XML files (*.xml)|*.xml|All files (*.*)|*.*";
      if (dlogSave.ShowDialog() == DialogResult.OK) {
        SaveConfiguration(dlogSave.FileName);
      }
    }

    private void exitToolStripMenuItem_Click(object sender, EventArgs e) {
      this.Close();
    }

    private void addOperation_Click(object sender, EventArgs e) {
      // The clicked item's Tag is the operation Type stored by the constructor.
      Operation operation = Operation.Create((Type)(sender as ToolStripItem).Tag);
      // With nothing selected, the new operation goes under the root node and so into
      // RootOperations.
      TreeNode parent = treeView.SelectedNode ?? treeView.Nodes[0];
      // The model and the tree are updated separately. Both List.Add and Nodes.Add append at the
      // end, so tree order keeps matching list order.
      OperationsOf(parent).Add(operation);
      TreeNode node = parent.Nodes.Add(operation.ToString());
      node.Tag = operation;
      // Selecting the new node shows it in the grid through AfterSelect.
      treeView.SelectedNode = node;
    }

    private void removeToolStripMenuItem_Click(object sender, EventArgs e) {
      TreeNode node = treeView.SelectedNode;
      // The root node's Tag is the Configuration, so it can't be removed; with nothing selected,
      // nothing happens.
      if (node != null && node.Tag is Operation) {
        // The parent's list is looked up before node.Remove(), which detaches the node and leaves
        // its Parent null.
        OperationsOf(node.Parent).Remove(node.Tag as Operation);
        node.Remove();
      }
    }

    private void runToolStripMenuItem_Click(object sender, EventArgs e) {
      FolderBrowserDialog dlogFolder = new FolderBrowserDialog();
      if (dlogFolder.ShowDialog() == DialogResult.OK) {
        FormRun formRun = new FormRun();
        // FormRun gets the same object, including any unsaved edits.
        formRun.configuration = configuration;
        formRun.directoryFullName = dlogFolder.SelectedPath;
        formRun.ShowDialog(this);
      }
    }

    private void pluginsToolStripMenuItem_Click(object sender, EventArgs e) {
      FormInspector formInspector = new FormInspector();
      formInspector.CurrentConfiguration = configuration;
      formInspector.ShowDialog(this);
    }

    private void treeView_AfterSelect(object sender, TreeViewEventArgs e) {
      // The grid edits the tagged object in place, so property changes go straight into the model.
      propertyGrid.SelectedObject = e.Node.Tag;
    }

    private void propertyGrid_PropertyValueChanged(object s, PropertyValueChangedEventArgs e) {
      // Node text comes from the operation's ToString and can change after an edit; the root node
      // keeps its fixed text.
      if (treeView.SelectedNode != null && treeView.SelectedNode.Tag is Operation) {
        treeView.SelectedNode.Text = treeView.SelectedNode.Tag.ToString();
      }
    }

    /// <summary>
    /// Builds the menus and the split tree/grid layout and wires the handlers. The per-type Add
    /// items are not built here; the constructor adds them.
    /// </summary>
    private void InitializeComponent() {
      this.menuStrip = new MenuStrip();
      this.fileToolStripMenuItem = new ToolStripMenuItem();
      this.newToolStripMenuItem = new ToolStripMenuItem();
      this.openToolStripMenuItem = new ToolStripMenuItem();
      this.saveToolStripMenuItem = new ToolStripMenuItem();
      this.saveAsToolStripMenuItem = new ToolStripMenuItem();
      this.exitToolStripMenuItem = new ToolStripMenuItem();
      this.operationsToolStripMenuItem = new ToolStripMenuItem();
      this.addToolStripMenuItem = new ToolStripMenuItem();
      this.removeToolStripMenuItem = new ToolStripMenuItem();
      this.toolsToolStripMenuItem = new ToolStripMenuItem();
      this.runToolStripMenuItem = new ToolStripMenuItem();
      this.pluginsToolStripMenuItem = new ToolStripMenuItem();
      this.splitContainer = new SplitContainer();
      this.treeView = new TreeView();
      this.propertyGrid = new PropertyGrid();
      this.menuStrip.SuspendLayout();
      this.splitContainer.Panel1.SuspendLayout();
      this.splitContainer.Panel2.SuspendLayout();
      this.splitContainer.SuspendLayout();
      this.SuspendLayout();
      // 
      // menuStrip
      // 
      this.menuStrip.Items.AddRange(new ToolStripItem[] { this.fileToolStripMenuItem, this.operationsToolStripMenuItem, this.toolsToolStripMenuItem });
      this.menuStrip.Location = new Point(0, 0);
      this.menuStrip.Name = "menuStrip";
      this.menuStrip.Size = new Size(784, 24);
      this.menuStrip.TabIndex = 0;
      // 
      // fileToolStripMenuItem
      // 
      this.fileToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.newToolStripMenuItem, this.openToolStripMenuItem, this.saveToolStripMenuItem, this.saveAsToolStripMenuItem, this.exitToolStripMenuItem });
      this.fileToolStripMenuItem.Name = "fileToolStripMenuItem";
      this.fileToolStripMenuItem.Text = "&File";
      this.newToolStripMenuItem.Name = "newToolStripMenuItem";
      this.newToolStripMenuItem.Text = "&New";
      this.newToolStripMenuItem.Click += new EventHandler(this.newToolStripMenuItem_Click);
      this.openToolStripMenuItem.Name = "openToolStripMenuItem";
      this.openToolStripMenuItem.Text = "&Open...";
      this.openToolStripMenuItem.Click += new EventHandler(this.openToolStripMenuItem_Click);
      this.saveToolStripMenuItem.Name = "saveToolStripMenuItem";
      this.saveToolStripMenuItem.Text = "&Save";
      this.saveToolStripMenuItem.Click += new EventHandler(this.saveToolStripMenuItem_Click);
      this.saveAsToolStripMenuItem.Name = "saveAsToolStripMenuItem";
      this.saveAsToolStripMenuItem.Text = "Save &As...";
      this.saveAsToolStripMenuItem.Click += new EventHandler(this.saveAsToolStripMenuItem_Click);
      this.exitToolStripMenuItem.Name = "exitToolStripMenuItem";
      this.exitToolStripMenuItem.Text = "E&xit";
      this.exitToolStripMenuItem.Click += new EventHandler(this.exitToolStripMenuItem_Click);
      // 
      // operationsToolStripMenuItem
      // 
      this.operationsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.addToolStripMenuItem, this.removeToolStripMenuItem });
      this.operationsToolStripMenuItem.Name = "operationsToolStripMenuItem";
      this.operationsToolStripMenuItem.Text = "&Operations";
      this.addToolStripMenuItem.Name = "addToolStripMenuItem";
      this.addToolStripMenuItem.Text = "&Add";
      this.removeToolStripMenuItem.Name = "removeToolStripMenuItem";
      this.removeToolStripMenuItem.Text = "&Remove";
      this.removeToolStripMenuItem.Click += new EventHandler(this.removeToolStripMenuItem_Click);
      // 
      // toolsToolStripMenuItem
      // 
      this.toolsToolStripMenuItem.DropDownItems.AddRange(new ToolStripItem[] { this.runToolStripMenuItem, this.pluginsToolStripMenuItem });
      this.toolsToolStripMenuItem.Name = "toolsToolStripMenuItem";
      this.toolsToolStripMenuItem.Text = "&Tools";
      this.runToolStripMenuItem.Name = "runToolStripMenuItem";
      this.runToolStripMenuItem.Text = "&Run...";
      this.runToolStripMenuItem.Click += new EventHandler(this.runToolStripMenuItem_Click);
      this.pluginsToolStripMenuItem.Name = "pluginsToolStripMenuItem";
      this.pluginsToolStripMenuItem.Text = "&Plug-ins...";
      this.pluginsToolStripMenuItem.Click += new EventHandler(this.pluginsToolStripMenuItem_Click);
      // 
      // splitContainer
      // 
      this.splitContainer.Dock = DockStyle.Fill;
      this.splitContainer.Location = new Point(0, 24);
      this.splitContainer.Name = "splitContainer";
      this.splitContainer.Panel1.Controls.Add(this.treeView);
      this.splitContainer.Panel2.Controls.Add(this.propertyGrid);
      this.splitContainer.Size = new Size(784, 537);
      this.splitContainer.SplitterDistance = 320;
      this.splitContainer.TabIndex = 1;
      // 
      // treeView
      // 
      this.treeView.Dock = DockStyle.Fill;
      this.treeView.HideSelection = false;
      this.treeView.Name = "treeView";
      this.treeView.TabIndex = 0;
      this.treeView.AfterSelect += new TreeViewEventHandler(this.treeView_AfterSelect);
      // 
      // propertyGrid
      // 
      this.propertyGrid.Dock = DockStyle.Fill;
      this.propertyGrid.Name = "propertyGrid";
      this.propertyGrid.TabIndex = 0;
      this.propertyGrid.PropertyValueChanged += new PropertyValueChangedEventHandler(this.propertyGrid_PropertyValueChanged);
      // 
      // FormMain
      // 
      this.AutoScaleDimensions = new SizeF(6F, 13F);
      this.AutoScaleMode = AutoScaleMode.Font;
      this.ClientSize = new Size(784, 561);
      this.Controls.Add(this.splitContainer);
      this.Controls.Add(this.menuStrip);
      this.MainMenuStrip = this.menuStrip;
      this.Name = "FormMain";
      this.menuStrip.ResumeLayout(false);
      this.menuStrip.PerformLayout();
      this.splitContainer.Panel1.ResumeLayout(false);
      this.splitContainer.Panel2.ResumeLayout(false);
      this.splitContainer.ResumeLayout(false);
      this.ResumeLayout(false);
      this.PerformLayout();
    }
  }
}
