using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace Mibelix.Syleno.Option
{
    /// <summary>
    /// Fortschrittsfenster für lange Vorgänge, die im Vordergrund laufen: Progress und Text
    /// lassen das Fenster sofort neu zeichnen; mit Abbrechen-Knopf meldet es Cancel.
    /// </summary>
    public class MibelixProgress : Window
    {
        public delegate void CancelEventHandler();
        public event CancelEventHandler Cancel;

        private readonly TextBlock tbText = new TextBlock { TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 8) };
        private readonly ProgressBar pbProgress = new ProgressBar { Height = 18, Minimum = 0, Maximum = 100 };
        private readonly Button cmdCancel = new Button { Content = "Abbrechen", MinWidth = 80, HorizontalAlignment = HorizontalAlignment.Right, Margin = new Thickness(0, 8, 0, 0) };

        public MibelixProgress()
        {
            SizeToContent = SizeToContent.Height;
            Width = 400;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.ToolWindow;
            // WPF throws if Owner is set to a window that has not been shown, so a hidden Besitzer
            // is skipped and the window centers on the screen.
            if (frmMeldung.Besitzer != null && frmMeldung.Besitzer.IsVisible)
            {
                Owner = frmMeldung.Besitzer;
                WindowStartupLocation = WindowStartupLocation.CenterOwner;
            }
            else WindowStartupLocation = WindowStartupLocation.CenterScreen;
            StackPanel sp = new StackPanel { Margin = new Thickness(12) };
            sp.Children.Add(tbText);
            sp.Children.Add(pbProgress);
            sp.Children.Add(cmdCancel);
            Content = sp;
            cmdCancel.Click += (s, e) =>
            {
                // Disabled on the first click, so Cancel fires at most once per window.
                cmdCancel.IsEnabled = false;
                if (Cancel != null) Cancel();
            };
        }

        public MibelixProgress(string sTitel, string sText) : this(sTitel, sText, false)
        {
        }

        public MibelixProgress(string sTitel, string sText, bool bCancel) : this()
        {
            Title = sTitel;
            // The Text setter calls Aktualisieren, which does nothing until the window is visible.
            Text = sText;
            cmdCancel.Visibility = bCancel ? Visibility.Visible : Visibility.Collapsed;
        }

        public void Show(string sTitel, string sText, bool bCancel)
        {
            Title = sTitel;
            Text = sText;
            cmdCancel.Visibility = bCancel ? Visibility.Visible : Visibility.Collapsed;
            Show();
            // Forces one render right after Show, so the content appears before the caller's long
            // work goes on.
            Aktualisieren();
        }

        public string Text
        {
            get { return tbText.Text; }
            set
            {
                tbText.Text = value;
                Aktualisieren();
            }
        }

        /// <summary>
        /// Prozent, 0 bis 100.
        /// </summary>
        public double Progress
        {
            get { return pbProgress.Value; }
            set
            {
                pbProgress.Value = value;
                Aktualisieren();
            }
        }

        private void Aktualisieren()
        {
            // Invoking an empty action at Background priority runs all waiting work of higher
            // priority first, including layout, rendering and input. The window repaints, and a
            // Cancel click gets through, while the caller holds the UI thread.
            if (IsVisible) Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
        }
    }
}
