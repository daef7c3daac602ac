using System;
using System.IO;
using System.Windows.Forms;
using Microsoft.Office.Interop.Outlook;
using Exception = System.Exception;
namespace ZallaRix
{
    public partial class Connect
    {
        /// <summary>
        /// Runs once the host has started (or from OnConnection when the add-in is connected
        /// later). Caches the two toggles, the working folder and the path of the client program,
        /// and in Outlook hooks ItemAdd of Sent Items so that sent mail can be filed.
        /// </summary>
        public void OnStartupComplete(ref System.Array custom)
        {
            try
            {
                AutoSendTo = GetSettingValue("PushOutgoingEmailToNordetra");
                MoveUploadedEmails = GetSettingValue("MoveUploadedEmailsToDifferentFolder");

                // Each filed item gets a numbered folder under DataIn (see MyDataIn); the client
                // deletes that folder after the upload (/SDWd) or moves it to LostAndFound (/FMWd).
                myWorkingFolder = GetSettingValue("DataIn");

                if (MyApplicationObject is Microsoft.Office.Interop.Outlook.Application)
                {
                    MySentItemsFolder = ((Microsoft.Office.Interop.Outlook.Application)MyApplicationObject).GetNamespace("MAPI").GetDefaultFolder(OlDefaultFolders.olFolderSentMail);
                    m_Items = MySentItemsFolder.Items;
                    ItemEvent = new Microsoft.Office.Interop.Outlook.ItemsEvents_ItemAddEventHandler(Items_ItemAdd);
                    m_Items.ItemAdd += ItemEvent;
                }

                // The client program, installed under ProgramLocation, files what it is given.
                myOrganisetFileNamePath = Path.Combine(GetSettingValue("ProgramLocation"), "application", "nordetra.exe");
            }
            catch (Exception e)
            {
                MessageBox.Show("Error occured while starting <nordetra>\r\n" + e.Message, "veltevikAddin", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }
    }
}
