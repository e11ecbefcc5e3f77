/*
 * Declares the attached property CommandId, which tags a WPF menu element with an
 * EnumToadExtCommands value. When XAML sets it, MenuConverter's set-value callback uses the value
 * to label and tag the matching Windows Forms item.
 */
using System.Windows;
using System.Windows.Controls;
using Torritix.Common.Communication;

namespace Torritix.Toad.SSMSAddin.Menus
{
    public class ToadCommandMenuItem : MenuItem
    {
        /// <summary>
        /// This static Get/Set pair follows the attached-property pattern, so XAML can set
        /// CommandId on any element. The argument must be a DependencyObject, or the cast throws.
        /// </summary>
        public static EnumToadExtCommands GetCommandId(object oDependencyObject)
        {
            return (EnumToadExtCommands) ((DependencyObject) oDependencyObject).GetValue(CommandIdProperty);
        }

        public static void SetCommandId(object oDependencyObject, EnumToadExtCommands oValue)
        {
            ((DependencyObject) oDependencyObject).SetValue(CommandIdProperty, oValue);
        }

        /// <summary>
        /// Elements that never set it read back NotSet, the default from the metadata.
        /// </summary>
        public static DependencyProperty CommandIdProperty = DependencyProperty.RegisterAttached("CommandId",
                                                                                                 typeof (
                                                                                                     EnumToadExtCommands
                                                                                                     ),
                                                                                                  typeof (
                                                                                                    ToadCommandMenuItem
                                                                                                    ),
                                                                                                    new PropertyMetadata(
                                                                                                           EnumToadExtCommands.NotSet
                                                                                                           )
                                                                                       );
    }
}
