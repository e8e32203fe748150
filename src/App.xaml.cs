/*
 * Shows any unhandled UI-thread exception in a message box and marks it handled, so the
 * application keeps running instead of closing.
 */
using System;
using System.Windows;

namespace CbSimulator;

/// <summary>Application entry point (StartupUri is in App.xaml).</summary>
public partial class App : Application
{
    public App()
    {
        DispatcherUnhandledException += (_, e) =>
        {
            MessageBox.Show(e.Exception.ToString(), "CB Simulator – errore",
                MessageBoxButton.OK, MessageBoxImage.Error);
            e.Handled = true;
        };
    }
}
