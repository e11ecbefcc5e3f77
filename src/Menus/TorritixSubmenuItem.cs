/*
 * Builds a Toad submenu for Object Explorer context menus from a XAML menu description. Each item
 * keeps its own in-memory copy of the XAML, a lazily created MenuConverter turns it into ToolStrip
 * items, and items tagged with a command get click handlers. Database commands run on a background
 * task with the database name parsed from the context. Failures are shown on the main thread
 * rather than thrown to the menu host.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Forms;
using System.IO;

using Torritix.Common.Attributes;
using Torritix.Toad.SSMSAddin.Enums;

using Torritix.Toad.Communication;
using Torritix.Toad.SSMSAddin.Communication;
using Torritix.Toad.SSMSAddin.Explorer;
using Torritix.Toad.SSMSAddin.Notification;
using Torritix.Common.Communication;

using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Torritix.Common.Threading;
using System.Windows.Threading;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace Torritix.Toad.SSMSAddin.Menus
{
    public class TorritixSubmenuItem : ToolsMenuItemBase, IWinformsMenuHandler
    {
        #region Fields
        private readonly EnumTorritixMenus _enumTorritixMenus;

        /// <summary>
        /// In-memory copy of the XAML that this item owns.
        /// </summary>
        private System.IO.Stream _streamXamlContextMenu = null;
        private MenuConverter _menuConverter = null;

        private bool StartToadCommand(EnumToadExtCommands enumToadExtCommands, string sConnectionString,
            string sDbName = null)
        {
            // Sends StartDBCommand through the channel to the Toad instance with id
            // ToadStarter.ToadAppId, and sDbName is null when omitted.
            return ToadExtCommandChannelManager.RunOperation(
                itoadExtCommandContractPar =>
                {
                    itoadExtCommandContractPar.StartDBCommand(enumToadExtCommands, sConnectionString, sDbName);
                    return true;
                }, ToadStarter.ToadAppId);
        }
        #endregion Fields

        #region Event handlers
        private void OnClickToadCompareCommand(object sender, EnumToadExtCommands enumToadExtCommand)
        {
            try
            {
                // Get the name of the Database from string analysis
                var regex = new Regex(@"^Server\[[^\]]*\]/Database\[@Name='(?<Database>[^']*)'\]$");

                var match = regex.Match(Parent.Context);

                if (match != null)
                {
                    var sDbName = match.Groups["Database"].Value;
                    var sConnectionString = Parent.Connection.ConnectionString;

                    // The task is created cold so the fault continuation is attached before Start,
                    // a faulted run is passed to ExceptionNotifier on the main thread, and the
                    // click returns without waiting.
                    var ts = new Task<bool>(() => StartToadCommand(enumToadExtCommand, sConnectionString, sDbName));

                    ts.ContinueWith(tsStartToadCommandPar => MainThreadHelper.BeginInvoke(new Action<Task>(ExceptionNotifier.ShowTaskExceptions), DispatcherPriority.Normal, tsStartToadCommandPar), TaskContinuationOptions.OnlyOnFaulted);
                    ts.Start();
                }
            }
            catch (Exception exc)
            {
                // Covers failures before the task starts, such as reading Parent's connection, and
                // shows them later through the main thread.
                MainThreadHelper.BeginInvoke(new Action<Exception>(ExceptionNotifier.ShowMessage), DispatcherPriority.Normal, exc);
            }
        }
        #endregion Event handlers

        #region ctor, dtor, finalizers
        /// <summary>
        /// The source must be seekable, and it is rewound so the copy holds all of it, while the
        /// caller keeps ownership of the source.
        /// </summary>
        public TorritixSubmenuItem(EnumTorritixMenus enumTorritixMenus, System.IO.Stream streamXamlContextMenu)
        {
            _enumTorritixMenus = enumTorritixMenus;

            _streamXamlContextMenu = new MemoryStream((Int32)streamXamlContextMenu.Length);
            streamXamlContextMenu.Position = 0L;
            streamXamlContextMenu.CopyTo(_streamXamlContextMenu);
            _streamXamlContextMenu.Position = 0L;

            Text = AttributeUtils.GetStringEn(_enumTorritixMenus);
        }

        /// <summary>
        /// Database picks DBContextMenu.xaml and any other value picks ServerContextMenu.xaml, and
        /// the caller owns the returned read-only stream, which the constructor copies so it can be
        /// disposed once passed.
        /// </summary>
        static public System.IO.Stream PrepareXaml(EnumTorritixMenus enumTorritixMenus, string sMenusPath)
        {
            var sPathContextMenu = System.IO.Path.Combine(sMenusPath, enumTorritixMenus == EnumTorritixMenus.Database ? "DBContextMenu.xaml" : "ServerContextMenu.xaml");
            FileStream fs = System.IO.File.Open(sPathContextMenu, FileMode.Open, FileAccess.Read, FileShare.Read);

            return fs;
        }
        #endregion

        #region public funcs
        protected override void Invoke()
        {
        }

        public override Object Clone()
        {
            // The constructor copies this buffer from position zero, so the clone gets the whole
            // XAML and builds its own converter.
            return new TorritixSubmenuItem(_enumTorritixMenus, _streamXamlContextMenu);
        }

        public ToolStripItem[] GetMenuItems()
        {
            ToolStripItem[] toolStripItems = null;

            Action<ToolStripItem> actToolItemAddHandler = null;

            try
            {
                ToolStripMenuItem toolStripRoot = null;

                // Created on the first call and reused by later calls.
                if (_menuConverter == null)
                {
                    _menuConverter = new MenuConverter(_streamXamlContextMenu);
                }

                toolStripRoot = _menuConverter.Transform(true, null);

                // Assigned after its null declaration so the lambda can call itself on nested
                // drop-downs.
                actToolItemAddHandler = (toolStripItemPar) =>
                {
                    if (toolStripItemPar.Tag is EnumToadExtCommands)
                    {
                        var enumToadExtCommands = (EnumToadExtCommands) toolStripItemPar.Tag;

                        switch (enumToadExtCommands)
                        {
                            // None gets no handler, Toad starts the application, and any other
                            // command goes through the database command path, while untagged items
                            // are only walked.
                            case EnumToadExtCommands.None:
                                break;
                            case EnumToadExtCommands.Toad:
                                toolStripItemPar.Click += (sender, e) => { ToadStarter.StartToad(); };
                                break;
                            default:
                                toolStripItemPar.Click +=
                                    (sender, e) =>
                                        OnClickToadCompareCommand(sender, enumToadExtCommands);
                                break;
                        }
                    }

                    var toolStripMenuItem = toolStripItemPar as ToolStripMenuItem;

                    if (toolStripMenuItem != null)
                    {
                        foreach (var toolStripItem in toolStripMenuItem.DropDownItems)
                        {
                            actToolItemAddHandler(toolStripItem as ToolStripItem);
                        }
                    }
                };

                actToolItemAddHandler(toolStripRoot);

                // The root is a container, and only its children are returned.
                toolStripItems = toolStripRoot.DropDownItems.Cast<ToolStripItem>().ToArray();
            }
            catch (Exception exc)
            {
                // Any failure is queued to the main thread and yields an empty, non-null array.
                MainThreadHelper.BeginInvoke(new Action<Exception>(ExceptionNotifier.ShowMessage), DispatcherPriority.Normal, exc);
            }

            return toolStripItems ?? (new ToolStripItem[0]);
        }
        #endregion
    }
}
