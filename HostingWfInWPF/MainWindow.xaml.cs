using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using Localization;
using System.Security.Cryptography;

namespace HostingWfInWPF
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// StringTable.GetText0() marks "no file". It is compared against in the constructor and in
        /// Window_Loaded.
        /// </summary>
        private string sFilename = StringTable.GetText0();
        public LanvaNor.BoxApp app;
        private LanvaNor.LanvaNormizer document;
        private System.Windows.Forms.Integration.WindowsFormsHost host;
        private System.Windows.Threading.DispatcherTimer dispatcherTimer;
        private Boolean viewDocked = true;
        public MainWindow(String fileName)
        {
            if (fileName != StringTable.GetText0())
            {
                sFilename = fileName;
            }
            this.InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            app = new LanvaNor.BoxApp(System.Diagnostics.Process.GetCurrentProcess().Handle);
            document = app.Document;

            // Set the dialog as the content of the Windows Forms host control.
            System.Windows.Forms.Integration.WindowsFormsHost dialogHost = new System.Windows.Forms.Integration.WindowsFormsHost();
            // A Form must have TopLevel set to false before WindowsFormsHost can take it as a
            // child. A top-level Form cannot be placed inside another control.
            document.Path3DDialog.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            document.Path3DDialog.TopLevel = false;
            dialogHost.Child = document.Path3DDialog;
            leftPanel.Children.Add(dialogHost);


            System.Windows.Forms.Integration.WindowsFormsHost graphsHost = new System.Windows.Forms.Integration.WindowsFormsHost();
            document.Path3DDialog.Graphs.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
            document.Path3DDialog.Graphs.TopLevel = false;
            graphsHost.Child = document.Path3DDialog.Graphs;
            graphsPanel.Children.Add(graphsHost);

            // This is a starting size only; UpdateSplitter resizes the grid from the splitter
            // positions.
            document.Path3DDialog.dataGridViewBasePoints.Size = new System.Drawing.Size(448, 150);

            // Splitter min size
            topRow.MinHeight = 24;
            leftColumn.MinWidth = 8;
            leftColumn.MaxWidth = System.Windows.Forms.Screen.PrimaryScreen.Bounds.Width - 4;

            try
            {
                app.Initialize();

                // Put child window directly in a WindowsFormsHost element
                app._window.TopLevel = false;
                app._window.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                host = new System.Windows.Forms.Integration.WindowsFormsHost();
                host.Child = app._window;
                hostPanel.Children.Add(host);
            }
            catch (Exception) // DX12 not supported
            {
                // On failure the render app stays closed and the top row takes the screen height
                // minus 186. viewDocked is left true.
                app.Close();
                retryButton.Background = System.Windows.Media.Brushes.LightGray;
                topRow.MaxHeight = GetScreen().Height - 186;
                topRow.Height = new GridLength(topRow.MaxHeight);
                UpdateSplitter();
            }

            // Open the file given at startup
            if (sFilename != StringTable.GetText0())
            {
                document.StartupFileName = sFilename;
                document.FileOpenWithFileName(document.StartupFileName);
                Title = document.Path3DDialog.Text;
                if (document.Path3DDialog.IsRobotic())
                {
                    app.loadRobot();
                }
                document.Path3DDialog.SetDisplayMode();
                // A file whose name has the GetText1 ending collapses the top row to 24 pixels and
                // widens the left column to nearly the full window.
                if (sFilename.EndsWith(StringTable.GetText1()))
                {
                    topRow.Height = new GridLength(24);
                    leftColumn.Width = new GridLength(ActualWidth - 16);
                    UpdateSplitter();
                }
            }
            // The tick stops the timer before running the loop, so the loop starts once, 20 ms
            // after Loaded returns.
            dispatcherTimer = new System.Windows.Threading.DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            dispatcherTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 20);
            dispatcherTimer.Start();
        }

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            dispatcherTimer.Stop();
            RunRenderLoop();
        }
        private void RunRenderLoop()
        {
            // Application event loop
            try
            {
                app.Run();
            }
            catch (Exception ex)
            {
                // An exception from the loop is only reported. Nothing here restarts the loop.
                MessageBox.Show(ex.Message);
            }
        }
        private void NewRobotic(object sender, RoutedEventArgs e)
        {
            // Each handler clears TopMost before any dialog and sets it back on every exit path,
            // Cancel included. Yes saves before continuing; No discards the changes.
            app.TopMost(false);
            if (document.Path3DDialog.DirtyBit)
            {
                switch (MessageBox.Show(StringTable.GetText2(), StringTable.GetText3(), MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        Save(sender, e);
                        break;
                    case MessageBoxResult.Cancel:
                        app.TopMost(true);
                        return;
                }
            }
            document.FileNewRobotic();
            Title = document.Path3DDialog.Text;
            app.TopMost(true);
        }

        private void NewCam(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            if (document.Path3DDialog.DirtyBit)
            {
                switch (MessageBox.Show(StringTable.GetText2(), StringTable.GetText3(), MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        Save(sender, e);
                        break;
                    case MessageBoxResult.Cancel:
                        app.TopMost(true);
                        return;
                }
            }
            document.FileNewCAM();
            Title = document.Path3DDialog.Text;
            app.TopMost(true);
        }

        private void OpenRobotCam(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.FileOpenRobotCam();
            app.TopMost(true);
        }
        private void OpenRobotConfig(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            if (document.FileOpenRobotConfig())
            {
                app.loadRobot();
            }
            app.TopMost(true);
        }

        private void OpenJetControlMCConfig(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.FileOpenJetControlMCConfig();
            app.TopMost(true);
        }
        private void ToggleViewDocking(object sender, RoutedEventArgs e)
        {
            // The render app is always closed first and then rebuilt docked or floating.
            // viewDocked flips only after Initialize succeeds. On failure the app stays closed and
            // the flag keeps its value.
            app.Close();
            if (!viewDocked)
            {
                try
                {
                    app.Initialize();

                    // Re-parent render window to hosting WinForms control
                    app._window.TopLevel = false;
                    app._window.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                    host = new System.Windows.Forms.Integration.WindowsFormsHost();
                    host.Child = app._window;
                    hostPanel.Children.Add(host);
                    viewDocked = true;
                    RunRenderLoop(); // Start again event loop
                }
                catch (Exception)
                {
                    app.Close();
                }
            }
            else
            {
                try
                {
                    hostPanel.Children.Remove(host);
                    if (WindowState == WindowState.Maximized)
                    {
                        app.Position = new System.Drawing.Point(GetScreen().Left - 4, GetScreen().Top + 70 + (int)Math.Max(topRow.Height.Value - 2, 10) + 12);
                    }
                    else
                    {
                        // With the screen top at 0 and a top row of 200, the floating window's top
                        // is 8 + 70 + 198 + 12 = 288.
                        app.Position = new System.Drawing.Point(GetScreen().Left + 4, GetScreen().Top + 8 + 70 + (int)Math.Max(topRow.Height.Value - 2, 10) + 12);
                    }
                    app.ClientWidth = (int)Math.Max(leftColumn.Width.Value - 10, 10);
                    // With a window 900 high and a top row of 200, the client height is 900 - 332
                    // = 568, and never below 10.
                    app.ClientHeight = Math.Max((Int32)(Application.Current.MainWindow.ActualHeight) - (132 + (int)Math.Max(topRow.Height.Value, 10)), 10);
                    app.Initialize();
                    app._window.Show();
                    app._window.Update();
                    app.TopMost(true);
                    viewDocked = false;
                    RunRenderLoop(); // Start again event loop
                }
                catch (Exception)
                {
                    app.Close();
                }
            }
        }
        private void Open(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            if (document.Path3DDialog.DirtyBit)
            {
                switch (MessageBox.Show(StringTable.GetText2(), StringTable.GetText3(), MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        Save(sender, e);
                        break;
                    case MessageBoxResult.Cancel:
                        app.TopMost(true);
                        return;
                }
            }
            document.FileOpen();
            Title = document.Path3DDialog.Text;
            if (document.Path3DDialog.IsRobotic())
            {
                app.loadRobot();
            }
            app.TopMost(true);
        }
        private void OpenSample(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            if (document.Path3DDialog.DirtyBit)
            {
                switch (MessageBox.Show(StringTable.GetText2(), StringTable.GetText3(), MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        Save(sender, e);
                        break;
                    case MessageBoxResult.Cancel:
                        app.TopMost(true);
                        return;
                }
            }
            document.FileOpenWithFileName(StringTable.GetText4());
            Title = document.Path3DDialog.Text;
            if (document.Path3DDialog.IsRobotic())
            {
                app.loadRobot();
            }
            app.TopMost(true);
        }


        private void Save(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.FileSave();
            Title = document.Path3DDialog.Text;
            app.TopMost(true);
        }
        private void SaveAs(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.FileSaveAs();
            Title = document.Path3DDialog.Text;
            app.TopMost(true);
        }

        private void ExportCAM(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.FileExportCAM();
            app.TopMost(true);
        }

        private void Exit(object sender, RoutedEventArgs e)
        {
            // Closing goes through OnClosing, so the unsaved-changes prompt still applies.
            Application.Current.MainWindow.Close();
        }
        // Track changes to the resizing of the splitter
        private void UpdateSplitter(object sender, RoutedEventArgs e)
        {
            // MaxHeight is recomputed from the current rectangle that GetScreen returns.
            topRow.MaxHeight = GetScreen().Height - 186;
            UpdateSplitter();
        }

        // Track changes to the resizing of the splitter
        private void Splitter_DragCompleted(object sender, RoutedEventArgs e)
        {
            UpdateSplitter();
        }

        private void UpdateSplitter()
        {
            // Splitter grid
            graphsPanel.Width = Math.Min(ActualWidth - 10, Math.Max(ActualWidth - leftColumn.Width.Value - 18, 0));
            leftPanel.Height = Math.Min(Math.Max(topRow.Height.Value - 2, 10), topRow.MaxHeight);
            leftPanel.Width = Math.Max(leftColumn.Width.Value - 2, 10);
            hostPanel.Width = leftPanel.Width;
            try
            {
                // The height works out to the top row minus 198: a top row of 400 gives 202. Small
                // top rows give a negative height, and any exception from setting the size is
                // ignored.
                document.Path3DDialog.dataGridViewBasePoints.Size = new System.Drawing.Size((int)Math.Max(leftColumn.Width.Value - 20, 10), (int)Math.Max((topRow.Height.Value), 10) - 318 + 31 + 136 - 47);
            }
            catch (Exception)
            {
            }

        }

        private void Window_LocationChanged(object sender, EventArgs e)
        {
        }



        // Help
        private void HTMLHelp(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.HTMLHelp_Click();
            app.TopMost(true);
        }
        private void License_Base(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.License_Base_Click();
            app.TopMost(true);
        }
        private void License_Optimize_Curves(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.License_Optimize_Curves_Click();
            app.TopMost(true);
        }
        private void License_3D_Viewer(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.License_3D_Viewer_Click();
            app.TopMost(true);
        }
        private void License_Robotics(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.License_Robotics_Click();
            app.TopMost(true);
        }
        private void License_HC(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.License_HC_Click();
            app.TopMost(true);
        }
        private void License_GA(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.License_GA_Click();
            app.TopMost(true);
        }
        private void About(object sender, RoutedEventArgs e)
        {
            app.TopMost(false);
            document.About_Click();
            app.TopMost(true);
        }

        private System.Drawing.Rectangle GetScreen()
        {
            // Only when maximized is this the screen's working area. Otherwise it is the window's
            // own bounds.
            if (WindowState == WindowState.Maximized)
            {
                return System.Windows.Forms.Screen.GetWorkingArea(new System.Drawing.Point((int)Left, (int)Top));
            }
            else
            {
                return new System.Drawing.Rectangle((int)Left, (int)Top, (int)ActualWidth, (int)ActualHeight);
            }
        }

        private void RetryButton_Click(object sender, RoutedEventArgs e)
        {
            app.Close();
            // Only an undocked view is rebuilt here. When docked, the call just closes the render
            // app.
            if (!viewDocked)
            {
                try
                {
                    app.Initialize();

                    // Re-parent render window to hosting WinForms control
                    app._window.TopLevel = false;
                    app._window.FormBorderStyle = System.Windows.Forms.FormBorderStyle.None;
                    host = new System.Windows.Forms.Integration.WindowsFormsHost();
                    host.Child = app._window;
                    hostPanel.Children.Add(host);
                    viewDocked = true;
                    RunRenderLoop(); // Start again event loop
                }
                catch (Exception)
                {
                }
            }
        }
        private void MainWindow_KeyUp(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.Escape:
                    app.KeyUp(System.Windows.Forms.Keys.Escape);
                    // Escape can toggle the app's pause state, so the dialog's copy is refreshed
                    // right after.
                    document.Path3DDialog._appPaused = app._appPaused;
                    break;
                case System.Windows.Input.Key.D1:
                    app.KeyUp(System.Windows.Forms.Keys.D1);
                    break;
            }
        }
        private void MainWindow_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            switch (e.Key)
            {
                case System.Windows.Input.Key.D1:
                    app.KeyDown(System.Windows.Forms.Keys.D1);
                    break;
            }
        }
        // OnClosing override
        protected override void OnClosing(System.ComponentModel.CancelEventArgs e)
        {
            app.TopMost(false);
            if (document.Path3DDialog.DirtyBit)
            {
                switch (MessageBox.Show(StringTable.GetText2(), StringTable.GetText3(), MessageBoxButton.YesNoCancel))
                {
                    case MessageBoxResult.No:
                        break;
                    case MessageBoxResult.Yes:
                        app.TopMost(false);
                        document.FileSave();
                        app.TopMost(true);
                        break;
                    case MessageBoxResult.Cancel:
                        app.TopMost(true);
                        // Returning before base.OnClosing keeps the Closing event from firing, so
                        // App does not close the render app when closing is cancelled.
                        e.Cancel = true;
                        return;
                }
            }
            base.OnClosing(e);
        }
    }
}
