/*
 * Holds one tree node: a company folder together with its id, type, size and full-name strings.
 * ToString returns the decorated Name. The property setters do not call OnPropertyChanged, so
 * later changes do not reach bindings on their own.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Nordetra.Models.Company;

namespace Nordetra.Views.Main.TreeViewHelpers
{
    public class FileSystemItem : INotifyPropertyChanged
    {
        public FileSystemItem(ComFolder comFolder, long Id, string name, string type, string size, string fullName)
        {
            this.Id = Id;
            // The id is added to the display name; for example "Invoices" with id 42 gives
            // "Invoices (42)".
            this.Name = name + " (" + Id.ToString() + ")";
            ItemType = type;
            Size = size;
            FullName = fullName;
            ComFolder = comFolder;
        }

        public long Id { get; set; }
        public string Name { get; set; }
        public string ItemType { get; set; }
        public string Size { get; set; }
        public string FullName { get; set; }

        public ComFolder ComFolder { get; set; }

        public override string ToString()
        {
            return Name;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
