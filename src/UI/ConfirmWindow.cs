/*
 * Builds a borderless modal Yes/No dialog in code and turns the user's choice into a bool. The
 * constructor lays out a wrapped message above two right-aligned buttons and takes its text brush
 * and button styles from the window's Resources after UiStyle.Apply has run.
 * UiStyle.CreateWindowShell then wraps that layout as the window content. Show sets the optional
 * owner before opening the dialog modally.
 */
using System.Windows;
using System.Windows.Controls;

namespace PointCloudGeoref.UI;

internal sealed class ConfirmWindow : Window
{
    public ConfirmWindow(string title, string message)
    {
        Title = title;
        Width = 560;
        Height = 330;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        WindowStyle = WindowStyle.None;
        // WPF only allows a transparent window when WindowStyle is None, so these two settings
        // must go together.
        AllowsTransparency = true;
        Background = System.Windows.Media.Brushes.Transparent;
        ShowInTaskbar = false;
        UiStyle.Apply(this);

        var root = new StackPanel { Margin = new Thickness(18) };
        root.Children.Add(new TextBlock
        {
            Text = message,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 16),
            Foreground = (System.Windows.Media.Brush)Resources["RevitTextBrush"],
            FontSize = 16
        });

        var actions = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = System.Windows.HorizontalAlignment.Right };
        var yes = new Button { Content = "Yes", Width = 90, Margin = new Thickness(0, 0, 8, 0) };
        yes.Style = (Style)Resources["PrimaryButtonStyle"];
        // Setting DialogResult is what makes Show return true.
        yes.Click += (_, _) => { DialogResult = true; Close(); };
        var no = new Button { Content = "No", Width = 90 };
        no.Style = (Style)Resources["SecondaryButtonStyle"];
        no.Click += (_, _) => { DialogResult = false; Close(); };
        actions.Children.Add(yes);
        actions.Children.Add(no);
        root.Children.Add(actions);
        Content = UiStyle.CreateWindowShell(title, this, root);
    }

    public static bool Show(string title, string message, Window? owner = null)
    {
        var dialog = new ConfirmWindow(title, message);
        if (owner != null)
        {
            dialog.Owner = owner;
        }

        // ShowDialog returns a nullable bool, so closing the window any way other than Yes gives
        // false.
        return dialog.ShowDialog() == true;
    }
}
