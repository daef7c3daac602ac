/*
 * Node model for the explorer tree. It carries a folder's id, task id, icon, object state,
 * allowed-operations string, kind and load status, together with the ComFolder it came from. The
 * notes and reminders flags are copied from that folder once, at construction. Name and ActualName
 * start out equal, and ToString shows Name.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Nordetra.Models.Company;

namespace Nordetra.Views.Main.TreeViewHelpers
{
    public class MyFileSystemItem: INotifyPropertyChanged
    {
        public MyFileSystemItem(long id, long? comTaskId, long comIconId, string allowedOperations, string name,
            int folderKind, int objectState, bool isFullyLoaded, ComFolder comFolder)
        {
            Id = id;
            ComTaskId = comTaskId;
            ObjectState = objectState;
            ComIconId = comIconId;
            AllowedOperations = allowedOperations;
            ActualName = name;
            // ActualName keeps the name passed in, while Name is the value ToString displays and
            // may be changed.
            Name = name;
            // A null comFolder sets both flags to false. The copied values do not follow later
            // changes on the folder.
            HasNotes = comFolder?.HasNotes ?? false;
            HasReminders = comFolder?.HasReminders ?? false;
            FolderKind = folderKind;
            // The caller supplies the load status; nothing here computes it.
            IsFullyLoaded = isFullyLoaded;
            ComFolder = comFolder;
        }

        public ComFolder ComFolder { get; set; }
        public bool IsFullyLoaded { get; set; }
        public int ObjectState { get; set; }
        public long ComIconId { get; set; }
        public long Id { get; set; }
        public long? ComTaskId { get; set; }
        public int FolderKind { get; set; }
        public string AllowedOperations { get; set; }
        public string ActualName { get; set; }
        public bool HasNotes { get; set; }
        public bool HasReminders { get; set; }
        public string Name { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// No setter calls this, so only derived classes raise PropertyChanged.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
