/*
 * A small window, built in code, that asks for one text. Depending on Password it shows either a
 * plain TextBox or a PasswordBox. OK sets DialogResult to true, which closes the window when it
 * was opened with ShowDialog. Result reads whichever box is visible.
 */
using System.Windows;
using System.Windows.Controls;

namespace Mibelix.Syleno.Archiv
{
    /// <summary>
    /// Fragt einen Text ab, mit Password verdeckt (das Passwort eines Archivs); Result ist die
    /// Eingabe, DialogResult true nach OK.
    /// </summary>
    public class InputBox : Window
    {
        private readonly TextBox txt = new TextBox { Margin = new Thickness(0, 0, 0, 10) };
        private readonly PasswordBox pwd = new PasswordBox { Margin = new Thickness(0, 0, 0, 10) };

        public InputBox()
        {
            SizeToContent = SizeToContent.WidthAndHeight;
            ResizeMode = ResizeMode.NoResize;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            // Centred over the window held in Wizard.Global.Owner.
            Owner = Wizard.Global.Owner;
            Button btnOk = new Button { Content = "OK", MinWidth = 80, IsDefault = true, HorizontalAlignment = HorizontalAlignment.Right };
            // IsDefault lets Enter confirm as well as a click.
            btnOk.Click += (s, e) => DialogResult = true;
            StackPanel sp = new StackPanel { Margin = new Thickness(10), MinWidth = 250 };
            sp.Children.Add(txt);
            sp.Children.Add(pwd);
            sp.Children.Add(btnOk);
            Content = sp;
            // Starts in plain-text mode; set Password to true before showing the window to hide
            // the input.
            Password = false;
        }

        public bool Password
        {
            // The mode is read from the box visibility, so there is no separate field to keep in
            // step.
            get { return pwd.Visibility == Visibility.Visible; }
            set
            {
                pwd.Visibility = value ? Visibility.Visible : Visibility.Collapsed;
                txt.Visibility = value ? Visibility.Collapsed : Visibility.Visible;
            }
        }

        public string Result
        {
            // In password mode the text box is ignored, even if it holds text.
            get { return Password ? pwd.Password : txt.Text; }
        }
    }
}
