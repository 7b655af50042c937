/*
 * Shows serial input text in a rich text box and lets the user save it to a text file, clear it,
 * or toggle a pause flag whose state the pause button's label mirrors.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using System.Windows.Documents;

using MahApps.Metro.Controls;


namespace LoRa.Configure
{
    /// <summary>
    /// Interaction logic for SerialInputData.xaml
    /// </summary>
    public partial class SerialInputData : MetroWindow
    {
        /// <summary>
        /// True while paused; only the pause button handler changes it, and it updates the button
        /// label in the same step.
        /// </summary>
        public bool IsPause = false;

        public SerialInputData()
        {
            InitializeComponent();
        }

        private void btnSave_Click(object sender, RoutedEventArgs e)
        {
            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Title = "Save File";
            saveFileDialog1.Filter = "File（.txt）|*.txt|All File|*.*";
            // The default name uses the current local time to the second, so saves made in
            // different seconds get different default names.
            saveFileDialog1.FileName = "Log_" + DateTime.Now.ToString("yyyyMMdd_HHmmss") + ".txt";

            if (saveFileDialog1.ShowDialog() == true)
            {
                // This constructor overwrites any existing file at the chosen path.
                StreamWriter file = new StreamWriter(saveFileDialog1.FileName);

                lock (this)
                {
                    // The range spans the whole document, so all paragraphs are written.
                    TextRange tr = new TextRange(rtxtCOM.Document.ContentStart, rtxtCOM.Document.ContentEnd);
                    // Line ends, bare \n or already \r\n, become Environment.NewLine in the file.
                    file.Write(tr.Text.ToString().Replace("\r\n", "\n").Replace("\n", Environment.NewLine));
                }

                file.Close();
            }
        }

        private void btnClear_Click(object sender, RoutedEventArgs e)
        {
            // Clearing leaves the pause state unchanged.
            rtxtCOM.Document.Blocks.Clear();
        }

        private void btnPause_Click(object sender, RoutedEventArgs e)
        {
            if(IsPause==true)
            {
                IsPause = false;
                btnPause.Content = "Pause";
            }
            else
            {
                IsPause = true;
                btnPause.Content = "Run";
            }
        }
    }
}
