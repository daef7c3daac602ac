namespace AppUow.Company.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class M00061 : DbMigration
    {
        /// <summary>
        /// The stored procedure that ComRemindersController.DeleteOverdueSent executes: it removes the reminders that
        /// were sent (their RemindOn has passed) and whose event is over (EventEndDate has passed), and reports how many
        /// rows it removed.
        /// </summary>
        public override void Up()
        {
            Sql(@"
                CREATE PROCEDURE [dbo].[ComReminders_DeleteOverdueSent]
                AS
                BEGIN
                    DELETE FROM ComReminder
                    WHERE RemindOn < SYSDATETIMEOFFSET()
                    AND EventEndDate < SYSDATETIMEOFFSET()
                END
                ");
        }
        
        public override void Down()
        {
            Sql("DROP PROCEDURE [dbo].[ComReminders_DeleteOverdueSent]");
        }
    }
}
