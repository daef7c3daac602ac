using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNet.Identity;
using Microsoft.AspNet.Identity.EntityFramework;

// The master database's entities: companies, users and roles (mirrored from the ASP.NET Identity
// rows, keyed on their ids), sessions, client applications and settings. Shapes follow the master
// migrations and the OData model the client reads.
namespace AppModel.Master
{
    public class ApplicationUser : IdentityUser
    {
        [Required]
        public string FullName { get; set; }
        public int LoginAttemptCount { get; set; }
        public DateTimeOffset CreationDate { get; set; }
        /// <summary>
        /// A UserRecordStatesEnum value.
        /// </summary>
        public int RecordState { get; set; }
        public bool IsBuiltIn { get; set; }

        public virtual MstUser MstUser { get; set; }

        public async Task<ClaimsIdentity> GenerateUserIdentityAsync(UserManager<ApplicationUser> manager, string authenticationType)
        {
            return await manager.CreateIdentityAsync(this, authenticationType);
        }
    }

    public class ApplicationRole : IdentityRole
    {
        public bool IsBuiltIn { get; set; }
    }

    public class MstCompany
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        [StringLength(255)]
        public string Name { get; set; }

        [Required]
        [StringLength(50)]
        public string Abbreviation { get; set; }

        /// <summary>
        /// The name of the company's database (its catalog).
        /// </summary>
        [Required]
        [StringLength(50)]
        public string Database { get; set; }

        /// <summary>
        /// A CompanyRecordStatesEnum value.
        /// </summary>
        public int RecordState { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    /// <summary>
    /// Sid is the Identity user's Id, one to one.
    /// </summary>
    public class MstUser
    {
        [Key, ForeignKey("ApplicationUser")]
        [StringLength(128)]
        public string Sid { get; set; }
        public ApplicationUser ApplicationUser { get; set; }

        [StringLength(255)]
        public string UserName { get; set; }
        [StringLength(256)]
        public string Email { get; set; }
        [StringLength(100)]
        public string FullName { get; set; }
        /// <summary>
        /// A UserRecordStatesEnum value.
        /// </summary>
        public int RecordState { get; set; }
        public bool IsBuiltIn { get; set; }
        // Added by master M00009 and M00010.
        public bool IsFirstLogin { get; set; }
        public DateTime? PasswordResetDate { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        /// <summary>
        /// A new password sent with a save; it is hashed into the Identity user, never stored here.
        /// </summary>
        [NotMapped]
        public string Password { get; set; }

        public virtual ICollection<MstUserRole> MstUserRoles { get; set; }
        public virtual ICollection<MstSession> MstSessions { get; set; }
    }

    /// <summary>
    /// Sid is the Identity role's Id, one to one.
    /// </summary>
    public class MstRole
    {
        [Key, ForeignKey("ApplicationRole")]
        [StringLength(128)]
        public string Sid { get; set; }
        public ApplicationRole ApplicationRole { get; set; }

        [StringLength(50)]
        public string Name { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }

        public virtual ICollection<MstUserRole> MstUserRoles { get; set; }
    }

    public class MstUserRole
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [ForeignKey("MstUser")]
        [StringLength(128)]
        public string MstUserSid { get; set; }
        public MstUser MstUser { get; set; }

        [ForeignKey("MstRole")]
        [StringLength(128)]
        public string MstRoleSid { get; set; }
        public MstRole MstRole { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    public class MstGroup
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        [Required]
        [StringLength(50)]
        public string Name { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    /// <summary>
    /// One logged-in session per user and client application (master M00008's unique index).
    /// </summary>
    public class MstSession
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Sid { get; set; }

        [ForeignKey("MstUser")]
        [StringLength(128)]
        [Index("ISU_MstSession_00001", 1, IsUnique = true)]
        public string MstUserSid { get; set; }
        public MstUser MstUser { get; set; }

        [Required]
        [ForeignKey("MstClientApplication")]
        [StringLength(128)]
        [Index("ISU_MstSession_00001", 2, IsUnique = true)]
        public string MstClientApplicationId { get; set; }
        public MstClientApplication MstClientApplication { get; set; }

        public DateTimeOffset CreationDateTime { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }
    }

    public class MstClientApplication
    {
        public enum ApplicationTypes
        {
            Desktop = 1,
            Web = 2
        }

        [Key]
        [StringLength(128)]
        public string Id { get; set; }

        [Required]
        public string Secret { get; set; }

        [Required]
        [StringLength(100)]
        public string Name { get; set; }

        /// <summary>
        /// An ApplicationTypes value.
        /// </summary>
        public int ApplicationType { get; set; }

        public bool Active { get; set; }

        /// <summary>
        /// Minutes.
        /// </summary>
        public int RefreshTokenLifeTime { get; set; }

        /// <summary>
        /// Minutes (master M00007).
        /// </summary>
        public int AccessTokenLifeTime { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        public virtual ICollection<MstRefreshToken> MstRefreshTokens { get; set; }
        public virtual ICollection<MstSession> MstSessions { get; set; }
    }

    public class MstRefreshToken
    {
        [Key]
        [StringLength(128)]
        public string Id { get; set; }

        [Required]
        [StringLength(50)]
        public string Subject { get; set; }

        [ForeignKey("MstClientApplication")]
        [StringLength(128)]
        public string MstClientApplicationId { get; set; }
        public MstClientApplication MstClientApplication { get; set; }

        public DateTimeOffset IssuedUtc { get; set; }
        public DateTimeOffset ExpiresUtc { get; set; }

        [Required]
        public string ProtectedTicket { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }
    }

    /// <summary>
    /// Ids are the MstSystemSettingsEnum values, set by the caller.
    /// </summary>
    public class MstSystemSetting
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }

        [StringLength(50)]
        [Index("ISU_MstSystemSetting_00001", IsUnique = true)]
        public string Name { get; set; }

        [StringLength(255)]
        public string VariableValue { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }

        [NotMapped]
        public int ToBeDeleted { get; set; }
    }

    /// <summary>
    /// Ids are the error codes, set by the seed.
    /// </summary>
    public class MstErrorMessage
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }

        public string ErrorMessage { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }
    }

    /// <summary>
    /// The external applications' watched Windows folders of all companies, copied from each company
    /// database's folder mappings.
    /// </summary>
    public class MstExtenalApplicationWindowsFolder
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public long Id { get; set; }

        public string DatabaseQualifier { get; set; }

        [StringLength(20)]
        public string ExternalApplicationCd { get; set; }

        public string WindowsFolder { get; set; }

        [Timestamp]
        public byte[] AutoTimeStamp { get; set; }
    }

    /// <summary>
    /// Watched Windows folders whose files go to a company as native documents (master M00004, whose
    /// folder column is named Name and row version column RowVersion).
    /// </summary>
    public class MstNativeWindowsFolder
    {
        [Key, DatabaseGenerated(DatabaseGeneratedOption.None)]
        public long Id { get; set; }

        [ForeignKey("MstCompany")]
        public long MstCompanyId { get; set; }
        public MstCompany MstCompany { get; set; }

        [Required]
        [Column("Name")]
        public string WindowsFolder { get; set; }

        public bool IsActive { get; set; }

        [Timestamp, Column("RowVersion")]
        public byte[] AutoTimeStamp { get; set; }
    }
}

namespace AppModel.Master.External
{
    public enum ExternalApplicationCodeEnum
    {
        WB,
        EN
    }
}
