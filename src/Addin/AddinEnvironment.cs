/*
 * Holds process-wide add-in settings in static fields. Setting AddinInstallPath also derives the
 * Menus folder, so AddinMenusPath stays null until the install path is assigned.
 */
using System.IO;

namespace Torritix.Toad.SSMSAddin.Addin
{
    public static class AddinEnvironment
    {
        public static string AddinMainAssemblyName {
            get { return _sAddinMainAssemblyName; }
            set { _sAddinMainAssemblyName = value; }
        }


        public static string AddinInstallPath {
            get { return _sAddinInstallPath; }
            set
            {
                _sAddinInstallPath = value;
                
                // This is recomputed on every assignment. Path.Combine throws on null, so the
                // install path must not be set to null.
                _sAddinMenusPath = Path.Combine(_sAddinInstallPath, "Menus");
            }
        }


        public static string AddinMenusPath
        {
            get { return _sAddinMenusPath; }
        }


        private static string _sAddinMenusPath;
        private static string _sAddinInstallPath;
        private static string _sAddinMainAssemblyName;
    }
}
