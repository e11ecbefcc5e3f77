using System.ComponentModel;

namespace Torritix.Toad.SSMSAddin.Enums
{
    /// <summary>
    /// The add-in's submenus in the Object Explorer; the description is the submenu's text.
    /// </summary>
    public enum EnumTorritixMenus
    {
        [Description("Toad for SQL Server")]
        Server,
        [Description("Toad for SQL Server (Database)")]
        Database
    }
}
