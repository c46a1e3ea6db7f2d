using System;
using System.ComponentModel;
using Protocol.Data;

namespace SyviDex.Logs
{
    /// <summary>
    /// One log entry as the LogViewer lists it. TimeStamp is the entry's time in local time or in
    /// UTC, following ShowAdLocalTime.
    /// </summary>
    public class DisplayEntry : INotifyPropertyChanged
    {
        public LOG Log { get; }
        public LogEntry Entry { get; }

        public string Operation => Entry.Operation;
        public string Description => Entry.Description;
        public string Program => Entry.Program;
        public string Data => Entry.Data;

        public DateTime TimeStamp => ShowAdLocalTime ? Entry.Timestamp.LocalDateTime : Entry.Timestamp.UtcDateTime;

        private bool _ShowAdLocalTime = true;

        public bool ShowAdLocalTime
        {
            get => _ShowAdLocalTime;
            set
            {
                _ShowAdLocalTime = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(TimeStamp)));
            }
        }

        public DisplayEntry(LOG log, LogEntry entry)
        {
            Log = log;
            Entry = entry;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
