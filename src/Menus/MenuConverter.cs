/*
 * Turns a WPF menu written in XAML into an equivalent Windows Forms ToolStripMenuItem tree.
 * Transform loads the XAML through a XamlObjectWriter whose callbacks build the Windows Forms
 * items while the WPF objects are created. Begin-init creates an item per Separator, MenuItem or
 * MenuBase and maps it by element. Set-value copies the header, enabled state and command id.
 * End-init attaches each finished item to its parent's drop-down list. The map and root fields are
 * per-instance state reset by each call, so one converter serves one transform at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Xaml;
using Torritix.Common.Attributes;
using Torritix.Common.Communication;
using MenuItem=System.Windows.Controls.MenuItem;
using Separator=System.Windows.Controls.Separator;
using ToolStripSeparator=System.Windows.Forms.ToolStripSeparator;
using XamlSetValueEventArgs=System.Windows.Markup.XamlSetValueEventArgs;

namespace Torritix.Toad.SSMSAddin.Menus
{
    internal class MenuConverter : IDisposable
    {
        public MenuConverter(Stream streamXaml)
        {
            _streamXaml = streamXaml;
        }
        
        public ToolStripMenuItem Transform(Boolean bResetStream=false, TrasformSettings trasformSettings=null)
        {
            FrameworkElement feMenuOwner = null;

            return Transform(out feMenuOwner, bResetStream, trasformSettings);
        }

        internal ToolStripMenuItem Transform(out FrameworkElement feMenuOwner, Boolean bResetStream = false,
                                          TrasformSettings trasformSettings = null)
        {
            // The settings live in a field because the node callbacks read IsAllItemEnabled while
            // the reader runs.
            _trasformSettings = trasformSettings ?? TrasformSettings.CreateDefault();
            
            // LocalAssembly lets XAML namespace mappings that omit an assembly name resolve to
            // this assembly, where ToadCommandMenuItem's CommandId is declared.
            var xamlXmlReaderSettings = new XamlXmlReaderSettings
                {
                    LocalAssembly = Assembly.GetExecutingAssembly()
                };

            var xamlObjectWriterSettings
                = new XamlObjectWriterSettings
                {
                    SkipProvideValueOnRoot = true
                };

            xamlObjectWriterSettings.AfterBeginInitHandler += OnNodeAfterBeginInit;
            xamlObjectWriterSettings.AfterEndInitHandler += OnNodeAfterEndInit;
            xamlObjectWriterSettings.XamlSetValueHandler += OnNodeSetValue;

            // Get tree
            
            _toolStripMenuItemRoot = null;
            // Clears state from an earlier call. This keeps old elements out of the map and
            // prevents returning a previous root when the XAML holds no MenuBase.
            _dicfeToolStripItems.Clear();
            _menuBaseRoot = null;

            if (bResetStream)
            {
                // The first read leaves Position at the end, so a repeated Transform must rewind.
                // This needs a seekable stream.
                _streamXaml.Position = 0;
            }

            using (XamlReader xamlReader = new XamlXmlReader(_streamXaml, System.Windows.Markup.XamlReader.GetWpfSchemaContext(),
                                                             xamlXmlReaderSettings))
            using (var xamlObjectWriter = new XamlObjectWriter(xamlReader.SchemaContext, xamlObjectWriterSettings))
            {
                XamlServices.Transform(xamlReader, xamlObjectWriter);

                feMenuOwner = (FrameworkElement) xamlObjectWriter.Result;
            }

            return _toolStripMenuItemRoot;
        }

        private void OnNodeSetValue(object sender, XamlSetValueEventArgs xamlSetValueEventArgs)
        {
            var menuItem = sender as MenuItem;

            if (menuItem != null)
            {
                // The indexer relies on OnNodeAfterBeginInit having registered each MenuItem
                // before its members are set.
                var toolStripItemCurrent = _dicfeToolStripItems[menuItem];

                String sHeaderText = null;

                switch (xamlSetValueEventArgs.Member.Name)
                {
                    case "Header":
                        // Only an empty text accepts the literal Header, so on the Windows Forms
                        // item a CommandId text wins whichever attribute comes first.
                        if (String.IsNullOrEmpty(toolStripItemCurrent.Text))
                        {
                            sHeaderText = (String) xamlSetValueEventArgs.Value;
                            toolStripItemCurrent.Text = sHeaderText;

                            // Otherwise restores the dependency-property 'Header' value if empty text, so set again
                            menuItem.Header = sHeaderText;

                            // To prevent invoking `MenuItem.set_Header`
                            xamlSetValueEventArgs.Handled = true;
                        }
                        break;

                    case "IsEnabled":
                        // When IsAllItemEnabled has a value, the XAML value is ignored here and
                        // the override is applied to leaf items in OnNodeAfterEndInit.
                        if (!_trasformSettings.IsAllItemEnabled.HasValue)
                        {
                            toolStripItemCurrent.Enabled = (Boolean) xamlSetValueEventArgs.Value;
                        }
                        break;

                    case "CommandId":
                        {
                            // The command goes into Tag, and its English text replaces any literal
                            // Header on both items.
                            var enumToadExtCommands = (EnumToadExtCommands)xamlSetValueEventArgs.Value;
                            
                            toolStripItemCurrent.Tag = enumToadExtCommands;

                            sHeaderText = AttributeUtils.GetStringEn(enumToadExtCommands);  // Such a CommandId dependency-property was valid

                            toolStripItemCurrent.Text = sHeaderText;

                            // Should restores the dependency-property 'Header' value, but it fails already, so set again
                            menuItem.Header = sHeaderText;

                            // To prevent invoking `MenuItem.set_Header`
                            xamlSetValueEventArgs.Handled = true;
                        }
                        break;
                }
            }
        }

        private void OnNodeAfterBeginInit(Object sender, XamlObjectEventArgs xamlObjectEventArgs)
        {   
            var frameworkElementCurrent = (FrameworkElement)xamlObjectEventArgs.Instance;
           
            ToolStripItem toolStripItemCurrent = null;

            // Other element kinds get no entry, so the later callbacks skip them. If several
            // MenuBase elements appear, the last one started becomes the root.
            if (frameworkElementCurrent is Separator)
            {
                toolStripItemCurrent = new ToolStripSeparator();
            }
            else if (frameworkElementCurrent is MenuItem)
            {
                toolStripItemCurrent = new ToolStripMenuItem();
            }
            else if (frameworkElementCurrent is MenuBase)
            {
                toolStripItemCurrent = new ToolStripMenuItem();
                
                _toolStripMenuItemRoot = (ToolStripMenuItem)toolStripItemCurrent;
                _menuBaseRoot = (MenuBase)frameworkElementCurrent;                
            }
            
            if (toolStripItemCurrent != null)
            {
                _dicfeToolStripItems.Add(frameworkElementCurrent, toolStripItemCurrent);
            }
        }

        private void OnNodeAfterEndInit(Object sender, XamlObjectEventArgs xamlObjectEventArgs)
        {
            ToolStripItem toolStripItemCurrent = null;

            var frameworkElementCurrent = (FrameworkElement)xamlObjectEventArgs.Instance;

            // Unmapped elements are ignored. The root has no parent item to join.
            var bFound = _dicfeToolStripItems.TryGetValue(frameworkElementCurrent, out toolStripItemCurrent);

            if (bFound && !ReferenceEquals(_menuBaseRoot, frameworkElementCurrent))
            {

                // The owner must be mapped as a ToolStripMenuItem, so the parent element has to be
                // a MenuItem or the root MenuBase.
                var toolStripItemOwner
                    = (ToolStripMenuItem)_dicfeToolStripItems[(FrameworkElement)frameworkElementCurrent.Parent];

                // Each item is appended as it finishes, so siblings keep their XAML order.
                toolStripItemOwner.DropDownItems.Add(toolStripItemCurrent);

                if (_trasformSettings.IsAllItemEnabled.HasValue)
                {
                    var toolstripMenuItemCurrent = toolStripItemCurrent as ToolStripMenuItem;
                    // Children finish before their parent, so a submenu item already has drop-down
                    // items by now. Only leaves take the override.
                    if (toolstripMenuItemCurrent != null && toolstripMenuItemCurrent.DropDownItems.Count == 0)
                    {
                        var menuItemCurrent = frameworkElementCurrent as MenuItem;

                        if (menuItemCurrent != null)
                        {
                            bool bIsAllItemEnabled = _trasformSettings.IsAllItemEnabled.Value;

                            toolStripItemCurrent.Enabled = bIsAllItemEnabled;
                            menuItemCurrent.IsEnabled = bIsAllItemEnabled;
                        }
                    }
                }

            }
        }

        public void Dispose()
        {
            // Disposes the stream and clears the field. Transform must not be called afterwards.
            using (_streamXaml)
            {
                _streamXaml = null;
            }
        }


        private Stream _streamXaml;
        private ToolStripMenuItem _toolStripMenuItemRoot;
        private MenuBase _menuBaseRoot;
        private TrasformSettings _trasformSettings;

        /// <summary>
        /// Maps each created WPF element to its Windows Forms counterpart for the current
        /// transform.
        /// </summary>
        private readonly Dictionary<FrameworkElement, ToolStripItem> _dicfeToolStripItems
             = new Dictionary<FrameworkElement,ToolStripItem>(8);


        public class TrasformSettings
        {
            /// <summary>
            /// Null keeps each item's own IsEnabled. True or false forces that state on every leaf
            /// menu item and on its WPF element.
            /// </summary>
            public bool? IsAllItemEnabled = null;

            private TrasformSettings()
            {
                
            }

            public static TrasformSettings CreateDefault()
            {
                return new TrasformSettings();
            }
        }
    }
}
