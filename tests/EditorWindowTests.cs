/*
 * Builds the three forms in-process and drives them as a user would. Control finds controls by
 * Name, and Menu finds menu items by their displayed text, mnemonic ampersands included. Dialog
 * forms are driven from Shown handlers, because ShowDialog blocks until the form closes. Results
 * are captured into locals and asserted after the dialog returns.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Marshal.XmlEditor;
using Marshal.XmlEditor.Engine;
using Marshal.XmlEditor.Engine.Operations;
using Xunit;

namespace Marshal.Tests
{
    /// <summary>The editor window and the two forms it opens (E10, E11, E12), under Xvfb.</summary>
    public class EditorWindowTests
    {
        const string Config = @"<Configuration xmlns='http://selvoro.com/Marshal.XmlEditor/Configuration'>
  <Operations><FindNodes xpath='a'><SetConstant constantValue='v{0}'/></FindNodes></Operations>
</Configuration>";

        static T Control<T>(Form form, string name) where T : Control
        {
            // Single throws unless exactly one control with that name exists anywhere under the
            // form.
            return (T)form.Controls.Find(name, true).Single();
        }

        static ToolStripMenuItem Menu(Form form, params string[] path)
        {
            // Walks one menu level per text: "&Operations", "&Add", "AddNode" picks the AddNode
            // item under Add. An empty path returns null.
            var items = form.MainMenuStrip.Items;
            ToolStripMenuItem item = null;
            foreach (var text in path)
            {
                item = items.OfType<ToolStripMenuItem>().Single(i => i.Text == text);
                items = item.DropDownItems;
            }
            return item;
        }

        [Fact]
        public void EditorWindowOpensEditsAndSavesAConfiguration()
        {
            var file = Helpers.Write(Path.Combine(Helpers.TempDir(), "config.xml"), Config);
            using (var form = new FormMain())
            {
                form.Show();
                form.LoadConfiguration(file);
                var tree = Control<TreeView>(form, "treeView");
                var grid = Control<PropertyGrid>(form, "propertyGrid");
                // Loading leaves one root node, selected, with the Configuration in the grid.
                var top = tree.Nodes.Cast<TreeNode>().Single();
                Assert.Same(top, tree.SelectedNode);
                Assert.IsType<Configuration>(grid.SelectedObject);
                // Node text is the operation's ToString: its type name, then its main setting.
                Assert.Equal("FindNodes a", top.Nodes[0].Text);
                Assert.Equal("SetConstant v{0}", top.Nodes[0].Nodes[0].Text);

                tree.SelectedNode = top.Nodes[0];
                Assert.IsType<FindNodes>(grid.SelectedObject);
                // The new operation goes under the selected FindNodes, after its SetConstant, and
                // becomes the selection.
                Menu(form, "&Operations", "&Add", "AddNode").PerformClick();
                Assert.Equal(2, top.Nodes[0].Nodes.Count);
                Assert.IsType<AddNode>(grid.SelectedObject);

                tree.SelectedNode = top.Nodes[0].Nodes[0];
                // SetConstant is removed; DeleteNode is then added with the root selected, so it
                // goes into RootOperations. Save writes to the loaded file, because the
                // configuration has a name.
                Menu(form, "&Operations", "&Remove").PerformClick();
                tree.SelectedNode = top;
                Menu(form, "&Operations", "&Add", "DeleteNode").PerformClick();
                Menu(form, "&File", "&Save").PerformClick();

                // Reloading from disk checks that the tree edits reached the model: FindNodes
                // holding only AddNode, then DeleteNode.
                var saved = new Configuration();
                saved.Load(file);
                Assert.Equal(new[] { "FindNodes", "DeleteNode" }, saved.RootOperations.Select(o => o.GetType().Name));
                Assert.IsType<AddNode>(saved.RootOperations[0].SubOperations.Single());

                // New empties the root node and shows a configuration with no FileName.
                Menu(form, "&File", "&New").PerformClick();
                Assert.Empty(tree.Nodes[0].Nodes);
                Assert.Null(((Configuration)grid.SelectedObject).FileName);
            }
        }

        [Fact]
        public void RunWindowWalksTheFolderAndEnablesCloseAtTheEnd()
        {
            var root = Helpers.TempDir();
            Helpers.Write(Path.Combine(root, "one.xml"), "<doc><a>1</a></doc>");
            Helpers.Write(Path.Combine(root, "sub", "two.xml"), "<doc><a>2</a></doc>");
            var configuration = new Configuration();
            configuration.Load(Helpers.Write(Path.Combine(Helpers.TempDir(), "config.xml"), Config));

            using (var form = new FormRun { configuration = configuration, directoryFullName = root })
            {
                var labelFiles = Control<Label>(form, "labelFiles");
                var buttonClose = Control<Button>(form, "buttonClose");
                var progress = new List<string>();
                // Each label change is recorded together with whether Close was already enabled at
                // that moment.
                labelFiles.TextChanged += (s, e) => progress.Add(labelFiles.Text + (buttonClose.Enabled ? " (Close enabled)" : ""));
                bool closeEnabledAtEnd = false;
                // Registered after the form's own Shown handler, so this runs once the walk is over.
                form.Shown += (s, e) => { closeEnabledAtEnd = buttonClose.Enabled; form.Close(); };
                form.ShowDialog();

                Assert.True(closeEnabledAtEnd);
                // Distinct drops repeats. Exactly these two texts, neither marked as enabled, mean
                // one update per file and Close still disabled while files were counted.
                Assert.Equal(new[] { "1 files processed", "2 files processed" }, progress.Distinct());
                // Two folders: the root and sub.
                Assert.Equal("2 folders scanned", Control<Label>(form, "labelFolders").Text);
            }
            // After the dialog returns, the file under sub holds v2, so the walk also saved to
            // disk.
            Assert.Contains("<a>v2</a>", File.ReadAllText(Path.Combine(root, "sub", "two.xml")));
        }

        [Fact]
        public void PluginInspectorListsTheAssembliesThatTheConfigurationNames()
        {
            // The plug-in is this test assembly, named by its full path in CustomCode's
            // assemblyFile.
            var plugin = typeof(StampPlugin).Assembly.Location;
            var configuration = new Configuration();
            configuration.Load(Helpers.Write(Path.Combine(Helpers.TempDir(), "config.xml"),
                "<Configuration xmlns='http://selvoro.com/Marshal.XmlEditor/Configuration'><Operations><FindNodes xpath='a'>" +
                "<CustomCode assemblyFile='" + plugin + "' className='Marshal.Tests.StampPlugin'/></FindNodes></Operations></Configuration>"));

            using (var form = new FormInspector { CurrentConfiguration = configuration })
            {
                var combo = Control<ComboBox>(form, "comboBoxAssemblies");
                var listed = new List<CustomInspector.CustomAssembly>();
                form.Shown += (s, e) =>
                {
                    // The items are copied while the form is open. Clicking Close then ends
                    // ShowDialog.
                    listed.AddRange(combo.Items.OfType<CustomInspector.CustomAssembly>());
                    combo.SelectedIndex = 0;
                    Control<Button>(form, "buttonClose").PerformClick();
                };
                form.ShowDialog();

                // The configuration's assembly is found among the listed ones by its file path.
                var assembly = listed.Single(a => a.File == plugin);
                Assert.Contains("Marshal.Tests.dll", assembly.ToString());
                var classes = assembly.ListClasses().ToDictionary(c => c.ClassType.Name);
                Assert.Equal("Perform", classes["StampPlugin"].PerformMethod.Name);
                // The listener methods are compared in sequence, so the order they come back in
                // matters here.
                Assert.Equal(new[] { "Begin", "End", "Enter", "Exit", "OptOut" }, classes["LogListener"].ListenerMethods.Select(m => m.Name));
            }
        }
    }
}
