using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Microsoft.SqlServer.Management.UI.VSIntegration.ObjectExplorer;
using Torritix.Common.Map;
using Torritix.Common.Threading;
using Torritix.Toad.SSMSAddin.Communication;
using Torritix.Toad.SSMSAddin.Config;
using Torritix.Toad.SSMSAddin.Enums;
using Torritix.Toad.SSMSAddin.Explorer;
using Torritix.Toad.SSMSAddin.LiveTime;
using Torritix.Toad.SSMSAddin.Menus;

namespace Torritix.Toad.SSMSAddin.Addin
{
    /// <summary>
    /// The add-in's start: the host creates it and calls Start on its main (UI) thread.
    /// </summary>
    public sealed class AddinStarter
    {
        public void Start(INavigationContextProvider inavigationContextProvider)
        {
            // The embedded assembly's types are resolved when a method that uses them is compiled,
            // so the loader is attached here and those types are first used in another method.
            SSMSAddinCoreAssemblyLoader.AttachToDomain_AssemblyResolve();

            Initialize(inavigationContextProvider);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Initialize(INavigationContextProvider inavigationContextProvider)
        {
            Assembly assemblyAddin = Assembly.GetExecutingAssembly();

            AddinEnvironment.AddinMainAssemblyName = assemblyAddin.GetName().Name;
            AddinEnvironment.AddinInstallPath = Path.GetDirectoryName(assemblyAddin.Location);

            // Reads the .config file beside the add-in assembly.
            SSMSAddinConfigurationSection sectionSettings = SSMSAddinConfigurationSection.Load(assemblyAddin.Location);
            ToadStarter.ToadAppId = new ToadAppId(sectionSettings.ToadEdition, sectionSettings.ToadShortVersion);

            MainThreadHelper.AttachToCurrentThread();

            _navigationContextProviderShadow = new NavigationContextProviderShadow(inavigationContextProvider);
            _navigationContextProviderShadow.NodesUpdate += OnNavigationContextProvider_NodesUpdate;
        }

        /// <summary>
        /// Puts the Toad submenu on each updated Server and Database node; other nodes get none.
        /// </summary>
        private void OnNavigationContextProvider_NodesUpdate(IExplorerHierarchy explorerHierarchy, IEnumerable<IExplorerHierarchyNode> ieNodesUpdating)
        {
            if (ieNodesUpdating == null)
            {
                return;
            }

            foreach (IExplorerHierarchyNode explorerHierarchyNode in ieNodesUpdating)
            {
                EnumTorritixMenus enumTorritixMenus;

                if (s_regexServer.IsMatch(explorerHierarchyNode.Context))
                {
                    enumTorritixMenus = EnumTorritixMenus.Server;
                }
                else if (s_regexDatabase.IsMatch(explorerHierarchyNode.Context))
                {
                    enumTorritixMenus = EnumTorritixMenus.Database;
                }
                else
                {
                    continue;
                }

                var imenuHandler = (IMenuHandler) ((IServiceProvider) explorerHierarchyNode).GetService(typeof(IMenuHandler));

                using (Stream streamXamlContextMenu = TorritixSubmenuItem.PrepareXaml(enumTorritixMenus, AddinEnvironment.AddinMenusPath))
                {
                    // Added under one key, so a node updated again keeps a single submenu.
                    imenuHandler.AddMenuItem(MenuItemKey, new TorritixSubmenuItem(enumTorritixMenus, streamXamlContextMenu));
                }
            }
        }

        private NavigationContextProviderShadow _navigationContextProviderShadow;

        private static readonly Regex s_regexServer = new Regex(@"^Server\[[^\]]*\]$");
        private static readonly Regex s_regexDatabase = new Regex(@"^Server\[[^\]]*\]/Database\[[^\]]*\]$");
        private const string MenuItemKey = "Torritix.Toad";
    }
}
