/*
 * Fetches a task's history once, when the window is created, with one GET that carries the bearer
 * token, and binds the returned rows to the list. A failed request or parse appears in a message
 * box and leaves the list unfilled.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Windows;
using Newtonsoft.Json.Linq;
using Nordetra.Helpers;
using Nordetra.Services;

namespace Nordetra.Views.TaskDialogs
{
    /// <summary>The history of a task, newest first, from the company's OData set ComTaskAuditEntries.</summary>
    public partial class TaskAuditEntryView
    {
        /// <summary>One row of the task history as the OData set sends it.</summary>
        public class TaskAuditEntry
        {
            public DateTimeOffset AuditDateTime { get; set; }
            public string ActorUserName { get; set; }
            public string ComActivityTypeName { get; set; }
            public string Description { get; set; }
        }

        public TaskAuditEntryView(long companyId, long comDocumentId)
        {
            InitializeComponent();
            Init(companyId, comDocumentId);
        }

        private async void Init(long companyId, long comDocumentId)
        {
            try
            {
                using (var client = new HttpClient())
                {
                    client.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
                    // The document id is sent as comTaskId, and $orderby makes the server sort by
                    // AuditDateTime descending. For example, company 7 and document 42 give the
                    // base URI followed by
                    // 7/ComTaskAuditEntries?comTaskId=42&$orderby=AuditDateTime desc.
                    var uri = Branding.ApiBaseUri + companyId + "/ComTaskAuditEntries?comTaskId=" + comDocumentId + "&$orderby=AuditDateTime desc";
                    var response = await client.GetAsync(uri);
                    if (!response.IsSuccessStatusCode)
                        throw new Exception(response.ReasonPhrase);
                    var json = JObject.Parse(await response.Content.ReadAsStringAsync());
                    // The OData response holds the rows under "value"; ToObject maps them into
                    // TaskAuditEntry by property name.
                    ElementEntries.ItemsSource = json["value"].ToObject<List<TaskAuditEntry>>();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(ExceptionHelper.GetCustomMessage(ex), "Error");
            }
        }

        private void ButtonClose_OnClick(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
