// Example host standing in for SQL Server Management Studio (which is not rebuilt): an Object
// Explorer window with one server and the databases named on the command line, which loads the
// add-in from the add-in's own folder and shows the menus that it adds to the nodes.
using System;
using System.ComponentModel.Design;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.SqlServer.Management.SqlStudio.Explorer;
using Microsoft.SqlServer.Management.UI.VSIntegration;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;

namespace SSMSHost
{
    public static class Program
    {
        [STAThread]
        public static void Main(string[] asArgs)
        {
            var form = new Form { Text = "Object Explorer", Width = 400, Height = 500 };
            var objectExplorerControl = new ObjectExplorerControl { Dock = DockStyle.Fill };
            form.Controls.Add(objectExplorerControl);

            var objectExplorerService = new ObjectExplorerService(objectExplorerControl);
            var serviceContainer = new ServiceContainer();
            serviceContainer.AddService(typeof(IObjectExplorerService), objectExplorerService);
            ServiceCache.ServiceProvider = serviceContainer;

            string sAddinPath = typeof(Program).Assembly.GetCustomAttributes<AssemblyMetadataAttribute>()
                .First(attributePar => attributePar.Key == "AddinPath").Value;
            Type typeAddinStarter = Assembly.LoadFrom(sAddinPath).GetType("Torritix.Toad.SSMSAddin.Addin.AddinStarter", true);
            typeAddinStarter.GetMethod("Start").Invoke(Activator.CreateInstance(typeAddinStarter), new object[] { objectExplorerService });

            string sServer = asArgs[0];
            ExplorerHierarchy explorerHierarchy = objectExplorerControl.AddHierarchy(sServer,
                string.Format("Data Source={0};Integrated Security=True", sServer));
            explorerHierarchy.Root.Nodes.Add(new TreeNode("..."));
            objectExplorerControl.SelectedNode = explorerHierarchy.Root;

            // The databases are added when the server is first expanded, and that update ends for
            // the server and its new nodes.
            objectExplorerControl.BeforeExpand += (sender, e) =>
                {
                    if (e.Node != explorerHierarchy.Root || e.Node.Nodes[0] is ExplorerHierarchyNode)
                    {
                        return;
                    }

                    e.Node.Nodes.Clear();
                    IExplorerHierarchyNode[] aNodes = new[] { explorerHierarchy.Root }
                        .Concat(asArgs.Skip(1).Select(sDatabasePar => explorerHierarchy.Root.AddNode("Database", sDatabasePar)))
                        .ToArray<IExplorerHierarchyNode>();
                    explorerHierarchy.RaiseEndAsynchronousUpdate(aNodes);
                };

            objectExplorerControl.NodeMouseClick += (sender, e) =>
                {
                    var explorerHierarchyNode = e.Node as ExplorerHierarchyNode;

                    if (e.Button != MouseButtons.Right || explorerHierarchyNode == null)
                    {
                        return;
                    }

                    objectExplorerControl.SelectedNode = explorerHierarchyNode;
                    var contextMenuStrip = new ContextMenuStrip();

                    foreach (ToolsMenuItemBase toolsMenuItem in explorerHierarchyNode.MenuItems.Values)
                    {
                        var toolsMenuItemClone = (ToolsMenuItemBase) toolsMenuItem.Clone();
                        toolsMenuItemClone.Parent = explorerHierarchyNode;
                        var toolStripMenuItem = new ToolStripMenuItem(toolsMenuItemClone.Text);
                        var iwinformsMenuHandler = toolsMenuItemClone as IWinformsMenuHandler;

                        // The submenu's items are asked for when it opens.
                        if (iwinformsMenuHandler != null)
                        {
                            toolStripMenuItem.DropDownItems.Add("...");
                            toolStripMenuItem.DropDownOpening += (senderPar, ePar) =>
                                {
                                    toolStripMenuItem.DropDownItems.Clear();
                                    toolStripMenuItem.DropDownItems.AddRange(iwinformsMenuHandler.GetMenuItems());
                                };
                        }

                        contextMenuStrip.Items.Add(toolStripMenuItem);
                    }

                    contextMenuStrip.Show(objectExplorerControl, e.Location);
                };

            // What an add-in throws is shown, not left to end the host.
            Application.ThreadException += (sender, e) =>
                form.BeginInvoke((Action) (() => MessageBox.Show(e.Exception.Message, form.Text)));
            Application.Run(form);
        }
    }
}
