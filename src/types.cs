using System;

namespace SkypeHistoryExporter {
    /// <summary>
    /// контакт из таблицы contacts
    /// </summary>
    class Contact {
        public string skypename;
        public string fullname;
        public string given_displayname;
    }

    /// <summary>
    /// сообщение из таблицы messages
    /// </summary>
    class Message {
        public string from_dispname;
        public string time;
        public string body_xml;
    }

    /// <summary>
    /// результат диалога сохранения: 1 = .htm, 2 = .txt
    /// </summary>
    class SaveDialog {
        public string fileName;
        public DateTime dateTimeNowSave;
        public int formatIndex;
    }
}
