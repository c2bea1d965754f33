/*
 * Lists the databases on a SQL Server and sorts each into a version bucket by reading a version
 * number stored inside it. Choosing a database picks the matching per-version setup, which holds a
 * main config file, a server folder and a client folder, and loads the instance name and client
 * port from that config's separate settings file. Starting writes the chosen database name into
 * that settings file, then runs the service tier executable as a hidden console child process on a
 * worker thread; stopping sends it a newline on standard input and waits for it to exit. Buttons
 * also launch the client and FINSQL.EXE from the client folder. The flags ServerIsStarting and
 * ServerRunning, together with SelectedConfig, are shared by the UI handlers and the worker
 * threads, and the whole setup is saved to isolated storage when the window closes.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Xml;
using Microsoft.Win32;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System.IO.IsolatedStorage;
using System.Security.Cryptography;
using System.Text;

namespace FenmeZo
{
    /// <summary>
    ///     Interaction logic for LauncherMainWindow.xaml
    /// </summary>
    public partial class LauncherMainWindow : Window
    {
        /// <summary>
        /// Rebuilt from empty by every Refresh, then handed to DatabaseList as its ItemsSource.
        /// </summary>
        private List<NAVDB> Databases;
        /// <summary>
        /// Last valid list selection. While the tier is starting or running,
        /// DatabaseList_OnSelectionChanged puts the list back to this index, so the database in use
        /// cannot be switched.
        /// </summary>
        private int SelectedDatabaseIndex;

        /// <summary>
        /// Set by StartServer from the moment it begins until the tier reports its first output
        /// line or fails to start. The button, double-click and selection handlers all check it.
        /// </summary>
        public bool ServerIsStarting = false;
        private Process ServerProcess;
        public bool ServerRunning = false;
        /// <summary>
        /// The thread running StartServer or ShutdownServer. A new one is created for each start or
        /// stop.
        /// </summary>
        private Thread Worker;
        /// <summary>
        /// Opened by ReadSetup and used again by WriteSetup, so ReadSetup has to run first.
        /// </summary>
        private IsolatedStorageFile isoStore;

        public LauncherMainWindow()
        {
            // InitializeComponent has to come first because ReadSetup writes straight into the
            // Password control.
            InitializeComponent(); 

            // Makes the window's own properties the default binding source for its controls.
            DataContext = this;
            // ReadSetup creates the five NAVsetup objects, so it has to run before they are
            // assigned as DataContexts below.
            ReadSetup();
            NAV2009r2Box.DataContext = Config2009r2;
            NAV2013Box.DataContext = Config2013;
            NAV2013r2Box.DataContext = Config2013r2;
            NAV2015.DataContext = Config2015;
            NAV2016.DataContext = Config2016;

            ConsoleTxt = "Server is not running.";
            // Authentication 0 means integrated Windows security and 1 means a SQL login with
            // UserName and the password, as Refresh shows.
            SelectAuth.SelectedIndex = Authentication;

            Closing += LauncherMainWindow_Closing;
            Loaded += LauncherMainWindow_Loaded;
        }

        public string SQLServer { get; set; }
        public string UserName { get; set; }
        public int Authentication { get; set; }

        public string ConsoleTxt { get; set; }


        public NAVsetup Config2009r2 { get; set; }
        public NAVsetup Config2013 { get; set; }
        public NAVsetup Config2013r2 { get; set; }
        public NAVsetup Config2015 { get; set; }
        public NAVsetup Config2016 { get; set; }
        public NAVsetup SelectedConfig { get; set; }

        private void LauncherMainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // Listing the databases can take a while, so it runs on a background thread and
            // reaches the UI through the Dispatcher.
            var refreshThread = new Thread(Refresh);

            refreshThread.Start();
        }

        private void LauncherMainWindow_Closing(object sender, CancelEventArgs e)
        {
            // A running tier is stopped through the same handler as the button, which runs
            // ShutdownServer on a worker thread while the setup is saved here.
            if (ServerRunning)
            {
                ServerButton_OnClick(null, null);
            }

            WriteSetup();
        }


        private void RefreshButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Refreshing replaces the list while a tier is tied to one of its entries, so it is
            // refused while the server runs.
            if (ServerRunning)
            {
                MessageBox.Show("Please stop the server before changing settings or SQL Server");
                return;
            }

            var refreshThread = new Thread(Refresh);
            refreshThread.Start();
        }

        private void Refresh()
        {
            // No server name is stored yet, for example on a first run with no saved setup, so
            // there is nothing to list.
            if (SQLServer == null)
            {
                return;
            }

            try
            {
                Dispatcher.Invoke(() => { Progress.Visibility = Visibility.Visible; });

                Databases = new List<NAVDB>();

                // The PasswordBox belongs to the UI thread, so it is read through the Dispatcher.
                var password = Dispatcher.Invoke(() => Password.Password);
                // The databases are listed with the same authentication as the queries below.
                var srv = Authentication == 1 ? new Server(new ServerConnection(SQLServer, UserName, password)) : new Server(SQLServer);
                foreach (Database database in srv.Databases)
                {
                    // A fresh connection is opened for each database and then switched to it with
                    // ChangeDatabase, so the same version query can run inside every database.
                    var builder = new SqlConnectionStringBuilder
                    {
                        DataSource = SQLServer,
                        IntegratedSecurity = Authentication == 0
                    };

                    if (Authentication == 1)
                    {
                        builder.UserID = UserName;
                        builder.Password = password;
                    }

                    var conn = new SqlConnection(builder.ConnectionString);
                    conn.Open();

                    // Any database that lacks this table, or whose query fails for another reason,
                    // throws inside the inner try and is left out of the list; its connection is
                    // still closed below.
                    var versionSqlCommand = new SqlCommand("SELECT [databaseversionno] FROM [$ndo$dbproperty]", conn);
                    try
                    {
                        conn.ChangeDatabase(database.Name);
                        var reader = versionSqlCommand.ExecuteReader();
                        reader.Read();
                        NAVVersion ver;
                        int versionNo = reader.GetInt32(0);

                        // Thresholds are checked from low to high, and the first one the number
                        // falls below wins. For example 70500 is not below 120 or 70200 but is
                        // below 70720, so it becomes version2013; any value of 80050 or more
                        // becomes version2016.
                        if (versionNo < 120)
                        {
                            ver = NAVVersion.Older;
                        }
                        else if (versionNo < 70200)
                        {
                            ver = NAVVersion.version2009R2;
                        }
                        else if (versionNo < 70720)
                        {
                            ver = NAVVersion.version2013;
                        }
                        else if (versionNo < 71000)
                        {
                            ver = NAVVersion.version2013r2;
                        }
                        else if (versionNo < 80050)
                        {
                            ver = NAVVersion.version2015;
                        }
                        else
                        {
                            ver = NAVVersion.version2016;
                        }

                        Databases.Add(new NAVDB
                        {
                            Name = database.Name,
                            Version = ver
                        });
                    }
                    catch (Exception)
                    {
                    }

                    versionSqlCommand.Dispose();
                    conn.Close();
                }

                // The list is handed to the UI only after every database has been probed, so a
                // partial list is never shown.
                Dispatcher.Invoke(() =>
                {
                    Progress.Visibility = Visibility.Hidden;
                    DatabaseList.ItemsSource = Databases;
                });
            }
            catch (Exception exception)
            {
                Dispatcher.Invoke(() => { Progress.Visibility = Visibility.Hidden; });
                // Any failure while listing, such as a bad server name or a failed login, hides
                // the progress bar and shows the message.
                MessageBox.Show(exception.Message, "Something went wrong, try fixing the setup!");
            }
        }


        /// <summary>
        /// The main config's first appSettings element names, through its "file" attribute, a
        /// separate settings file; a relative name is taken from the main config's folder. The
        /// instance name and client port are read from that file. An empty ConfigFile leaves the
        /// setup untouched, and no setup (an Older database selected first) does nothing.
        /// </summary>
        private void LoadConfigFile(NAVsetup setup)
        {
            if (setup == null || string.IsNullOrEmpty(setup.ConfigFile)) return;

            // MainConfig and Settings are reloaded from disk on every selection, so changes made
            // to the files outside the launcher are picked up.
            setup.MainConfig = new XmlDocument();

            setup.MainConfig.Load(setup.ConfigFile);
            setup.Settings = new XmlDocument();
            // Path.Combine returns the second part unchanged when it is absolute. For example, a
            // main config at C:\Svc\main.config naming file="Custom.config" gives
            // C:\Svc\Custom.config.
            setup.SettingsFileName = Path.Combine(Path.GetDirectoryName(setup.ConfigFile), setup.MainConfig.GetElementsByTagName("appSettings")[0].Attributes["file"].InnerText);

            setup.Settings.Load(setup.SettingsFileName);
            // If a key appears more than once, the last matching entry wins.
            foreach (XmlNode set in setup.Settings.GetElementsByTagName("add"))
            {
                if (set.Attributes["key"].InnerText == "ServerInstance")
                {
                    setup.InstanceName = set.Attributes["value"].InnerText;
                }
                if (set.Attributes["key"].InnerText == "ClientServicesPort")
                {
                    setup.ClientServicePort = set.Attributes["value"].InnerText;
                }
            }
        }

        public void StartServer()
        {
            // Set before any slow work, so a second click or double click during start-up is
            // ignored.
            ServerIsStarting = true;
            Dispatcher.Invoke(() =>
            {
                ConsoleBlock.Text = "Starting the Service Tier, wait ...";
                ServerStatus.Background = new SolidColorBrush(Colors.Yellow);
            });

            var filename = SelectedConfig.ServerFolder + @"\Microsoft.Dynamics.Nav.Server.exe";
            // For instance Inst1 and config C:\Svc\main.config, the arguments are $Inst1 console
            // config "C:\Svc\main.config".
            var args = string.Format(@"${0} console config ""{1}""", SelectedConfig.InstanceName, SelectedConfig.ConfigFile);
            var startInfo = new ProcessStartInfo(filename, args)
            {
                RedirectStandardOutput = true,
                RedirectStandardInput = true
            };


            // StartInfo refers to the same ProcessStartInfo object, so the UseShellExecute,
            // WindowStyle and CreateNoWindow settings made after this still apply when Start runs.
            ServerProcess = new Process();
            ServerProcess.StartInfo = startInfo;

            /*** Hide the console window ***/
            startInfo.UseShellExecute = false;
            startInfo.WindowStyle = ProcessWindowStyle.Hidden;
            startInfo.CreateNoWindow = true;

            try
            {
                ServerProcess.Start();
            }
            catch (Win32Exception exception)
            {
                // A missing server folder or executable: the tier is not running.
                Dispatcher.Invoke(() =>
                {
                    ServerStatus.Background = new SolidColorBrush(Colors.Firebrick);
                    ConsoleBlock.Text = "";
                });
                ServerIsStarting = false;
                MessageBox.Show(exception.Message, filename);
                return;
            }
            // Set before the wait for output below, so a click during start-up is already treated
            // as a stop once ServerIsStarting is cleared.
            ServerRunning = true;

            // Blocks until the tier writes its first line, which is taken as the sign that it is
            // up. Disposing the reader also closes the standard output stream, so only that line
            // is read.
            using (var sr = new StreamReader(ServerProcess.StandardOutput.BaseStream))
            {
                ConsoleTxt = sr.ReadLine();
            }


            Dispatcher.Invoke(() =>
            {
                ServerStatus.Background = new SolidColorBrush(Colors.LimeGreen);
                // Reads the list's current selection, which cannot change here because the
                // selection handler resets it while ServerIsStarting is set.
                ConsoleBlock.Text = "Service Tier " + SelectedConfig.InstanceName + " is running on database " + ((NAVDB) DatabaseList.SelectedItem).Name;
                var ServerImage = new BitmapImage();
                ServerImage.BeginInit();
                ServerImage.UriSource = new Uri("Images/server-shutdown.jpg", UriKind.Relative);
                ServerImage.EndInit();
                ServerIcon.Source = ServerImage;
            });
            ServerIsStarting = false;
        }

        public void ShutdownServer()
        {
            Dispatcher.Invoke(() => { ConsoleBlock.Text = "Shutting down the Service Tier, wait ..."; });

            // A newline on standard input asks the console-mode tier to stop. The process was
            // started with redirected input for this. A tier that has already exited by itself
            // has no input left to write to.
            if (!ServerProcess.HasExited)
            {
                ServerProcess.StandardInput.Write('\n');
            }
            // Waits at most 60 000 ms (1 × 60 × 1000) for the tier to exit, then kills it and
            // reports the timeout.
            if (!ServerProcess.WaitForExit(1*60*1000))
            {
                ServerProcess.Kill();
                MessageBox.Show("Server has been forced to shut down! (Due to timeout)", "");
            }
            // Close frees the Process object's resources. ServerProcess is replaced by the next
            // StartServer.
            ServerProcess.Close();

            Dispatcher.Invoke(() =>
            {
                ServerStatus.Background = new SolidColorBrush(Colors.Firebrick);
                // Cleared on the UI thread before the selection handler runs, so that handler no
                // longer forces the old index and can reload the setup.
                ServerRunning = false;
                DatabaseList.IsEnabled = true;
                ConsoleBlock.Text = "";
                ConsoleTxt = "";
                // Called with null arguments to reset the icon to the start image and reload the
                // selected setup's settings files.
                DatabaseList_OnSelectionChanged(null, null);
            });
        }

        private void ServerButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Clicks during start-up are ignored, so a stop cannot overlap a start.
            if (ServerIsStarting)
            {
                return;
            }
            if (!ServerRunning)
            {
                if (DatabaseList.SelectedIndex == -1)
                {
                    MessageBox.Show("Please Select a database before starting the server");
                    return;
                }
                // A database detected as Older selected first leaves SelectedConfig null.
                if (SelectedConfig == null)
                {
                    MessageBox.Show("Please select a database of NAV 2009 R2 or later");
                    return;
                }
                // Settings stays null while no config file is set, because LoadConfigFile returns
                // early on an empty ConfigFile.
                if (SelectedConfig.Settings == null)
                {
                    MessageBox.Show("Please add a config file under settings for " + SelectedConfig.VersionTxt);
                    return;
                }

                // The tier takes its database from the settings file, so the DatabaseName entry is
                // rewritten and saved before the process starts. An entry that is missing is not
                // added.
                foreach (XmlNode set in SelectedConfig.Settings.GetElementsByTagName("add"))
                {
                    if (set.Attributes["key"].InnerText == "DatabaseName")
                    {
                        set.Attributes["value"].InnerText = ((NAVDB) DatabaseList.SelectedItem).Name;
                    }
                }
                SelectedConfig.Settings.Save(SelectedConfig.SettingsFileName);

                // StartServer blocks on the tier's output, so it runs off the UI thread.
                Worker = new Thread(StartServer);
                Worker.Start();
            }
            else
            {
                Worker = new Thread(ShutdownServer);
                Worker.Start();
            }
        }

        private void FindConfigFile_OnClick(object sender, RoutedEventArgs e)
        {
            FindConfigFile(Config2015);
        }

        private void FindConfigFile2016_OnClick(object sender, RoutedEventArgs e)
        {
            FindConfigFile(Config2016);
        }

        private void FindConfigFile2009_OnClick(object sender, RoutedEventArgs e)
        {
            FindConfigFile(Config2009r2);
        }

        private void FindConfigFile2013_OnClick(object sender, RoutedEventArgs e)
        {
            FindConfigFile(Config2013);
        }

        private void FindConfigFile2013r2_OnClick(object sender, RoutedEventArgs e)
        {
            FindConfigFile(Config2013r2);
        }

        private void FindConfigFile(NAVsetup setup)
        {
            var dialog = new OpenFileDialog
            {
                CheckFileExists = true,
                DefaultExt = ".config"
            };
            bool? result = dialog.ShowDialog();
            // Only the path is stored. The files are parsed by LoadConfigFile the next time the
            // database selection changes.
            if (result == true) setup.ConfigFile = dialog.FileName;
        }

        public bool ReadSetup()
        {
            // The store is scoped to the user and the assembly, so each Windows user has a
            // separate Setup.txt.
            isoStore = IsolatedStorageFile.GetStore(IsolatedStorageScope.Assembly | IsolatedStorageScope.User, null, null);

            if (isoStore.FileExists("Setup.txt"))
            {
                using (var isoStream = new IsolatedStorageFileStream("Setup.txt", FileMode.Open, isoStore))
                {
                    using (var reader = new StreamReader(isoStream))
                    {
                        // The order of lines is server, authentication, user name, password, then
                        // three lines (config file, server folder, client folder) for each version
                        // from 2009 R2 to 2016. It has to match WriteSetup exactly.
                        SQLServer = reader.ReadLine();
                        // A non-numeric second line makes Int32.Parse throw, and ReadSetup does
                        // not catch it.
                        Authentication = Int32.Parse(reader.ReadLine());
                        UserName = reader.ReadLine();
                        // The password is kept encrypted for the current Windows user. A setup
                        // saved as plain text before that is taken as it is.
                        var storedPassword = reader.ReadLine();
                        try
                        {
                            Password.Password = Encoding.UTF8.GetString(ProtectedData.Unprotect(Convert.FromBase64String(storedPassword), null, DataProtectionScope.CurrentUser));
                        }
                        catch (Exception)
                        {
                            Password.Password = storedPassword;
                        }

                        // A line that is absent at the end of the file reads as null, so that
                        // field stays unset.
                        Config2009r2 = new NAVsetup(NAVVersion.version2009R2) {
                            ConfigFile = reader.ReadLine(),
                            ServerFolder = reader.ReadLine(),
                            ClientFolder = reader.ReadLine()
                        };

                        Config2013 = new NAVsetup(NAVVersion.version2013) {
                            ConfigFile = reader.ReadLine(),
                            ServerFolder = reader.ReadLine(),
                            ClientFolder = reader.ReadLine()
                        };

                        Config2013r2 = new NAVsetup(NAVVersion.version2013r2) {
                            ConfigFile = reader.ReadLine(),
                            ServerFolder = reader.ReadLine(),
                            ClientFolder = reader.ReadLine()
                        };

                        Config2015 = new NAVsetup(NAVVersion.version2015) {
                            ConfigFile = reader.ReadLine(),
                            ServerFolder = reader.ReadLine(),
                            ClientFolder = reader.ReadLine()
                        };

                        Config2016 = new NAVsetup(NAVVersion.version2016) {
                            ConfigFile = reader.ReadLine(),
                            ServerFolder = reader.ReadLine(),
                            ClientFolder = reader.ReadLine()
                        };
                    }
                }
            }
            else
            {
                // With no saved setup, every version starts empty and SQLServer stays null, so
                // Refresh does nothing until a server is entered.
                Config2009r2 = new NAVsetup(NAVVersion.version2009R2);
                Config2013 = new NAVsetup(NAVVersion.version2013);
                Config2013r2 = new NAVsetup(NAVVersion.version2013r2);
                Config2015 = new NAVsetup(NAVVersion.version2015);
                Config2016 = new NAVsetup(NAVVersion.version2016);
            }
            return true;
        }

        public bool WriteSetup()
        {
            using (var isoStream = new IsolatedStorageFileStream("Setup.txt", FileMode.OpenOrCreate, isoStore))
            {
                using (var writer = new StreamWriter(isoStream))
                {
                    writer.WriteLine(SQLServer);

                    // Written with the invariant culture so that Int32.Parse in ReadSetup can read
                    // it back.
                    writer.WriteLine(Authentication.ToString(System.Globalization.CultureInfo.InvariantCulture));

                    writer.WriteLine(UserName);
                    // DataProtectionScope.CurrentUser binds the encrypted password to this Windows
                    // user, and ReadSetup reverses it with the same scope.
                    writer.WriteLine(Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(Password.Password), null, DataProtectionScope.CurrentUser)));

                    // The five setups are written in the same order ReadSetup reads them.
                    writer.WriteLine(Config2009r2.ConfigFile);
                    writer.WriteLine(Config2009r2.ServerFolder);
                    writer.WriteLine(Config2009r2.ClientFolder);

                    writer.WriteLine(Config2013.ConfigFile);
                    writer.WriteLine(Config2013.ServerFolder);
                    writer.WriteLine(Config2013.ClientFolder);

                    writer.WriteLine(Config2013r2.ConfigFile);
                    writer.WriteLine(Config2013r2.ServerFolder);
                    writer.WriteLine(Config2013r2.ClientFolder);

                    writer.WriteLine(Config2015.ConfigFile);
                    writer.WriteLine(Config2015.ServerFolder);
                    writer.WriteLine(Config2015.ClientFolder);

                    writer.WriteLine(Config2016.ConfigFile);
                    writer.WriteLine(Config2016.ServerFolder);
                    writer.WriteLine(Config2016.ClientFolder);
                }
            }
            return true;
        }

        private void ServerFolderSelect_OnClick(object sender, RoutedEventArgs e)
        {
            SelectServerFolder(Config2015);
        }

        private void ServerFolderSelect2009_OnClick(object sender, RoutedEventArgs e)
        {
            SelectServerFolder(Config2009r2);
        }

        private void ServerFolderSelect2013_OnClick(object sender, RoutedEventArgs e)
        {
            SelectServerFolder(Config2013);
        }

        private void ServerFolderSelect2016_OnClick(object sender, RoutedEventArgs e)
        {
            SelectServerFolder(Config2016);
        }

        private void ServerFolderSelect2013r2_OnClick(object sender, RoutedEventArgs e)
        {
            SelectServerFolder(Config2013r2);
        }

        private void SelectServerFolder(NAVsetup setup)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Select folder with NAV Service Tier executable",
                SelectedPath = setup.ServerFolder,
                ShowNewFolderButton = false
            };
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                setup.ServerFolder = dialog.SelectedPath;
            }
        }

        private void ClientFolderSelect_OnClick(object sender, RoutedEventArgs e)
        {
            SelectClientFolder(Config2015);
        }

        private void ClientFolderSelect2009_OnClick(object sender, RoutedEventArgs e)
        {
            SelectClientFolder(Config2009r2);
        }

        private void ClientFolderSelect2013_OnClick(object sender, RoutedEventArgs e)
        {
            SelectClientFolder(Config2013);
        }

        private void ClientFolderSelect2016_OnClick(object sender, RoutedEventArgs e)
        {
            SelectClientFolder(Config2016);
        }

        private void ClientFolderSelect2013r2_OnClick(object sender, RoutedEventArgs e)
        {
            SelectClientFolder(Config2013r2);
        }

        private void SelectClientFolder(NAVsetup setup)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog
            {
                Description = "Select folder with NAV Development Environment (FINSQL.EXE)",
                SelectedPath = setup.ClientFolder,
                ShowNewFolderButton = false
            };
            System.Windows.Forms.DialogResult result = dialog.ShowDialog();
            if (result == System.Windows.Forms.DialogResult.OK)
            {
                setup.ClientFolder = dialog.SelectedPath;
            }
        }

        private void RtcButton_OnClick(object sender, RoutedEventArgs e)
        {
            if (SelectedConfig == null)
            {
                MessageBox.Show("Please select a database of NAV 2009 R2 or later");
                return;
            }
            // A folder never set is null, and one cleared in the setup is empty.
            if (string.IsNullOrEmpty(SelectedConfig.ClientFolder))
            {
                MessageBox.Show("There is no client folder in the setup for " + SelectedConfig.VersionTxt);
                return;
            }

            var filename = SelectedConfig.ClientFolder + @"\Microsoft.Dynamics.Nav.Client.exe";
            // For example, port 1234 and instance Inst1 give an argument ending in
            // localhost:1234/Inst1//. Both values come from the settings file read by
            // LoadConfigFile.
            var args = @"DynamicsNAV://localhost:" + SelectedConfig.ClientServicePort + "/" + SelectedConfig.InstanceName + @"//";
            try
            {
                Process.Start(filename, args);
            }
            catch (Win32Exception exception)
            {
                MessageBox.Show(exception.Message, filename);
            }
        }

        private void FinSqlButton_OnClick(object sender, RoutedEventArgs e)
        {
            // After a refresh the list has no selection, though SelectedConfig is kept.
            if (SelectedConfig == null || DatabaseList.SelectedIndex == -1)
            {
                MessageBox.Show("Please select a database of NAV 2009 R2 or later");
                return;
            }
            if (string.IsNullOrEmpty(SelectedConfig.ClientFolder))
            {
                MessageBox.Show("There is no client folder in the setup for " + SelectedConfig.VersionTxt);
                return;
            }

            var filename = SelectedConfig.ClientFolder + @"\FINSQL.EXE";
            // For server SRV1 and database Demo this gives servername=SRV1,Database=Demo.
            var args = "servername=" + SQLServer + ",Database=" + ((NAVDB) DatabaseList.SelectedItem).Name;
            try
            {
                Process.Start(filename, args);
            }
            catch (Win32Exception exception)
            {
                MessageBox.Show(exception.Message, filename);
            }
        }

        private void DatabaseList_OnSelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
        {
            // While the tier is starting or running, any new selection is undone by restoring the
            // stored index. The code below then reloads the same setup.
            if (ServerIsStarting || ServerRunning)
            {
                DatabaseList.SelectedIndex = SelectedDatabaseIndex;
            }

            if (DatabaseList.SelectedIndex != -1)
            {
                SelectedDatabaseIndex = DatabaseList.SelectedIndex;
                var ServerImage = new BitmapImage();
                ServerImage.BeginInit();
                ServerImage.UriSource = new Uri("Images/server-start.jpg", UriKind.Relative);
                ServerImage.EndInit();
                ServerIcon.Source = ServerImage;
                
                // An Older database matches no case, so SelectedConfig keeps whatever value it had
                // before.
                switch (((NAVDB)DatabaseList.SelectedItem).Version)
                {
                    case NAVVersion.version2009R2:
                        SelectedConfig = Config2009r2;
                        break;
                    case NAVVersion.version2013:
                        SelectedConfig = Config2013;
                        break;
                    case NAVVersion.version2013r2:
                        SelectedConfig = Config2013r2;
                        break;
                    case NAVVersion.version2015:
                        SelectedConfig = Config2015;
                        break;
                    case NAVVersion.version2016:
                        SelectedConfig = Config2016;
                        break;
                }
                // Rereads the setup's config files, so InstanceName, ClientServicePort and
                // Settings match the current selection before a start or client launch.
                LoadConfigFile(SelectedConfig);

            }
            else 
            {
                // No selection, as after a Refresh replaces the list, shows the blurred server
                // image.
                var ServerImage = new BitmapImage();
                ServerImage.BeginInit();
                ServerImage.UriSource = new Uri("Images/server-blur.jpg", UriKind.Relative);
                ServerImage.EndInit();
                ServerIcon.Source = ServerImage;
            }
        }


        private void DatabaseList_OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A double click toggles the tier. Stopping goes through ShutdownServer directly on
            // the UI thread, which waits for the process to exit. A tier still starting is left
            // alone, as the server button does.
            if (ServerIsStarting)
            {
                return;
            }
            if (ServerRunning == false)
            { 
                ServerButton_OnClick(null, null);
            }
            else
            {
                ShutdownServer();
            }
        }

        private void Hyperlink_OnRequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            // The link's absolute URI is passed to Process.Start as the file name, and the event
            // is marked handled.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void EasterEgg_OnMouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }
    }
}
