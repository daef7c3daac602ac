/*
 * Two plain data holders with no behaviour: MyDocument pairs a company and document id; MyProcess
 * adds a version id, access type, Process, Thread, timestamp and the AllotedTimeToAcquireLock
 * flag.
 */
using System;
using System.Diagnostics;
using System.Threading;

namespace Nordetra.Views.Main
{
    public class MyDocument
    {
        public long CompanyId { get; set; }
        public long ComDocumentId { get; set; }
    }

    public class MyProcess
    {
        public long CompanyId { get; set; }
        public long ComDocumentId { get; set; }
        public long ComDocumentVersionId { get; set; }
        public string AcquiredAccessType { get; set; }
        public Process Process { get; set; }
        public Thread Thread { get; set; }
        public DateTime ModifiedDateTime { get; set; }
        public bool AllotedTimeToAcquireLock { get; set; }
    }
}
