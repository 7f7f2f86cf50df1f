/*
 * Runs the main settings window of a runtime agent that connects to an orchestrator, and keeps
 * that window mostly in the system tray. On load it copies the stored connection settings into the
 * text boxes and saves them with the current process id. It then loads the log settings or their
 * defaults, starts the connection through ConnectManager and hides the window. After that, a
 * background task polls the connection state every two seconds to update the status icon and show
 * tray balloons. The connect button pushes the edited fields into both LoadConfig.Config and
 * ConnectManager's config before reconnecting, and the other handlers validate and apply log
 * rotation settings, open the log folder and toggle the stored unlock-session flag.
 */
using AgentCore.Connect.Websocket;
using AgentCore.Model;
using AgentCore.Model.Context;
using AgentCore.Model.Map;
using AgentCore.Util;
using LoadConfig = AgentCore.Util.LoadConfig;
using MaterialDesignColors;
using MaterialDesignThemes.Wpf;
using NLog;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using WinForms = System.Windows.Forms;

namespace RuntimeLanneria.View
{
    public partial class Main : Window
    {
        private bool _lastDisconnected = true;

        /// <summary>
        /// Tray icon shared by the constructor, Show, Exit, WindowsHide, the status loop and the
        /// log save. Its Visible flag is turned off while the window is shown and back on whenever
        /// the window hides or a balloon must be shown.
        /// </summary>
        private readonly WinForms.NotifyIcon IconNotify = new WinForms.NotifyIcon();

        private Logger _logger = LogManager.GetCurrentClassLogger();
        
        /// <summary>
        /// Holds the text of the log level chosen in SelectMinLevels. SelectionChanged fills it,
        /// including when SelectLevel picks an item on load. It stays empty if no combo item
        /// matches the requested level.
        /// </summary>
        private string _selectedLevelLog = "";

        public Main()
        {
            InitializeComponent();

            PaletteHelper paletteHelper = new PaletteHelper();
            ITheme theme = paletteHelper.GetTheme();

            theme.SetPrimaryColor((Color)ColorConverter.ConvertFromString("#004F71"));
            theme.SetSecondaryColor((Color)ColorConverter.ConvertFromString("#FFFFFF"));
            theme.PrimaryMid = new ColorPair((Color)ColorConverter.ConvertFromString("#004F71"), Colors.White);

            paletteHelper.SetTheme(theme);

            // The icon path is relative, so it resolves against the process's current directory,
            // not the executable's folder.
            IconNotify.Icon = new System.Drawing.Icon(@"..\AgentView\icons\favicon.ico");
            IconNotify.Visible = true;
            IconNotify.ContextMenu = new WinForms.ContextMenu(
                new WinForms.MenuItem[] {
                    new WinForms.MenuItem("Show", Show),
                    new WinForms.MenuItem("Exit", Exit)
                }
            );

            IconNotify.DoubleClick += Show;

            // Defaults shown until Window_Loaded replaces them with the stored log settings or the
            // same defaults.
            DaysLog.Text = "7";
            SizeLog.Text = "500";

            WindowStartupLocation = WindowStartupLocation.CenterScreen;
        }

        /// <summary>
        /// Tray menu and double-click handler: restores the window from a hidden or minimized state
        /// and hides the tray icon while the window is visible.
        /// </summary>
        private void Show(object sender, EventArgs args)
        {
            Show();
            WindowState = WindowState.Normal;
            IconNotify.Text = "Lanneria - Runtime";
            IconNotify.Visible = false;
        }

        /// <summary>
        /// Kill ends the process at once after disconnecting. The window's normal closing path does
        /// not run.
        /// </summary>
        private void Exit(Object sender, EventArgs e)
        {
            _logger.Warn("Programa fechado pelo botão EXIT");
            IconNotify.Visible = false;
            ConnectManager.Instance.Disconnect();
            Process.GetCurrentProcess().Kill();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {

            PluginName.Text = LoadConfig.Config.Name;
            Host.Text = LoadConfig.Config.Host;
            Token.Text = LoadConfig.Config.TokenIntegration;
            Client.Text = LoadConfig.Config.ClientId;
            UrlBase.Text = LoadConfig.Config.UrlBase;

            PluginSettingsDto plugin = new PluginSettingsDto
            {
                ClientId = LoadConfig.Config.ClientId,
                Name = LoadConfig.Config.Name,
                Host = LoadConfig.Config.Host,
                TokenIntegration = LoadConfig.Config.TokenIntegration,
                UrlBase = LoadConfig.Config.UrlBase,
                StartupWithWindows = 0
            };
            try
            {
                // If reading the process id fails, ProcessId keeps the DTO's default value and
                // loading continues.
                plugin.ProcessId = Process.GetCurrentProcess().Id;
            }
            catch (Exception)
            {
            }

            ConfigsLoggerDto config = ConfigsLoggerContext.GetConfigLogByClientId(LoadConfig.Config.ClientId);

            if (config != null)
            {
                DaysLog.Text = config.LogDays.ToString();
                // LogSize is stored in bytes and shown in megabytes. For example, 524288000 /
                // 1048576.0 = 500 displays as "500".
                SizeLog.Text = (config.LogSize / 1048576.0).ToString();
                SelectLevel(config.Level);
            }
            else
            {
                DaysLog.Text = "7";
                SizeLog.Text = "500";
                SelectLevel("Info");
            }

            // Makes sure an advanced settings record exists for this client. A default one with
            // both flags false is written back when none is found, and the checkbox is ticked only
            // if the stored flag is set.
            if (LoadConfig.Config.ClientId != null)
            {
                PluginsAdvancedSettingsDto unlock = PluginsAdvancedSettings.GetPluginsAdvancedSettingsByClientId(LoadConfig.Config.ClientId);
                if (unlock == null)
                {
                    unlock = new PluginsAdvancedSettingsDto
                    {
                        ClientId = LoadConfig.Config.ClientId,
                        RunAsAdmin = false,
                        UnlockSession = false
                    };
                }
                PluginsAdvancedSettings.UpdatePluginsAdvancedSettings(unlock);
                if (unlock.UnlockSession)
                {
                    UnlockSession.IsChecked = true;
                }
            }

            PluginSettingsContext.Upsert(plugin);
            // Connect also hides the window, so after loading the application sits in the tray.
            Connect();

            // The polling loop never exits. Its body swallows every exception so a failed check
            // just waits for the next 2 second poll.
            new Task(() =>
            {
                while (true)
                {
                    try
                    {

                        // The loop only acts when IsDisconnected differs from the last value seen,
                        // so the status icon and balloon fire once per change, not every 2
                        // seconds. _lastDisconnected starts true, which matches the red
                        // "disconnected" icon, so a first poll that finds the manager connected
                        // turns it green.
                        if (_lastDisconnected != ConnectManager.Instance.IsDisconnected)
                        {
                            _lastDisconnected = ConnectManager.Instance.IsDisconnected;
                            var connected = !ConnectManager.Instance.IsDisconnected;

                            string status = connected ? "Conectado ao orquestrador" : "Perdeu conexão com o orquestrador";

                            // The loop runs off the UI thread, so the button tooltip and icon are
                            // changed through the dispatcher queue.
                            BtnStatus.Dispatcher.BeginInvoke(new Action(() =>
                            {
                                BtnStatus.ToolTip = status;
                                BtnStatusIcon.Kind = connected ? PackIconKind.WebcamCheck : PackIconKind.WebcamStop;
                                BtnStatusIcon.Foreground = connected ? Brushes.Green : Brushes.Red;
                            }), null);

                            if (!IconNotify.Visible)
                            {
                                IconNotify.Visible = true;
                            }

                            // The balloon is shown for 3000 ms with an info icon on connect and an
                            // error icon on loss.
                            IconNotify.ShowBalloonTip(3000, "Status", status,
                                connected ? WinForms.ToolTipIcon.Info : WinForms.ToolTipIcon.Error);
                        }

                    }
                    catch { }

                    Thread.Sleep(2000);
                }
            }).Start();
        }

        /// <summary>
        /// Starts the websocket connection, then stops and restarts the running-task monitor, and
        /// finally hides the window to the tray. Both the load path and the connect button reach
        /// the connection through this method.
        /// </summary>
        private void Connect()
        {
            ConnectManager.Instance.WsConnectStart();
            // Reinicia o monitor para pegar as configurações atualizadas
            ConnectManager.Instance.RunningTaskMonitorStop();
            ConnectManager.Instance.RunningTaskMonitorStart();
            WindowsHide();
        }

        private void BtnMonitor_Click(object sender, RoutedEventArgs e)
        {
            // Each click opens a new MainWindow instance.
            var mainWindow = new MainWindow();
            mainWindow.Show();
        }

        private void BtnMinimize_Click(object sender, RoutedEventArgs e)
        {
            WindowsHide();
        }

        /// <summary>
        /// Swaps in a freshly loaded tray icon and disposes the one it replaces, then shows the
        /// tray icon and hides the window.
        /// </summary>
        private void WindowsHide()
        {
            var previousIcon = IconNotify.Icon;
            IconNotify.Icon = new System.Drawing.Icon(@"..\AgentView\icons\favicon.ico");
            previousIcon?.Dispose();
            IconNotify.Visible = true;
            // The DoubleClick handler is removed before it is added, so one double click calls
            // Show once however often the window was hidden.
            IconNotify.DoubleClick -= Show;
            IconNotify.DoubleClick += Show;
            Hide();
        }
        /// <summary>
        /// Copies the edited fields into both LoadConfig.Config and ConnectManager's config,
        /// persists them with the process id, then reconnects through Connect.
        /// </summary>
        private void BtnConnect_Click(object sender, RoutedEventArgs e)
        {
            LoadConfig.Config.Name = PluginName.Text;
            LoadConfig.Config.Host = Host.Text;
            LoadConfig.Config.TokenIntegration = Token.Text;
            LoadConfig.Config.ClientId = Client.Text;
            if (UrlBase.Text.EndsWith("/"))
            {
                UrlBase.Text = UrlBase.Text.Remove(UrlBase.Text.Length - 1);
            }
            LoadConfig.Config.UrlBase = UrlBase.Text;

            ConnectManager.Instance.ConnectManagerConfig.Name = PluginName.Text;
            ConnectManager.Instance.ConnectManagerConfig.Host = Host.Text;
            ConnectManager.Instance.ConnectManagerConfig.TokenIntegration = Token.Text;
            ConnectManager.Instance.ConnectManagerConfig.ClientId = Client.Text;
            ConnectManager.Instance.ConnectManagerConfig.UrlBase = UrlBase.Text;

            PluginSettingsDto plugin = new PluginSettingsDto
            {
                ClientId = LoadConfig.Config.ClientId,
                Name = LoadConfig.Config.Name,
                Host = LoadConfig.Config.Host,
                TokenIntegration = LoadConfig.Config.TokenIntegration,
                UrlBase = LoadConfig.Config.UrlBase,
                StartupWithWindows = 0
            };
            try
            {
                plugin.ProcessId = Process.GetCurrentProcess().Id;
            }
            catch (Exception)
            {
            }

            PluginSettingsContext.Upsert(plugin);
            Connect();
        }

        /// <summary>
        /// Blocks typed text whose last character is not a digit, so the days box accepts only
        /// digits from the keyboard.
        /// </summary>
        private void DaysLog_PreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (!char.IsDigit(e.Text, e.Text.Length - 1))
            {
                e.Handled = true;
            }
        }

        /// <summary>
        /// "Dias" works as a placeholder: it is cleared on focus and put back when the box is left
        /// blank.
        /// </summary>
        private void DaysLog_GotFocus(object sender, RoutedEventArgs e)
        {
            if (DaysLog.Text == "Dias")
            {
                DaysLog.Text = "";
            }
        }

        private void DaysLog_LostFocus(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(DaysLog.Text))
            {
                DaysLog.Text = "Dias";
            }
        }

        /// <summary>
        /// Validates both fields as positive integers before asking for confirmation. The "Dias"
        /// placeholder fails int.TryParse and shows the invalid-days warning.
        /// </summary>
        private void BtnSaveConfig_Click(object sender, RoutedEventArgs e)
        {
            if (string.IsNullOrEmpty(DaysLog.Text) || string.IsNullOrEmpty(SizeLog.Text))
            {
                MessageBox.Show("Por favor, preencha todos os campos antes de salvar as configurações.", "Campos Vazios", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!int.TryParse(DaysLog.Text, out int days) || days <= 0)
            {
                MessageBox.Show("Por favor, insira um número válido e positivo para os dias de armazenamento do log.", "Dias Inválidos", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            if (!int.TryParse(SizeLog.Text, out int size) || size <= 0)
            {
                MessageBox.Show("Por favor, insira um número válido e positivo para o tamanho limite do log.", "Tamanho do Log Inválido", MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }

            var result = MessageBox.Show("Tem certeza que deseja salvar as configurações?", "Confirmação", MessageBoxButton.YesNo, MessageBoxImage.Question);

            if (result == MessageBoxResult.Yes)
            {
                // The long literal makes the multiplication run in 64 bits. For example, 3000 MB
                // gives 3145728000 bytes, which exceeds int.MaxValue (2147483647).
                long logSizeBytes = 1048576L * int.Parse(SizeLog.Text);
                int logDays = int.Parse(DaysLog.Text);

                ConfigsLoggerDto configDb = ConfigsLoggerContext.GetConfigLogByClientId(LoadConfig.Config.ClientId);
                ConfigsLoggerDto configNew = new ConfigsLoggerDto(LoadConfig.Config.ClientId, logSizeBytes, logDays, _selectedLevelLog);

                // Whether the values count as unchanged depends on ConfigsLoggerDto.Equals. If
                // they compare equal to the stored record, nothing is applied or saved.
                if (configNew.Equals(configDb))
                {
                    MessageBox.Show("Os novos valores são idênticos às configurações atuais.", "Nenhum Valor Alterado", MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                // The archive size and level go only to the "logfileAll" target, while the archive
                // days go to both "logfileAll" and "logfile". ApplyConfig runs after all the
                // setters.
                LogConfig.Initialize();
                LogConfig.SetArchiveAboveSize("logfileAll", logSizeBytes);
                LogConfig.SetMaxArchiveDays("logfileAll", logDays);
                LogConfig.SetMaxArchiveDays("logfile", logDays);
                LogConfig.SetLevel("logfileAll", LogLevel.FromString(_selectedLevelLog));
                LogConfig.ApplyConfig();

                ConfigsLoggerContext.UpdateConfigLog(configNew);

                // The tray icon is turned on if needed so the balloon can be shown while the
                // window is open.
                if (!IconNotify.Visible)
                {
                    IconNotify.Visible = true;
                }
                IconNotify.ShowBalloonTip(3000, "Status", "Configurações de log salva com sucesso!", WinForms.ToolTipIcon.Info);
            }
        }

        private void BtnFolderLog_Click(object sender, RoutedEventArgs e)
        {
            // The log folder is taken relative to the current working directory. Opening it with
            // UseShellExecute lets the shell show the folder.
            string folderPath = System.IO.Directory.GetCurrentDirectory() + "/log";

            if (System.IO.Directory.Exists(folderPath))
            {
                try
                {
                    Process.Start(new ProcessStartInfo()
                    {
                        FileName = folderPath,
                        UseShellExecute = true
                    });
                }
                catch (Exception ex)
                {
                    MessageBox.Show("Erro ao abrir a pasta de arquivos de log: " + ex.Message, "Erro", MessageBoxButton.OK, MessageBoxImage.Error);
                }
            }
            else
            {
                MessageBox.Show("A pasta não existe.", "Pasta não encontrado", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Selects the first combo item whose text exactly equals level, for example "Info". If
        /// nothing matches, the selection is left unchanged.
        /// </summary>
        private void SelectLevel(string level)
        {
            foreach (ComboBoxItem item in SelectMinLevels.Items)
            {
                if (item.Content.ToString() == level)
                {
                    SelectMinLevels.SelectedItem = item;
                    break;
                }
            }
        }

        private void SelectMinLevels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBoxItem selectedItem = (ComboBoxItem)((ComboBox)sender).SelectedItem;
            if (selectedItem != null)
            {
                _selectedLevelLog = selectedItem.Content.ToString();
            }
        }

        /// <summary>
        /// Flips the stored UnlockSession flag rather than copying the checkbox state, then sets
        /// the checkbox to the new value and saves the record. Nothing happens without a ClientId.
        /// </summary>
        private void UnlockSession_Checked(object sender, RoutedEventArgs e)
        {
            var checkbox = (CheckBox)sender;

            if (LoadConfig.Config.ClientId != null)
            {
                PluginsAdvancedSettingsDto unlock = PluginsAdvancedSettings.GetPluginsAdvancedSettingsByClientId(LoadConfig.Config.ClientId);
                if (unlock == null)
                {
                    unlock = new PluginsAdvancedSettingsDto
                    {
                        ClientId = LoadConfig.Config.ClientId,
                        RunAsAdmin = false,
                        UnlockSession = false
                    };
                }
                unlock.UnlockSession = !unlock.UnlockSession;
                checkbox.IsChecked = unlock.UnlockSession;
                PluginsAdvancedSettings.UpdatePluginsAdvancedSettings(unlock);
            }
        }
    }
}
