/*
 * Exposes the SSMSAddinSettings configuration section as two typed properties kept in the base
 * property bag, and offers a static Load that reads the section from an executable's
 * configuration.
 */
using System;
using System.Configuration;
using System.ComponentModel;
using Torritix.Common.TypeConverters;

namespace Torritix.Toad.SSMSAddin.Config
{
    /// <summary>
    /// Contains Toad Debugger configuration attributes for SSMSAddin assembly.
    /// </summary>
    public class SSMSAddinConfigurationSection : ConfigurationSection
    {
        #region .ctor ...
        public SSMSAddinConfigurationSection()
        {

        }
        #endregion .ctor ...

        [ConfigurationProperty("ToadEdition")]
        public string ToadEdition 
        {
            get {return (string)this["ToadEdition"];}
            set { this["ToadEdition"] = value; }
        }

        /// <summary>
        /// The converter turns the attribute text into a Version when reading and back into text
        /// when saving.
        /// </summary>
        [ConfigurationProperty("ToadShortVersion")]
        [TypeConverter(typeof(ShortVersionTypeConverter))]
        public Version ToadShortVersion
        {
            get { return (Version)this["ToadShortVersion"]; }
            set { this["ToadShortVersion"] = value; }
        }

        public static SSMSAddinConfigurationSection Load(string sConfigFileSpec)
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(sConfigFileSpec);

            // Returns null when the file has no SSMSAddinSettings section, while a section
            // registered with another type makes the cast throw.
            return (SSMSAddinConfigurationSection)configuration.GetSection("SSMSAddinSettings");
        }
    }
}
