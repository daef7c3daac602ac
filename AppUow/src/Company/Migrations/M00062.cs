namespace AppUow.Company.Migrations
{
    using System.Data.Entity.Migrations;
    
    public partial class M00062 : DbMigration
    {
        /// <summary>
        /// A user's setting row holds a setting's name and value (the task-reminder choice of the client's preferences)
        /// in place of the background image columns of M00049, which nothing reads or writes.
        /// </summary>
        public override void Up()
        {
            AddColumn("dbo.ComUserSetting", "Name", c => c.String(nullable: false, maxLength: 50));
            AddColumn("dbo.ComUserSetting", "VariableValue", c => c.String(maxLength: 255));
            DropColumn("dbo.ComUserSetting", "BackgroundImageData");
            DropColumn("dbo.ComUserSetting", "BackgroundImagePath");
        }
        
        public override void Down()
        {
            AddColumn("dbo.ComUserSetting", "BackgroundImagePath", c => c.String(maxLength: 255));
            AddColumn("dbo.ComUserSetting", "BackgroundImageData", c => c.String(nullable: false, maxLength: 255));
            DropColumn("dbo.ComUserSetting", "VariableValue");
            DropColumn("dbo.ComUserSetting", "Name");
        }
    }
}
