namespace AppModel.Company
{
    public class ComRoleSingle : Microsoft.OData.Client.DataServiceQuerySingle<ComRole>
    {
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private Microsoft.OData.Client.DataServiceQuery<ComUserRole> _ComUserRoles;
        
        /// <summary>
        /// Initialize a new ComRoleSingle object.
        /// </summary>
        public ComRoleSingle(Microsoft.OData.Client.DataServiceContext context, string path)
            : base(context, path) {
        }
    
        /// <summary>
        /// Initialize a new ComRoleSingle object.
        /// </summary>
        public ComRoleSingle(Microsoft.OData.Client.DataServiceContext context, string path, bool isComposable)
            : base(context, path, isComposable) {
        }
    
        /// <summary>
        /// Initialize a new ComRoleSingle object.
        /// </summary>
        public ComRoleSingle(Microsoft.OData.Client.DataServiceQuerySingle<ComRole> query)
            : base(query) {
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public Microsoft.OData.Client.DataServiceQuery<ComUserRole> ComUserRoles
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComUserRoles == null))
                {
                    this._ComUserRoles = this.Context.CreateQuery<ComUserRole>(GetPath("ComUserRoles"));
                }
                return this._ComUserRoles;
            }
        }
    }
	    /// <summary>
    /// There are no comments for AppModel.Company.ComRole in the schema.
    /// </summary>
    /// <KeyProperties>
    /// Sid
    /// </KeyProperties>
    [Microsoft.OData.Client.KeyAttribute("Sid")]
    public class ComRole : Microsoft.OData.Client.BaseEntityType
    {
        /// <summary>
        /// Create a new ComRole object.
        /// </summary>
        /// <param name="sid">Initial value of Sid.</param>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public static ComRole CreateComRole(string sid)
        {
            ComRole comRole = new ComRole();
            comRole.Sid = sid;
            return comRole;
        }
        /// <summary>
        /// There are no comments for Property Sid in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public string Sid
        {
            get
            {
                return this._Sid;
            }
            set
            {
                this._Sid = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private string _Sid;
    
        /// <summary>
        /// There are no comments for Property Name in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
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
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private string _Name;
    
        /// <summary>
        /// There are no comments for Property AutoTimeStamp in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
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
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private byte[] _AutoTimeStamp;
    
        /// <summary>
        /// There are no comments for ComUserRoles in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Collections.ObjectModel.Collection<ComUserRole> ComUserRoles
        {
            get
            {
                return this._ComUserRoles;
            }
            set
            {
                this._ComUserRoles = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Collections.ObjectModel.Collection<ComUserRole> _ComUserRoles = new System.Collections.ObjectModel.Collection<ComUserRole>();
    }
    public class ComUserFolderRoleSingle : Microsoft.OData.Client.DataServiceQuerySingle<ComUserFolderRole>
    {
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private ComUserSingle _ComUser;
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private ComFolderSingle _ComFolder;
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private ComFolderRoleSingle _ComFolderRole;
        
        /// <summary>
        /// Initialize a new ComUserFolderRoleSingle object.
        /// </summary>
        public ComUserFolderRoleSingle(Microsoft.OData.Client.DataServiceContext context, string path)
            : base(context, path) {
        }
    
        /// <summary>
        /// Initialize a new ComUserFolderRoleSingle object.
        /// </summary>
        public ComUserFolderRoleSingle(Microsoft.OData.Client.DataServiceContext context, string path, bool isComposable)
            : base(context, path, isComposable) {
        }
    
        /// <summary>
        /// Initialize a new ComUserFolderRoleSingle object.
        /// </summary>
        public ComUserFolderRoleSingle(Microsoft.OData.Client.DataServiceQuerySingle<ComUserFolderRole> query)
            : base(query) {
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public ComUserSingle ComUser
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComUser == null))
                {
                    this._ComUser = new ComUserSingle(this.Context, GetPath("ComUser"));
                }
                return this._ComUser;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public ComFolderSingle ComFolder
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComFolder == null))
                {
                    this._ComFolder = new ComFolderSingle(this.Context, GetPath("ComFolder"));
                }
                return this._ComFolder;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public ComFolderRoleSingle ComFolderRole
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComFolderRole == null))
                {
                    this._ComFolderRole = new ComFolderRoleSingle(this.Context, GetPath("ComFolderRole"));
                }
                return this._ComFolderRole;
            }
        }
    }
	    /// <summary>
    /// There are no comments for ComUserFolderRole in the schema.
    /// </summary>
    /// <KeyProperties>
    /// Id
    /// </KeyProperties>
    [Microsoft.OData.Client.KeyAttribute("Id")]
    public class ComUserFolderRole : Microsoft.OData.Client.BaseEntityType
    {
        /// <summary>
        /// Create a new ComUserFolderRole object.
        /// </summary>
        /// <param name="ID">Initial value of ID.</param>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public static ComUserFolderRole CreateComUserFolderRole(long ID)
        {
            ComUserFolderRole comUserFolderRole = new ComUserFolderRole();
            comUserFolderRole.Id = ID;
            return comUserFolderRole;
        }
        /// <summary>
        /// There are no comments for Property Id in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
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
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private long _Id;
    
        /// <summary>
        /// There are no comments for Property ComUserSid in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public string ComUserSid
        {
            get
            {
                return this._ComUserSid;
            }
            set
            {
                this._ComUserSid = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private string _ComUserSid;
    
        /// <summary>
        /// There are no comments for Property ComFolderId in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Nullable<long> ComFolderId
        {
            get
            {
                return this._ComFolderId;
            }
            set
            {
                this._ComFolderId = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Nullable<long> _ComFolderId;
    
        /// <summary>
        /// There are no comments for Property ComFolderRoleId in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Nullable<long> ComFolderRoleId
        {
            get
            {
                return this._ComFolderRoleId;
            }
            set
            {
                this._ComFolderRoleId = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Nullable<long> _ComFolderRoleId;
    
        /// <summary>
        /// There are no comments for Property AutoTimeStamp in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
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
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private byte[] _AutoTimeStamp;
    
        /// <summary>
        /// There are no comments for ComUser in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public ComUser ComUser
        {
            get
            {
                return this._ComUser;
            }
            set
            {
                this._ComUser = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private ComUser _ComUser;
    
        /// <summary>
        /// There are no comments for ComFolder in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public ComFolder ComFolder
        {
            get
            {
                return this._ComFolder;
            }
            set
            {
                this._ComFolder = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private ComFolder _ComFolder;
    
        /// <summary>
        /// There are no comments for ComFolderRole in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public ComFolderRole ComFolderRole
        {
            get
            {
                return this._ComFolderRole;
            }
            set
            {
                this._ComFolderRole = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private ComFolderRole _ComFolderRole;
    }
    public class ComFolderCategorySingle : Microsoft.OData.Client.DataServiceQuerySingle<ComFolderCategory>
    {
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private ComExternalApplicationSingle _ComExternalApplication;
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private ComIconSingle _ComIcon;
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private Microsoft.OData.Client.DataServiceQuery<ComFolderCategoryAttribute> _ComFolderCategoryAttributes;
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private Microsoft.OData.Client.DataServiceQuery<ComFolder> _ComFolders;
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private Microsoft.OData.Client.DataServiceQuery<ComTemplateFolder> _ComTemplateFolders;
        
        /// <summary>
        /// Initialize a new ComFolderCategorySingle object.
        /// </summary>
        public ComFolderCategorySingle(Microsoft.OData.Client.DataServiceContext context, string path)
            : base(context, path) {
        }
    
        /// <summary>
        /// Initialize a new ComFolderCategorySingle object.
        /// </summary>
        public ComFolderCategorySingle(Microsoft.OData.Client.DataServiceContext context, string path, bool isComposable)
            : base(context, path, isComposable) {
        }
    
        /// <summary>
        /// Initialize a new ComFolderCategorySingle object.
        /// </summary>
        public ComFolderCategorySingle(Microsoft.OData.Client.DataServiceQuerySingle<ComFolderCategory> query)
            : base(query) {
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public ComExternalApplicationSingle ComExternalApplication
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComExternalApplication == null))
                {
                    this._ComExternalApplication = new ComExternalApplicationSingle(this.Context, GetPath("ComExternalApplication"));
                }
                return this._ComExternalApplication;
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public ComIconSingle ComIcon
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComIcon == null))
                {
                    this._ComIcon = new ComIconSingle(this.Context, GetPath("ComIcon"));
                }
                return this._ComIcon;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public Microsoft.OData.Client.DataServiceQuery<ComFolderCategoryAttribute> ComFolderCategoryAttributes
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComFolderCategoryAttributes == null))
                {
                    this._ComFolderCategoryAttributes = this.Context.CreateQuery<ComFolderCategoryAttribute>(GetPath("ComFolderCategoryAttributes"));
                }
                return this._ComFolderCategoryAttributes;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public Microsoft.OData.Client.DataServiceQuery<ComFolder> ComFolders
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComFolders == null))
                {
                    this._ComFolders = this.Context.CreateQuery<ComFolder>(GetPath("ComFolders"));
                }
                return this._ComFolders;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public Microsoft.OData.Client.DataServiceQuery<ComTemplateFolder> ComTemplateFolders
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComTemplateFolders == null))
                {
                    this._ComTemplateFolders = this.Context.CreateQuery<ComTemplateFolder>(GetPath("ComTemplateFolders"));
                }
                return this._ComTemplateFolders;
            }
        }
    }
	    /// <summary>
    /// There are no comments for ComFolderCategory in the schema.
    /// </summary>
    /// <KeyProperties>
    /// Id
    /// </KeyProperties>
    [Microsoft.OData.Client.KeyAttribute("Id")]
    public class ComFolderCategory : Microsoft.OData.Client.BaseEntityType
    {
        /// <summary>
        /// Create a new ComFolderCategory object.
        /// </summary>
        /// <param name="ID">Initial value of ID.</param>
        /// <param name="isBuiltIn">Initial value of IsBuiltIn.</param>
        /// <param name="isAvailableForManualSelection">Initial value of IsAvailableForManualSelection.</param>
        /// <param name="isActive">Initial value of IsActive.</param>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public static ComFolderCategory CreateComFolderCategory(long ID, bool isBuiltIn, bool isAvailableForManualSelection, bool isActive)
        {
            ComFolderCategory comFolderCategory = new ComFolderCategory();
            comFolderCategory.Id = ID;
            comFolderCategory.IsBuiltIn = isBuiltIn;
            comFolderCategory.IsAvailableForManualSelection = isAvailableForManualSelection;
            comFolderCategory.IsActive = isActive;
            return comFolderCategory;
        }
        /// <summary>
        /// There are no comments for Property Id in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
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
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private long _Id;
    
        /// <summary>
        /// There are no comments for Property Name in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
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
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private string _Name;
    
        /// <summary>
        /// There are no comments for Property ComExternalApplicationCd in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public string ComExternalApplicationCd
        {
            get
            {
                return this._ComExternalApplicationCd;
            }
            set
            {
                this._ComExternalApplicationCd = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private string _ComExternalApplicationCd;
    
        /// <summary>
        /// There are no comments for Property ComIconId in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Nullable<long> ComIconId
        {
            get
            {
                return this._ComIconId;
            }
            set
            {
                this._ComIconId = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Nullable<long> _ComIconId;
    
        /// <summary>
        /// There are no comments for Property IsBuiltIn in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public bool IsBuiltIn
        {
            get
            {
                return this._IsBuiltIn;
            }
            set
            {
                this._IsBuiltIn = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private bool _IsBuiltIn;
    
        /// <summary>
        /// There are no comments for Property IsAvailableForManualSelection in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public bool IsAvailableForManualSelection
        {
            get
            {
                return this._IsAvailableForManualSelection;
            }
            set
            {
                this._IsAvailableForManualSelection = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private bool _IsAvailableForManualSelection;
    
        /// <summary>
        /// There are no comments for Property IsActive in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public bool IsActive
        {
            get
            {
                return this._IsActive;
            }
            set
            {
                this._IsActive = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private bool _IsActive;
    
        /// <summary>
        /// There are no comments for Property AutoTimeStamp in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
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
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private byte[] _AutoTimeStamp;
    
        /// <summary>
        /// There are no comments for ComExternalApplication in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public ComExternalApplication ComExternalApplication
        {
            get
            {
                return this._ComExternalApplication;
            }
            set
            {
                this._ComExternalApplication = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private ComExternalApplication _ComExternalApplication;
    
        /// <summary>
        /// There are no comments for ComIcon in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public ComIcon ComIcon
        {
            get
            {
                return this._ComIcon;
            }
            set
            {
                this._ComIcon = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private ComIcon _ComIcon;
    
        /// <summary>
        /// There are no comments for ComFolderCategoryAttributes in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Collections.ObjectModel.Collection<ComFolderCategoryAttribute> ComFolderCategoryAttributes
        {
            get
            {
                return this._ComFolderCategoryAttributes;
            }
            set
            {
                this._ComFolderCategoryAttributes = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Collections.ObjectModel.Collection<ComFolderCategoryAttribute> _ComFolderCategoryAttributes = new System.Collections.ObjectModel.Collection<ComFolderCategoryAttribute>();
    
        /// <summary>
        /// There are no comments for ComFolders in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Collections.ObjectModel.Collection<ComFolder> ComFolders
        {
            get
            {
                return this._ComFolders;
            }
            set
            {
                this._ComFolders = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Collections.ObjectModel.Collection<ComFolder> _ComFolders = new System.Collections.ObjectModel.Collection<ComFolder>();
    
        /// <summary>
        /// There are no comments for ComTemplateFolders in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Collections.ObjectModel.Collection<ComTemplateFolder> ComTemplateFolders
        {
            get
            {
                return this._ComTemplateFolders;
            }
            set
            {
                this._ComTemplateFolders = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Collections.ObjectModel.Collection<ComTemplateFolder> _ComTemplateFolders = new System.Collections.ObjectModel.Collection<ComTemplateFolder>();
    }
    public class ComExternalApplicationSingle : Microsoft.OData.Client.DataServiceQuerySingle<ComExternalApplication>
    {
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private Microsoft.OData.Client.DataServiceQuery<ComAttribute> _ComAttributes;
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private Microsoft.OData.Client.DataServiceQuery<ComExternalApplicationFeature> _ComExternalApplicationFeatures;
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private Microsoft.OData.Client.DataServiceQuery<ComFolder> _ComFolders;
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private Microsoft.OData.Client.DataServiceQuery<ComFolderCategory> _ComFolderCategories;
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private Microsoft.OData.Client.DataServiceQuery<ComDocumentClass> _ComDocumentClasses;
        
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private Microsoft.OData.Client.DataServiceQuery<ComExternalApplicationWindowsFolder> _ComExternalApplicationWindowsFolders;
        
        /// <summary>
        /// Initialize a new ComExternalApplicationSingle object.
        /// </summary>
        public ComExternalApplicationSingle(Microsoft.OData.Client.DataServiceContext context, string path)
            : base(context, path) {
        }
    
        /// <summary>
        /// Initialize a new ComExternalApplicationSingle object.
        /// </summary>
        public ComExternalApplicationSingle(Microsoft.OData.Client.DataServiceContext context, string path, bool isComposable)
            : base(context, path, isComposable) {
        }
    
        /// <summary>
        /// Initialize a new ComExternalApplicationSingle object.
        /// </summary>
        public ComExternalApplicationSingle(Microsoft.OData.Client.DataServiceQuerySingle<ComExternalApplication> query)
            : base(query) {
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public Microsoft.OData.Client.DataServiceQuery<ComAttribute> ComAttributes
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComAttributes == null))
                {
                    this._ComAttributes = this.Context.CreateQuery<ComAttribute>(GetPath("ComAttributes"));
                }
                return this._ComAttributes;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public Microsoft.OData.Client.DataServiceQuery<ComExternalApplicationFeature> ComExternalApplicationFeatures
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComExternalApplicationFeatures == null))
                {
                    this._ComExternalApplicationFeatures = this.Context.CreateQuery<ComExternalApplicationFeature>(GetPath("ComExternalApplicationFeatures"));
                }
                return this._ComExternalApplicationFeatures;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public Microsoft.OData.Client.DataServiceQuery<ComFolder> ComFolders
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComFolders == null))
                {
                    this._ComFolders = this.Context.CreateQuery<ComFolder>(GetPath("ComFolders"));
                }
                return this._ComFolders;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public Microsoft.OData.Client.DataServiceQuery<ComFolderCategory> ComFolderCategories
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComFolderCategories == null))
                {
                    this._ComFolderCategories = this.Context.CreateQuery<ComFolderCategory>(GetPath("ComFolderCategories"));
                }
                return this._ComFolderCategories;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public Microsoft.OData.Client.DataServiceQuery<ComDocumentClass> ComDocumentClasses
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComDocumentClasses == null))
                {
                    this._ComDocumentClasses = this.Context.CreateQuery<ComDocumentClass>(GetPath("ComDocumentClasses"));
                }
                return this._ComDocumentClasses;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public Microsoft.OData.Client.DataServiceQuery<ComExternalApplicationWindowsFolder> ComExternalApplicationWindowsFolders
        {
            get
            {
                if ((this.IsComposable == false))
                {
                    throw new System.NotSupportedException("The previous function is not composable.");
                }
                if ((this._ComExternalApplicationWindowsFolders == null))
                {
                    this._ComExternalApplicationWindowsFolders = this.Context.CreateQuery<ComExternalApplicationWindowsFolder>(GetPath("ComExternalApplicationWindowsFolders"));
                }
                return this._ComExternalApplicationWindowsFolders;
            }
        }
    }
	    /// <summary>
    /// There are no comments for ComExternalApplication in the schema.
    /// </summary>
    /// <KeyProperties>
    /// Cd
    /// </KeyProperties>
    [Microsoft.OData.Client.KeyAttribute("Cd")]
    public class ComExternalApplication : Microsoft.OData.Client.BaseEntityType
    {
        /// <summary>
        /// Create a new ComExternalApplication object.
        /// </summary>
        /// <param name="cd">Initial value of Cd.</param>
        /// <param name="isEnabled">Initial value of IsEnabled.</param>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public static ComExternalApplication CreateComExternalApplication(string cd, bool isEnabled)
        {
            ComExternalApplication comExternalApplication = new ComExternalApplication();
            comExternalApplication.Cd = cd;
            comExternalApplication.IsEnabled = isEnabled;
            return comExternalApplication;
        }
        /// <summary>
        /// There are no comments for Property Cd in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public string Cd
        {
            get
            {
                return this._Cd;
            }
            set
            {
                this._Cd = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private string _Cd;
    
        /// <summary>
        /// There are no comments for Property Name in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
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
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private string _Name;
    
        /// <summary>
        /// There are no comments for Property IsEnabled in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public bool IsEnabled
        {
            get
            {
                return this._IsEnabled;
            }
            set
            {
                this._IsEnabled = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private bool _IsEnabled;
    
        /// <summary>
        /// There are no comments for Property AutoTimeStamp in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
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
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private byte[] _AutoTimeStamp;
    
        /// <summary>
        /// There are no comments for ComAttributes in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Collections.ObjectModel.Collection<ComAttribute> ComAttributes
        {
            get
            {
                return this._ComAttributes;
            }
            set
            {
                this._ComAttributes = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Collections.ObjectModel.Collection<ComAttribute> _ComAttributes = new System.Collections.ObjectModel.Collection<ComAttribute>();
    
        /// <summary>
        /// There are no comments for ComExternalApplicationFeatures in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Collections.ObjectModel.Collection<ComExternalApplicationFeature> ComExternalApplicationFeatures
        {
            get
            {
                return this._ComExternalApplicationFeatures;
            }
            set
            {
                this._ComExternalApplicationFeatures = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Collections.ObjectModel.Collection<ComExternalApplicationFeature> _ComExternalApplicationFeatures = new System.Collections.ObjectModel.Collection<ComExternalApplicationFeature>();
    
        /// <summary>
        /// There are no comments for ComFolders in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Collections.ObjectModel.Collection<ComFolder> ComFolders
        {
            get
            {
                return this._ComFolders;
            }
            set
            {
                this._ComFolders = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Collections.ObjectModel.Collection<ComFolder> _ComFolders = new System.Collections.ObjectModel.Collection<ComFolder>();
    
        /// <summary>
        /// There are no comments for ComFolderCategories in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Collections.ObjectModel.Collection<ComFolderCategory> ComFolderCategories
        {
            get
            {
                return this._ComFolderCategories;
            }
            set
            {
                this._ComFolderCategories = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Collections.ObjectModel.Collection<ComFolderCategory> _ComFolderCategories = new System.Collections.ObjectModel.Collection<ComFolderCategory>();
    
        /// <summary>
        /// There are no comments for ComDocumentClasses in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Collections.ObjectModel.Collection<ComDocumentClass> ComDocumentClasses
        {
            get
            {
                return this._ComDocumentClasses;
            }
            set
            {
                this._ComDocumentClasses = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Collections.ObjectModel.Collection<ComDocumentClass> _ComDocumentClasses = new System.Collections.ObjectModel.Collection<ComDocumentClass>();
    
        /// <summary>
        /// There are no comments for ComExternalApplicationWindowsFolders in the schema.
        /// </summary>
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public System.Collections.ObjectModel.Collection<ComExternalApplicationWindowsFolder> ComExternalApplicationWindowsFolders
        {
            get
            {
                return this._ComExternalApplicationWindowsFolders;
            }
            set
            {
                this._ComExternalApplicationWindowsFolders = value;
            }
        }
        [System.CodeDom.Compiler.GeneratedCode("Microsoft.OData.Client.Design.T4", "2.7.0")]
        private System.Collections.ObjectModel.Collection<ComExternalApplicationWindowsFolder> _ComExternalApplicationWindowsFolders = new System.Collections.ObjectModel.Collection<ComExternalApplicationWindowsFolder>();
    }
}
