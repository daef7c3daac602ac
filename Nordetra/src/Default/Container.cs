/*
 * Sets up an OData V4 client context for one service: a Container is built from the service root
 * URI, and its properties hand out lazily created, cached root queries for fourteen entity sets,
 * while its AddTo methods queue new entities under those same set names for a later SaveChanges.
 * The entity model is not fetched from the service; it comes from an EDMX document embedded as a
 * string, which the nested GeneratedEdmModel class parses once into a static IEdmModel shared by
 * every Container. The constructor has to install that model before switching to JSON, because the
 * JSON format reads the model through the LoadServiceModel delegate. Client CLR types are matched
 * to schema types by their full names, so the AppModel.Master and AppModel.Company classes must
 * keep the schema's namespaces.
 */
namespace Default {
    #pragma warning disable 1591

        using System;
        using Microsoft.OData.Client;
        
        
        /// <summary>
        /// There are no comments for Container in the schema.
        /// </summary>
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
        public class Container : Microsoft.OData.Client.DataServiceContext {
            /// <summary>
            /// Initialize a new Container object.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Container(System.Uri serviceRoot) : 
                    base(serviceRoot, Microsoft.OData.Client.ODataProtocolVersion.V4) {
                // Installs the mapping the context uses whenever it must name the schema type of a
                // client object, for example in the type annotation written for an entity during a
                // save. With ResolveNameFromType returning FullName, an instance of the client
                // class AppModel.Company.ComFolder is announced as the schema type ComFolder in
                // namespace AppModel.Company. No reverse mapping from schema names to client types
                // is set here, so the library's own type resolution applies when payloads are
                // read.
                this.ResolveName = new System.Func<System.Type, string>(this.ResolveNameFromType);
                // Gives the context the service model through a delegate to the static
                // GetInstance, so every Container works from one shared IEdmModel and no context
                // parses the EDMX on its own. This assignment must stay ahead of UseJson: the
                // parameterless UseJson obtains the service model by invoking LoadServiceModel and
                // cannot switch to JSON without it. Assigning the delegate does not run the
                // parser; only invoking it does.
                this.Format.LoadServiceModel = Container.GeneratedEdmModel.GetInstance;
                // Switches request and response payloads to the OData JSON format. Because this
                // call invokes LoadServiceModel, it is the point where GeneratedEdmModel is first
                // reached, so an embedded schema that fails to parse makes the first Container
                // construction throw, as a TypeInitializationException wrapping the parser's
                // InvalidOperationException, instead of failing on a later query.
                this.Format.UseJson();
            }
            /// <summary>
            /// Since the namespace configured for this service reference
            /// in Visual Studio is different from the one indicated in the
            /// server schema, use type-mappers to map between the two.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            protected string ResolveNameFromType(System.Type clientType) {
                // Returns the CLR full name unchanged, so the namespace-qualified name of each
                // client class must equal the schema's qualified type name. Example:
                // AppModel.Master.MstCompany resolves to type MstCompany in schema namespace
                // AppModel.Master; a class moved into another CLR namespace would be announced
                // under a name the embedded model does not define. A nested class would carry a
                // '+' in its FullName and so could match no schema name either.
                return clientType.FullName;
            }
            /// <summary>
            /// Cache for the MstCompanies root query; stays null until the property getter first
            /// runs and then holds the same instance for the rest of this Container's life. Only
            /// the getter below assigns it.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Master.MstCompany> _MstCompanies;
            /// <summary>
            /// There are no comments for MstCompanies in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Master.MstCompany> MstCompanies {
                // Builds the root query for the MstCompanies entity set on first access and reuses
                // it afterwards. Creating the query sends nothing; a request to
                // serviceRoot/MstCompanies is made only when this query, or a LINQ query composed
                // from it, is enumerated or executed. The schema keys MstCompany on the
                // non-nullable Int64 Id, so a single company is addressed with an unquoted number
                // in the key segment, such as MstCompanies(7), rather than a quoted string.
                get {
                    // A null field is the only trigger for creation, and nothing in the class
                    // resets it, so within one Container the query is built once and every later
                    // read takes the short path.
                    if ((this._MstCompanies == null)) {
                        // The set name must match the EntitySet name in the embedded container
                        // exactly, and MstCompany is the type the schema declares for that set.
                        // The container also attaches the Core OptimisticConcurrency annotation
                        // with AutoTimeStamp to this set, which under the OData Core vocabulary
                        // means modifying its entities requires ETags computed from that property.
                        this._MstCompanies = base.CreateQuery<AppModel.Master.MstCompany>("MstCompanies");
                    }
                    // Returns the cached root. Applying LINQ operators to it produces new query
                    // objects and leaves this root unchanged, so filters added by one caller do
                    // not pile up on the instance other callers receive.
                    return this._MstCompanies;
                }
            }
            /// <summary>
            /// Lazily filled cache for the Users root query, whose elements are
            /// AppModel.Master.ApplicationUser objects; assigned only by the getter below.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Master.ApplicationUser> _Users;
            /// <summary>
            /// There are no comments for Users in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Master.ApplicationUser> Users {
                // Same create-once pattern as MstCompanies. Here the set name Users differs from
                // the element type name ApplicationUser, so the URL segment comes from the string
                // literal, never from the type. ApplicationUser is keyed by a non-nullable string
                // Id, so a single user is addressed with the key quoted, as in Users('some-id'),
                // and a numeric lookup would not match the key type.
                get {
                    // Checked on every read; after the first, this is a single null test followed
                    // by the return.
                    if ((this._Users == null)) {
                        // Unlike MstCompanies, the container declares no OptimisticConcurrency
                        // annotation for Users, so the model imposes no ETag requirement on
                        // changes to its entities. ApplicationUser also holds Roles and Logins as
                        // collections of complex types from the
                        // Microsoft.AspNet.Identity.EntityFramework schema, so they arrive as
                        // values inside each user rather than as separately addressable entities.
                        this._Users = base.CreateQuery<AppModel.Master.ApplicationUser>("Users");
                    }
                    // Hands back the same DataServiceQuery object each time, so two reads of Users
                    // on one Container return reference-equal instances.
                    return this._Users;
                }
            }
            /// <summary>
            /// Cache for the ComUsers query of AppModel.Company.ComUser; each Container keeps its
            /// own, so two contexts never share this object.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.ComUser> _ComUsers;
            /// <summary>
            /// There are no comments for ComUsers in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.ComUser> ComUsers {
                // ComUser is keyed by the non-nullable string Sid rather than an Id, so key
                // lookups quote the value, for instance ComUsers('abc'). Its many navigation
                // properties, such as ComUserRoles, ComUserGroups or ComFavourites, have no
                // NavigationPropertyBinding in this container, so the model ties them to no entity
                // set exposed by this context.
                get {
                    // Only the first read of the property takes this branch; the cached query is
                    // used from then on.
                    if ((this._ComUsers == null)) {
                        // ComUsers carries the OptimisticConcurrency annotation naming
                        // AutoTimeStamp, so an update or delete of a company user has to present
                        // the ETag the service derived from that property. UserName and FullName
                        // are non-nullable strings in this type, Email is nullable.
                        this._ComUsers = base.CreateQuery<AppModel.Company.ComUser>("ComUsers");
                    }
                    // Returns the cached root; callers narrow it with LINQ, for example
                    // ComUsers.Where(u => u.UserName == name), which builds a new query each time
                    // and does not change this instance.
                    return this._ComUsers;
                }
            }
            /// <summary>
            /// Cache for the ComAuditEntries root query, whose element type is PseduoComAuditEntry.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseduoComAuditEntry> _ComAuditEntries;
            /// <summary>
            /// There are no comments for ComAuditEntries in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseduoComAuditEntry> ComAuditEntries {
                // The element type PseduoComAuditEntry is a separate schema type from the
                // ComAuditEntry entity that ComUser.Activities and ComActivityType.ComAuditEntries
                // point to. It has no navigation properties and instead repeats related data in
                // flat columns such as ActorUserName and ComActivityTypeName, so related values
                // are read from those columns rather than obtained through $expand.
                get {
                    // Null until the first property read; filled once and then reused.
                    if ((this._ComAuditEntries == null)) {
                        // Keyed by the Int64 Id, so one entry is addressed as ComAuditEntries(5).
                        // The container declares no concurrency annotation for this set.
                        this._ComAuditEntries = base.CreateQuery<AppModel.Company.PseduoComAuditEntry>("ComAuditEntries");
                    }
                    // Same instance on each read. Columns such as AuditDateTime, a non-nullable
                    // DateTimeOffset, and ComActivityTypeId are plain properties, so $filter and
                    // $orderby on them need no expansion.
                    return this._ComAuditEntries;
                }
            }
            /// <summary>
            /// Cache for the ComActivityTypes root query, set on the first read of the property.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.ComActivityType> _ComActivityTypes;
            /// <summary>
            /// There are no comments for ComActivityTypes in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.ComActivityType> ComActivityTypes {
                // ComActivityType rows are keyed by Int64 Id and carry a non-nullable Name and
                // FormatString. The two audit sets exposed by this context refer back to an
                // activity type through ComActivityTypeId and repeat its name in
                // ComActivityTypeName, so a lookup here is how a caller resolves those ids to full
                // rows.
                get {
                    // Branch runs once per Container; later reads go straight to the return.
                    if ((this._ComActivityTypes == null)) {
                        // This set is one of four that the container marks with
                        // OptimisticConcurrency on AutoTimeStamp, alongside MstCompanies, ComUsers
                        // and ComFolders; changes to activity types therefore require an ETag.
                        this._ComActivityTypes = base.CreateQuery<AppModel.Company.ComActivityType>("ComActivityTypes");
                    }
                    // Returns the cached query. The ComAuditEntries and ComTaskHistoryEntries
                    // collections on this type have no NavigationPropertyBinding in the container.
                    return this._ComActivityTypes;
                }
            }
            /// <summary>
            /// Cache for the ComFolders root query of AppModel.Company.ComFolder.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.ComFolder> _ComFolders;
            /// <summary>
            /// There are no comments for ComFolders in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.ComFolder> ComFolders {
                // ComFolder forms a tree: ParentFolderId is a nullable Int64 naming another
                // folder's Id, and SubFolders is the collection on the other side of that link.
                // The container binds both ParentFolder and SubFolders back to ComFolders, so an
                // $expand of either yields entities belonging to this same set, addressable as
                // ComFolders(id).
                get {
                    // Only an empty cache triggers creation; once set, the field is returned
                    // unchanged.
                    if ((this._ComFolders == null)) {
                        // Of the fourteen sets, only ComFolders declares NavigationPropertyBinding
                        // entries, and it also requires AutoTimeStamp-based ETags for
                        // modification. Each folder carries Depth, IdPath and NamePath, all
                        // non-nullable in the schema, next to the nullable references
                        // ComFolderCategoryId, ComIconId and ComTemplateFolderId.
                        this._ComFolders = base.CreateQuery<AppModel.Company.ComFolder>("ComFolders");
                    }
                    // Returns the shared root. For example, top-level folders can be selected with
                    // a filter on ParentFolderId == null, which the nullable Int64 permits.
                    return this._ComFolders;
                }
            }
            /// <summary>
            /// Cache for the ComFolderSearch root query, typed PseudoComFolder2.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComFolder2> _ComFolderSearch;
            /// <summary>
            /// There are no comments for ComFolderSearch in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComFolder2> ComFolderSearch {
                // Exposes a separate set whose type PseudoComFolder2 is flat: no navigation
                // properties, with creation, deletion and archival users and times plus HasNotes
                // and HasReminders as plain columns. Its ComFolderCategoryId and ComIconId are
                // non-nullable Int64 here, whereas the same names on ComFolder are nullable, so
                // client classes for the two types need different property types for them.
                get {
                    // First read creates the query; later reads reuse it.
                    if ((this._ComFolderSearch == null)) {
                        // Keyed by Int64 Id. The container declares no concurrency annotation for
                        // this set, so the model requires no ETag for it.
                        this._ComFolderSearch = base.CreateQuery<AppModel.Company.PseudoComFolder2>("ComFolderSearch");
                    }
                    // Returns the cached root query; a request goes to serviceRoot/ComFolderSearch
                    // only when it or a query derived from it is executed.
                    return this._ComFolderSearch;
                }
            }
            /// <summary>
            /// Cache for the ComDocumentSearch root query, typed PseudoComDocument2.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComDocument2> _ComDocumentSearch;
            /// <summary>
            /// There are no comments for ComDocumentSearch in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComDocument2> ComDocumentSearch {
                // PseudoComDocument2 combines document and folder data in one flat row: FolderId
                // and FolderPath, ComDocumentClassId, lock details in LockType, LockedBy,
                // LockingDate and CheckoutLocation, and a non-nullable DocumentSize.
                // ParentDocumentId is nullable, and Id is the key even though it is declared after
                // ParentDocumentId.
                get {
                    // Creates the query only while the cache field is empty.
                    if ((this._ComDocumentSearch == null)) {
                        // The set name and its type are independent: ComDocumentSearch serves
                        // PseudoComDocument2, and the schema's ComDocument entity type has no
                        // entity set in this container, so ComDocument data reaches this context
                        // only through types like this one.
                        this._ComDocumentSearch = base.CreateQuery<AppModel.Company.PseudoComDocument2>("ComDocumentSearch");
                    }
                    // Returns the cached instance. UploadDateTime is non-nullable in this type,
                    // while the similar UploadedDatetime on ComDocument is nullable, so sorting
                    // this set by upload time meets no null values from the model's point of view.
                    return this._ComDocumentSearch;
                }
            }
            /// <summary>
            /// Cache for ComNotes, the first of five sets that all serve PseudoComNotice.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComNotice> _ComNotes;
            /// <summary>
            /// There are no comments for ComNotes in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComNotice> ComNotes {
                // ComNotes, ComNotifications, ComReminders, ComNotices and ComTasks share one
                // element type, so on the client the only thing separating them is the set-name
                // string each getter passes. A PseudoComNotice read from ComNotes has the same
                // properties as one read from ComTasks, including ComNoteId, ComNotificationId and
                // ComReminderId.
                get {
                    // Null until the first read of ComNotes.
                    if ((this._ComNotes == null)) {
                        // Keyed by Int64 Id. As with the other PseudoComNotice sets, the container
                        // declares no concurrency annotation here.
                        this._ComNotes = base.CreateQuery<AppModel.Company.PseudoComNotice>("ComNotes");
                    }
                    // Returns this set's own cached query, a different object from the ComNotices
                    // or ComTasks roots even though all of them are
                    // DataServiceQuery<PseudoComNotice>.
                    return this._ComNotes;
                }
            }
            /// <summary>
            /// Cache for the ComNotifications root query.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComNotice> _ComNotifications;
            /// <summary>
            /// There are no comments for ComNotifications in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComNotice> ComNotifications {
                // Another PseudoComNotice set. In this type NoticeType and ObjectKind are
                // non-nullable Int32, ObjectId is a non-nullable Int64, and TriggerDateTime,
                // ComIconId, ComDocumentClassId, ComNotificationId, ComNoteId and ComReminderId
                // are nullable, so client properties for the latter must accept missing values.
                get {
                    // Creates the query only on first use.
                    if ((this._ComNotifications == null)) {
                        // Passing ComNotifications here is what routes the query to that set.
                        // Swapping in the name of another PseudoComNotice set would still compile
                        // and type-check, so the literal has to be checked against the container
                        // by eye.
                        this._ComNotifications = base.CreateQuery<AppModel.Company.PseudoComNotice>("ComNotifications");
                    }
                    // Returns the cached root; executing it requests serviceRoot/ComNotifications.
                    return this._ComNotifications;
                }
            }
            /// <summary>
            /// Cache for the ComReminders root query.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComNotice> _ComReminders;
            /// <summary>
            /// There are no comments for ComReminders in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComNotice> ComReminders {
                // Reads PseudoComNotice rows from the ComReminders set. The schema also declares a
                // ComReminder entity type with RemindOn and IsDismissed, but this set does not use
                // it, and PseudoComNotice has neither property, so those columns are not available
                // through this query.
                get {
                    // The null check guards the one-time creation.
                    if ((this._ComReminders == null)) {
                        // Builds the query against ComReminders with PseudoComNotice as its
                        // element type, as declared in the container.
                        this._ComReminders = base.CreateQuery<AppModel.Company.PseudoComNotice>("ComReminders");
                    }
                    // Same instance on every read of ComReminders.
                    return this._ComReminders;
                }
            }
            /// <summary>
            /// Cache for the ComNotices root query.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComNotice> _ComNotices;
            /// <summary>
            /// There are no comments for ComNotices in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComNotice> ComNotices {
                // Rows of ComNotices carry, like every PseudoComNotice, a non-nullable
                // IsHighPriority flag and the supervisor pair ComUserSidSupervisor and
                // ComUserNameSupervisor next to ComUserSid and ComUserName.
                get {
                    // Entered only on the first read of the property.
                    if ((this._ComNotices == null)) {
                        // The embedded container declares no ETag requirement for this set.
                        this._ComNotices = base.CreateQuery<AppModel.Company.PseudoComNotice>("ComNotices");
                    }
                    // Returns the cached ComNotices query.
                    return this._ComNotices;
                }
            }
            /// <summary>
            /// Cache for the ComTasks root query.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComNotice> _ComTasks;
            /// <summary>
            /// There are no comments for ComTasks in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseudoComNotice> ComTasks {
                // Task data is read here as PseudoComNotice, in which TaskKind is a nullable
                // String. The schema's ComTask entity declares TaskKind as a non-nullable Int32,
                // so the two must not share one client property type.
                get {
                    // One-time creation guard, as in the other getters.
                    if ((this._ComTasks == null)) {
                        // The fifth PseudoComNotice set; like the others it is keyed by Int64 Id
                        // and has no concurrency annotation.
                        this._ComTasks = base.CreateQuery<AppModel.Company.PseudoComNotice>("ComTasks");
                    }
                    // Returns the cached ComTasks query.
                    return this._ComTasks;
                }
            }
            /// <summary>
            /// Cache for the ComTaskAuditEntries query, typed PseduoComTaskHistoryEntry.
            /// </summary>
            private Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseduoComTaskHistoryEntry> _ComTaskAuditEntries;
            /// <summary>
            /// There are no comments for ComTaskAuditEntries in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public Microsoft.OData.Client.DataServiceQuery<AppModel.Company.PseduoComTaskHistoryEntry> ComTaskAuditEntries {
                // PseduoComTaskHistoryEntry differs from the schema's ComTaskHistoryEntry: here
                // ComTaskId and ComActivityTypeId are non-nullable, ActorUserName and
                // ComActivityTypeName are added, and there are no navigation properties. Entries
                // for one task are therefore selected by filtering on ComTaskId rather than by
                // expanding from a task.
                get {
                    // Creation happens only on the first read.
                    if ((this._ComTaskAuditEntries == null)) {
                        // Keyed by Int64 Id; the container declares no concurrency annotation for
                        // this set.
                        this._ComTaskAuditEntries = base.CreateQuery<AppModel.Company.PseduoComTaskHistoryEntry>("ComTaskAuditEntries");
                    }
                    // Returns the cached query, the last of the fourteen lazily built roots.
                    return this._ComTaskAuditEntries;
                }
            }
            /// <summary>
            /// There are no comments for MstCompanies in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToMstCompanies(AppModel.Master.MstCompany mstCompany) {
                // Starts tracking mstCompany as a new entity of the MstCompanies set; nothing is
                // sent until SaveChanges, which then posts it to serviceRoot/MstCompanies. The
                // library rejects a null entity and one the context already tracks, so calling
                // this twice with the same object throws instead of creating two companies.
                base.AddObject("MstCompanies", mstCompany);
            }
            /// <summary>
            /// There are no comments for Users in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToUsers(AppModel.Master.ApplicationUser applicationUser) {
                // Queues applicationUser for insertion into Users. The set name, not the object's
                // type, decides the target URL, so this literal must stay the same as in the Users
                // getter and the container's EntitySet name.
                base.AddObject("Users", applicationUser);
            }
            /// <summary>
            /// There are no comments for ComUsers in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComUsers(AppModel.Company.ComUser comUser) {
                // Marks comUser as Added in ComUsers. Sid is the key and is declared non-nullable,
                // so the new object needs a Sid value before SaveChanges posts it.
                base.AddObject("ComUsers", comUser);
            }
            /// <summary>
            /// There are no comments for ComAuditEntries in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComAuditEntries(AppModel.Company.PseduoComAuditEntry pseduoComAuditEntry) {
                // Adds pseduoComAuditEntry to the ComAuditEntries set for the next SaveChanges.
                // Only the context's tracking state changes here; the property values are read
                // when the save serializes the entity.
                base.AddObject("ComAuditEntries", pseduoComAuditEntry);
            }
            /// <summary>
            /// There are no comments for ComActivityTypes in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComActivityTypes(AppModel.Company.ComActivityType comActivityType) {
                // Tracks comActivityType as Added in ComActivityTypes; Name and FormatString are
                // declared non-nullable in the schema.
                base.AddObject("ComActivityTypes", comActivityType);
            }
            /// <summary>
            /// There are no comments for ComFolders in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComFolders(AppModel.Company.ComFolder comFolder) {
                // Queues comFolder for creation in ComFolders. A new subfolder refers to its
                // parent through ParentFolderId; Name, Depth, IdPath and NamePath are declared
                // non-nullable in the schema.
                base.AddObject("ComFolders", comFolder);
            }
            /// <summary>
            /// There are no comments for ComFolderSearch in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComFolderSearch(AppModel.Company.PseudoComFolder2 pseudoComFolder2) {
                // Tracks pseudoComFolder2 as a new entity of ComFolderSearch; the next SaveChanges
                // posts it to serviceRoot/ComFolderSearch.
                base.AddObject("ComFolderSearch", pseudoComFolder2);
            }
            /// <summary>
            /// There are no comments for ComDocumentSearch in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComDocumentSearch(AppModel.Company.PseudoComDocument2 pseudoComDocument2) {
                // Tracks pseudoComDocument2 as Added in ComDocumentSearch. Like every AddTo method
                // it only records the addition, so a rejected POST surfaces from SaveChanges, not
                // from this call.
                base.AddObject("ComDocumentSearch", pseudoComDocument2);
            }
            /// <summary>
            /// There are no comments for ComNotes in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComNotes(AppModel.Company.PseudoComNotice pseudoComNotice) {
                // Adds pseudoComNotice to ComNotes. Because four other sets accept the same
                // PseudoComNotice type, the AddTo method chosen is the only thing that decides
                // which set receives the new row.
                base.AddObject("ComNotes", pseudoComNotice);
            }
            /// <summary>
            /// There are no comments for ComNotifications in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComNotifications(AppModel.Company.PseudoComNotice pseudoComNotice) {
                // Adds pseudoComNotice to ComNotifications. An object already tracked through
                // AddToComNotes or another AddTo method is rejected here, since the context tracks
                // each object once.
                base.AddObject("ComNotifications", pseudoComNotice);
            }
            /// <summary>
            /// There are no comments for ComReminders in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComReminders(AppModel.Company.PseudoComNotice pseudoComNotice) {
                // Queues pseudoComNotice for the ComReminders set; the POST goes to
                // serviceRoot/ComReminders with the entity serialized as JSON, the format chosen
                // in the constructor.
                base.AddObject("ComReminders", pseudoComNotice);
            }
            /// <summary>
            /// There are no comments for ComNotices in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComNotices(AppModel.Company.PseudoComNotice pseudoComNotice) {
                // Adds pseudoComNotice to ComNotices for the next SaveChanges; IsHighPriority and
                // NoticeType are written as the non-nullable Boolean and Int32 the schema
                // declares.
                base.AddObject("ComNotices", pseudoComNotice);
            }
            /// <summary>
            /// There are no comments for ComTasks in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComTasks(AppModel.Company.PseudoComNotice pseudoComNotice) {
                // Queues pseudoComNotice into ComTasks; TaskKind is written as a string here,
                // following the PseudoComNotice definition rather than ComTask's Int32.
                base.AddObject("ComTasks", pseudoComNotice);
            }
            /// <summary>
            /// There are no comments for ComTaskAuditEntries in the schema.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            public void AddToComTaskAuditEntries(AppModel.Company.PseduoComTaskHistoryEntry pseduoComTaskHistoryEntry) {
                // Tracks pseduoComTaskHistoryEntry as Added in ComTaskAuditEntries; in this type
                // ComTaskId and ComActivityTypeId are non-nullable Int64 values.
                base.AddObject("ComTaskAuditEntries", pseduoComTaskHistoryEntry);
            }
            /// <summary>
            /// Holds the service schema as an embedded EDMX string and turns it into an IEdmModel
            /// once per AppDomain. The class is private and abstract with only static members, so
            /// it is never instantiated; Container reaches it solely through GetInstance, which the
            /// constructor installs as the LoadServiceModel delegate. Changing the schema means
            /// editing the Edmx constant, in which embedded quotes are doubled because it is a
            /// verbatim string.
            /// </summary>
            [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
            private abstract class GeneratedEdmModel {
                
                /// <summary>
                /// Text for the Microsoft.OData.Edm.IEdmModel instance that represents the contents of the resource
                /// file from which generated code was created.
                /// </summary>
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
                private const string Edmx = @"<edmx:Edmx Version=""4.0"" xmlns:edmx=""http://docs.oasis-open.org/odata/ns/edmx"">
  <edmx:DataServices>
    <Schema Namespace=""AppModel.Master"" xmlns=""http://docs.oasis-open.org/odata/ns/edm"">
      <EntityType Name=""MstCompany"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""Abbreviation"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""Database"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""RecordState"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
      </EntityType>
      <EntityType Name=""ApplicationUser"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""FullName"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""LoginAttemptCount"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""CreationDate"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""RecordState"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""IsBuiltIn"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""Email"" Type=""Edm.String"" />
        <Property Name=""EmailConfirmed"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""PhoneNumber"" Type=""Edm.String"" />
        <Property Name=""PhoneNumberConfirmed"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""TwoFactorEnabled"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""LockoutEndDateUtc"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""LockoutEnabled"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""AccessFailedCount"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""Roles"" Type=""Collection(Microsoft.AspNet.Identity.EntityFramework.IdentityUserRole)"" />
        <Property Name=""Logins"" Type=""Collection(Microsoft.AspNet.Identity.EntityFramework.IdentityUserLogin)"" />
        <Property Name=""Id"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""UserName"" Type=""Edm.String"" />
        <NavigationProperty Name=""MstUser"" Type=""AppModel.Master.MstUser"" />
        <NavigationProperty Name=""Claims"" Type=""Collection(Microsoft.AspNet.Identity.EntityFramework.IdentityUserClaim)"" />
      </EntityType>
      <EntityType Name=""MstUser"">
        <Key>
          <PropertyRef Name=""Sid"" />
        </Key>
        <Property Name=""Sid"" Type=""Edm.String"" />
        <Property Name=""UserName"" Type=""Edm.String"" />
        <Property Name=""Email"" Type=""Edm.String"" />
        <Property Name=""FullName"" Type=""Edm.String"" />
        <Property Name=""RecordState"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""IsBuiltIn"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsFirstLogin"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""PasswordResetDate"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ApplicationUser"" Type=""AppModel.Master.ApplicationUser"">
          <ReferentialConstraint Property=""Sid"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""MstUserRoles"" Type=""Collection(AppModel.Master.MstUserRole)"" />
        <NavigationProperty Name=""MstSessions"" Type=""Collection(AppModel.Master.MstSession)"" />
      </EntityType>
      <EntityType Name=""MstUserRole"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""MstUserSid"" Type=""Edm.String"" />
        <Property Name=""MstRoleSid"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""MstUser"" Type=""AppModel.Master.MstUser"">
          <ReferentialConstraint Property=""MstUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
        <NavigationProperty Name=""MstRole"" Type=""AppModel.Master.MstRole"">
          <ReferentialConstraint Property=""MstRoleSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""MstRole"">
        <Key>
          <PropertyRef Name=""Sid"" />
        </Key>
        <Property Name=""Sid"" Type=""Edm.String"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ApplicationRole"" Type=""AppModel.Master.ApplicationRole"">
          <ReferentialConstraint Property=""Sid"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""MstUserRoles"" Type=""Collection(AppModel.Master.MstUserRole)"" />
      </EntityType>
      <EntityType Name=""ApplicationRole"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""IsBuiltIn"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""Users"" Type=""Collection(Microsoft.AspNet.Identity.EntityFramework.IdentityUserRole)"" />
        <Property Name=""Id"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
      </EntityType>
      <EntityType Name=""MstSession"">
        <Key>
          <PropertyRef Name=""Sid"" />
        </Key>
        <Property Name=""Sid"" Type=""Edm.Guid"" Nullable=""false"" />
        <Property Name=""MstUserSid"" Type=""Edm.String"" />
        <Property Name=""MstClientApplicationId"" Type=""Edm.String"" />
        <Property Name=""CreationDateTime"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""MstUser"" Type=""AppModel.Master.MstUser"">
          <ReferentialConstraint Property=""MstUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
        <NavigationProperty Name=""MstClientApplication"" Type=""AppModel.Master.MstClientApplication"">
          <ReferentialConstraint Property=""MstClientApplicationId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""MstClientApplication"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""Secret"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""ApplicationType"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""Active"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""RefreshTokenLifeTime"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""AccessTokenLifeTime"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""MstRefreshTokens"" Type=""Collection(AppModel.Master.MstRefreshToken)"" />
        <NavigationProperty Name=""MstSessions"" Type=""Collection(AppModel.Master.MstSession)"" />
      </EntityType>
      <EntityType Name=""MstRefreshToken"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""Subject"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""MstClientApplicationId"" Type=""Edm.String"" />
        <Property Name=""IssuedUtc"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""ExpiresUtc"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""ProtectedTicket"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""MstClientApplication"" Type=""AppModel.Master.MstClientApplication"">
          <ReferentialConstraint Property=""MstClientApplicationId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
    </Schema>
    <Schema Namespace=""AppModel.Company"" xmlns=""http://docs.oasis-open.org/odata/ns/edm"">
      <EntityType Name=""ComUser"">
        <Key>
          <PropertyRef Name=""Sid"" />
        </Key>
        <Property Name=""Sid"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""UserName"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""Email"" Type=""Edm.String"" />
        <Property Name=""FullName"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""IsBuiltIn"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""RecordState"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComUserRoles"" Type=""Collection(AppModel.Company.ComUserRole)"" />
        <NavigationProperty Name=""ComUserFolderRoles"" Type=""Collection(AppModel.Company.ComUserFolderRole)"" />
        <NavigationProperty Name=""ComUserGroups"" Type=""Collection(AppModel.Company.ComUserGroup)"" />
        <NavigationProperty Name=""ComTaskParticipants"" Type=""Collection(AppModel.Company.ComTaskParticipant)"" />
        <NavigationProperty Name=""ComNotificationParticipants"" Type=""Collection(AppModel.Company.ComNotificationParticipant)"" />
        <NavigationProperty Name=""ComDocumentVersionsCreated"" Type=""Collection(AppModel.Company.ComDocumentVersion)"" />
        <NavigationProperty Name=""ComNotifications"" Type=""Collection(AppModel.Company.ComNotification)"" />
        <NavigationProperty Name=""ComNotesCreated"" Type=""Collection(AppModel.Company.ComNote)"" />
        <NavigationProperty Name=""ComTaskNoteMemosCreated"" Type=""Collection(AppModel.Company.ComTaskNoteMemo)"" />
        <NavigationProperty Name=""Activities"" Type=""Collection(AppModel.Company.ComAuditEntry)"" />
        <NavigationProperty Name=""ComTaskHistoryEntries"" Type=""Collection(AppModel.Company.ComTaskHistoryEntry)"" />
        <NavigationProperty Name=""ComFavourites"" Type=""Collection(AppModel.Company.ComFavourite)"" />
        <NavigationProperty Name=""ComUserSettings"" Type=""Collection(AppModel.Company.ComUserSetting)"" />
      </EntityType>
      <EntityType Name=""PseduoComAuditEntry"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ActorSid"" Type=""Edm.String"" />
        <Property Name=""ActorUserName"" Type=""Edm.String"" />
        <Property Name=""AuditDateTime"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""ComActivityTypeId"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComActivityTypeName"" Type=""Edm.String"" />
        <Property Name=""AuditObjectUserSid"" Type=""Edm.String"" />
        <Property Name=""AuditObjectRoleSid"" Type=""Edm.String"" />
        <Property Name=""AuditObjectGroupId"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectFolderRoleId"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectFolderId"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectFolderId2"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectFolderId3"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectArchiveDatabaseId"" Type=""Edm.Int64"" />
        <Property Name=""Description"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
      </EntityType>
      <EntityType Name=""ComActivityType"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""FormatString"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComAuditEntries"" Type=""Collection(AppModel.Company.ComAuditEntry)"" />
        <NavigationProperty Name=""ComTaskHistoryEntries"" Type=""Collection(AppModel.Company.ComTaskHistoryEntry)"" />
      </EntityType>
      <EntityType Name=""ComFolder"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ParentFolderId"" Type=""Edm.Int64"" />
        <Property Name=""Name"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""FolderKind"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""ComFolderCategoryId"" Type=""Edm.Int64"" />
        <Property Name=""ComIconId"" Type=""Edm.Int64"" />
        <Property Name=""ComExternalApplicationCd"" Type=""Edm.String"" />
        <Property Name=""ComTemplateFolderId"" Type=""Edm.Int64"" />
        <Property Name=""Depth"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""IdPath"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""NamePath"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""ObjectState"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <Property Name=""HasNotes"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""CreatedBy"" Type=""Edm.String"" />
        <Property Name=""CreatedDatetime"" Type=""Edm.DateTimeOffset"" />
        <NavigationProperty Name=""ParentFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ParentFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolderCategory"" Type=""AppModel.Company.ComFolderCategory"">
          <ReferentialConstraint Property=""ComFolderCategoryId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComIcon"" Type=""AppModel.Company.ComIcon"">
          <ReferentialConstraint Property=""ComIconId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComExternalApplication"" Type=""AppModel.Company.ComExternalApplication"">
          <ReferentialConstraint Property=""ComExternalApplicationCd"" ReferencedProperty=""Cd"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComTemplateFolder"" Type=""AppModel.Company.ComTemplateFolder"">
          <ReferentialConstraint Property=""ComTemplateFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComExternalApplicationRootFolders"" Type=""Collection(AppModel.Company.ComExternalApplicationRootFolder)"" />
        <NavigationProperty Name=""ComDocuments"" Type=""Collection(AppModel.Company.ComDocument)"" />
        <NavigationProperty Name=""ComFolderAttributes"" Type=""Collection(AppModel.Company.ComFolderAttribute)"" />
        <NavigationProperty Name=""SubFolders"" Type=""Collection(AppModel.Company.ComFolder)"" />
        <NavigationProperty Name=""ComNotes"" Type=""Collection(AppModel.Company.ComNote)"" />
        <NavigationProperty Name=""ComUserFolderRoles"" Type=""Collection(AppModel.Company.ComUserFolderRole)"" />
        <NavigationProperty Name=""ComGroupFolderRoles"" Type=""Collection(AppModel.Company.ComGroupFolderRole)"" />
        <NavigationProperty Name=""ComFavourites"" Type=""Collection(AppModel.Company.ComFavourite)"" />
        <NavigationProperty Name=""ComFolderLive"" Type=""AppModel.Company.ComFolderLive"" />
        <NavigationProperty Name=""ComFolderArchived"" Type=""AppModel.Company.ComFolderArchived"" />
        <NavigationProperty Name=""ComFolderDeleted"" Type=""AppModel.Company.ComFolderDeleted"" />
        <NavigationProperty Name=""ComReminders"" Type=""Collection(AppModel.Company.ComReminder)"" />
        <NavigationProperty Name=""ComParentFolderLines"" Type=""Collection(AppModel.Company.ComFolderLine)"" />
        <NavigationProperty Name=""ComChildFolderLines"" Type=""Collection(AppModel.Company.ComFolderLine)"" />
        <NavigationProperty Name=""ComFolderDeletionPoint"" Type=""AppModel.Company.ComFolderDeletionPoint"" />
        <NavigationProperty Name=""ComFolderParentDeletionPoints"" Type=""Collection(AppModel.Company.ComFolderDeletionPoint)"" />
        <NavigationProperty Name=""ComDocumentDeletionPoints"" Type=""Collection(AppModel.Company.ComDocumentDeletionPoint)"" />
      </EntityType>
      <EntityType Name=""PseudoComFolder2"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""ObjectState"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""NamePath"" Type=""Edm.String"" />
        <Property Name=""ComFolderCategoryId"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComIconId"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""CreatedBy"" Type=""Edm.String"" />
        <Property Name=""CreationDateTime"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""DeletionDateTime"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""DeletedBy"" Type=""Edm.String"" />
        <Property Name=""ArchivalDateTime"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""ArchivedBy"" Type=""Edm.String"" />
        <Property Name=""HasNotes"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""HasReminders"" Type=""Edm.Boolean"" Nullable=""false"" />
      </EntityType>
      <EntityType Name=""PseudoComDocument2"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""ParentDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""ObjectState"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""ComExtensionId"" Type=""Edm.Int64"" />
        <Property Name=""ActionOnModification"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""FolderId"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""FolderPath"" Type=""Edm.String"" />
        <Property Name=""ComDocumentClassId"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""UploadedBy"" Type=""Edm.String"" />
        <Property Name=""UploadDateTime"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""CreationDateTime"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""ModifiedBy"" Type=""Edm.String"" />
        <Property Name=""ModificationDateTime"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""HasAttachments"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""LockType"" Type=""Edm.String"" />
        <Property Name=""LockedBy"" Type=""Edm.String"" />
        <Property Name=""LockingDate"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""CheckoutLocation"" Type=""Edm.String"" />
        <Property Name=""DocumentSize"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""DeletionDateTime"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""DeletedBy"" Type=""Edm.String"" />
        <Property Name=""ArchivalDateTime"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""ArchivedBy"" Type=""Edm.String"" />
        <Property Name=""HasNotes"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""HasNotifications"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""HasReminders"" Type=""Edm.Boolean"" Nullable=""false"" />
      </EntityType>
      <EntityType Name=""PseudoComNotice"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ObjectKind"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""ObjectId"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ObjectName"" Type=""Edm.String"" />
        <Property Name=""ObjectNamePath"" Type=""Edm.String"" />
        <Property Name=""ComIconId"" Type=""Edm.Int64"" />
        <Property Name=""ComDocumentClassId"" Type=""Edm.Int64"" />
        <Property Name=""MemoText"" Type=""Edm.String"" />
        <Property Name=""TriggerDateTime"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""ComUserSid"" Type=""Edm.String"" />
        <Property Name=""ComUserName"" Type=""Edm.String"" />
        <Property Name=""Status"" Type=""Edm.String"" />
        <Property Name=""NoticeType"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""ComNotificationId"" Type=""Edm.Int64"" />
        <Property Name=""ComNoteId"" Type=""Edm.Int64"" />
        <Property Name=""ComReminderId"" Type=""Edm.Int64"" />
        <Property Name=""ComUserSidSupervisor"" Type=""Edm.String"" />
        <Property Name=""ComUserNameSupervisor"" Type=""Edm.String"" />
        <Property Name=""ComDocumentClassName"" Type=""Edm.String"" />
        <Property Name=""TaskKind"" Type=""Edm.String"" />
        <Property Name=""IsHighPriority"" Type=""Edm.Boolean"" Nullable=""false"" />
      </EntityType>
      <EntityType Name=""PseduoComTaskHistoryEntry"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComTaskId"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ActorSid"" Type=""Edm.String"" />
        <Property Name=""ActorUserName"" Type=""Edm.String"" />
        <Property Name=""ComActivityTypeId"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComActivityTypeName"" Type=""Edm.String"" />
        <Property Name=""Description"" Type=""Edm.String"" />
        <Property Name=""AuditDateTime"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
      </EntityType>
      <EntityType Name=""ComUserRole"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComUserSid"" Type=""Edm.String"" />
        <Property Name=""ComRoleSid"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""ComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComRole"" Type=""AppModel.Company.ComRole"">
          <ReferentialConstraint Property=""ComRoleSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComRole"">
        <Key>
          <PropertyRef Name=""Sid"" />
        </Key>
        <Property Name=""Sid"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComUserRoles"" Type=""Collection(AppModel.Company.ComUserRole)"" />
      </EntityType>
      <EntityType Name=""ComUserFolderRole"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComUserSid"" Type=""Edm.String"" />
        <Property Name=""ComFolderId"" Type=""Edm.Int64"" />
        <Property Name=""ComFolderRoleId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""ComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ComFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolderRole"" Type=""AppModel.Company.ComFolderRole"">
          <ReferentialConstraint Property=""ComFolderRoleId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComFolderCategory"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""ComExternalApplicationCd"" Type=""Edm.String"" />
        <Property Name=""ComIconId"" Type=""Edm.Int64"" />
        <Property Name=""IsBuiltIn"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsAvailableForManualSelection"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsActive"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComExternalApplication"" Type=""AppModel.Company.ComExternalApplication"">
          <ReferentialConstraint Property=""ComExternalApplicationCd"" ReferencedProperty=""Cd"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComIcon"" Type=""AppModel.Company.ComIcon"">
          <ReferentialConstraint Property=""ComIconId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolderCategoryAttributes"" Type=""Collection(AppModel.Company.ComFolderCategoryAttribute)"" />
        <NavigationProperty Name=""ComFolders"" Type=""Collection(AppModel.Company.ComFolder)"" />
        <NavigationProperty Name=""ComTemplateFolders"" Type=""Collection(AppModel.Company.ComTemplateFolder)"" />
      </EntityType>
      <EntityType Name=""ComExternalApplication"">
        <Key>
          <PropertyRef Name=""Cd"" />
        </Key>
        <Property Name=""Cd"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""IsEnabled"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComAttributes"" Type=""Collection(AppModel.Company.ComAttribute)"" />
        <NavigationProperty Name=""ComExternalApplicationFeatures"" Type=""Collection(AppModel.Company.ComExternalApplicationFeature)"" />
        <NavigationProperty Name=""ComFolders"" Type=""Collection(AppModel.Company.ComFolder)"" />
        <NavigationProperty Name=""ComFolderCategories"" Type=""Collection(AppModel.Company.ComFolderCategory)"" />
        <NavigationProperty Name=""ComDocumentClasses"" Type=""Collection(AppModel.Company.ComDocumentClass)"" />
        <NavigationProperty Name=""ComExternalApplicationWindowsFolders"" Type=""Collection(AppModel.Company.ComExternalApplicationWindowsFolder)"" />
      </EntityType>
      <EntityType Name=""ComAttribute"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""IsBuiltIn"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsAvailableForManualAddition"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""ApplicableObjectKind"" Type=""Edm.Int32"" />
        <Property Name=""ComExternalApplicationCd"" Type=""Edm.String"" />
        <Property Name=""ComAtomicDataTypeId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComExternalApplication"" Type=""AppModel.Company.ComExternalApplication"">
          <ReferentialConstraint Property=""ComExternalApplicationCd"" ReferencedProperty=""Cd"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComAtomicDataType"" Type=""AppModel.Company.ComAtomicDataType"">
          <ReferentialConstraint Property=""ComAtomicDataTypeId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComDocumentClassAttributes"" Type=""Collection(AppModel.Company.ComDocumentClassAttribute)"" />
        <NavigationProperty Name=""ComDocumentAttributes"" Type=""Collection(AppModel.Company.ComDocumentAttribute)"" />
        <NavigationProperty Name=""ComFolderCategoryAttributes"" Type=""Collection(AppModel.Company.ComFolderCategoryAttribute)"" />
        <NavigationProperty Name=""ComFolderAttributes"" Type=""Collection(AppModel.Company.ComFolderAttribute)"" />
      </EntityType>
      <EntityType Name=""ComAtomicDataType"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComAttributes"" Type=""Collection(AppModel.Company.ComAttribute)"" />
      </EntityType>
      <EntityType Name=""ComDocumentClassAttribute"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComDocumentClassId"" Type=""Edm.Int64"" />
        <Property Name=""ComAttributeId"" Type=""Edm.Int64"" />
        <Property Name=""IsBuiltIn"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsMandatory"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsMultiValued"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsValueAutoManaged"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocumentClass"" Type=""AppModel.Company.ComDocumentClass"">
          <ReferentialConstraint Property=""ComDocumentClassId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComAttribute"" Type=""AppModel.Company.ComAttribute"">
          <ReferentialConstraint Property=""ComAttributeId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComDocumentClass"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""ComExternalApplicationCd"" Type=""Edm.String"" />
        <Property Name=""FileNamingPattern"" Type=""Edm.String"" />
        <Property Name=""ActionOnModification"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""IsBuiltIn"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsActive"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsAvailableForManualSelection"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""LifeSpan"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComExternalApplication"" Type=""AppModel.Company.ComExternalApplication"">
          <ReferentialConstraint Property=""ComExternalApplicationCd"" ReferencedProperty=""Cd"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComDocumentClassAttributes"" Type=""Collection(AppModel.Company.ComDocumentClassAttribute)"" />
        <NavigationProperty Name=""ComDocuments"" Type=""Collection(AppModel.Company.ComDocument)"" />
      </EntityType>
      <EntityType Name=""ComDocument"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComFolderId"" Type=""Edm.Int64"" />
        <Property Name=""Name"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""ObjectState"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""ComDocumentExtensionId"" Type=""Edm.Int64"" />
        <Property Name=""ComDocumentClassId"" Type=""Edm.Int64"" />
        <Property Name=""ParentDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <Property Name=""UploadedBy"" Type=""Edm.String"" />
        <Property Name=""UploadedDatetime"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""DocumentSize"" Type=""Edm.Int64"" />
        <Property Name=""CreatedDatetime"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""LockedBy"" Type=""Edm.String"" />
        <Property Name=""LockType"" Type=""Edm.String"" />
        <Property Name=""LockingDate"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""ModifiedBy"" Type=""Edm.String"" />
        <Property Name=""ModificationDateTime"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""HasAttachments"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""HasNotes"" Type=""Edm.Boolean"" Nullable=""false"" />
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ComFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComDocumentExtension"" Type=""AppModel.Company.ComDocumentExtension"">
          <ReferentialConstraint Property=""ComDocumentExtensionId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComDocumentClass"" Type=""AppModel.Company.ComDocumentClass"">
          <ReferentialConstraint Property=""ComDocumentClassId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ParentDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""ParentDocumentId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComNotes"" Type=""Collection(AppModel.Company.ComNote)"" />
        <NavigationProperty Name=""ComTaskNotes"" Type=""Collection(AppModel.Company.ComTaskNote)"" />
        <NavigationProperty Name=""ComTaskParticipants"" Type=""Collection(AppModel.Company.ComTaskParticipant)"" />
        <NavigationProperty Name=""ComTaskNoteDocuments"" Type=""Collection(AppModel.Company.ComTaskNoteDocument)"" />
        <NavigationProperty Name=""ComDocumentAttributes"" Type=""Collection(AppModel.Company.ComDocumentAttribute)"" />
        <NavigationProperty Name=""ComDocumentVersions"" Type=""Collection(AppModel.Company.ComDocumentVersion)"" />
        <NavigationProperty Name=""ComNotifications"" Type=""Collection(AppModel.Company.ComNotification)"" />
        <NavigationProperty Name=""ComReminders"" Type=""Collection(AppModel.Company.ComReminder)"" />
        <NavigationProperty Name=""ComDocumentDeletionPoint"" Type=""AppModel.Company.ComDocumentDeletionPoint"" />
        <NavigationProperty Name=""ComDocumentLive"" Type=""AppModel.Company.ComDocumentLive"" />
        <NavigationProperty Name=""ComDocumentArchived"" Type=""AppModel.Company.ComDocumentArchived"" />
        <NavigationProperty Name=""ComDocumentDeleted"" Type=""AppModel.Company.ComDocumentDeleted"" />
        <NavigationProperty Name=""ComSimpleDocument"" Type=""AppModel.Company.ComSimpleDocument"" />
        <NavigationProperty Name=""ComTask"" Type=""AppModel.Company.ComTask"" />
        <NavigationProperty Name=""ComTaskDocument"" Type=""AppModel.Company.ComTaskDocument"" />
      </EntityType>
      <EntityType Name=""ComDocumentExtension"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocuments"" Type=""Collection(AppModel.Company.ComDocument)"" />
      </EntityType>
      <EntityType Name=""ComNote"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComFolderId"" Type=""Edm.Int64"" />
        <Property Name=""ComDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""MemoText"" Type=""Edm.String"" />
        <Property Name=""CreatedDateTime"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""CreatedByComUserSid"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ComFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""ComDocumentId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""CreatedByComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""CreatedByComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComTaskNote"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""ComDocumentId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComTaskNoteMemos"" Type=""Collection(AppModel.Company.ComTaskNoteMemo)"" />
        <NavigationProperty Name=""ComTaskNoteDocuments"" Type=""Collection(AppModel.Company.ComTaskNoteDocument)"" />
      </EntityType>
      <EntityType Name=""ComTaskNoteMemo"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComTaskNoteId"" Type=""Edm.Int64"" />
        <Property Name=""MemoText"" Type=""Edm.String"" />
        <Property Name=""CreatedDateTime"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""CreatedByComUserSid"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComTaskNote"" Type=""AppModel.Company.ComTaskNote"">
          <ReferentialConstraint Property=""ComTaskNoteId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""CreatedByComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""CreatedByComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComTaskNoteDocument"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComTaskNoteId"" Type=""Edm.Int64"" />
        <Property Name=""ComDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComTaskNote"" Type=""AppModel.Company.ComTaskNote"">
          <ReferentialConstraint Property=""ComTaskNoteId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""ComDocumentId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComTaskParticipant"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""ComUserSid"" Type=""Edm.String"" />
        <Property Name=""IsOwner"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsSupervisor"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""Status"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""IsSelfMadeSupervisor"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""ComDocumentId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""ComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComDocumentAttribute"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""ComAttributeId"" Type=""Edm.Int64"" />
        <Property Name=""StringValue"" Type=""Edm.String"" />
        <Property Name=""DateTimeValue"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""IntegerValue"" Type=""Edm.Int64"" />
        <Property Name=""BooleanValue"" Type=""Edm.Boolean"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""ComDocumentId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComAttribute"" Type=""AppModel.Company.ComAttribute"">
          <ReferentialConstraint Property=""ComAttributeId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComDocumentVersion"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""DocumentVersion"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""CreationDateTime"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""CreatedByComUserSid"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""ComDocumentId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""CreatedByComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""CreatedByComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComDocumentVersionBlob"" Type=""AppModel.Company.ComDocumentVersionBlob"" />
      </EntityType>
      <EntityType Name=""ComDocumentVersionBlob"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""DocumentContent"" Type=""Edm.Binary"" />
        <Property Name=""DocumentPreview"" Type=""Edm.Binary"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocumentVersion"" Type=""AppModel.Company.ComDocumentVersion"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComNotification"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComUserSid"" Type=""Edm.String"" />
        <Property Name=""MemoText"" Type=""Edm.String"" />
        <Property Name=""ComFolderId"" Type=""Edm.Int64"" />
        <Property Name=""ComDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""CreatedDateTime"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""EventStartDate"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""EventEndDate"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""ComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ComFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""ComDocumentId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComNotificationParticipants"" Type=""Collection(AppModel.Company.ComNotificationParticipant)"" />
        <NavigationProperty Name=""ComReminders"" Type=""Collection(AppModel.Company.ComReminder)"" />
      </EntityType>
      <EntityType Name=""ComNotificationParticipant"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComNotificationId"" Type=""Edm.Int64"" />
        <Property Name=""ComUserSid"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComNotification"" Type=""AppModel.Company.ComNotification"">
          <ReferentialConstraint Property=""ComNotificationId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""ComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComReminder"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComUserSid"" Type=""Edm.String"" />
        <Property Name=""MemoText"" Type=""Edm.String"" />
        <Property Name=""EventStartDate"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""EventEndDate"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""RemindOn"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""ComFolderId"" Type=""Edm.Int64"" />
        <Property Name=""ComDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""ComNotificationId"" Type=""Edm.Int64"" />
        <Property Name=""IsDismissed"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""ComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ComFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""ComDocumentId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComNotification"" Type=""AppModel.Company.ComNotification"">
          <ReferentialConstraint Property=""ComNotificationId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComDocumentDeletionPoint"">
        <Key>
          <PropertyRef Name=""ComDocumentId"" />
        </Key>
        <Property Name=""ComDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""ComFolderId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""ComDocumentId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ComFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComDocumentLive"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComDocumentArchived"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComDocumentDeleted"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComSimpleDocument"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComTask"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <Property Name=""TaskKind"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""TaskStatus"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""TaskSupervisor"" Type=""Edm.String"" />
        <Property Name=""TaskOwner"" Type=""Edm.String"" />
        <Property Name=""IsHighPriority"" Type=""Edm.Boolean"" Nullable=""false"" />
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComTaskHistoryEntries"" Type=""Collection(AppModel.Company.ComTaskHistoryEntry)"" />
        <NavigationProperty Name=""ComTaskOpen"" Type=""AppModel.Company.ComTaskOpen"" />
        <NavigationProperty Name=""ComTaskClosed"" Type=""AppModel.Company.ComTaskClosed"" />
        <NavigationProperty Name=""ComTaskPublic"" Type=""AppModel.Company.ComTaskPublic"" />
        <NavigationProperty Name=""ComTaskPrivate"" Type=""AppModel.Company.ComTaskPrivate"" />
      </EntityType>
      <EntityType Name=""ComTaskHistoryEntry"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ActorSid"" Type=""Edm.String"" />
        <Property Name=""AuditDateTime"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""ComActivityTypeId"" Type=""Edm.Int64"" />
        <Property Name=""ComTaskId"" Type=""Edm.Int64"" />
        <Property Name=""Description"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""Actor"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""ActorSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComActivityType"" Type=""AppModel.Company.ComActivityType"">
          <ReferentialConstraint Property=""ComActivityTypeId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComTask"" Type=""AppModel.Company.ComTask"">
          <ReferentialConstraint Property=""ComTaskId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComAuditEntry"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ActorSid"" Type=""Edm.String"" />
        <Property Name=""AuditDateTime"" Type=""Edm.DateTimeOffset"" Nullable=""false"" />
        <Property Name=""ComActivityTypeId"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectUserSid"" Type=""Edm.String"" />
        <Property Name=""AuditObjectRoleSid"" Type=""Edm.String"" />
        <Property Name=""AuditObjectGroupId"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectFolderRoleId"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectFolderId"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectFolderId2"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectFolderId3"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectDocumentId"" Type=""Edm.Int64"" />
        <Property Name=""AuditObjectArchiveDatabaseId"" Type=""Edm.Int64"" />
        <Property Name=""Description"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""Actor"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""ActorSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComActivityType"" Type=""AppModel.Company.ComActivityType"">
          <ReferentialConstraint Property=""ComActivityTypeId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComTaskOpen"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComTask"" Type=""AppModel.Company.ComTask"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComTaskClosed"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComTask"" Type=""AppModel.Company.ComTask"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComTaskPublic"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComTask"" Type=""AppModel.Company.ComTask"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComTaskPrivate"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComTask"" Type=""AppModel.Company.ComTask"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComTaskDocument"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComDocument"" Type=""AppModel.Company.ComDocument"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComFolderCategoryAttribute"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComFolderCategoryId"" Type=""Edm.Int64"" />
        <Property Name=""ComAttributeId"" Type=""Edm.Int64"" />
        <Property Name=""IsBuiltIn"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsMandatory"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsMultiValued"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""IsValueAutoManaged"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""Expression"" Type=""Edm.String"" />
        <Property Name=""IsEnabled"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolderCategory"" Type=""AppModel.Company.ComFolderCategory"">
          <ReferentialConstraint Property=""ComFolderCategoryId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComAttribute"" Type=""AppModel.Company.ComAttribute"">
          <ReferentialConstraint Property=""ComAttributeId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComFolderAttribute"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComFolderId"" Type=""Edm.Int64"" />
        <Property Name=""ComAttributeId"" Type=""Edm.Int64"" />
        <Property Name=""StringValue"" Type=""Edm.String"" />
        <Property Name=""DateTimeValue"" Type=""Edm.DateTimeOffset"" />
        <Property Name=""IntegerValue"" Type=""Edm.Int64"" />
        <Property Name=""BooleanValue"" Type=""Edm.Boolean"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ComFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComAttribute"" Type=""AppModel.Company.ComAttribute"">
          <ReferentialConstraint Property=""ComAttributeId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComExternalApplicationFeature"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""ComExternalApplicationCd"" Type=""Edm.String"" />
        <Property Name=""LocationExpression"" Type=""Edm.String"" />
        <Property Name=""StringValue"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComExternalApplication"" Type=""AppModel.Company.ComExternalApplication"">
          <ReferentialConstraint Property=""ComExternalApplicationCd"" ReferencedProperty=""Cd"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComExternalApplicationWindowsFolder"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""WindowsFolder"" Type=""Edm.String"" />
        <Property Name=""IsActive"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""ComExternalApplicationCd"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComExternalApplication"" Type=""AppModel.Company.ComExternalApplication"">
          <ReferentialConstraint Property=""ComExternalApplicationCd"" ReferencedProperty=""Cd"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComExternalApplicationRootFolders"" Type=""Collection(AppModel.Company.ComExternalApplicationRootFolder)"" />
      </EntityType>
      <EntityType Name=""ComExternalApplicationRootFolder"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComExternalApplicationWindowsFolderId"" Type=""Edm.Int64"" />
        <Property Name=""DatabaseQualifier"" Type=""Edm.String"" />
        <Property Name=""SubQualifier"" Type=""Edm.String"" />
        <Property Name=""ComFolderId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComExternalApplicationWindowsFolder"" Type=""AppModel.Company.ComExternalApplicationWindowsFolder"">
          <ReferentialConstraint Property=""ComExternalApplicationWindowsFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ComFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComIcon"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""IsInLibrary"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""ImageSource"" Type=""Edm.String"" />
        <Property Name=""IsDualState"" Type=""Edm.Boolean"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolders"" Type=""Collection(AppModel.Company.ComFolder)"" />
        <NavigationProperty Name=""ComFolderCategories"" Type=""Collection(AppModel.Company.ComFolderCategory)"" />
        <NavigationProperty Name=""ComTemplateFolders"" Type=""Collection(AppModel.Company.ComTemplateFolder)"" />
      </EntityType>
      <EntityType Name=""ComTemplateFolder"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComIconId"" Type=""Edm.Int64"" />
        <Property Name=""ComFolderCategoryId"" Type=""Edm.Int64"" />
        <Property Name=""ParentFolderId"" Type=""Edm.Int64"" />
        <Property Name=""Name"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""Depth"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""IdPath"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""NamePath"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComIcon"" Type=""AppModel.Company.ComIcon"">
          <ReferentialConstraint Property=""ComIconId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolderCategory"" Type=""AppModel.Company.ComFolderCategory"">
          <ReferentialConstraint Property=""ComFolderCategoryId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ParentFolder"" Type=""AppModel.Company.ComTemplateFolder"">
          <ReferentialConstraint Property=""ParentFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""SubFolders"" Type=""Collection(AppModel.Company.ComTemplateFolder)"" />
        <NavigationProperty Name=""ComFolders"" Type=""Collection(AppModel.Company.ComFolder)"" />
      </EntityType>
      <EntityType Name=""ComGroupFolderRole"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComGroupId"" Type=""Edm.Int64"" />
        <Property Name=""ComFolderId"" Type=""Edm.Int64"" />
        <Property Name=""ComFolderRoleId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComGroup"" Type=""AppModel.Company.ComGroup"">
          <ReferentialConstraint Property=""ComGroupId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ComFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolderRole"" Type=""AppModel.Company.ComFolderRole"">
          <ReferentialConstraint Property=""ComFolderRoleId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComGroup"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""RecordState"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComUserGroups"" Type=""Collection(AppModel.Company.ComUserGroup)"" />
        <NavigationProperty Name=""ComGroupFolderRoles"" Type=""Collection(AppModel.Company.ComGroupFolderRole)"" />
      </EntityType>
      <EntityType Name=""ComUserGroup"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComUserSid"" Type=""Edm.String"" />
        <Property Name=""ComGroupId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""ComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComGroup"" Type=""AppModel.Company.ComGroup"">
          <ReferentialConstraint Property=""ComGroupId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComFolderRole"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolderRoleOperations"" Type=""Collection(AppModel.Company.ComFolderRoleOperation)"" />
        <NavigationProperty Name=""ComGroupFolderRoles"" Type=""Collection(AppModel.Company.ComGroupFolderRole)"" />
        <NavigationProperty Name=""ComUserFolderRoles"" Type=""Collection(AppModel.Company.ComUserFolderRole)"" />
      </EntityType>
      <EntityType Name=""ComFolderRoleOperation"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComFolderRoleId"" Type=""Edm.Int64"" />
        <Property Name=""ComFolderOperationId"" Type=""Edm.Int64"" />
        <Property Name=""ComFolderPermissionId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolderRole"" Type=""AppModel.Company.ComFolderRole"">
          <ReferentialConstraint Property=""ComFolderRoleId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolderOperation"" Type=""AppModel.Company.ComFolderOperation"">
          <ReferentialConstraint Property=""ComFolderOperationId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolderPermission"" Type=""AppModel.Company.ComFolderPermission"">
          <ReferentialConstraint Property=""ComFolderPermissionId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComFolderOperation"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolderRoleOperations"" Type=""Collection(AppModel.Company.ComFolderRoleOperation)"" />
      </EntityType>
      <EntityType Name=""ComFolderPermission"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""Name"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolderRoleOperations"" Type=""Collection(AppModel.Company.ComFolderRoleOperation)"" />
      </EntityType>
      <EntityType Name=""ComFavourite"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComUserSid"" Type=""Edm.String"" />
        <Property Name=""ComFolderId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""ComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ComFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComFolderLive"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComFolderArchived"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComFolderDeleted"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""Id"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComFolderLine"">
        <Key>
          <PropertyRef Name=""ParentFolderId"" />
          <PropertyRef Name=""ChildFolderId"" />
        </Key>
        <Property Name=""ParentFolderId"" Type=""Edm.Int64"" />
        <Property Name=""ChildFolderId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ParentFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ParentFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ChildFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ChildFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComFolderDeletionPoint"">
        <Key>
          <PropertyRef Name=""ComFolderId"" />
        </Key>
        <Property Name=""ComFolderId"" Type=""Edm.Int64"" />
        <Property Name=""ParentFolderId"" Type=""Edm.Int64"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComFolder"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ComFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
        <NavigationProperty Name=""ComFolderParent"" Type=""AppModel.Company.ComFolder"">
          <ReferentialConstraint Property=""ParentFolderId"" ReferencedProperty=""Id"" />
        </NavigationProperty>
      </EntityType>
      <EntityType Name=""ComUserSetting"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int64"" Nullable=""false"" />
        <Property Name=""ComUserSid"" Type=""Edm.String"" />
        <Property Name=""Name"" Type=""Edm.String"" Nullable=""false"" />
        <Property Name=""VariableValue"" Type=""Edm.String"" />
        <Property Name=""AutoTimeStamp"" Type=""Edm.Binary"" />
        <NavigationProperty Name=""ComUser"" Type=""AppModel.Company.ComUser"">
          <ReferentialConstraint Property=""ComUserSid"" ReferencedProperty=""Sid"" />
        </NavigationProperty>
      </EntityType>
    </Schema>
    <Schema Namespace=""Microsoft.AspNet.Identity.EntityFramework"" xmlns=""http://docs.oasis-open.org/odata/ns/edm"">
      <ComplexType Name=""IdentityUserRole"">
        <Property Name=""UserId"" Type=""Edm.String"" />
        <Property Name=""RoleId"" Type=""Edm.String"" />
      </ComplexType>
      <EntityType Name=""IdentityUserClaim"">
        <Key>
          <PropertyRef Name=""Id"" />
        </Key>
        <Property Name=""Id"" Type=""Edm.Int32"" Nullable=""false"" />
        <Property Name=""UserId"" Type=""Edm.String"" />
        <Property Name=""ClaimType"" Type=""Edm.String"" />
        <Property Name=""ClaimValue"" Type=""Edm.String"" />
      </EntityType>
      <ComplexType Name=""IdentityUserLogin"">
        <Property Name=""LoginProvider"" Type=""Edm.String"" />
        <Property Name=""ProviderKey"" Type=""Edm.String"" />
        <Property Name=""UserId"" Type=""Edm.String"" />
      </ComplexType>
    </Schema>
    <Schema Namespace=""AppModel"" xmlns=""http://docs.oasis-open.org/odata/ns/edm"">
      <EnumType Name=""UserKindsEnum"">
        <Member Name=""BuiltIn"" Value=""0"" />
        <Member Name=""SystemAdministrator"" Value=""1"" />
        <Member Name=""CompanyAdministrator"" Value=""2"" />
        <Member Name=""User"" Value=""3"" />
        <Member Name=""InActive"" Value=""4"" />
        <Member Name=""Auditor"" Value=""5"" />
        <Member Name=""DataExtractor"" Value=""6"" />
      </EnumType>
    </Schema>
    <Schema Namespace=""Default"" xmlns=""http://docs.oasis-open.org/odata/ns/edm"">
      <EntityContainer Name=""Container"">
        <EntitySet Name=""MstCompanies"" EntityType=""AppModel.Master.MstCompany"">
          <Annotation Term=""Org.OData.Core.V1.OptimisticConcurrency"">
            <Collection>
              <PropertyPath>AutoTimeStamp</PropertyPath>
            </Collection>
          </Annotation>
        </EntitySet>
        <EntitySet Name=""Users"" EntityType=""AppModel.Master.ApplicationUser"" />
        <EntitySet Name=""ComUsers"" EntityType=""AppModel.Company.ComUser"">
          <Annotation Term=""Org.OData.Core.V1.OptimisticConcurrency"">
            <Collection>
              <PropertyPath>AutoTimeStamp</PropertyPath>
            </Collection>
          </Annotation>
        </EntitySet>
        <EntitySet Name=""ComAuditEntries"" EntityType=""AppModel.Company.PseduoComAuditEntry"" />
        <EntitySet Name=""ComActivityTypes"" EntityType=""AppModel.Company.ComActivityType"">
          <Annotation Term=""Org.OData.Core.V1.OptimisticConcurrency"">
            <Collection>
              <PropertyPath>AutoTimeStamp</PropertyPath>
            </Collection>
          </Annotation>
        </EntitySet>
        <EntitySet Name=""ComFolders"" EntityType=""AppModel.Company.ComFolder"">
          <NavigationPropertyBinding Path=""ParentFolder"" Target=""ComFolders"" />
          <NavigationPropertyBinding Path=""SubFolders"" Target=""ComFolders"" />
          <Annotation Term=""Org.OData.Core.V1.OptimisticConcurrency"">
            <Collection>
              <PropertyPath>AutoTimeStamp</PropertyPath>
            </Collection>
          </Annotation>
        </EntitySet>
        <EntitySet Name=""ComFolderSearch"" EntityType=""AppModel.Company.PseudoComFolder2"" />
        <EntitySet Name=""ComDocumentSearch"" EntityType=""AppModel.Company.PseudoComDocument2"" />
        <EntitySet Name=""ComNotes"" EntityType=""AppModel.Company.PseudoComNotice"" />
        <EntitySet Name=""ComNotifications"" EntityType=""AppModel.Company.PseudoComNotice"" />
        <EntitySet Name=""ComReminders"" EntityType=""AppModel.Company.PseudoComNotice"" />
        <EntitySet Name=""ComNotices"" EntityType=""AppModel.Company.PseudoComNotice"" />
        <EntitySet Name=""ComTasks"" EntityType=""AppModel.Company.PseudoComNotice"" />
        <EntitySet Name=""ComTaskAuditEntries"" EntityType=""AppModel.Company.PseduoComTaskHistoryEntry"" />
      </EntityContainer>
    </Schema>
  </edmx:DataServices>
</edmx:Edmx>";
                
                /// <summary>
                /// Parsed by the static field initializer no later than the first read of this
                /// field, then shared by every Container. If parsing throws, the type fails to
                /// initialize: the first access raises a TypeInitializationException wrapping the
                /// InvalidOperationException, and every later access in the same AppDomain throws
                /// again without retrying the parse.
                /// </summary>
                private static Microsoft.OData.Edm.IEdmModel ParsedModel = LoadModelFromString();
                
                /// <summary>
                /// Gets an instance of the Microsoft.OData.Edm.IEdmModel that was constructed from the contents 
                /// of the resource file from which generated code was generated.
                /// </summary>
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
                public static Microsoft.OData.Edm.IEdmModel GetInstance() {
                    // Returns the single cached model without re-parsing, so the EDMX cost is paid
                    // once however many contexts are created, and all of them hold the same
                    // IEdmModel object.
                    return ParsedModel;
                }
                
                /// <summary>
                /// Parses the Edmx constant into a model or throws with all parser messages joined.
                /// The reader is disposed in the finally block whether parsing succeeds, reports
                /// errors or throws, and it is not used after this method returns.
                /// </summary>
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
                private static Microsoft.OData.Edm.IEdmModel LoadModelFromString() {
                    // Reader over the in-memory string; created before the try, so the finally
                    // block only runs once there is a reader to dispose.
                    global::System.Xml.XmlReader reader = CreateXmlReader(Edmx);
                    // Everything that uses the reader sits inside this try, so both the error
                    // path, which throws, and the success path release it.
                    try {
                        // Receives the parser's diagnostics; read only when TryParse reports
                        // failure.
                        System.Collections.Generic.IEnumerable<Microsoft.OData.Edm.Validation.EdmError> errors;
                        // Receives the parsed model; meaningful only when TryParse returns true.
                        Microsoft.OData.Edm.IEdmModel edmModel;
                        // The false argument makes the parser report unexpected attributes and
                        // elements as errors instead of skipping them, so any EDMX content the
                        // library does not recognise stops the load. TryParse signals failure
                        // through its return value rather than by throwing, which is why the
                        // result is compared with false.
                        if ((Microsoft.OData.Edm.Csdl.CsdlReader.TryParse(reader, false, out edmModel, out errors) == false)) {
                            // Collects every error message into one string, so the exception
                            // reports all problems at once rather than only the first.
                            global::System.Text.StringBuilder errorMessages = new System.Text.StringBuilder();
                            // Messages are appended in the order the parser yields them.
                            foreach (Microsoft.OData.Edm.Validation.EdmError error in errors) {
                                // Only ErrorMessage is kept; the error code and location each
                                // EdmError also carries are left out of the exception text.
                                errorMessages.Append(error.ErrorMessage);
                                // Separator after each message, including the last: errors A and B
                                // give "A; B; ", and a single error X gives "X; ".
                                errorMessages.Append("; ");
                            }
                            // Thrown while the static initializer of ParsedModel is running, so
                            // callers see it as the inner exception of a
                            // TypeInitializationException.
                            throw new System.InvalidOperationException(errorMessages.ToString());
                        }
                        // Success path: the model is returned, and the finally block still
                        // disposes the reader before control leaves the method.
                        return edmModel;
                    }
                    finally {
                        ((System.IDisposable)(reader)).Dispose();
                    }
                }
                
                /// <summary>
                /// Wraps a string in an XmlReader with default reader settings, reading from
                /// memory; LoadModelFromString is its only caller.
                /// </summary>
                [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Microsoft.OData.Client.Design.T4", "2.7.0")]
                private static System.Xml.XmlReader CreateXmlReader(string edmxToParse) {
                    // Each call builds a fresh StringReader and XmlReader over the given text, so
                    // the returned reader starts at the beginning of the document.
                    return global::System.Xml.XmlReader.Create(new global::System.IO.StringReader(edmxToParse));
                }
            }
        }

    #pragma warning restore 1591
}
