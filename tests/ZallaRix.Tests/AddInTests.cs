/*
 * Tests the add-in by running the OutlookHost example once per test inside an Outlook fixture.
 * Each fixture has its own temporary registry and folders, and its constructor registers the
 * add-in and sets the working folder before any test code runs. Each test first writes registry
 * values, then runs the host and asserts on its printed state, on the commands the client recorder
 * received, on the saved files and on stored values. Dispose removes the temporary root.
 */
using System.IO;
using Xunit;

namespace ZallaRix.Tests
{
    public class AddInTests
    {
        const string User = @"software\nordetra";

        [Fact]
        public void RibbonLoadsWithItsTogglesReadFromTheRegistry()
        {
            using (var outlook = new Outlook())
            {
                outlook.SetValue(false, User, "PushOutgoingEmailToNordetra", "True");
                outlook.SetValue(false, User, "MoveUploadedEmailsToDifferentFolder", "False");

                var output = outlook.Host("");

                // The add-in must load from the ZallaRix.dll in the test output folder, which the
                // fixture's constructor registered through DradeVia.
                Assert.Contains("loaded zallarix.connect from " + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ZallaRix.dll"), output);
                Assert.Contains("checkBox CheckboxPushOutgoingEmailToNordetra pressed: True", output);
                Assert.Contains("checkBox MoveUploadedEmailsToDifferentFolder pressed: False", output);
                Assert.Contains("button nordetraAttachmentsButton pressed", output);
            }
        }

        [Fact]
        public void WithoutUserSettingsAutoFilingFollowsTheMachineDefaultAndMovingIsOn()
        {
            using (var outlook = new Outlook())
            {
                // Only the machine default is written, and on a 64-bit process it goes to the
                // 32-bit view. With no user values present, both checkboxes below are expected to
                // be pressed.
                outlook.SetValue(true, System.IntPtr.Size == 8 ? @"software\wow6432node\nordetra" : User, "DefaultPushOutgoingEmailToNordetra", "True");

                var output = outlook.Host("");

                Assert.Contains("checkBox CheckboxPushOutgoingEmailToNordetra pressed: True", output);
                Assert.Contains("checkBox MoveUploadedEmailsToDifferentFolder pressed: True", output);
            }
        }

        [Fact]
        public void FilingTheSelectedMailAndAttachmentSavesThemAndStartsTheClient()
        {
            using (var outlook = new Outlook())
            {
                outlook.SetValue(false, User, "PushOutgoingEmailToNordetra", "False");
                outlook.SetValue(false, User, "MoveUploadedEmailsToDifferentFolder", "False");

                // The mail after --sent is the one the host places in Sent Items, as the folder
                // lines asserted below show.
                var output = outlook.Host(outlook.Mail("Quarterly report", "report.pdf", "notes.txt") + " " +
                    outlook.Mail("Other mail") + " --sent " + outlook.Mail("Offer"));

                // The selected mail, then only the selected one of its attachments, each in a numbered folder.
                var mail = Path.Combine(outlook.DataIn, "1", "Quarterly report.msg");
                var attachment = Path.Combine(outlook.DataIn, "2", "report.pdf");
                // CommandsGot(2) polls until two lines are logged; each line is one start of the
                // client, with every argument wrapped in brackets.
                Assert.Equal(new[] { "[/a][" + mail + "][/SDWd][/FMWd]", "[/a][" + attachment + "][/SDWd][/FMWd]" }, outlook.CommandsGot(2));
                Assert.Contains("Subject: Quarterly report", File.ReadAllText(mail));
                Assert.Equal("content of report.pdf", File.ReadAllText(attachment));
                // No folder 3 means notes.txt was not saved.
                Assert.False(Directory.Exists(Path.Combine(outlook.DataIn, "3")));
                // Filed mail is tagged and stays where it is; sent mail is not filed with the toggle off.
                Assert.Contains("folder Inbox: Quarterly report [nordetra]", output);
                Assert.Contains("folder Inbox: Other mail []", output);
                Assert.Contains("folder Sent Items: Offer []", output);
            }
        }

        [Fact]
        public void SentMailIsFiledAndFiledMailMovedWhenTheTogglesAreOn()
        {
            using (var outlook = new Outlook())
            {
                outlook.SetValue(false, User, "PushOutgoingEmailToNordetra", "False");
                outlook.SetValue(false, User, "MoveUploadedEmailsToDifferentFolder", "True");

                // Auto-filing is turned on by its checkbox, which stores the choice. Each of the selected mails is filed and moved.
                var output = outlook.Host("--click CheckboxPushOutgoingEmailToNordetra --select-all " + outlook.Mail("Invoice") + " " + outlook.Mail("Receipt") +
                    " --sent " + outlook.Mail("Offer"));

                Assert.Contains("checkBox CheckboxPushOutgoingEmailToNordetra clicked, pressed: True", output);
                // The click has stored the new choice under HKEY_CURRENT_USER, and the test reads
                // it back from there.
                Assert.Equal("True", outlook.Value(false, User, "PushOutgoingEmailToNordetra"));
                var sent = Path.Combine(outlook.DataIn, "3", "Offer.msg");
                // Offer gets folder 3, after the two selected mails; CommandsGot(3) waits for the
                // third start of the client.
                Assert.Contains("[/a][" + sent + "][/SDWd][/FMWd]", outlook.CommandsGot(3));
                Assert.Contains("Subject: Offer", File.ReadAllText(sent));
                Assert.Contains("folder Inbox/_Sent to nordetra: Invoice [nordetra]", output);
                Assert.Contains("folder Inbox/_Sent to nordetra: Receipt [nordetra]", output);
                Assert.Contains("folder Sent Items/_Sent to nordetra: Offer [nordetra]", output);
                Assert.Contains("folder Sent Items/_Sent to nordetra view Nordetra View: Sent, To", output);
            }
        }

        [Fact]
        public void UnregisteredAddInIsNotLoaded()
        {
            using (var outlook = new Outlook())
            {
                var windir = Path.Combine(outlook.Root, "win");
                // windir points DradeVia at the regasm.exe copies the constructor placed under
                // win/Microsoft.NET.
                outlook.Run("DradeVia.exe", "/unregister \"" + Path.Combine(System.AppDomain.CurrentDomain.BaseDirectory, "ZallaRix.dll") + "\"", windir);

                // Run is called directly because Host throws on a nonzero exit code.
                var (code, output) = outlook.Run("OutlookHost.exe", "");

                Assert.Equal(1, code);
                Assert.Contains("no add-in registered for Outlook", output);
                // The ClassesRoot entry for zallarix.connect must be gone after unregistering.
                Assert.False(Directory.Exists(Path.Combine(outlook.Root, "hklm", "ClassesRoot", "zallarix.connect")));
            }
        }
    }
}
