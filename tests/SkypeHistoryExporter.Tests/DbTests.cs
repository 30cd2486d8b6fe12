/*
 * Tests the Db queries against small temporary databases shaped like Skype main.db. xUnit creates
 * a new instance for each test, so every test gets its own temp directory and connection, and
 * Dispose removes them afterwards. openDb creates the contacts, conversations and messages tables,
 * then runs the test's own insert statements in the same command.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using Xunit;

namespace SkypeHistoryExporter.Tests {
    /// <summary>
    /// Db на маленькой main.db как у Skype
    /// </summary>
    public class DbTests : IDisposable {
        readonly string dir = Directory.CreateTempSubdirectory().FullName;
        SQLiteConnection conn;

        // открыть как Db.open, без MessageBox
        void openDb(string sql) {
            string path = Path.Combine(dir, "main.db");
            conn = new SQLiteConnection("Data Source=" + path + "; Version=3;");
            conn.Open();
            using (SQLiteCommand cmd = conn.CreateCommand()) {
                cmd.CommandText = @"create table contacts (skypename text, fullname text, given_displayname text);
create table conversations (id integer, identity text, displayname text);
create table messages (convo_id integer, chatname text, from_dispname text, timestamp integer, body_xml text);" + sql;
                cmd.ExecuteNonQuery();
            }
        }

        public void Dispose() {
            conn?.Dispose();
            // Pooled connections can keep the file open, which would make the directory delete
            // fail.
            SQLiteConnection.ClearAllPools();
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ContactsAreListedAndOldListCleared() {
            openDb(@"insert into contacts values ('alice', 'Алиса А', 'Алиса');
insert into contacts values ('bob', null, 'Боб');");
            // Seeded with a stale entry to show that the call replaces the list rather than
            // appending to it.
            List<Contact> contacts = new List<Contact> { new Contact { skypename = "old" } };

            Db.getContactsFromDb(ref conn, ref contacts);

            Assert.Equal(2, contacts.Count);
            Assert.Equal(new[] { "alice", "Алиса А", "Алиса" }, new[] { contacts[0].skypename, contacts[0].fullname, contacts[0].given_displayname });
            // A null fullname comes back as an empty string, which MainWindow relies on for its
            // display name fallback.
            Assert.Equal(new[] { "bob", "", "Боб" }, new[] { contacts[1].skypename, contacts[1].fullname, contacts[1].given_displayname });
        }

        [Fact]
        public void NotSkypeDatabaseThrowsSQLiteException() {
            string path = Path.Combine(dir, "other.db");
            // Open does not reject this file, so the failure only surfaces as an SQLiteException
            // from the first query inside getContactsFromDb.
            File.WriteAllText(path, "это не база данных, а просто текст, которого хватит на заголовок SQLite");
            conn = new SQLiteConnection("Data Source=" + path + "; Version=3;");
            conn.Open();
            List<Contact> contacts = new List<Contact>();

            Assert.Throws<SQLiteException>(() => Db.getContactsFromDb(ref conn, ref contacts));
            Assert.Empty(contacts);
        }

        [Fact]
        public void PartnerMessagesInTimeOrderAndCounted() {
            // alice matches in two ways: conversation 1 has identity alice, and the message in
            // group conversation 3 has chatname alice. bob's message in conversation 2 matches
            // neither.
            openDb(@"insert into conversations values (1, 'alice', 'Алиса');
insert into conversations values (2, 'bob', 'Боб');
insert into conversations values (3, '#group', 'Группа');
insert into messages values (1, '#alice/$me;1', 'Алиса', 1600030000, 'второе');
insert into messages values (1, '#alice/$me;1', 'Я', 1600020000, 'первое');
insert into messages values (2, 'bob', 'Боб', 1600025000, 'чужое');
insert into messages values (3, 'alice', 'Алиса', 1600040000, 'по chatname');");
            List<Message> messages = new List<Message> { new Message() };

            Db.getMessagesFromDb(ref conn, ref messages, "alice");

            // Rows come back ordered by timestamp, so 1600020000 comes first even though it was
            // inserted second.
            Assert.Equal(new[] { "первое", "второе", "по chatname" }, messages.ConvertAll(m => m.body_xml));
            Assert.Equal(new[] { "Я", "Алиса", "Алиса" }, messages.ConvertAll(m => m.from_dispname));
            // Time is local and formatted as dd.MM.yyyy HH:mm:ss; the expected value is built the
            // same way, so the test passes in any time zone.
            Assert.Equal(DateTimeOffset.FromUnixTimeSeconds(1600030000).LocalDateTime.ToString("dd.MM.yyyy HH:mm:ss"), messages[1].time);
            Assert.Equal(3, Db.getCountMessagesFromDb(ref conn, "alice"));

            // An unknown partner empties the reused list and counts zero.
            Db.getMessagesFromDb(ref conn, ref messages, "carol");
            Assert.Empty(messages);
            Assert.Equal(0, Db.getCountMessagesFromDb(ref conn, "carol"));
        }
    }
}
