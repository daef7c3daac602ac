/*
 * Represents a task note that may belong to a document and that collects memos and attached
 * documents through two read-only NavigationSets. The document key is nullable, which lets a note
 * exist without a document.
 */
using System;
using System.Windows;
using Breeze.Sharp;
using Newtonsoft.Json;
using System.Security.Claims;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
	public class ComTaskNote : BaseEntity
    {

        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// Nullable&lt;Int64&gt;, so a note may carry no document; in that case ComDocument has no
        /// related entity to point to.
        /// </summary>
        public Nullable<Int64> ComDocumentId
        {
            get { return GetValue<Nullable<Int64>>(); }
            set { SetValue(value); }
        }


        public ComDocument ComDocument
        {
            get { return GetValue<ComDocument>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        public Int32 ToBeDeleted
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }





        /// <summary>
        /// The memos and the attached documents are distinct sets: text entries live in
        /// ComTaskNoteMemos, and document links live in ComTaskNoteDocuments.
        /// </summary>
        public NavigationSet<ComTaskNoteMemo> ComTaskNoteMemos
        {
            get { return GetValue<NavigationSet<ComTaskNoteMemo>>(); }
        }



        public NavigationSet<ComTaskNoteDocument> ComTaskNoteDocuments
        {
            get { return GetValue<NavigationSet<ComTaskNoteDocument>>(); }
        }


    }
}
