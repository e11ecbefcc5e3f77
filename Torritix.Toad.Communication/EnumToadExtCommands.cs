using System.ComponentModel;

namespace Torritix.Common.Communication
{
    /// <summary>
    /// The commands that the add-in's menus send to Toad; the description is the menu text.
    /// </summary>
    public enum EnumToadExtCommands
    {
        /// <summary>
        /// Default of the CommandId attached property: the menu item carries no command.
        /// </summary>
        [Description("Not set")]
        NotSet,
        [Description("None")]
        None,
        [Description("Start Toad")]
        Toad,
        [Description("Schema Compare")]
        SchemaCompare,
        [Description("Data Compare")]
        DataCompare
    }
}
