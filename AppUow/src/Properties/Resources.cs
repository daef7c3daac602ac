namespace AppUow.Properties
{
    /// <summary>
    /// The HTML templates the task view is built from (their @Tag-...@ placeholders are filled by
    /// CompanyRepository.GetTaskContent) and the sample data script for a sample company.
    /// </summary>
    internal static class Resources
    {
        /// <summary>The whole task: header links, properties, participants and notes.</summary>
        internal static string Task =>
            "<html><head><meta charset='utf-8' /></head><body style='font-family:Segoe UI,Arial,sans-serif;font-size:13px'>" +
            "<div style='background-color:#2b579a;color:white;padding:5px'>" +
            "<span style='font-size:21px'>@Tag-TaskName@</span> @Tag-TaskDocumentStatus@ @Tag-TaskEdit@ @Tag-TaskHistory@</div>" +
            "<table style='width:100%'>" +
            "<tr><td>Description</td><td>@Tag-TaskDescription@</td></tr>" +
            "<tr><td>Document class</td><td>@Tag-TaskDocumentClass@</td></tr>" +
            "<tr><td>Kind</td><td>@Tag-TaskKind@</td></tr>" +
            "<tr><td>Priority</td><td style='@TAG-TaskColor@'>@Tag-TaskPriority@</td></tr>" +
            "<tr><td>Start date</td><td>@Tag-TaskStartDate@</td></tr>" +
            "<tr><td>Due date</td><td>@Tag-TaskDueDate@</td></tr>" +
            "<tr><td>Status</td><td>@Tag-TaskStatus@ @Tag-TaskStatusLink@</td></tr>" +
            "<tr><td>Completion date</td><td>@Tag-TaskCompletionDate@</td></tr>" +
            "<tr><td>Owner</td><td>@Tag-TaskOwner@</td></tr>" +
            "<tr><td>Supervisor</td><td>@Tag-TaskSupervisor@ @Tag-RevokeSelfSuperivision@</td></tr>" +
            "</table>" +
            "<h3>Participants @Tag-AddMeParticipant@</h3><table style='width:100%'>@Tag-TaskParticipants@</table>" +
            "<h3>Notes @Tag-AddNote@</h3><div>@Tag-TaskNotes@</div>" +
            "</body></html>";

        /// <summary>One participant row.</summary>
        internal static string TaskParticipant =>
            "<tr><td>@Tag-TaskParticipantName@</td><td>@Tag-TaskParticipandStatus@</td><td>@Tag-TaskParticipandCloseTask@</td></tr>";

        /// <summary>One note: its files, its memos and the Add More link.</summary>
        internal static string TaskNote =>
            "<div><div>@Tag-TaskNoteFiles@</div><div>@Tag-TaskNoteMemos@</div><div>@Tag-AddMoreMemo@</div></div>";

        /// <summary>One file of a note, linked by the document id.</summary>
        internal static string TaskNoteFile =>
            "<div><a href='@Tag-DocumentId@'>@Tag-TaskNoteFileName@</a></div>";

        /// <summary>One memo of a note.</summary>
        internal static string TaskNoteMemo =>
            "<div>@Tag-TaskNoteMemo@</div>";

        /// <summary>
        /// Sample data for a new company named "Sample Veltevik Company...". The caller removes
        /// the line breaks and runs it as one batch, so every statement ends with a semicolon.
        /// </summary>
        internal static string sampledata =>
            "INSERT INTO [ComGroup] ([Name], [RecordState]) VALUES (N'Sample Group', 0);\r\n";
    }
}
