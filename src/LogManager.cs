/*
 * Central logger. Zaloguj appends timestamped lines to a per-session file. For critical entries it
 * also shows a tray balloon and e-mails the message, loading the SMTP settings on each such call.
 * InicjalizujLogowanieDoPliku must run first: it creates the log folder, deletes *.log files older
 * than 30 days and picks a new file name. Until then, or after ZakonczLogowanieDoPliku, nothing is
 * written to a file, though critical notifications still run. NotificationManager moves its tray
 * icon work to the WPF dispatcher and disposes the icon after the balloon times out.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;

namespace Nexo_Import_Towarow_XLS
{
    public static class LogManager
    {
        /// <summary>
        /// Null means file logging is off; Zaloguj checks this before every write.
        /// </summary>
        private static string? sciezkaPlikuLoga;

        public static string SciezkaDoLogow { get; private set; }

        /// <summary>
        /// Serialises appends from concurrent threads in this process so their lines don't
        /// interleave.
        /// </summary>
        private static readonly object _logLock = new object();

        private static readonly SmtpSettingsManager _smtpSettingsManager;
        private static readonly EmailSender _emailSender;

        /// <summary>
        /// Replaced by a new instance for every critical entry.
        /// </summary>
        private static NotificationManager? _notificationManager = null;

        public static string? SciezkaAktualnegoLogu => sciezkaPlikuLoga;

        /// <summary>
        /// At initialisation, log files last written more than this many days ago are deleted.
        /// </summary>
        private const int DniPrzechowywaniaLogow = 30;

        // Konstruktor statyczny do inicjalizacji ścieżki domyślnej
        static LogManager()
        {
            SciezkaDoLogow = Path.Combine(UstawieniaGlobalne.SciezkaDoDanych, "logi");
            // Creating the SmtpSettingsManager here also creates the data folder.
            _smtpSettingsManager = new SmtpSettingsManager();
            _emailSender = new EmailSender();
        }

        public static void InicjalizujLogowanieDoPliku(string prefix = "Log")
        {
            try
            {
                Directory.CreateDirectory(SciezkaDoLogow);
                // Cleanup runs on every initialisation, before the new session's file exists.
                WyczyscStareLogi();

                // The name has one-second resolution: prefix "Log" at 14:05:09 gives
                // Log_<date>_14-05-09.log, so two initialisations with the same prefix in the same
                // second share a file.
                string nazwaPliku = $"{prefix}_{DateTime.Now:yyyy-MM-dd_HH-mm-ss}.log";
                sciezkaPlikuLoga = Path.Combine(SciezkaDoLogow, nazwaPliku);

                Zaloguj($"--- Rozpoczęto logowanie (Tryb: {prefix}) ---", false, null);
            }
            catch (Exception ex)
            {
                // The Windows event log is the fallback when setting up the folder or file fails;
                // file logging then stays off.
                EventLog.WriteEntry("Application", $"Błąd krytyczny loggera Nexo_Eksporter_Stanow_XLS: Nie można utworzyć pliku logu: {ex.Message}", EventLogEntryType.Error);
                sciezkaPlikuLoga = null;
            }
        }

        public static void ZakonczLogowanieDoPliku()
        {
            sciezkaPlikuLoga = null; // Resetuj, aby kolejne wywołania InicjalizujLogowanieDoPliku wiedziały, że mogą się zalogować
        }

        private static void WyczyscStareLogi()
        {
            try
            {
                if (!Directory.Exists(SciezkaDoLogow))
                {
                    return;
                }

                DateTime granicaCzasowa = DateTime.Now.AddDays(-DniPrzechowywaniaLogow);
                foreach (var plik in Directory.GetFiles(SciezkaDoLogow, "*.log"))
                {
                    // A failure on one file, such as a locked file, is ignored so the remaining
                    // files are still checked.
                    try
                    {
                        if (File.GetLastWriteTime(plik) < granicaCzasowa)
                        {
                            File.Delete(plik);
                        }
                    }
                    catch { }
                }
            }
            catch { }
        }

        public static void Zaloguj(string wiadomosc, bool isCritical = false, Exception? ex = null)
        {
            SmtpSettings settings;
            // pelnaWiadomosc (timestamp plus exception text) becomes the e-mail body.
            // wiadomoscDoPowiadomien is the text written to the file and gains a banner when
            // critical. The bare wiadomosc goes to the balloon.
            string pelnaWiadomosc = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {wiadomosc}";

            string wiadomoscDoPowiadomien = wiadomosc;

            if (ex != null)
            {
                pelnaWiadomosc += Environment.NewLine + "Szczegóły: " + ex.Message;
                wiadomoscDoPowiadomien += Environment.NewLine + "Szczegóły: " + ex.Message;
            }
            if (isCritical)
            {
                // The banner replaces the file text with the full timestamped message, which
                // already carries the exception detail added above.
                wiadomoscDoPowiadomien = $"!!! BŁĄD KRYTYCZNY !!! {Environment.NewLine}{pelnaWiadomosc}";
            }

            // 1. Zapis do pliku
            if (!string.IsNullOrEmpty(sciezkaPlikuLoga))
            {
                try
                {
                    string logString = $"{DateTime.Now:yyyy-MM-dd HH:mm:ss.fff} | {wiadomoscDoPowiadomien}{Environment.NewLine}";
                    lock (_logLock)
                    {
                        // File.AppendAllText creates the file on its first write, so the file
                        // appears only with the first entry.
                        File.AppendAllText(sciezkaPlikuLoga, logString);
                    }
                }
                catch (Exception)
                {
                    // Cichy błąd zapisu do logu pliku
                }
            }

                    // 2. Działanie powiadomień w przypadku krytycznych błędów
                    if (isCritical)
                    {
                        try 
                        {
                            // A new tray helper is made for each critical entry; it disposes its
                            // own icon after the balloon's grace period.
                            _notificationManager = new NotificationManager();
                            _notificationManager.ShowNotification("Błąd eksportera stanów do Subiekta nexo PRO", wiadomosc, System.Windows.Forms.ToolTipIcon.Error);
                        }
                        catch (Exception nmEx)
                        {
                            // The nested call is non-critical, so a failing notification cannot
                            // recurse into another notification or e-mail.
                            Zaloguj("BŁĄD: Nie można pokazać powiadomienia systemowego: " + nmEx.Message, false, nmEx);
                        }

                        try
                        {
                            // Settings are re-read from disk on each critical entry. A missing or
                            // unreadable file yields defaults with IsEnabled false, so
                            // SendEmailAsync returns without sending.
                            settings = _smtpSettingsManager.Load();
                            // Task.Run moves the send to a thread-pool thread before the caller
                            // blocks. GetResult then waits and rethrows the original exception
                            // rather than an AggregateException.
                            Task.Run(async () => await _emailSender.SendEmailAsync(
                                settings, 
                                "Błąd - Log z eksportera stanów do Subiekta nexo PRO", 
                                pelnaWiadomosc,
                                forceSend: false
                            )).GetAwaiter().GetResult();

                            Zaloguj("INFO: Wysłano e-mail z powiadomieniem o błędzie krytycznym na adres: " + settings.RecipientEmail);
                        }
                        catch (Exception emailEx)
                        {
                            // Bardziej szczegółowe logowanie wewnętrznego błędu e-mail
                            var innerEx = emailEx.InnerException ?? emailEx;
                            // When an inner exception exists, it is logged instead of the outer
                            // exception.
                            Zaloguj("BŁĄD: Nie można wysłać e-maila: " + innerEx.Message, false, innerEx);
                        }
                    }
                }
            }

            /// <summary>
            /// Zarządza powiadomieniami systemowymi w formie okienka (Balloon Tip).
            /// </summary>
            public class NotificationManager
            {
                /// <summary>
                /// Created and used on the dispatcher thread; set to null once disposed.
                /// </summary>
                private NotifyIcon? _notifyIcon;

                public NotificationManager()
                {
                    // Kluczowe: zapewnienie, że NotifyIcon jest tworzony w wątku UI
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        _notifyIcon = new NotifyIcon();
                        
                        // The icon comes from an application resource; when the lookup returns
                        // null, the system error icon is used instead.
                        var iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ikonka2.ico"));
                        
                        if (iconStream != null)
                        {
                            _notifyIcon.Icon = new System.Drawing.Icon(iconStream.Stream);
                            // The stream is disposed after the Icon has been built from it.
                            iconStream.Stream.Dispose();
                        }
                        else
                        {
                            _notifyIcon.Icon = System.Drawing.SystemIcons.Error;
                        }
                        
                        // The icon stays hidden until ShowNotification makes it visible for the
                        // balloon.
                        _notifyIcon.Visible = false;
                    });
                }

                /// <summary>
                /// Wyświetla powiadomienie systemowe (Balloon Tip).
                /// </summary>
                /// <param name="title">Tytuł powiadomienia.</param>
                /// <param name="message">Treść powiadomienia (będzie skrócona).</param>
                /// <param name="iconType">Typ ikony: Error, Warning, Info, None.</param>
                public void ShowNotification(string title, string message, System.Windows.Forms.ToolTipIcon iconType = System.Windows.Forms.ToolTipIcon.Error)
                {
                    const int BALLOON_TIMEOUT_MS = 5000;
                    const double DISPATCHER_GRACE_PERIOD_SECONDS = 6.0;
                    const int MAX_MESSAGE_LENGTH = 200;

                    // Skracamy wiadomość do sensownego limitu (200 znaków wyświetlane w balionie)
                    string shortMessage = message.Length > MAX_MESSAGE_LENGTH ? message.Substring(0, MAX_MESSAGE_LENGTH) + "..." : message;

                    // Kluczowe: wykonanie operacji w wątku UI
                    System.Windows.Application.Current.Dispatcher.Invoke(() =>
                    {
                        _notifyIcon!.Visible = true;
                        
                        // Czas w milisekundach, przez który okienko jest widoczne (standardowo 5000ms)
                        _notifyIcon.ShowBalloonTip(BALLOON_TIMEOUT_MS, title, shortMessage, iconType);
                        
                        // The timer fires after 6 s, one second past the 5 s balloon timeout. It
                        // then hides the tray icon and disposes both it and its Icon so the tray
                        // entry doesn't linger.
                        DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromSeconds(DISPATCHER_GRACE_PERIOD_SECONDS) };
                        timer.Tick += (sender, args) => 
                        {
                            _notifyIcon.Visible = false;
                            ((DispatcherTimer)sender).Stop();
                            
                            if (_notifyIcon != null)
                            {
                                // The icon loaded from the resource is freed with the tray icon.
                                System.Drawing.Icon? ikona = _notifyIcon.Icon;
                                _notifyIcon.Dispose();
                                ikona?.Dispose();
                                _notifyIcon = null;
                            }
                        };
                        timer.Start();
                    });
                }
                
                // Finalizer na wszelki wypadek
                ~NotificationManager()
                {
                    // Disposes the tray icon in instances whose timer never fired.
                    NotifyIcon? disposableIcon = _notifyIcon;
                    disposableIcon?.Dispose();
                }
            }
}
