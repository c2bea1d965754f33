/*
 * Holds the setup of one NAV version. The three paths raise PropertyChanged on every set so that
 * bound views refresh. The config documents, settings file name, instance name and port are plain
 * properties that raise no event. VersionTxt turns the version fixed at construction into a
 * display name.
 */
using System.ComponentModel;
using System.Xml;

namespace FenmeZo
{
    /// <summary>
    ///     The setup of one NAV version. The three paths are bound by the Setup tab, so a change
    ///     made from code shows in its box at once.
    /// </summary>
    public class NAVsetup : INotifyPropertyChanged
    {
        /// <summary>
        /// Set only in the constructor and read only by VersionTxt.
        /// </summary>
        private readonly NAVVersion version;
        private string configFile;
        private string serverFolder;
        private string clientFolder;

        public NAVsetup(NAVVersion version)
        {
            this.version = version;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        public string ConfigFile
        {
            get { return configFile; }
            set
            {
                // The field is assigned before notifying, so a listener that reads ConfigFile gets
                // the new value. The event fires even when the value is unchanged.
                configFile = value;
                OnPropertyChanged("ConfigFile");
            }
        }

        public string ServerFolder
        {
            get { return serverFolder; }
            set
            {
                serverFolder = value;
                OnPropertyChanged("ServerFolder");
            }
        }

        public string ClientFolder
        {
            get { return clientFolder; }
            set
            {
                clientFolder = value;
                OnPropertyChanged("ClientFolder");
            }
        }

        /// <summary>
        /// Unlike the three paths, these auto-properties raise no event, so a bound view will not
        /// refresh when code changes them.
        /// </summary>
        public XmlDocument MainConfig { get; set; }
        public XmlDocument Settings { get; set; }
        public string SettingsFileName { get; set; }
        public string InstanceName { get; set; }
        public string ClientServicePort { get; set; }

        /// <summary>
        ///     The name of this version, as in the header of its Setup group box.
        /// </summary>
        public string VersionTxt
        {
            get
            {
                switch (version)
                {
                    case NAVVersion.version2009R2:
                        return "NAV 2009 R2";
                    case NAVVersion.version2013:
                        return "NAV 2013";
                    case NAVVersion.version2013r2:
                        return "NAV 2013 R2";
                    case NAVVersion.version2015:
                        return "NAV 2015";
                    case NAVVersion.version2016:
                        return "NAV 2016";
                }
                // Older has no case, so it falls through to its member name, "Older".
                return version.ToString();
            }
        }

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate first means a handler removed between the null check and the
            // call cannot cause a NullReferenceException.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
