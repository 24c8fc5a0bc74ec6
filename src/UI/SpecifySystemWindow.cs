/*
 * A frameless WPF window that lets the user pick a coordinate system from the region catalog or
 * type a code, validate it and apply it to the document. Every read or write of the document goes
 * through the shared RevitEventHandler: a method stores an action with SetAction, then raises the
 * ExternalEvent. The action posts its results back to the window through Dispatcher.Invoke.
 * Catalog entries are loaded once in the constructor, and the list is rebuilt from memory each
 * time the region filter changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using PointCloudGeoref.Commands;
using PointCloudGeoref.Core;

namespace PointCloudGeoref.UI
{
    internal sealed class SpecifySystemWindow : Window
    {
        /// <summary>
        /// This is both the first filter item and the value that means no region filter.
        /// </summary>
        private const string AllRegions = "All regions";
        private readonly Document document;
        private readonly ExternalEvent externalEvent;
        private readonly RevitEventHandler eventHandler;
        private readonly TextBlock currentSystemText;
        private readonly ComboBox regionFilter;
        private readonly ListBox crsList;
        private readonly TextBox codeText;
        private readonly TextBlock statusText;
        /// <summary>
        /// Holds entries from every region in the manifest; FillList only filters and sorts them.
        /// </summary>
        private readonly List<CrsEntry> entries = new();
        /// <summary>
        /// This stays empty until RefreshCurrentSystem's action has run. While it is empty,
        /// ApplySystem skips the replace confirmation.
        /// </summary>
        private string currentSystem = string.Empty;

        public SpecifySystemWindow(UIApplication application, Document document, ExternalEvent externalEvent, RevitEventHandler eventHandler)
        {
            this.document = document ?? throw new ArgumentNullException(nameof(document));
            this.externalEvent = externalEvent ?? throw new ArgumentNullException(nameof(externalEvent));
            this.eventHandler = eventHandler ?? throw new ArgumentNullException(nameof(eventHandler));

            Title = "Specify System";
            Width = 620;
            Height = 640;
            WindowStartupLocation = WindowStartupLocation.CenterOwner;
            ResizeMode = ResizeMode.NoResize;
            // WPF allows transparency only with WindowStyle None. Together with the transparent
            // background, this lets the rounded border from CreateWindowShell show its corners,
            // and the shell's header takes the title bar's place.
            WindowStyle = WindowStyle.None;
            AllowsTransparency = true;
            Background = Brushes.Transparent;
            ShowInTaskbar = false;

            // This must come first, because the brush and style lookups below read what Apply puts
            // into Resources.
            UiStyle.Apply(this);
            var textBrush = (Brush)Resources["RevitTextBrush"];

            var content = new StackPanel { Margin = new Thickness(18) };
            content.Children.Add(Heading("Current coordinate system", textBrush));
            currentSystemText = new TextBlock { Text = "Fetching...", Foreground = textBrush, Margin = new Thickness(0, 0, 0, 14) };
            content.Children.Add(currentSystemText);

            content.Children.Add(Heading("Coordinate systems", textBrush));
            regionFilter = new ComboBox { Margin = new Thickness(0, 0, 0, 8) };
            // Setting SelectedIndex in LoadCatalog fires this handler, which fills the list the
            // first time.
            regionFilter.SelectionChanged += (_, _) => FillList();
            content.Children.Add(regionFilter);
            crsList = new ListBox
            {
                Height = 260,
                Margin = new Thickness(0, 0, 0, 14),
                Background = (Brush)Resources["RevitControlBgBrush"],
                Foreground = textBrush,
                BorderBrush = (Brush)Resources["RevitBorderBrush"]
            };
            content.Children.Add(crsList);

            content.Children.Add(Heading("Or enter a code (e.g. EPSG:2154)", textBrush));
            var codeRow = new DockPanel { Margin = new Thickness(0, 0, 0, 8) };
            var validateButton = new Button { Content = "Validate", Width = 90, Margin = new Thickness(8, 0, 0, 0) };
            validateButton.Style = (Style)Resources["SecondaryButtonStyle"];
            validateButton.Click += (_, _) => ValidateCode();
            DockPanel.SetDock(validateButton, Dock.Right);
            codeText = new TextBox
            {
                Background = (Brush)Resources["RevitControlBgBrush"],
                Foreground = textBrush,
                BorderBrush = (Brush)Resources["RevitBorderBrush"]
            };
            // The button docked right is added before the text box, so the text box, as the last
            // child, fills the rest of the row.
            codeRow.Children.Add(validateButton);
            codeRow.Children.Add(codeText);
            content.Children.Add(codeRow);

            statusText = new TextBlock { Foreground = textBrush, TextWrapping = TextWrapping.Wrap, Margin = new Thickness(0, 0, 0, 14) };
            content.Children.Add(statusText);

            var actions = new StackPanel { Orientation = Orientation.Horizontal, HorizontalAlignment = HorizontalAlignment.Right };
            var applyButton = new Button { Content = "Apply", Width = 90, Margin = new Thickness(0, 0, 8, 0) };
            applyButton.Style = (Style)Resources["PrimaryButtonStyle"];
            applyButton.Click += (_, _) => ApplySystem();
            var cancelButton = new Button { Content = "Cancel", Width = 90 };
            cancelButton.Style = (Style)Resources["SecondaryButtonStyle"];
            cancelButton.Click += (_, _) => Close();
            actions.Children.Add(applyButton);
            actions.Children.Add(cancelButton);
            content.Children.Add(actions);

            Content = UiStyle.CreateWindowShell("Specify System", this, content);

            // In Revit, RefreshCurrentSystem's action runs once Revit is idle, so the current
            // system reads "Fetching..." until then.
            LoadCatalog();
            RefreshCurrentSystem();
            // The callback ignores the theme flag, because the brushes are recoloured in place.
            UiStyle.FollowRevitTheme(this, application, _ => { });
        }

        private static TextBlock Heading(string text, Brush foreground)
            => new TextBlock { Text = text, FontWeight = FontWeights.SemiBold, Margin = new Thickness(0, 0, 0, 6), Foreground = foreground };

        /// <summary>
        /// If the manifest or a region fails to load, regions read before the failure stay in the
        /// filter and list, and the status line explains. SelectedIndex is set after the catch, so
        /// the list is filled either way.
        /// </summary>
        private void LoadCatalog()
        {
            try
            {
                regionFilter.Items.Add(AllRegions);
                foreach (CrsRegionManifestEntry region in CrsRegionCatalog.LoadManifest())
                {
                    regionFilter.Items.Add(region.Region);
                    entries.AddRange(CrsRegionCatalog.LoadRegion(region));
                }
            }
            catch (Exception ex)
            {
                statusText.Text = "The CRS catalog could not be read: " + ex.Message + " A code can still be entered below.";
            }
            regionFilter.SelectedIndex = 0;
        }

        private void FillList()
        {
            string region = regionFilter.SelectedItem as string ?? AllRegions;
            crsList.Items.Clear();
            // Region matching ignores case; entries are ordered by RegionSortOrder, then by their
            // order in the source.
            foreach (CrsEntry entry in entries
                .Where(entry => region == AllRegions || string.Equals(entry.Region, region, StringComparison.OrdinalIgnoreCase))
                .OrderBy(entry => entry.RegionSortOrder, StringComparer.OrdinalIgnoreCase)
                .ThenBy(entry => entry.SourceOrder))
            {
                // Tag keeps the entry so ApplySystem can read its EPSG code from the selected
                // item.
                crsList.Items.Add(new ListBoxItem { Content = $"{entry.EpsgCode}  {entry.Name}", Tag = entry });
            }
        }

        private void RefreshCurrentSystem()
        {
            eventHandler.SetAction(app =>
            {
                // The document is read inside the action, then the UI is updated through the
                // dispatcher.
                string system = document.SiteLocation.GeoCoordinateSystemId;
                Dispatcher.Invoke(() =>
                {
                    currentSystem = system;
                    currentSystemText.Text = string.IsNullOrWhiteSpace(system) ? "Not set" : system;
                });
            });

            externalEvent.Raise();
        }

        private void ValidateCode()
        {
            // The text is captured at click time, so the action validates that value even if the
            // box changes before it runs.
            string code = codeText.Text;
            eventHandler.SetAction(app =>
            {
                bool valid = SpecifySystemCommand.TryValidateCode(document, code, out string error);
                Dispatcher.Invoke(() => statusText.Text = valid ? $"{code.Trim()} is a valid coordinate system." : "Not valid: " + error);
            });

            externalEvent.Raise();
        }

        private void ApplySystem()
        {
            // A typed code takes precedence; the list selection is used only when the box is
            // blank. With nothing selected either, the code is empty, and ExecuteTransaction gets
            // it as is.
            bool fromList = string.IsNullOrWhiteSpace(codeText.Text);
            string code = fromList ? ((crsList.SelectedItem as ListBoxItem)?.Tag as CrsEntry)?.EpsgCode ?? string.Empty : codeText.Text;
            // Confirmation is asked only when a system is already set, a code is given and the two
            // differ, ignoring case and spaces around the code. For example, with the current
            // system EPSG:2154 and a typed " epsg:2154 ", no prompt is shown.
            if (!string.IsNullOrWhiteSpace(currentSystem) && !string.IsNullOrWhiteSpace(code) &&
                !string.Equals(currentSystem, code.Trim(), StringComparison.OrdinalIgnoreCase) &&
                !ConfirmWindow.Show("Specify System", $"The model already uses {currentSystem}. Replace it with {code.Trim()}?", this))
            {
                return;
            }

            eventHandler.SetAction(app =>
            {
                // The window closes only on success; otherwise it stays open for another try.
                if (SpecifySystemCommand.ExecuteTransaction(document, code, fromList))
                {
                    Dispatcher.Invoke(Close);
                }
            });

            externalEvent.Raise();
        }
    }
}
