/*
 * Finds Skype main.db files, lists the contacts of a chosen database and exports the chat history
 * with one contact. One SQLite connection is shared by all handlers: openDb replaces it, the
 * contact and export handlers query it, and Window_Closed releases it. Each list box's selection
 * index is used directly on FilesResList or ContactsList, so each box must be filled in the same
 * order as its list.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace SkypeHistoryExporter {
    /// <summary>
    /// главное окно: базы, контакты, экспорт
    /// </summary>
    public partial class MainWindow : Window {
        SQLiteConnection conn = null;
        /// <summary>
        /// Holds the paths used to open databases, while dbListBox shows the separate output list;
        /// FindInDir fills both, and they must stay index-aligned.
        /// </summary>
        List<String> FilesResList = new List<String>();
        List<Contact> ContactsList = new List<Contact>();
        List<Message> MessagesList = new List<Message>();

        public MainWindow() {
            InitializeComponent();
            Func.checkSkypeRun();
            // Starts with the Skype folder under the roaming application data directory.
            findDb(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "Skype"));
        }

        // поиск main.db в папке и подпапках
        void findDb(string path) {
            List<String> FilesResOutList = new List<String>();
            // Reset first, so a folder that does not exist leaves no stale paths behind the empty
            // box.
            FilesResList = new List<String>();
            DirectoryInfo dir = new DirectoryInfo(path);
            if (dir.Exists)
                Func.FindInDir(dir, "main.db", true, ref FilesResList, ref FilesResOutList);
            dbListBox.ItemsSource = FilesResOutList;
        }

        // открыть базу и показать контакты
        void openDb(string mainDbFilePath) {
            if (conn != null)
                Db.close(ref conn);
            contactsListBox.Items.Clear();
            countLabel.Content = "";
            Db.open(ref conn, mainDbFilePath);
            // A failed open leaves the contact box empty and skips the queries.
            if (conn.State != ConnectionState.Open)
                return;
            try {
                Db.getContactsFromDb(ref conn, ref ContactsList);
                foreach (Contact contact in ContactsList)
                    contactsListBox.Items.Add(contact.skypename + " (" + (contact.fullname != "" ? contact.fullname : contact.given_displayname) + ")");
            }
            catch (SQLiteException ex) {
                MessageBox.Show(ex.Message);
            }
        }

        private void folderButton_Click(object sender, RoutedEventArgs e) {
            string folder = Func.mainOpenFolderDialog();
            if (folder != null)
                findDb(folder);
        }

        private void fileButton_Click(object sender, RoutedEventArgs e) {
            string file = Func.mainOpenFileDialog();
            if (file != null)
                openDb(file);
        }

        private void dbListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (dbListBox.SelectedIndex >= 0)
                openDb(FilesResList[dbListBox.SelectedIndex]);
        }

        private void contactsListBox_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            if (contactsListBox.SelectedIndex >= 0)
                countLabel.Content = "Сообщений: " + Db.getCountMessagesFromDb(ref conn, ContactsList[contactsListBox.SelectedIndex].skypename);
        }

        private void exportButton_Click(object sender, RoutedEventArgs e) {
            if (contactsListBox.SelectedIndex < 0)
                return;
            SaveDialog dialog = Func.historySaveDialog();
            if (dialog == null)
                return;
            // Messages are reloaded on every export; a formatIndex other than 1 or 2 writes
            // nothing.
            Db.getMessagesFromDb(ref conn, ref MessagesList, ContactsList[contactsListBox.SelectedIndex].skypename);
            if (dialog.formatIndex == 1)
                Func.historyExportToHtm(MessagesList, dialog.fileName, dialog.dateTimeNowSave);
            else if (dialog.formatIndex == 2)
                Func.historyExportToTxt(MessagesList, dialog.fileName, dialog.dateTimeNowSave);
        }

        private void aboutButton_Click(object sender, RoutedEventArgs e) {
            new WPFAboutBox1(this).ShowDialog();
        }

        private void Window_Closed(object sender, EventArgs e) {
            if (conn != null)
                Db.close(ref conn);
        }
    }
}
