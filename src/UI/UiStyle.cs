/*
 * Builds the shared look of the plugin's windows. Apply puts light-theme brushes and two button
 * styles into a window's resources. CreateWindowShell wraps content in a rounded border with a
 * draggable header and a close button. FollowRevitTheme recolours those same brush objects for
 * Revit's theme. Apply must run first, because the shell, FollowRevitTheme and the windows look up
 * and cast the brushes it creates.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Autodesk.Revit.UI;
using Autodesk.Revit.UI.Events;

namespace PointCloudGeoref.UI
{
    /// <summary>Resources, window chrome and Revit theme following shared by every window.</summary>
    internal static class UiStyle
    {
        // Each brush the windows read, in Revit's light and dark themes.
        private static readonly (string Key, string Light, string Dark)[] Palette =
        {
            ("RevitBgBrush", "#FFFFFF", "#163451"),
            ("RevitControlBgBrush", "#EAF2FA", "#091725"),
            ("RevitBorderBrush", "#E3E7EB", "#1D4063"),
            ("RevitTextBrush", "#1B2631", "#F2F5F8"),
        };

        /// <summary>
        /// Each call makes new, unfrozen brushes for that window, so a later Color change recolours
        /// only that window's controls.
        /// </summary>
        public static void Apply(Window window)
        {
            foreach ((string key, string light, _) in Palette)
            {
                window.Resources[key] = new SolidColorBrush(Parse(light));
            }

            var accent = new SolidColorBrush(Parse("#0696D7"));
            // The primary style uses fixed colours and does not follow the theme.
            window.Resources["PrimaryButtonStyle"] = CreateButtonStyle(accent, Brushes.White, accent);
            // These dynamic resources resolve against the resources of the window that holds the
            // button.
            window.Resources["SecondaryButtonStyle"] = CreateButtonStyle(
                new DynamicResourceExtension("RevitControlBgBrush"),
                new DynamicResourceExtension("RevitTextBrush"),
                new DynamicResourceExtension("RevitBorderBrush"));
        }

        public static UIElement CreateWindowShell(string title, Window window, UIElement content)
        {
            var header = new Border
            {
                Background = (Brush)window.Resources["RevitControlBgBrush"],
                BorderBrush = (Brush)window.Resources["RevitBorderBrush"],
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(14, 10, 14, 10),
                CornerRadius = new CornerRadius(8, 8, 0, 0)
            };
            // DragMove is called only while the left button is down, because WPF's DragMove throws
            // otherwise.
            header.MouseLeftButtonDown += (_, e) => { if (e.ButtonState == MouseButtonState.Pressed) window.DragMove(); };

            var titleBlock = new TextBlock
            {
                Text = title,
                FontSize = 15,
                Foreground = (Brush)window.Resources["RevitTextBrush"],
                VerticalAlignment = VerticalAlignment.Center
            };
            var closeButton = new Button
            {
                Content = "×",
                Width = 26,
                Height = 26,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Foreground = (Brush)window.Resources["RevitTextBrush"],
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Padding = new Thickness(0)
            };
            closeButton.Click += (_, _) => window.Close();

            // The title takes the star column, and the close button sits in the auto-sized column
            // on the right.
            var headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(closeButton, 1);
            headerGrid.Children.Add(titleBlock);
            headerGrid.Children.Add(closeButton);
            header.Child = headerGrid;

            var root = new DockPanel();
            // The header is docked at the top, and the content, as the last child, fills the
            // remaining space.
            DockPanel.SetDock(header, Dock.Top);
            root.Children.Add(header);
            root.Children.Add(content);

            return new Border
            {
                Background = (Brush)window.Resources["RevitBgBrush"],
                BorderBrush = (Brush)window.Resources["RevitBorderBrush"],
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                SnapsToDevicePixels = true,
                Child = root
            };
        }

        /// <summary>
        /// Follows Revit's theme: now, and on each ThemeChanged until the window closes. The brushes
        /// that Apply put in are recoloured in place, since the windows read them once when built.
        /// </summary>
        public static void FollowRevitTheme(Window window, UIApplication application, Action<bool> onThemeChanged)
        {
            void ApplyTheme()
            {
                // The cast of each brush assumes Apply ran on this window. onThemeChanged receives
                // true for the dark theme.
                bool isDark = UIThemeManager.CurrentTheme == UITheme.Dark;
                foreach ((string key, string light, string dark) in Palette)
                {
                    ((SolidColorBrush)window.Resources[key]).Color = Parse(isDark ? dark : light);
                }
                onThemeChanged(isDark);
            }

            // The handler hands the work to the window's dispatcher.
            EventHandler<ThemeChangedEventArgs> themeChanged = (_, _) => window.Dispatcher.Invoke(ApplyTheme);
            // The current theme is applied once right away, before any change event arrives.
            ApplyTheme();
            application.ThemeChanged += themeChanged;
            // Unsubscribing on close stops the application's event from keeping a reference to the
            // closed window.
            window.Closed += (_, _) => application.ThemeChanged -= themeChanged;
        }

        private static Style CreateButtonStyle(object background, object foreground, object border)
        {
            var style = new Style(typeof(Button));
            style.Setters.Add(new Setter(Control.BackgroundProperty, background));
            style.Setters.Add(new Setter(Control.ForegroundProperty, foreground));
            style.Setters.Add(new Setter(Control.BorderBrushProperty, border));
            style.Setters.Add(new Setter(Control.PaddingProperty, new Thickness(10, 5, 10, 5)));
            return style;
        }

        /// <summary>
        /// A "#RRGGBB" string gives an opaque colour.
        /// </summary>
        private static Color Parse(string hex) => (Color)ColorConverter.ConvertFromString(hex);
    }
}
