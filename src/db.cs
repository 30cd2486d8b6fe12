/*
 * Reads a SQLite chat-history database through static helpers that all share one connection passed
 * by ref. open builds and opens that connection from a file path, the query methods then fill
 * caller-supplied lists or return a count, and close ends it. Every query assumes open has already
 * run on the same variable.
 */
using System;
using System.Data.SQLite;
using System.Collections.Generic;
using System.Windows;

namespace SkypeHistoryExporter {
    /// <summary>
    /// класс работы с базой данных
    /// </summary>
    static class Db {
        /// <summary>
        /// Открыть базу данных
        /// 
        /// Опасно: это вызывает эксепшен. не прерывается!
        /// </summary>
        public static void open(ref SQLiteConnection conn, string mainDbFilePath) {
            // The path goes straight into the connection string; "Version=3" selects the SQLite 3
            // file format.
            conn = new SQLiteConnection("Data Source="+mainDbFilePath+"; Version=3;");
            try {
                conn.Open();
            }
            catch (SQLiteException ex) {
                // conn has already been assigned, so when Open fails the caller still gets a
                // non-null connection that is not open.
                Console.WriteLine(ex.Message);
                MessageBox.Show(ex.Message);
            }
        }

        public static void close(ref SQLiteConnection conn) {
            conn.Close();
        }

        public static void getContactsFromDb(ref SQLiteConnection conn, ref List<Contact> ContactsList) {
            // Clearing first makes each call replace the list's contents instead of adding to
            // them.
            ContactsList.Clear();
            SQLiteCommand sqlite_cmd;
            SQLiteDataReader sqlite_datareader;
            sqlite_cmd = conn.CreateCommand();
            sqlite_cmd.CommandText = @"select skypename, fullname, given_displayname from contacts";
            sqlite_datareader = sqlite_cmd.ExecuteReader();
            while (sqlite_datareader.Read()) {
                Contact NewContactAdd = new Contact();
                // Ordinals follow the column order of the select; ToString turns a database NULL
                // into an empty string.
                NewContactAdd.skypename = sqlite_datareader[0].ToString();
                NewContactAdd.fullname = sqlite_datareader[1].ToString();
                NewContactAdd.given_displayname = sqlite_datareader[2].ToString();
                ContactsList.Add(NewContactAdd);
            }
            sqlite_datareader.Dispose();
            sqlite_cmd.Dispose();
        }

        public static void getMessagesFromDb(ref SQLiteConnection conn, ref List<Message> MessagesList, string partnerLogin) {
            MessagesList.Clear();
            SQLiteCommand sqlite_cmd;
            SQLiteDataReader sqlite_datareader;
            sqlite_cmd = conn.CreateCommand();
            // Rows match when either the message's chatname or the conversation's identity equals
            // the partner login. strftime turns the Unix-seconds timestamp into local "dd.MM.yyyy
            // HH:mm:ss" text, and rows come back oldest first.
            sqlite_cmd.CommandText = @"select 
       conversations.displayname, 
	   conversations.identity,
       messages.from_dispname,  
	   messages.chatname,
       strftime('%d.%m.%Y %H:%M:%S',messages.timestamp, 'unixepoch', 'localtime'), 
       messages.body_xml
  from conversations
       inner join messages on conversations.id = messages.convo_id
   where messages.chatname = @partnerLogin OR conversations.identity = @partnerLogin order by messages.timestamp";
            // One parameter value fills both placeholders in the where clause.
            sqlite_cmd.Parameters.AddWithValue("@partnerLogin", partnerLogin);
            sqlite_datareader = sqlite_cmd.ExecuteReader();
            while (sqlite_datareader.Read()) {
                Message NewMessageAdd = new Message();
                // Only columns 2, 4 and 5 are read; the conversation name, identity and chatname
                // are selected but not kept.
                NewMessageAdd.from_dispname = sqlite_datareader[2].ToString();
                NewMessageAdd.time = sqlite_datareader[4].ToString();
                NewMessageAdd.body_xml = sqlite_datareader[5].ToString();
                MessagesList.Add(NewMessageAdd);
            }
            sqlite_datareader.Dispose();
            sqlite_cmd.Dispose();
        }

        public static int getCountMessagesFromDb(ref SQLiteConnection conn, string partnerLogin) {
            int dbValue = 0;
            SQLiteCommand sqlite_cmd;
            sqlite_cmd = conn.CreateCommand();
            sqlite_cmd.CommandText = @"select count(*) from conversations
       inner join messages on conversations.id = messages.convo_id
   where messages.chatname = @partnerLogin OR conversations.identity = @partnerLogin";
            sqlite_cmd.Parameters.AddWithValue("@partnerLogin", partnerLogin);
            // The join and filter match getMessagesFromDb, so the count equals the number of
            // messages that method would add. SQLite returns count(*) as a 64-bit value, which
            // Convert.ToInt32 narrows.
            dbValue = Convert.ToInt32(sqlite_cmd.ExecuteScalar());
            sqlite_cmd.Dispose();
            return dbValue;
        }
    }
}
