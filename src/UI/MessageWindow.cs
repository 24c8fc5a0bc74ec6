/*
 * Builds a borderless modal dialog in code that shows a message with a single Close button. The
 * constructor uses the same window settings as the yes/no dialog but at a smaller size. It takes
 * the text brush and button style from Resources after UiStyle.Apply, and
 * UiStyle.CreateWindowShell wraps the layout as the window content. Show attaches the optional
 * owner, blocks until the dialog closes and gives back no result.
 */
using System.Windows;
using System.Windows.Controls;

namespace PointCloudGeoref.UI;

internal sealed class MessageWindow : Window
{
    public MessageWindow(string title, string message)
    {
        Title = title;
        Width = 520;
        Height = 240;
        WindowStartupLocation = WindowStartupLocation.CenterOwner;
        ResizeMode = ResizeMode.NoResize;
        WindowStyle = WindowStyle.None;
        // Transparency is only allowed together with WindowStyle.None.
        AllowsTransparency = true;
        Background = System.Windows.Media.Brushes.Transparent;
        ShowInTaskbar = false;
        UiStyle.Apply(this);

        var root = new StackPanel { Margin = new Thickness(18) };
        root.Children.Add(new TextBlock
        {
            Text = message,
            TextWrapping = TextWrapping.Wrap,
            Margin = new Thickness(0, 0, 0, 12),
            Foreground = (System.Windows.Media.Brush)Resources["RevitTextBrush"],
            FontSize = 16
        });

        var close = new Button
        {
            Content = "Close",
            Width = 90,
            HorizontalAlignment = System.Windows.HorizontalAlignment.Right,
            Margin = new Thickness(0, 4, 0, 0)
        };
        close.Style = (Style)Resources["SecondaryButtonStyle"];
        close.Click += (_, _) => { DialogResult = true; Close(); };
        root.Children.Add(close);
        Content = UiStyle.CreateWindowShell(title, this, root);
    }

    public static void Show(string title, string message, Window? owner = null)
    {
        var dialog = new MessageWindow(title, message);
        if (owner != null)
        {
            dialog.Owner = owner;
        }

        // The result is ignored because the dialog offers no choice.
        dialog.ShowDialog();
    }
}
