/*
 * Breeze entity for a file extension, with a read-only set of the documents that use it. It also
 * has an in-memory Bitmap for display.
 */
using Breeze.Sharp;
using System.Windows.Media;

namespace Nordetra.Models.Company
{
    public class ComDocumentExtension : BaseEntity
    {

        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }
        public string Name
        {
            get { return GetValue<string>(); }
            set { SetValue(value); }
        }
        public byte[] AutoTimeStamp
        {
            get { return GetValue<byte[]>(); }
            set { SetValue(value); }
        }
        public NavigationSet<ComDocument> ComDocuments
        {
            get { return GetValue<NavigationSet<ComDocument>>(); }
        }
        /// <summary>
        /// WPF ImageSource in a plain auto-property. It is neither tracked nor saved by Breeze and
        /// is null until some caller sets it.
        /// </summary>
        public ImageSource Bitmap { get; set; }
    }
}
