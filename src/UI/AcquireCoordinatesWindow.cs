/*
 * A borderless WPF dialog hosted in Revit shows the model's current coordinates, lets the user
 * pick a point cloud and compute its coordinates, then applies X/Y, Z and the coordinate system
 * selectively. All model access is deferred: each operation hands a lambda to the shared
 * eventHandler with SetAction and then raises externalEvent, so the work runs later in Revit's API
 * context. Results come back to the window's controls through Dispatcher.Invoke. A successful
 * acquire stores CalculatedCoordinate, CalculatedSystem and CalculatedSource and enables Apply and
 * OK. Apply without closing then re-reads the current coordinates through the same handler.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PointCloudGeoref.Commands;
using PointCloudGeoref.Core;

namespace PointCloudGeoref.UI
{
    /// <summary>
    /// Builds its whole visual tree in code in the constructor, with no XAML, and keeps references
    /// only to the controls that later methods or the theme callback change.
    /// </summary>
    internal sealed class AcquireCoordinatesWindow : Window
    {
        /// <summary>
        /// Used for the point cloud pick and for following the Revit theme; document is the model
        /// that every read and apply below targets.
        /// </summary>
        private readonly ExternalCommandData commandData;
        private readonly Document document;
        private readonly TextBlock currentCoordsText;
        private readonly TextBlock currentSystemText;
        private readonly TextBlock acquiredCoordsText;
        private readonly TextBlock acquiredSystemText;
        private readonly CheckBox applyXYCheck;
        private readonly CheckBox applyZCheck;
        private readonly CheckBox applySystemCheck;
        private readonly TextBox reportText;
        private readonly Button acquireButton;
        private readonly Button applyButton;
        private readonly Button okButton;
        private readonly Button cancelButton;
        /// <summary>
        /// These two work as a pair: the handler receives the action to run, and raising the event
        /// asks Revit to run it.
        /// </summary>
        private readonly ExternalEvent externalEvent;
        private readonly RevitEventHandler eventHandler;
        /// <summary>
        /// Not readonly and kept as fields so the theme callback at the end of the constructor can
        /// recolor these two panels.
        /// </summary>
        private Border currentPanel;
        private Border acquiredPanel;
        private Border rootBorder;

        /// <summary>
        /// Null until an acquire succeeds; set only inside the Dispatcher callback of that acquire,
        /// and read again when a deferred apply runs.
        /// </summary>
        public XYZ? CalculatedCoordinate { get; private set; }
        public string? CalculatedSystem { get; private set; }
        public string? CalculatedSource { get; private set; }

        public AcquireCoordinatesWindow(ExternalCommandData commandData, Document document, ExternalEvent externalEvent, RevitEventHandler eventHandler)
        {
            // Every dependency is required; a null argument fails construction before any UI is
            // built.
            this.commandData = commandData ?? throw new ArgumentNullException(nameof(commandData));
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.externalEvent = externalEvent ?? throw new ArgumentNullException(nameof(externalEvent));
            this.eventHandler = eventHandler ?? throw new ArgumentNullException(nameof(eventHandler));

            Title = "Acquire Coordinates";
            Width = 760;
            Height = 720;
            MinWidth = 620;
            MinHeight = 520;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            WindowStyle = WindowStyle.None;
            // WPF only allows AllowsTransparency when WindowStyle is None, and the transparent
            // background lets the rounded corners of rootBorder show instead of a square window
            // frame.
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;

            // Runs before every Resources[...] lookup below, which read brush and style keys from
            // this window's resource dictionary.
            UiStyle.Apply(this);

            // We'll store panel references so we can recolor them when the theme changes.
            // We'll wrap content in a Border for rounded corners and custom drag frame.
            rootBorder = new Border
            {
                Background = (Brush)Resources["RevitBgBrush"],
                BorderBrush = (Brush)Resources["RevitBorderBrush"],
                BorderThickness = new Thickness(1),
                CornerRadius = new CornerRadius(8),
                Padding = new Thickness(0),
                SnapsToDevicePixels = true
            };

            // Row 0 holds the custom header and row 1 the scrolling-free content stack, which
            // takes all remaining height.
            var root = new Grid();
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto }); // Title bar
            root.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) }); // Rest
            root.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });

            // --- Custom Title Bar with drag and rounding ---
            var headerBorder = new Border
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EAF2FA")),
                BorderBrush = (Brush)Resources["RevitBorderBrush"],
                BorderThickness = new Thickness(0, 0, 0, 1),
                Padding = new Thickness(14, 10, 14, 10),
                CornerRadius = new CornerRadius(8, 8, 0, 0)
            };
            // Stands in for the native title bar that WindowStyle.None removes; DragMove is only
            // valid while the left button is down, hence the ButtonState check.
            headerBorder.MouseLeftButtonDown += (_, e) => { if (e.ButtonState == System.Windows.Input.MouseButtonState.Pressed) DragMove(); };

            var titleBlock = new TextBlock
            {
                Text = "Acquire Coordinates",
                FontSize = 15,
                Foreground = (Brush)Resources["RevitTextBrush"],
                VerticalAlignment = VerticalAlignment.Center
            };

            var closeButton = new Button
            {
                Content = "×",
                Width = 26,
                Height = 26,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Foreground = (Brush)Resources["RevitTextBrush"],
                FontSize = 18,
                FontWeight = FontWeights.Bold,
                Padding = new Thickness(0)
            };
            // Closing here applies nothing; any acquired values stay on the Calculated properties
            // for a caller that reads them after the window closes.
            closeButton.Click += (_, _) => Close();

            var headerGrid = new Grid();
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            headerGrid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
            Grid.SetColumn(titleBlock, 0);
            Grid.SetColumn(closeButton, 1);
            headerGrid.Children.Add(titleBlock);
            headerGrid.Children.Add(closeButton);
            headerBorder.Child = headerGrid;
            // --- End Custom Title Bar ---

            var content = new StackPanel
            {
                Margin = new Thickness(18),
                Orientation = Orientation.Vertical
            };

            var currentHeader = new TextBlock
            {
                Text = "Current Revit model coordinates",
                Margin = new Thickness(0, 0, 0, 8),
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)Resources["RevitTextBrush"]
            };

            // Starts with the light-theme colour, the same value the theme callback uses when
            // isDark is false.
            currentPanel = new Border
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#FFFFFF")),
                BorderBrush = (Brush)Resources["RevitBorderBrush"],
                BorderThickness = new Thickness(1),
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 12)
            };

            var currentStack = new StackPanel();
            var currentCoordsLabel = new TextBlock
            {
                Text = "Coordinates:",
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6),
                Foreground = (Brush)Resources["RevitTextBrush"]
            };
            // Placeholder shown until the deferred read queued by RefreshCurrentCoordinates fills
            // it in; if that read fails the placeholder stays.
            currentCoordsText = new TextBlock
            {
                Text = "Fetching...",
                Foreground = (Brush)Resources["RevitTextBrush"],
                TextWrapping = TextWrapping.Wrap,
                FontSize = 14
            };
            var currentSysLabel = new TextBlock
            {
                Text = "System:",
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 10, 0, 4),
                Foreground = (Brush)Resources["RevitTextBrush"]
            };
            currentSystemText = new TextBlock
            {
                Text = "Fetching...",
                Foreground = (Brush)Resources["RevitTextBrush"],
                TextWrapping = TextWrapping.Wrap,
                FontSize = 13
            };

            currentStack.Children.Add(currentCoordsLabel);
            currentStack.Children.Add(currentCoordsText);
            currentStack.Children.Add(currentSysLabel);
            currentStack.Children.Add(currentSystemText);
            currentPanel.Child = currentStack;

            var acquiredHeader = new TextBlock
            {
                Text = "Acquired point cloud coordinates",
                Margin = new Thickness(0, 0, 0, 8),
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)Resources["RevitTextBrush"]
            };

            // Starts with the light-theme colour, the same value the theme callback uses when
            // isDark is false.
            acquiredPanel = new Border
            {
                Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString("#EAF2FA")),
                BorderBrush = (Brush)Resources["RevitBorderBrush"],
                BorderThickness = new Thickness(1),
                Padding = new Thickness(12),
                Margin = new Thickness(0, 0, 0, 12)
            };

            var acquiredStack = new StackPanel();
            var acquiredCoordsLabel = new TextBlock
            {
                Text = "Coordinates:",
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 0, 0, 6),
                Foreground = (Brush)Resources["RevitTextBrush"]
            };
            acquiredCoordsText = new TextBlock
            {
                Text = "Not acquired yet",
                Foreground = (Brush)Resources["RevitTextBrush"],
                TextWrapping = TextWrapping.Wrap,
                FontSize = 14
            };
            var acquiredSysLabel = new TextBlock
            {
                Text = "System:",
                FontWeight = FontWeights.SemiBold,
                Margin = new Thickness(0, 10, 0, 4),
                Foreground = (Brush)Resources["RevitTextBrush"]
            };
            acquiredSystemText = new TextBlock
            {
                Text = "Not selected",
                Foreground = (Brush)Resources["RevitTextBrush"],
                TextWrapping = TextWrapping.Wrap,
                FontSize = 13
            };

            acquiredStack.Children.Add(acquiredCoordsLabel);
            acquiredStack.Children.Add(acquiredCoordsText);
            acquiredStack.Children.Add(acquiredSysLabel);
            acquiredStack.Children.Add(acquiredSystemText);
            acquiredPanel.Child = acquiredStack;

            var checkBoxStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                Margin = new Thickness(0, 0, 0, 12)
            };

            // All three options start checked; their state is read only when Apply or OK is
            // clicked, so changes made after acquiring still count.
            applyXYCheck = new CheckBox
            {
                Content = "Apply X/Y Coordinates",
                IsChecked = true,
                Margin = new Thickness(0, 0, 16, 0),
                Foreground = (Brush)Resources["RevitTextBrush"]
            };

            applyZCheck = new CheckBox
            {
                Content = "Apply Z (Elevation)",
                IsChecked = true,
                Margin = new Thickness(0, 0, 16, 0),
                Foreground = (Brush)Resources["RevitTextBrush"]
            };

            applySystemCheck = new CheckBox
            {
                Content = "Apply Coordinate System",
                IsChecked = true,
                Foreground = (Brush)Resources["RevitTextBrush"]
            };

            checkBoxStack.Children.Add(applyXYCheck);
            checkBoxStack.Children.Add(applyZCheck);
            checkBoxStack.Children.Add(applySystemCheck);

            var reportHeader = new TextBlock
            {
                Text = "Information and report",
                Margin = new Thickness(0, 0, 0, 8),
                FontWeight = FontWeights.SemiBold,
                Foreground = (Brush)Resources["RevitTextBrush"]
            };

            // Read-only multi-line log: an acquire replaces its text, and a successful apply
            // prepends a status line to it.
            reportText = new TextBox
            {
                Height = 120,
                Margin = new Thickness(0, 0, 0, 12),
                Background = (Brush)Resources["RevitControlBgBrush"],
                Foreground = (Brush)Resources["RevitTextBrush"],
                BorderBrush = (Brush)Resources["RevitBorderBrush"],
                BorderThickness = new Thickness(1),
                AcceptsReturn = true,
                TextWrapping = TextWrapping.Wrap,
                IsReadOnly = true,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
                Text = "Acquire a point cloud to populate the coordinate values and report."
            };

            var buttonStack = new StackPanel
            {
                Orientation = Orientation.Horizontal,
                HorizontalAlignment = HorizontalAlignment.Right
            };

            acquireButton = new Button { Content = "Acquire", Width = 90, Margin = new Thickness(0, 0, 8, 0) };
            // Apply and OK stay disabled until an acquire produces a result;
            // ApplyCurrentCoordinate still checks CalculatedCoordinate itself.
            applyButton = new Button { Content = "Apply", Width = 90, Margin = new Thickness(0, 0, 8, 0), IsEnabled = false };
            okButton = new Button { Content = "OK", Width = 90, Margin = new Thickness(0, 0, 8, 0), IsEnabled = false };
            cancelButton = new Button { Content = "Cancel", Width = 90 };

            // Styling for buttons
            acquireButton.Style = (Style)Resources["PrimaryButtonStyle"];
            applyButton.Style = (Style)Resources["SecondaryButtonStyle"];
            okButton.Style = (Style)Resources["PrimaryButtonStyle"];
            cancelButton.Style = (Style)Resources["SecondaryButtonStyle"];

            // Apply and OK share one method and differ only in whether the window closes after a
            // successful apply.
            acquireButton.Click += (_, _) => AcquireFromSelectedPointCloud();
            applyButton.Click += (_, _) => ApplyCurrentCoordinate(closeOnSuccess: false);
            okButton.Click += (_, _) => ApplyCurrentCoordinate(closeOnSuccess: true);
            cancelButton.Click += (_, _) => Close();

            buttonStack.Children.Add(acquireButton);
            buttonStack.Children.Add(applyButton);
            buttonStack.Children.Add(okButton);
            buttonStack.Children.Add(cancelButton);

            content.Children.Add(currentHeader);
            content.Children.Add(currentPanel);
            content.Children.Add(acquiredHeader);
            content.Children.Add(acquiredPanel);
            content.Children.Add(checkBoxStack);
            content.Children.Add(reportHeader);
            content.Children.Add(reportText);
            content.Children.Add(buttonStack);

            Grid.SetRow(headerBorder, 0);
            Grid.SetRow(content, 1);
            root.Children.Add(headerBorder);
            root.Children.Add(content);

            rootBorder.Child = root;
            Content = rootBorder;

            // Queues the first read of the model's current coordinates; the text boxes show
            // "Fetching..." until Revit runs it.
            RefreshCurrentCoordinates();

            // Apply the theme now and follow its changes
            UiStyle.FollowRevitTheme(this, commandData.Application, isDark => {
                // Update theme-specific colors for panels
                if (currentPanel != null)
                {
                    // For example, a dark theme gives the current panel a #163451 background, and
                    // a light theme gives it #FFFFFF.
                    currentPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#163451" : "#FFFFFF"));
                    currentPanel.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#1D4063" : "#E3E7EB"));
                }
                if (acquiredPanel != null)
                {
                    // The acquired panel uses a darker fill than the current panel in dark mode,
                    // #091725 against #163451, while both panels share the same border colour.
                    acquiredPanel.Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#091725" : "#EAF2FA"));
                    acquiredPanel.BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(isDark ? "#1D4063" : "#E3E7EB"));
                }
            });
        }

        /// <summary>
        /// Reads the model's current coordinate and system in Revit's context and writes them into
        /// the top panel; it is called on open and after each Apply that keeps the window open.
        /// </summary>
        private void RefreshCurrentCoordinates()
        {
            eventHandler.SetAction(app =>
            {
                // Any exception is swallowed, so a failed read leaves the panel showing its
                // previous text or the "Fetching..." placeholder.
                try
                {
                    CurrentCoordinateData currentData = AcquireCoordinatesCommand.GetCurrentCoordinateData(document);
                    // The action runs in Revit's context, so the WPF controls are updated through
                    // the window's Dispatcher rather than touched directly.
                    Dispatcher.Invoke(() =>
                    {
                        // "G17" with the invariant culture writes every digit needed to round-trip
                        // the double and always uses a dot as the decimal separator; for example,
                        // 0.1 prints as 0.10000000000000001.
                        currentCoordsText.Text =
                            $"E/W: {currentData.Coordinate.X.ToString("G17", CultureInfo.InvariantCulture)} m\n" +
                            $"N/S: {currentData.Coordinate.Y.ToString("G17", CultureInfo.InvariantCulture)} m\n" +
                            $"Elevation: {currentData.Coordinate.Z.ToString("G17", CultureInfo.InvariantCulture)} m";
                        currentSystemText.Text = currentData.System;
                    });
                }
                catch
                {
                }
            });

            externalEvent.Raise();
        }

        /// <summary>
        /// Lets the user pick a point cloud in the Revit view, computes its coordinate data, and
        /// shows the result; the window is hidden for the pick and shown again on every outcome.
        /// </summary>
        private void AcquireFromSelectedPointCloud()
        {
            // Hidden so the user can click in the Revit view; each branch below calls Show,
            // including the early return and both catch blocks.
            Hide();
            eventHandler.SetAction(app =>
            {
                try
                {
                    // A cancelled pick is expected to surface as OperationCanceledException, which
                    // the first catch reports without an error dialog.
                    PointCloudInstance instance = CommandSupport.PickPointCloud(commandData);
                    AcquireCoordinateResult? computed = AcquireCoordinatesCommand.ComputeCoordinateData(document, instance);
                    // With no result, only the report changes: earlier Calculated values and the
                    // enabled state of Apply and OK are left as they were.
                    if (computed == null)
                    {
                        Dispatcher.Invoke(() =>
                        {
                            reportText.Text = "No usable coordinate data was found for the selected point cloud.";
                            Show();
                        });
                        return;
                    }

                    Dispatcher.Invoke(() =>
                    {
                        // State is stored on the UI thread, in the same callback that enables
                        // Apply and OK, so the buttons never come on without a coordinate.
                        CalculatedCoordinate = computed.Value.Coordinate;
                        CalculatedSystem = computed.Value.System;
                        CalculatedSource = computed.Value.Source;
                        acquiredCoordsText.Text =
                            $"E/W: {computed.Value.Coordinate.X.ToString("G17", CultureInfo.InvariantCulture)} m\n" +
                            $"N/S: {computed.Value.Coordinate.Y.ToString("G17", CultureInfo.InvariantCulture)} m\n" +
                            $"Elevation: {computed.Value.Coordinate.Z.ToString("G17", CultureInfo.InvariantCulture)} m";
                        // A blank system is shown as "Unknown / not recognized", but
                        // CalculatedSystem keeps the raw value that is passed on to the apply
                        // step.
                        acquiredSystemText.Text = string.IsNullOrWhiteSpace(computed.Value.System) ? "Unknown / not recognized" : computed.Value.System;
                        reportText.Text = computed.Value.Report;
                        applyButton.IsEnabled = true;
                        okButton.IsEnabled = true;
                        Show();
                    });
                }
                catch (OperationCanceledException)
                {
                    Dispatcher.Invoke(() =>
                    {
                        reportText.Text = "Point cloud selection cancelled.";
                        Show();
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        reportText.Text = "Acquire failed: " + ex.Message;
                        // The error dialog is raised inside the Dispatcher callback, so it opens
                        // on the UI thread before the window is shown again.
                        CommandSupport.ShowError(ex.Message, "Acquire Coordinates");
                        Show();
                    });
                }
            });

            externalEvent.Raise();
        }

        /// <summary>
        /// Writes the acquired values into the model through the deferred handler; closeOnSuccess
        /// decides between closing and refreshing the top panel.
        /// </summary>
        private void ApplyCurrentCoordinate(bool closeOnSuccess)
        {
            // Guards against an apply before any acquire; this is the only place that prevents a
            // null coordinate from reaching ApplyCoordinate.
            if (CalculatedCoordinate == null)
            {
                CommandSupport.ShowError("Acquire a coordinate first before applying.", "Acquire Coordinates");
                return;
            }

            // The checkbox states are read now on the UI thread, because the lambda runs later in
            // Revit's context, where WPF controls must not be read.
            bool applyXY = applyXYCheck.IsChecked == true;
            bool applyZ = applyZCheck.IsChecked == true;
            bool applySys = applySystemCheck.IsChecked == true;

            eventHandler.SetAction(app =>
            {
                try
                {
                    // The Calculated properties are read when the action runs, not when Apply was
                    // clicked; a false return shows an error and leaves the report unchanged.
                    if (!AcquireCoordinatesCommand.ApplyCoordinate(document, CalculatedCoordinate, CalculatedSystem, CalculatedSource, applyXY, applyZ, applySys))
                    {
                        Dispatcher.Invoke(() =>
                        {
                            CommandSupport.ShowError("The coordinate could not be applied to the current model.", "Acquire Coordinates");
                        });
                        return;
                    }

                    Dispatcher.Invoke(() =>
                    {
                        // The status line is put in front, so the acquire report stays readable
                        // below it.
                        reportText.Text = "Applied successfully.\n\n" + reportText.Text;
                        if (closeOnSuccess)
                        {
                            Close();
                        }
                        else
                        {
                            // Queues another deferred read so the top panel shows the model's
                            // coordinates after the change; this raises the external event again
                            // from within this callback.
                            RefreshCurrentCoordinates();
                        }
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() =>
                    {
                        reportText.Text = "Apply failed: " + ex.Message;
                        CommandSupport.ShowError(ex.Message, "Acquire Coordinates");
                    });
                }
            });

            // Nothing is applied until Revit runs the queued action; the window stays open and
            // responsive in the meantime.
            externalEvent.Raise();
        }

    }
}
