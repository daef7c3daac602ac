using System;
using System.CodeDom.Compiler;
using System.Collections.ObjectModel;
using Microsoft.OData.Client;
using Microsoft.OData.Edm;

// Need to disable warnings as any change to parameters on a server function would result in a client compile error if not using suppression.
#pragma warning disable 1591, 3008, 3009

namespace AppModel.Company
{
	#region Entities

	/// <summary>
	/// There are no comments for Company.AuditEntry in the schema.
	/// </summary>
	/// <KeyProperties>
	/// Id
	/// </KeyProperties>
	[Microsoft.OData.Client.KeyAttribute("Id")]
	public class PseduoComAuditEntry : Microsoft.OData.Client.BaseEntityType
	{
        [GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public static PseduoComAuditEntry CreatePseduoComAuditEntry( long ID, System.DateTimeOffset auditDateTime, long comActivityTypeId)
		{
			PseduoComAuditEntry pseduoComAuditEntry = new PseduoComAuditEntry();
			pseduoComAuditEntry.Id = ID;
			pseduoComAuditEntry.AuditDateTime = auditDateTime;
			pseduoComAuditEntry.ComActivityTypeId = comActivityTypeId;
			return pseduoComAuditEntry;
		}

		#region Primitive Properties

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private long _Id;
		/// <summary>
		/// Primitive property 'Id' of entity type 'Company.AuditEntry'
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public long Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				this._Id = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private string _ActorSid;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public string ActorSid
		{
			get
			{
				return this._ActorSid;
			}
			set
			{
				this._ActorSid = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private string _ActorUserName;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public string ActorUserName
		{
			get
			{
				return this._ActorUserName;
			}
			set
			{
				this._ActorUserName = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private System.DateTimeOffset _AuditDateTime;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public System.DateTimeOffset AuditDateTime
		{
			get
			{
				return this._AuditDateTime;
			}
			set
			{
				this._AuditDateTime = value;
			}
		}

        [GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private long _ComActivityTypeId;
        /// <summary>
        /// No documentation is available.
        /// </summary>
        [GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public long ComActivityTypeId
        {
            get
            {
                return this._ComActivityTypeId;
            }
            set
            {
                this._ComActivityTypeId = value;
            }
        }

        [GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private string _ComActivityTypeName;
        /// <summary>
        /// No documentation is available.
        /// </summary>
        [GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public string ComActivityTypeName
        {
            get
            {
                return this._ComActivityTypeName;
            }
            set
            {
                this._ComActivityTypeName = value;
            }
        }

        [GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private string _AuditObjectUserSid;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public string AuditObjectUserSid
		{
			get
			{
				return this._AuditObjectUserSid;
			}
			set
			{
				this._AuditObjectUserSid = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private string _AuditObjectRoleSid;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public string AuditObjectRoleSid
		{
			get
			{
				return this._AuditObjectRoleSid;
			}
			set
			{
				this._AuditObjectRoleSid = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Nullable<long> _AuditObjectGroupId;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Nullable<long> AuditObjectGroupId
		{
			get
			{
				return this._AuditObjectGroupId;
			}
			set
			{
				this._AuditObjectGroupId = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Nullable<long> _AuditObjectFolderRoleId;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Nullable<long> AuditObjectFolderRoleId
		{
			get
			{
				return this._AuditObjectFolderRoleId;
			}
			set
			{
				this._AuditObjectFolderRoleId = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Nullable<long> _AuditObjectFolderId;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Nullable<long> AuditObjectFolderId
		{
			get
			{
				return this._AuditObjectFolderId;
			}
			set
			{
				this._AuditObjectFolderId = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Nullable<long> _AuditObjectFolderId2;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Nullable<long> AuditObjectFolderId2
		{
			get
			{
				return this._AuditObjectFolderId2;
			}
			set
			{
				this._AuditObjectFolderId2 = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Nullable<long> _AuditObjectFolderId3;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Nullable<long> AuditObjectFolderId3
		{
			get
			{
				return this._AuditObjectFolderId3;
			}
			set
			{
				this._AuditObjectFolderId3 = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Nullable<long> _AuditObjectDocumentId;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Nullable<long> AuditObjectDocumentId
		{
			get
			{
				return this._AuditObjectDocumentId;
			}
			set
			{
				this._AuditObjectDocumentId = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Nullable<long> _AuditObjectArchiveDatabaseId;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Nullable<long> AuditObjectArchiveDatabaseId
		{
			get
			{
				return this._AuditObjectArchiveDatabaseId;
			}
			set
			{
				this._AuditObjectArchiveDatabaseId = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private string _Description;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public string Description
		{
			get
			{
				return this._Description;
			}
			set
			{
				this._Description = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private byte[] _AutoTimeStamp;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public byte[] AutoTimeStamp
		{
			get
			{
				return this._AutoTimeStamp;
			}
			set
			{
				this._AutoTimeStamp = value;
			}
		}

		#endregion

		#region Complex Properties

		#endregion

		#region Navigation Properties
		#endregion
	}

	#endregion

	#region NavigationPropertySingles

	/// <summary>
	/// There are no comments for Company.ActivityType in the schema.
	/// </summary>
	public class ComActivityTypeSingle : Microsoft.OData.Client.DataServiceQuerySingle<ComActivityType>
	{
		/// <summary>
		/// Initialize a new ComActivityTypeSingle object.
		/// </summary>
		public ComActivityTypeSingle(Microsoft.OData.Client.DataServiceContext context, string path) 
			: base(context, path) { }
		/// <summary>
		/// Initialize a new ComActivityTypeSingle object.
		/// </summary>
		public ComActivityTypeSingle(Microsoft.OData.Client.DataServiceContext context, string path, bool isComposable) 
			: base(context, path, isComposable) { }
		/// <summary>
		/// Initialize a new ComActivityTypeSingle object.
		/// </summary>
		public ComActivityTypeSingle(Microsoft.OData.Client.DataServiceQuerySingle<ComActivityType> query)
			:
			base(query) { }

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComAuditEntry> _ComAuditEntries;
		/// <summary>
		/// There are no comments for ComAuditEntries in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComAuditEntry> ComAuditEntries
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComAuditEntries == null))
				{
					this._ComAuditEntries = this.Context.CreateQuery<ComAuditEntry>(this.GetPath("ComAuditEntries"));
				}
				return this._ComAuditEntries;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComTaskHistoryEntry> _ComTaskHistoryEntries;
		/// <summary>
		/// There are no comments for ComTaskHistoryEntries in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComTaskHistoryEntry> ComTaskHistoryEntries
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComTaskHistoryEntries == null))
				{
					this._ComTaskHistoryEntries = this.Context.CreateQuery<ComTaskHistoryEntry>(this.GetPath("ComTaskHistoryEntries"));
				}
				return this._ComTaskHistoryEntries;
			}
		}

	}
	#endregion

	#region Entities

	/// <summary>
	/// There are no comments for Company.ActivityType in the schema.
	/// </summary>
	/// <KeyProperties>
	/// Id
	/// </KeyProperties>
	[Microsoft.OData.Client.KeyAttribute("Id")]
	public class ComActivityType : Microsoft.OData.Client.BaseEntityType
	{
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Collection<ComAuditEntry> _ComAuditEntries = new Collection<ComAuditEntry>();
		/// <summary>
		/// There are no comments for ComAuditEntries in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Collection<ComAuditEntry> ComAuditEntries
		{
			get
			{
				return this._ComAuditEntries;
			}
			set
			{
				this._ComAuditEntries = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Collection<ComTaskHistoryEntry> _ComTaskHistoryEntries = new Collection<ComTaskHistoryEntry>();
		/// <summary>
		/// There are no comments for ComTaskHistoryEntries in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Collection<ComTaskHistoryEntry> ComTaskHistoryEntries
		{
			get
			{
				return this._ComTaskHistoryEntries;
			}
			set
			{
				this._ComTaskHistoryEntries = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public static ComActivityType CreateComActivityType( long ID, string name, string formatString)
		{
			ComActivityType comActivityType = new ComActivityType();
			comActivityType.Id = ID;
			comActivityType.Name = name;
			comActivityType.FormatString = formatString;
			return comActivityType;
		}

		#region Primitive Properties

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private long _Id;
		/// <summary>
		/// Primitive property 'Id' of entity type 'Company.ActivityType'
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public long Id
		{
			get
			{
				return this._Id;
			}
			set
			{
				this._Id = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private string _Name;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public string Name
		{
			get
			{
				return this._Name;
			}
			set
			{
				this._Name = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private string _FormatString;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public string FormatString
		{
			get
			{
				return this._FormatString;
			}
			set
			{
				this._FormatString = value;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private byte[] _AutoTimeStamp;
		/// <summary>
		/// No documentation is available.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public byte[] AutoTimeStamp
		{
			get
			{
				return this._AutoTimeStamp;
			}
			set
			{
				this._AutoTimeStamp = value;
			}
		}

		#endregion

		#region Complex Properties

		#endregion

		#region Navigation Properties
		#endregion
	}

	#endregion

	#region NavigationPropertySingles

	/// <summary>
	/// There are no comments for Company.Folder in the schema.
	/// </summary>
	public class ComFolderSingle : Microsoft.OData.Client.DataServiceQuerySingle<ComFolder>
	{
		/// <summary>
		/// Initialize a new ComFolderSingle object.
		/// </summary>
		public ComFolderSingle(Microsoft.OData.Client.DataServiceContext context, string path) 
			: base(context, path) { }
		/// <summary>
		/// Initialize a new ComFolderSingle object.
		/// </summary>
		public ComFolderSingle(Microsoft.OData.Client.DataServiceContext context, string path, bool isComposable) 
			: base(context, path, isComposable) { }
		/// <summary>
		/// Initialize a new ComFolderSingle object.
		/// </summary>
		public ComFolderSingle(Microsoft.OData.Client.DataServiceQuerySingle<ComFolder> query)
			:
			base(query) { }

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private ComFolderSingle _ParentFolder;
		/// <summary>
		/// There are no comments for ParentFolder in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public ComFolderSingle ParentFolder
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ParentFolder == null))
				{
					this._ParentFolder = new ComFolderSingle(this.Context, this.GetPath("ParentFolder"));
				}
				return this._ParentFolder;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private ComFolderCategorySingle _ComFolderCategory;
		/// <summary>
		/// There are no comments for ComFolderCategory in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public ComFolderCategorySingle ComFolderCategory
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComFolderCategory == null))
				{
					this._ComFolderCategory = new ComFolderCategorySingle(this.Context, this.GetPath("ComFolderCategory"));
				}
				return this._ComFolderCategory;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private ComIconSingle _ComIcon;
		/// <summary>
		/// There are no comments for ComIcon in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public ComIconSingle ComIcon
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComIcon == null))
				{
					this._ComIcon = new ComIconSingle(this.Context, this.GetPath("ComIcon"));
				}
				return this._ComIcon;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private ComExternalApplicationSingle _ComExternalApplication;
		/// <summary>
		/// There are no comments for ComExternalApplication in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public ComExternalApplicationSingle ComExternalApplication
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComExternalApplication == null))
				{
					this._ComExternalApplication = new ComExternalApplicationSingle(this.Context, this.GetPath("ComExternalApplication"));
				}
				return this._ComExternalApplication;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private ComTemplateFolderSingle _ComTemplateFolder;
		/// <summary>
		/// There are no comments for ComTemplateFolder in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public ComTemplateFolderSingle ComTemplateFolder
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComTemplateFolder == null))
				{
					this._ComTemplateFolder = new ComTemplateFolderSingle(this.Context, this.GetPath("ComTemplateFolder"));
				}
				return this._ComTemplateFolder;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComExternalApplicationRootFolder> _ComExternalApplicationRootFolders;
		/// <summary>
		/// There are no comments for ComExternalApplicationRootFolders in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComExternalApplicationRootFolder> ComExternalApplicationRootFolders
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComExternalApplicationRootFolders == null))
				{
					this._ComExternalApplicationRootFolders = this.Context.CreateQuery<ComExternalApplicationRootFolder>(this.GetPath("ComExternalApplicationRootFolders"));
				}
				return this._ComExternalApplicationRootFolders;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComDocument> _ComDocuments;
		/// <summary>
		/// There are no comments for ComDocuments in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComDocument> ComDocuments
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComDocuments == null))
				{
					this._ComDocuments = this.Context.CreateQuery<ComDocument>(this.GetPath("ComDocuments"));
				}
				return this._ComDocuments;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComFolderAttribute> _ComFolderAttributes;
		/// <summary>
		/// There are no comments for ComFolderAttributes in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComFolderAttribute> ComFolderAttributes
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComFolderAttributes == null))
				{
					this._ComFolderAttributes = this.Context.CreateQuery<ComFolderAttribute>(this.GetPath("ComFolderAttributes"));
				}
				return this._ComFolderAttributes;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComFolder> _SubFolders;
		/// <summary>
		/// There are no comments for SubFolders in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComFolder> SubFolders
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._SubFolders == null))
				{
					this._SubFolders = this.Context.CreateQuery<ComFolder>(this.GetPath("SubFolders"));
				}
				return this._SubFolders;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComNote> _ComNotes;
		/// <summary>
		/// There are no comments for ComNotes in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComNote> ComNotes
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComNotes == null))
				{
					this._ComNotes = this.Context.CreateQuery<ComNote>(this.GetPath("ComNotes"));
				}
				return this._ComNotes;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComUserFolderRole> _ComUserFolderRoles;
		/// <summary>
		/// There are no comments for ComUserFolderRoles in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComUserFolderRole> ComUserFolderRoles
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComUserFolderRoles == null))
				{
					this._ComUserFolderRoles = this.Context.CreateQuery<ComUserFolderRole>(this.GetPath("ComUserFolderRoles"));
				}
				return this._ComUserFolderRoles;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComGroupFolderRole> _ComGroupFolderRoles;
		/// <summary>
		/// There are no comments for ComGroupFolderRoles in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComGroupFolderRole> ComGroupFolderRoles
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComGroupFolderRoles == null))
				{
					this._ComGroupFolderRoles = this.Context.CreateQuery<ComGroupFolderRole>(this.GetPath("ComGroupFolderRoles"));
				}
				return this._ComGroupFolderRoles;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComFavourite> _ComFavourites;
		/// <summary>
		/// There are no comments for ComFavourites in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComFavourite> ComFavourites
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComFavourites == null))
				{
					this._ComFavourites = this.Context.CreateQuery<ComFavourite>(this.GetPath("ComFavourites"));
				}
				return this._ComFavourites;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private ComFolderLiveSingle _ComFolderLive;
		/// <summary>
		/// There are no comments for ComFolderLive in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public ComFolderLiveSingle ComFolderLive
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComFolderLive == null))
				{
					this._ComFolderLive = new ComFolderLiveSingle(this.Context, this.GetPath("ComFolderLive"));
				}
				return this._ComFolderLive;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private ComFolderArchivedSingle _ComFolderArchived;
		/// <summary>
		/// There are no comments for ComFolderArchived in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public ComFolderArchivedSingle ComFolderArchived
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComFolderArchived == null))
				{
					this._ComFolderArchived = new ComFolderArchivedSingle(this.Context, this.GetPath("ComFolderArchived"));
				}
				return this._ComFolderArchived;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private ComFolderDeletedSingle _ComFolderDeleted;
		/// <summary>
		/// There are no comments for ComFolderDeleted in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public ComFolderDeletedSingle ComFolderDeleted
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComFolderDeleted == null))
				{
					this._ComFolderDeleted = new ComFolderDeletedSingle(this.Context, this.GetPath("ComFolderDeleted"));
				}
				return this._ComFolderDeleted;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComReminder> _ComReminders;
		/// <summary>
		/// There are no comments for ComReminders in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComReminder> ComReminders
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComReminders == null))
				{
					this._ComReminders = this.Context.CreateQuery<ComReminder>(this.GetPath("ComReminders"));
				}
				return this._ComReminders;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComFolderLine> _ComParentFolderLines;
		/// <summary>
		/// There are no comments for ComParentFolderLines in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComFolderLine> ComParentFolderLines
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComParentFolderLines == null))
				{
					this._ComParentFolderLines = this.Context.CreateQuery<ComFolderLine>(this.GetPath("ComParentFolderLines"));
				}
				return this._ComParentFolderLines;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComFolderLine> _ComChildFolderLines;
		/// <summary>
		/// There are no comments for ComChildFolderLines in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComFolderLine> ComChildFolderLines
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComChildFolderLines == null))
				{
					this._ComChildFolderLines = this.Context.CreateQuery<ComFolderLine>(this.GetPath("ComChildFolderLines"));
				}
				return this._ComChildFolderLines;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private ComFolderDeletionPointSingle _ComFolderDeletionPoint;
		/// <summary>
		/// There are no comments for ComFolderDeletionPoint in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public ComFolderDeletionPointSingle ComFolderDeletionPoint
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComFolderDeletionPoint == null))
				{
					this._ComFolderDeletionPoint = new ComFolderDeletionPointSingle(this.Context, this.GetPath("ComFolderDeletionPoint"));
				}
				return this._ComFolderDeletionPoint;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComFolderDeletionPoint> _ComFolderParentDeletionPoints;
		/// <summary>
		/// There are no comments for ComFolderParentDeletionPoints in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComFolderDeletionPoint> ComFolderParentDeletionPoints
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComFolderParentDeletionPoints == null))
				{
					this._ComFolderParentDeletionPoints = this.Context.CreateQuery<ComFolderDeletionPoint>(this.GetPath("ComFolderParentDeletionPoints"));
				}
				return this._ComFolderParentDeletionPoints;
			}
		}

		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		private Microsoft.OData.Client.DataServiceQuery<ComDocumentDeletionPoint> _ComDocumentDeletionPoints;
		/// <summary>
		/// There are no comments for ComDocumentDeletionPoints in the schema.
		/// </summary>
		[GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
		public Microsoft.OData.Client.DataServiceQuery<ComDocumentDeletionPoint> ComDocumentDeletionPoints
		{
			get
			{
				if (!this.IsComposable)
				{
					throw new System.NotSupportedException("The previous function is not composable.");
				}
				if ((this._ComDocumentDeletionPoints == null))
				{
					this._ComDocumentDeletionPoints = this.Context.CreateQuery<ComDocumentDeletionPoint>(this.GetPath("ComDocumentDeletionPoints"));
				}
				return this._ComDocumentDeletionPoints;
			}
		}
	}
	#endregion
}
