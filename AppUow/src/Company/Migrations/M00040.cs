/*
 * Widens IdPath from 255 to 400 characters in two tables and keeps their storage types, varchar
 * for ComFolder and nvarchar for ComTemplateFolder. Down restores the 255 limit.
 */
namespace AppUow.Company.Migrations
{
    using System;
    using System.Data.Entity.Migrations;
    
    public partial class M00040 : DbMigration
    {
        public override void Up()
        {
            // The indexes covering IdPath are dropped before the columns change and rebuilt
            // afterwards, with the same uniqueness and name, because a column cannot be altered
            // while an index depends on it.
            DropIndex("dbo.ComFolder", new[] { "IdPath" });
            DropIndex("dbo.ComTemplateFolder", "ISU_ComTemplateFolder_00001");
            AlterColumn("dbo.ComFolder", "IdPath", c => c.String(nullable: false, maxLength: 400, unicode: false));
            AlterColumn("dbo.ComTemplateFolder", "IdPath", c => c.String(nullable: false, maxLength: 400));
            CreateIndex("dbo.ComFolder", "IdPath", unique: true);
            CreateIndex("dbo.ComTemplateFolder", new[] { "ComFolderCategoryId", "IdPath" }, unique: true, name: "ISU_ComTemplateFolder_00001");
        }
        
        public override void Down()
        {
            DropIndex("dbo.ComTemplateFolder", "ISU_ComTemplateFolder_00001");
            DropIndex("dbo.ComFolder", new[] { "IdPath" });
            // Narrowing back to 255 fails if any stored path has grown past 255 characters.
            AlterColumn("dbo.ComTemplateFolder", "IdPath", c => c.String(nullable: false, maxLength: 255));
            AlterColumn("dbo.ComFolder", "IdPath", c => c.String(nullable: false, maxLength: 255, unicode: false));
            CreateIndex("dbo.ComTemplateFolder", new[] { "ComFolderCategoryId", "IdPath" }, unique: true, name: "ISU_ComTemplateFolder_00001");
            CreateIndex("dbo.ComFolder", "IdPath", unique: true);
        }
    }
}
