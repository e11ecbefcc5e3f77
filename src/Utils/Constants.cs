/*
 * Shared text values: a blank delimiter string built from BLANK_CHAR, and the product name shown
 * in messages.
 */
using System.Globalization;

namespace Torritix.Toad.SSMSAddin.Utils
{
    public class Constants
    {
        public static readonly string TextDelimiter_Blank = BLANK_CHAR.ToString(CultureInfo.CurrentCulture);
        public static readonly string AppName_ToadEdition = "Toad for SQL Server";
        public const char BLANK_CHAR = ' ';
    }
}
