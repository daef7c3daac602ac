using System.CodeDom.Compiler;
using System.Data.Entity.Migrations;
using System.Data.Entity.Migrations.Infrastructure;
using System.Resources;

namespace AppUow.Master.Migrations
{
    [GeneratedCode("EntityFramework.Migrations", "6.1.3-40302")]
    public sealed class M00001 : DbMigration, IMigrationMetadata
    {
        private readonly ResourceManager Resources = new ResourceManager(typeof(M00001));

        /// <summary>
        /// Creates the first master schema: the Identity tables with their Mst* mirrors, companies,
        /// sessions, client applications, refresh tokens, settings and error messages, in the shapes
        /// they had before M00004 to M00010 changed them.
        /// </summary>
        public override void Up()
        {
            this.CreateTable("dbo.MstClientApplication", c => new
                {
                    Id = c.String(nullable: false, maxLength: 128), Secret = c.String(nullable: false),
                    Name = c.String(nullable: false, maxLength: 100), ApplicationType = c.Int(nullable: false), Active = c.Boolean(nullable: false),
                    RefreshTokenLifeTime = c.Int(nullable: false), AllowedOrigin = c.String(maxLength: 100),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id);
            this.CreateTable("dbo.MstRefreshToken", c => new
                {
                    Id = c.String(nullable: false, maxLength: 128), Subject = c.String(nullable: false, maxLength: 50),
                    MstClientApplicationId = c.String(maxLength: 128), IssuedUtc = c.DateTimeOffset(nullable: false, precision: 7),
                    ExpiresUtc = c.DateTimeOffset(nullable: false, precision: 7), ProtectedTicket = c.String(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.MstClientApplication", t => t.MstClientApplicationId).Index(t => t.MstClientApplicationId);
            this.CreateTable("dbo.MstSession", c => new
                {
                    Sid = c.Guid(nullable: false, identity: true), MstUserSid = c.String(maxLength: 128),
                    CreationDateTime = c.DateTimeOffset(nullable: false, precision: 7),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Sid).ForeignKey("dbo.MstUser", t => t.MstUserSid)
                .Index(t => t.MstUserSid, unique: true, name: "ISU_MstSession_00001");
            this.CreateTable("dbo.MstUser", c => new
                {
                    Sid = c.String(nullable: false, maxLength: 128), UserName = c.String(), Email = c.String(maxLength: 256),
                    FullName = c.String(maxLength: 100), RecordState = c.Int(nullable: false), IsBuiltIn = c.Boolean(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Sid).ForeignKey("dbo.AspNetUsers", t => t.Sid).Index(t => t.Sid);
            this.CreateTable("dbo.AspNetUsers", c => new
                {
                    Id = c.String(nullable: false, maxLength: 128), FullName = c.String(nullable: false), LoginAttemptCount = c.Int(nullable: false),
                    CreationDate = c.DateTimeOffset(nullable: false, precision: 7), RecordState = c.Int(nullable: false),
                    IsBuiltIn = c.Boolean(nullable: false), UserName = c.String(nullable: false, maxLength: 256), Email = c.String(maxLength: 256),
                    EmailConfirmed = c.Boolean(nullable: false), PasswordHash = c.String(), SecurityStamp = c.String(), PhoneNumber = c.String(),
                    PhoneNumberConfirmed = c.Boolean(nullable: false), TwoFactorEnabled = c.Boolean(nullable: false),
                    LockoutEndDateUtc = c.DateTime(), LockoutEnabled = c.Boolean(nullable: false), AccessFailedCount = c.Int(nullable: false),
                })
                .PrimaryKey(t => t.Id).Index(t => t.UserName, unique: true, name: "UserNameIndex");
            this.CreateTable("dbo.AspNetUserClaims", c => new
                {
                    Id = c.Int(nullable: false, identity: true), UserId = c.String(nullable: false, maxLength: 128), ClaimType = c.String(),
                    ClaimValue = c.String(),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.AspNetUsers", t => t.UserId).Index(t => t.UserId);
            this.CreateTable("dbo.AspNetUserLogins", c => new
                {
                    LoginProvider = c.String(nullable: false, maxLength: 128), ProviderKey = c.String(nullable: false, maxLength: 128),
                    UserId = c.String(nullable: false, maxLength: 128),
                })
                .PrimaryKey(t => new { t.LoginProvider, t.ProviderKey, t.UserId }).ForeignKey("dbo.AspNetUsers", t => t.UserId).Index(t => t.UserId);
            this.CreateTable("dbo.AspNetUserRoles", c => new
                {
                    UserId = c.String(nullable: false, maxLength: 128), RoleId = c.String(nullable: false, maxLength: 128),
                })
                .PrimaryKey(t => new { t.UserId, t.RoleId }).ForeignKey("dbo.AspNetUsers", t => t.UserId).ForeignKey("dbo.AspNetRoles", t => t.RoleId)
                .Index(t => t.UserId).Index(t => t.RoleId);
            this.CreateTable("dbo.MstUserRole", c => new
                {
                    Id = c.Long(nullable: false, identity: true), MstUserSid = c.String(maxLength: 128), MstRoleSid = c.String(maxLength: 128),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).ForeignKey("dbo.MstRole", t => t.MstRoleSid).ForeignKey("dbo.MstUser", t => t.MstUserSid)
                .Index(t => t.MstUserSid).Index(t => t.MstRoleSid);
            this.CreateTable("dbo.MstRole", c => new
                {
                    Sid = c.String(nullable: false, maxLength: 128), Name = c.String(maxLength: 50),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Sid).ForeignKey("dbo.AspNetRoles", t => t.Sid).Index(t => t.Sid);
            this.CreateTable("dbo.AspNetRoles", c => new
                {
                    Id = c.String(nullable: false, maxLength: 128), Name = c.String(nullable: false, maxLength: 256), IsBuiltIn = c.Boolean(),
                    Discriminator = c.String(nullable: false, maxLength: 128),
                })
                .PrimaryKey(t => t.Id).Index(t => t.Name, unique: true, name: "RoleNameIndex");
            this.CreateTable("dbo.MstCompany", c => new
                {
                    Id = c.Long(nullable: false, identity: true), Name = c.String(nullable: false, maxLength: 255),
                    Abbreviation = c.String(nullable: false, maxLength: 50), Database = c.String(nullable: false, maxLength: 50),
                    RecordState = c.Int(nullable: false),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id);
            this.CreateTable("dbo.MstErrorMessage", c => new
                {
                    Id = c.Long(nullable: false), ErrorMessage = c.String(),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id);
            this.CreateTable("dbo.MstExtenalApplicationWindowsFolder", c => new
                {
                    Id = c.Long(nullable: false, identity: true), DatabaseQualifier = c.String(), ExternalApplicationCd = c.String(maxLength: 20),
                    WindowsFolder = c.String(),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id);
            this.CreateTable("dbo.MstGroup", c => new
                {
                    Id = c.Long(nullable: false, identity: true), Name = c.String(nullable: false, maxLength: 50),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id);
            this.CreateTable("dbo.MstSystemSetting", c => new
                {
                    Id = c.Long(nullable: false), Name = c.String(maxLength: 50), VariableValue = c.String(maxLength: 255),
                    AutoTimeStamp = c.Binary(nullable: false, fixedLength: true, timestamp: true, storeType: "rowversion"),
                })
                .PrimaryKey(t => t.Id).Index(t => t.Name, unique: true, name: "ISU_MstSystemSetting_00001");
        }

        public override void Down()
        {
            this.DropForeignKey("dbo.AspNetUserRoles", "RoleId", "dbo.AspNetRoles");
            this.DropForeignKey("dbo.MstSession", "MstUserSid", "dbo.MstUser");
            this.DropForeignKey("dbo.MstUserRole", "MstUserSid", "dbo.MstUser");
            this.DropForeignKey("dbo.MstUserRole", "MstRoleSid", "dbo.MstRole");
            this.DropForeignKey("dbo.MstRole", "Sid", "dbo.AspNetRoles");
            this.DropForeignKey("dbo.MstUser", "Sid", "dbo.AspNetUsers");
            this.DropForeignKey("dbo.AspNetUserRoles", "UserId", "dbo.AspNetUsers");
            this.DropForeignKey("dbo.AspNetUserLogins", "UserId", "dbo.AspNetUsers");
            this.DropForeignKey("dbo.AspNetUserClaims", "UserId", "dbo.AspNetUsers");
            this.DropForeignKey("dbo.MstRefreshToken", "MstClientApplicationId", "dbo.MstClientApplication");
            this.DropIndex("dbo.MstSystemSetting", "ISU_MstSystemSetting_00001");
            this.DropIndex("dbo.AspNetRoles", "RoleNameIndex");
            this.DropIndex("dbo.MstRole", new[] { "Sid" });
            this.DropIndex("dbo.MstUserRole", new[] { "MstRoleSid" });
            this.DropIndex("dbo.MstUserRole", new[] { "MstUserSid" });
            this.DropIndex("dbo.AspNetUserRoles", new[] { "RoleId" });
            this.DropIndex("dbo.AspNetUserRoles", new[] { "UserId" });
            this.DropIndex("dbo.AspNetUserLogins", new[] { "UserId" });
            this.DropIndex("dbo.AspNetUserClaims", new[] { "UserId" });
            this.DropIndex("dbo.AspNetUsers", "UserNameIndex");
            this.DropIndex("dbo.MstUser", new[] { "Sid" });
            this.DropIndex("dbo.MstSession", "ISU_MstSession_00001");
            this.DropIndex("dbo.MstRefreshToken", new[] { "MstClientApplicationId" });
            this.DropTable("dbo.MstSystemSetting");
            this.DropTable("dbo.MstGroup");
            this.DropTable("dbo.MstExtenalApplicationWindowsFolder");
            this.DropTable("dbo.MstErrorMessage");
            this.DropTable("dbo.MstCompany");
            this.DropTable("dbo.AspNetRoles");
            this.DropTable("dbo.MstRole");
            this.DropTable("dbo.MstUserRole");
            this.DropTable("dbo.AspNetUserRoles");
            this.DropTable("dbo.AspNetUserLogins");
            this.DropTable("dbo.AspNetUserClaims");
            this.DropTable("dbo.AspNetUsers");
            this.DropTable("dbo.MstUser");
            this.DropTable("dbo.MstSession");
            this.DropTable("dbo.MstRefreshToken");
            this.DropTable("dbo.MstClientApplication");
        }

        string IMigrationMetadata.Id
        {
            get { return "201808070450272_M00001"; }
        }

        string IMigrationMetadata.Source
        {
            get { return null; }
        }

        string IMigrationMetadata.Target
        {
            get { return Resources.GetString("Target"); }
        }
    }
}
