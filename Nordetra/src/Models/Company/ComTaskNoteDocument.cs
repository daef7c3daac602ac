/*
 * Join entity that attaches one document to one task note, each held as an Int64 key plus its
 * related entity. Values go through GetValue/SetValue.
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
	public class ComTaskNoteDocument : BaseEntity
    {

        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }


        /// <summary>
        /// Both keys are non-nullable Int64, unlike the optional ComDocumentId on ComTaskNote
        /// itself, so each attachment row names both a note and a document.
        /// </summary>
        public Int64 ComTaskNoteId
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }


        public ComTaskNote ComTaskNote
        {
            get { return GetValue<ComTaskNote>(); }
            set { SetValue(value); }
        }


        public Int64 ComDocumentId
        {
            get { return GetValue<Int64>(); }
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
    }
}
