using System.IO;
using DraviNia.Services;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Navigation;
using Microsoft.UI.Windowing;
using WinRT.Interop;

namespace DraviNia;

/// <summary>
/// Provides application-specific behavior to supplement the default Application class.
/// </summary>
public partial class App : Application
{
    public static Window? MainWindow { get; private set; }
    private Window? _window;
    private readonly SingleInstanceService _singleInstance = new();

    /// <summary>
    /// Initializes the singleton application object. This is the first line of authored code
    /// executed, and as such is the logical equivalent of main() or WinMain().
    /// </summary>
    public App()
    {
        InitializeComponent();
        // Registered in the constructor so failures during OnLaunched are already logged.
        UnhandledException += App_UnhandledException;
        AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;
        TaskScheduler.UnobservedTaskException += TaskScheduler_UnobservedTaskException;
    }

    private static void App_UnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
    {
        WriteStartupCrashLog("XAML", e.Exception);
    }

    private static void CurrentDomain_UnhandledException(object sender, System.UnhandledExceptionEventArgs e)
    {
        // ExceptionObject need not be an Exception; the cast then yields null and the entry is
        // written without details.
        WriteStartupCrashLog("AppDomain", e.ExceptionObject as Exception);
    }

    private static void TaskScheduler_UnobservedTaskException(object? sender, UnobservedTaskExceptionEventArgs e)
    {
        WriteStartupCrashLog("TaskScheduler", e.Exception);
    }

    private static void WriteStartupCrashLog(string source, Exception? exception)
    {
        try
        {
            var folder = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                "DraviNia");
            Directory.CreateDirectory(folder);
            // Entries are appended, so the log keeps every crash across runs.
            File.AppendAllText(
                Path.Combine(folder, "startup-crash.log"),
                $"[{DateTimeOffset.Now:O}] {source}{Environment.NewLine}{exception}{Environment.NewLine}");
        }
        catch
        {
            // Logging must never hide the original failure.
        }
    }

    /// <summary>
    /// Invoked when the application is launched normally by the end user.
    /// </summary>
    protected override void OnLaunched(LaunchActivatedEventArgs args)
    {
        if (!_singleInstance.TryStartPrimary())
        {
            // Waited for, so the knock reaches the running copy before this process exits.
            SingleInstanceService.NotifyPrimaryAsync().GetAwaiter().GetResult();
            // Exit before any window is created, so a second launch never shows its own window and
            // leaves activation to the running copy.
            Environment.Exit(0);
            return;
        }

        _window = new MainWindow();
        MainWindow = _window;
        // Subscribed only after _window is set, so the handler always finds a window.
        _singleInstance.ActivationRequested += SingleInstance_ActivationRequested;
        _window.Closed += MainWindow_Closed;
        _window.Activate();
    }

    private void SingleInstance_ActivationRequested(object? sender, EventArgs e)
    {
        if (_window is MainWindow window)
        {
            // TryEnqueue runs the activation on the window's UI thread, which lets this handler be
            // raised from any thread.
            window.DispatcherQueue.TryEnqueue(window.ActivateFromExternalRequest);
        }
    }

    private void MainWindow_Closed(object sender, WindowEventArgs args)
    {
        // Detach before disposing so no activation request reaches a closed window.
        _singleInstance.ActivationRequested -= SingleInstance_ActivationRequested;
        _singleInstance.Dispose();
    }
}
