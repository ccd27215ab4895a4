/*
 * Code-behind for the main window, routing menu and button clicks to private helpers. Opening a
 * file runs a single-select dialog filtered to .zg files, then checks that the chosen path exists
 * and ends in .zg. The exit menu item closes the window through the normal close sequence, which
 * ends in OnClosed.
 */
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace music_player
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            // Builds the controls declared in the XAML, such as comboBoxSectionName, so it must
            // run before any handler reads them.
            InitializeComponent();
        }

        private void PlayerEngine_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            switch (e.PropertyName)
            {
                case "CurrentBeat":
                    break;
                case "StartBeat":
                    break;
                case "EndBeat":
                    break;
                case "HistoryList":
                    break;
                case "CurrentSection":
                    break;
                case "CurrentPosition":
                    break;
                case "CurrentWavePath":
                    break;
                default:
                    break;
            }
        }

        protected override void OnClosed(EventArgs e)
        {
            // Calling the base keeps the window's Closed event raised for any subscribers.
            base.OnClosed(e);
        }

        private void Play()
        {
        }

        private void Pause()
        {
        }

        private void Stop()
        {
        }


        private void menuItemOpenFile_Click(object sender, RoutedEventArgs e)
        {
            openFile();
        }

        private void menuItemExport_Click(object sender, RoutedEventArgs e)
        {
        }

        private void menuItemExit_Click(object sender, RoutedEventArgs e)
        {
            // Close goes through the usual closing sequence, which finishes in OnClosed.
            this.Close();
        }

        private void HistoryMenuItem_Click(object sender, RoutedEventArgs e)
        {
            MenuItem? item = e.Source as MenuItem;
        }

        private void btnPlay_Click(object sender, RoutedEventArgs e)
        {
            Play();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            Pause();
        }

        private void btnStop_Click(object sender, RoutedEventArgs e)
        {
            Stop();
        }

        private void btnEditSection_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnDeleteSection_Click(object sender, RoutedEventArgs e)
        {
        }

        private void btnNewSection_Click(object sender, RoutedEventArgs e)
        {
            // IsNullOrEmpty rejects both null and empty text, so the handler stops at a message
            // box when no section name is given.
            if (string.IsNullOrEmpty(comboBoxSectionName.Text))
            {
                MessageBox.Show("请选择段落类型");
                return;
            }
        }

        private void openFile()
        {
            // With Multiselect off, FileName holds a single path, and the filter lists only .zg
            // files in the dialog.
            OpenFileDialog dialog = new OpenFileDialog
            {
                Multiselect = false,
                Filter = "ZG文件|*.zg"
            };

            // ShowDialog returns a nullable bool, so this returns on an explicit false and carries
            // on for true or null.
            if (dialog.ShowDialog() == false)
                return;
            var file = dialog.FileName;
            // The existence check puts the chosen path into the message before returning.
            if (!File.Exists(file))
            {
                MessageBox.Show(file + "文件不存在!");
                return;
            }
            // This comparison is case-sensitive, so a path ending in .ZG does not pass.
            if (file.EndsWith(".zg"))
            {
            }
        }

    }
}
