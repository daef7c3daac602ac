/*
 * View model for uploading one file as a new document. Init measures the file, builds a
 * PseudoComDocument through NewComDocument and fills ComDocumentClasses with the classes offered
 * for selection. Once a caller has set ComDocumentClass and PossibleValuesDictionary,
 * FillAttributeDictionary builds one attribute object per relevant attribute and indexes it by Gid
 * in DocumentAttributeDictionary. SetDocumentName then expands the class's bracketed naming
 * pattern from those attributes and the document dates into PseudoComDocument.Name. Most setters
 * raise PropertyChanged for binding, and OnRequestClose fires when the document cannot be built.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using Nordetra.Extensions;
using Nordetra.Helpers;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;

namespace Nordetra.Views.Main.Explorer
{
    public class NewDocumentViewModel : INotifyPropertyChanged
    {
        private string _fileNamePath = null;
        private bool isOutlookObject = false;
        private long _companyId;
        private MstUser _loggedInUser;
        private PseudoComDocument _pseudoComDocument;
        private string _fileExtion = string.Empty;
        private string _fileSize = string.Empty;
        /// <summary>
        /// Public backing field with a default of 1; writing it directly skips the notification
        /// that the BullkComDocumentClassId setter raises.
        /// </summary>
        public long _bullkComDocumentClassId = 1;
        private long? _fileLegth;
        private long _fileSizeVal;
        private byte[] _fileBytes;
        private ComFolder _currentFolder = null;
        private bool _isWaitIndicatorVisible;
        private string _waitIndicatorText;
        private ComDocumentClass _comDocumentClass;
        private string _primaryModeOfOperation;
        private ComFolder _comFolder;
        /// <summary>
        /// These three public fields back properties whose setters raise no notification, so bound
        /// views only see changes after some other refresh.
        /// </summary>
        public long _comFolderParentid;
        public long _comFolderid;
        public long _comDocumentClassid;
        /// <summary>
        /// Keys are matched by the prefix "&lt;ComAttributeId&gt;-" in FillAttributeDictionary;
        /// while this is null, FillAttributeDictionary returns without touching anything.
        /// </summary>
        public Dictionary<string, string> PossibleValuesDictionary;
        /// <summary>
        /// Keyed by each attribute's Gid string, so a duplicated attribute with a fresh Gid never
        /// collides with its source.
        /// </summary>
        private PseudoDocumentAttributeDictionary _documentAttributeDictionary = new PseudoDocumentAttributeDictionary();

        private ObservableCollection<ComDocumentClass> _comDocumentClasses = new ObservableCollection<ComDocumentClass>();

        public long BullkComDocumentClassId
        {
            get { return _bullkComDocumentClassId; }
            set
            {
                _bullkComDocumentClassId = value;
                RaisePropertyChanged("BullkComDocumentClassId");
            }
        }

        public string FileNamePath
        {
            get { return _fileNamePath; }
            // ReSharper disable once UnusedMember.Global
            set { _fileNamePath = value; }
        }



        /// <summary>
        /// Constant text, so the many "Title" notifications raised elsewhere always re-read the
        /// same value.
        /// </summary>
        public string Title
        {
            get { return "Upload Document"; }
        }
        public DateTimeOffset CreationDateTime { get; set; }
        public DateTimeOffset ModificationDateTime { get; set; }

        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set
            {
                _loggedInUser = value;
                RaisePropertyChanged("LoggedInUser");
            }
        }
        public long CompanyId
        {
            get { return _companyId; }
            // ReSharper disable once UnusedMember.Global
            set { _companyId = value; }
        }

        public string PrimaryModeOfOperation
        {
            get { return _primaryModeOfOperation; }
            set
            {
                _primaryModeOfOperation = value;
                RaisePropertyChanged("PrimaryModeOfOperation");
            }
        }

        public long? FileLegth
        {
            get { return _fileLegth; }
            set { _fileLegth = value; }
        }
        public byte[] FileBytes
        {
            get { return _fileBytes; }
            // ReSharper disable once UnusedMember.Global
            set { _fileBytes = value; }
        }
        public long ComFolderParentid
        {
            get { return _comFolderParentid; }
            set { _comFolderParentid = value; }
        }
        public long ComFolderid
        {
            get { return _comFolderid; }
            set { _comFolderid = value; }
        }
        public long ComDocumentClassid
        {
            get { return _comDocumentClassid; }
            set { _comDocumentClassid = value; }
        }

        public string FileExtion
        {
            get { return _fileExtion; }
            set
            {
                _fileExtion = value;
                RaisePropertyChanged("FileExtion");
            }
        }
        public string FileSize
        {
            get { return _fileSize; }
            set
            {
                _fileSize = value;
                RaisePropertyChanged("FileSize");
            }
        }
        public long FileSizeVal
        {
            get { return _fileSizeVal; }
            set
            {
                _fileSizeVal = value;
                RaisePropertyChanged("FileSizeVal");
            }
        }
        public ComDocumentClass ComDocumentClass
        {
            get { return _comDocumentClass; }
            set
            {
                // Notifies only when a different reference is assigned; reassigning the same class
                // object raises nothing.
                if (value != _comDocumentClass)
                {
                    _comDocumentClass = value;
                    RaisePropertyChanged("ComDocumentClass");
                    RaisePropertyChanged("Title");
                }
            }
        }
        public PseudoComDocument PseudoComDocument
        {
            get { return _pseudoComDocument; }
            set
            {
                if (value != _pseudoComDocument)
                {
                    _pseudoComDocument = value;
                    RaisePropertyChanged("PseudoComDocument");
                    RaisePropertyChanged("Title");
                }
            }
        }
        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set
            {
                _waitIndicatorText = value;
                RaisePropertyChanged("WaitIndicatorText");
            }
        }
        public bool IsWaitIndicatorVisible
        {
            get { return _isWaitIndicatorVisible; }
            set
            {
                _isWaitIndicatorVisible = value;
                RaisePropertyChanged("IsWaitIndicatorVisible");
            }
        }

        public PseudoDocumentAttributeDictionary DocumentAttributeDictionary
        {
            get { return _documentAttributeDictionary; }
            set
            {
                _documentAttributeDictionary = value;
                RaisePropertyChanged("DocumentAttributeDictionary");
            }
        }

        public ObservableCollection<ComDocumentClass> ComDocumentClasses
        {
            get { return _comDocumentClasses; }
            set
            {
                _comDocumentClasses = value;
                RaisePropertyChanged("ComDocumentClasses");
            }
        }

        public event EventHandler OnRequestClose;


        public event PropertyChangedEventHandler PropertyChanged;
        public void RaisePropertyChanged(string propertyName)
        {
            // No handler attached means no view is bound yet, so the notification is simply
            // dropped.
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Builds the unsaved document for FileNamePath, which must already be set. It picks the
        /// default class by extension, takes the description and date from an Outlook message when
        /// it can, and otherwise falls back to the file name. It also sets CreationDateTime and
        /// ModificationDateTime on this view model as a side effect.
        /// </summary>
        public PseudoComDocument NewComDocument(long companyId, long fileSizeval, long folderId, long documentId)
        {
            var x = new PseudoComDocument();
            x.Id = documentId;
            x.ComFolderId = folderId;
            x.DocumentSize = fileSizeval;

            x.NamePath = FileNamePath;
            FileInfo fileinfo = new FileInfo(FileNamePath);

            // The comparison ignores case, so "Budget.DOTX" lands in the template class. Every
            // other extension, including none, goes to "Unclassified".
            if (string.Equals(fileinfo.Extension, ".dot", StringComparison.CurrentCultureIgnoreCase)
                || string.Equals(fileinfo.Extension, ".dotx", StringComparison.CurrentCultureIgnoreCase)
                || string.Equals(fileinfo.Extension, ".xlt", StringComparison.CurrentCultureIgnoreCase)
                || string.Equals(fileinfo.Extension, ".xltx", StringComparison.CurrentCultureIgnoreCase)
                || string.Equals(fileinfo.Extension, ".oft", StringComparison.CurrentCultureIgnoreCase)
                )
            {
                // If the lookup yields null, reading doc.Id throws, and Init's catch turns that
                // into a close request.
                var doc = RepositoryLocal.GetComDocumentClass_ByName(companyId, "TEMPLATE DOCUMENT");
                x.ComDocumentClassId = doc.Id;
                x.IsAvailableForManualSelection = doc.IsAvailableForManualSelection;
            }
            else
            {
                var doc = RepositoryLocal.GetComDocumentClass_ByName(companyId, "Unclassified");
                x.ComDocumentClassId = doc.Id;
                x.IsAvailableForManualSelection = doc.IsAvailableForManualSelection;
            }
            // File.GetCreationTime returns local clock time, and SpecifyKind only relabels it as
            // UTC without shifting it, so the offset of CreationDateTime is zero.
            var creationDateTime = File.GetCreationTime(fileinfo.FullName);
            CreationDateTime = DateTime.SpecifyKind(creationDateTime, DateTimeKind.Utc);
            // Only .msg files are parsed. Any failure while opening or reading one is swallowed,
            // which leaves Description null so that the file-name fallback below applies.
            if (string.Equals(fileinfo.Extension, ".msg", StringComparison.CurrentCultureIgnoreCase))
            {
                try
                {
                    // attempt to use MsgReader
                    using (var fs = new FileStream(FileNamePath, FileMode.Open))
                    {
                        string subject;
                        DateTimeOffset? date;
                        using (var message = new MsgReader.Outlook.Storage.Message(fs))
                        {
                            subject = message.Subject;
                            // SentOn is nullable, and the file's creation time is replaced only
                            // when the message actually carries a sent date.
                            date = message.SentOn;
                        }
                        x.Description = subject;
                        if (date != null)
                        {
                            CreationDateTime = (DateTimeOffset)date;
                        }
                        fs.Close();
                        fs.Dispose();
                    }
                }
                catch
                {
                }
            }
            this.ModificationDateTime = DateTimeOffset.UtcNow;

            // Example: "Q3 report.msg" whose subject could not be read gets the description "Q3
            // report".
            if (x.Description == null)
            {
                x.Description = Path.GetFileNameWithoutExtension(fileinfo.Name);
            }
            x.AutoTimeStamp = new byte[4];
            // Starts empty; FillAttributeDictionary adds the generated attributes to this
            // collection.
            x.PseudoComDocumentAttributes = new ObservableCollection<PseudoComDocumentAttribute>();
            return x;
        }

        /// <summary>
        /// Copies the attribute's definition and flags but gives the copy a new Gid. Id and the
        /// typed values (StringValue, DateTimeValue, and so on) are not carried over. ListOfValues
        /// is assigned by reference, so both objects share one list.
        /// </summary>
        public PseudoComDocumentAttribute DuplicateComDocumentAttribute(PseudoComDocumentAttribute comDocumentAttributeOriginal)
        {
            var x = new PseudoComDocumentAttribute();
            x.CompanyId = comDocumentAttributeOriginal.CompanyId;
            x.ComFolderId = comDocumentAttributeOriginal.ComFolderId;
            x.ComAttributeId = comDocumentAttributeOriginal.ComAttributeId;
            x.ComAttributeName = comDocumentAttributeOriginal.ComAttributeName;
            x.Gid = Guid.NewGuid().ToString();
            x.Name = comDocumentAttributeOriginal.Name;
            x.ComAtomicDataTypeId = comDocumentAttributeOriginal.ComAtomicDataTypeId;
            x.ComDocumentId = comDocumentAttributeOriginal.ComDocumentId;
            x.ListOfValues = comDocumentAttributeOriginal.ListOfValues;
            x.ComDocumentClassId = comDocumentAttributeOriginal.ComDocumentClassId;

            x.IsMandatory = comDocumentAttributeOriginal.IsMandatory;
            x.IsMultiValued = comDocumentAttributeOriginal.IsMultiValued;

            x.IsBuiltIn = comDocumentAttributeOriginal.IsBuiltIn;
            x.IsValueAutoManaged = comDocumentAttributeOriginal.IsValueAutoManaged;
            x.AutoTimeStamp = new byte[4];
            return x;
        }

        /// <summary>
        /// Order matters here: FileNamePath and FileSizeVal are set before NewComDocument, which
        /// reads FileNamePath and receives _fileSizeVal. The file is opened only to read its length
        /// and is closed straight away.
        /// </summary>
        public void Init(long companyId, long comFolderId, string fileNamePath)
        {
            _companyId = companyId;
            var loggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            LoggedInUser = loggedInUser;
            this.FileNamePath = fileNamePath;
            isOutlookObject = false;

            var fileinfo = new FileInfo(fileNamePath);

            var fs = File.OpenRead(fileNamePath);
            // Human-readable size for display; the raw byte count goes into FileSizeVal.
            var fileSizeToPrint = fs.Length.ToPrettySize(2);
            string extension = Path.GetExtension(fileNamePath);

            var fileSizeVal = fs.Length;
            fs.Close();

            this.FileSize = fileSizeToPrint;
            this.FileExtion = extension;
            this.FileSizeVal = fileSizeVal;

            try
            {
                // Document id 0 marks the document as unsaved, which FillAttributeDictionary
                // checks with Id < 1.
                _pseudoComDocument = NewComDocument(companyId, this._fileSizeVal, comFolderId, 0);
            }
            catch (Exception)
            {
                // On failure the view is asked to close and the class list stays as it was;
                // PseudoComDocument is not reassigned.
                OnRequestClose?.Invoke(this, new EventArgs());
                return;
            }

            PseudoComDocument = _pseudoComDocument;
            PrimaryModeOfOperation = "New";


            // Whether the default class is manually selectable decides the list. If it is not,
            // every class returned for documents is offered. If it is, the list is narrowed to
            // classes that are selectable, active and whose ActionOnModification is not 3.
            var unclassified = RepositoryLocal.GetComDocumentClass_ById(companyId, _pseudoComDocument.ComDocumentClassId);
            if (!unclassified.IsAvailableForManualSelection)
            {
                var documentClassesForDocument = RepositoryLocal.GetAllComDocumentClassesForDocument(_companyId).ToList();
                ComDocumentClasses.Clear();
                ComDocumentClasses.AddRange(documentClassesForDocument);
            }
            else
            {
                var documentClassesForDocument = RepositoryLocal.GetAllComDocumentClassesForDocument(_companyId)
                   .Where(p => p.IsAvailableForManualSelection == true && p.IsActive && p.ActionOnModification != 3).ToList();
                ComDocumentClasses.Clear();
                ComDocumentClasses.AddRange(documentClassesForDocument);
            }


            // Raised together so bindings refresh even for values set through fields or
            // notification-free setters; "ComFolder" is raised although ComFolder itself is not
            // assigned here.
            RaisePropertyChanged("Title");
            RaisePropertyChanged("FileSize");
            RaisePropertyChanged("ComFolder");
            RaisePropertyChanged("PseudoComDocument");
            RaisePropertyChanged("ComDocumentClasses");
        }

        /// <summary>
        /// Multi-file overload: it stores the company and user and refreshes bindings, but
        /// comFolderId and fileNamePaths are not used.
        /// </summary>
        public void Init(long companyId, long? comFolderId, string[] fileNamePaths)
        {
            _companyId = companyId;
            MstUser loggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
            LoggedInUser = loggedInUser;

            RaisePropertyChanged("Title");
            RaisePropertyChanged("FileSize");
            RaisePropertyChanged("ComFolder");
            RaisePropertyChanged("PseudoComDocument");
            RaisePropertyChanged("ComDocumentClasses");
        }

        /// <summary>
        /// Builds one attribute for a new document. When comDocumentClassAttribute is null, it
        /// falls back to ComDocumentClassId null, multi-valued true, mandatory false, built-in true
        /// and auto-managed false. possibleValues must not be null, because its Count is read.
        /// </summary>
        public static PseudoComDocumentAttribute NewComDocumentAttribute(long companyId, long comDocumentId, long comFolderId, ComAttribute comAttribute, ComDocumentClassAttribute comDocumentClassAttribute, List<string> possibleValues)
        {
            var x = new PseudoComDocumentAttribute();
            x.CompanyId = companyId;
            x.ComFolderId = comFolderId;

            // ReSharper disable PossibleInvalidOperationException
            x.ComDocumentClassId = comDocumentClassAttribute?.ComDocumentClassId;
            // ReSharper restore PossibleInvalidOperationException

            x.ComAttributeId = comAttribute.Id;
            x.ComAttributeName = comAttribute.Name;
            x.Gid = Guid.NewGuid().ToString();
            x.Name = comAttribute.Name;
            x.ComAtomicDataTypeId = comAttribute.ComAtomicDataTypeId;
            x.IsMultiValued = comDocumentClassAttribute != null
                                  ? comDocumentClassAttribute.IsMultiValued
                                  : true;
            x.IsMandatory = comDocumentClassAttribute != null ? comDocumentClassAttribute.IsMandatory : false;
            x.IsBuiltIn = comDocumentClassAttribute != null ? comDocumentClassAttribute.IsBuiltIn : true;
            x.IsValueAutoManaged = comDocumentClassAttribute != null
                                       ? comDocumentClassAttribute.IsValueAutoManaged
                                       : false;
            x.ComDocumentId = comDocumentId;
            x.AutoTimeStamp = new byte[4];
            // A single candidate is also preselected: ["ACME"] gives ListOfValues ["ACME"] and
            // StringValue "ACME". Two or more candidates only fill the list, and none gives a new
            // empty list.
            if (possibleValues.Count == 1)
            {
                x.ListOfValues = possibleValues;
                x.StringValue = possibleValues[0];
            }
            else if (possibleValues.Count > 1)
            {
                x.ListOfValues = possibleValues;
            }
            else
            {
                x.ListOfValues = new List<string>();
            }
            return x;
        }

        /// <summary>
        /// Rebuilds the attribute set for the current class from PossibleValuesDictionary. A null
        /// dictionary returns before the clear, so old entries stay visible. A null document
        /// returns after the clear, leaving the dictionary empty.
        /// </summary>
        public void FillAttributeDictionary()
        {
            if (PossibleValuesDictionary == null)
                return;

            DocumentAttributeDictionary.Clear();

            // createing dictionary PseudoComDocumentAttributes
            if (PseudoComDocument == null)
                return;

            // For an unsaved document, the attributes generated by earlier calls still have Id 0
            // and are removed here, so calling this again after a class change does not stack
            // duplicates. They are copied to a list first so the collection is not changed while
            // it is being enumerated.
            if (PseudoComDocument.Id < 1)
            {
                if (PseudoComDocument.PseudoComDocumentAttributes != null)
                {
                    if (PseudoComDocument.PseudoComDocumentAttributes.Count > 0)
                    {
                        var removeAttributesLs = PseudoComDocument.PseudoComDocumentAttributes.Where(p => p.Id == 0).ToList();
                        for (int i = 0; i < removeAttributesLs.Count; i++)
                        {
                            PseudoComDocument.PseudoComDocumentAttributes.Remove(removeAttributesLs[i]);
                        }
                    }
                }
            }

            if (ComDocumentClass != null)
            {
                // Auto-managed class attributes are left out, so they never reach the dictionary
                // or the document.
                var documentAttribLs = ComDocumentClass.ComDocumentClassAttributes.Where(p => !p.IsValueAutoManaged ).ToList();
                foreach (var atr in documentAttribLs)
                {
                    // The trailing "-" keeps attribute 1 from picking up keys such as "12-x". For
                    // example, keys "5-a" => "Red", "5-b" => "Red" and "5-c" => "Blue" give
                    // attribute 5 the distinct list ["Red", "Blue"].
                    var possibleValueList = PossibleValuesDictionary.Where(p => p.Key.StartsWith(atr.ComAttributeId + "-")).Select(p => p.Value).Distinct().ToList();
                    var newdAttr = NewComDocumentAttribute(CompanyId, PseudoComDocument.Id, PseudoComDocument.ComFolderId, atr.ComAttribute, atr, possibleValueList);
                    PseudoComDocument.PseudoComDocumentAttributes.Add(newdAttr);
                    DocumentAttributeDictionary.Add(newdAttr.Gid.ToString(), newdAttr);
                }


                // NOTE: someone deleted an attribute from a document class;
                // this attribute is still associated to documents created with that class
                var lst2 = PossibleValuesDictionary.Where(p => !documentAttribLs.Any(p2 => p.Key.StartsWith(p2.ComAttributeId + "-")));
                var comAttributeLs = RepositoryLocal.GetAllComAttributes(CompanyId);
                // Only company attributes with a non-null ComExternalApplicationCd and at least
                // one leftover key are added. They are built with a null class attribute, so they
                // get the fallback flags from NewComDocumentAttribute.
                var leftOverAttributeLs = comAttributeLs.Where(p => p.ComExternalApplicationCd != null && lst2.Any(p2 => p2.Key.ToString().StartsWith(p.Id + "-"))).ToList();
                foreach (var atr in leftOverAttributeLs)
                {
                    var possibleValueList = PossibleValuesDictionary.Where(p => p.Key.StartsWith(atr.Id + "-")).Select(p => p.Value).Distinct().ToList();
                    var newdAttr = NewComDocumentAttribute(CompanyId, PseudoComDocument.Id, PseudoComDocument.ComFolderId, atr, null, possibleValueList);
                    PseudoComDocument.PseudoComDocumentAttributes.Add(newdAttr);
                    DocumentAttributeDictionary.Add(newdAttr.Gid.ToString(), newdAttr);
                }
                // Stores the chosen class both here and on the document, so a later save reflects
                // the class whose attributes were just generated.
                ComDocumentClassid = ComDocumentClass.Id;


                PseudoComDocument.ComDocumentClassId = ComDocumentClassid;

            }

            // Notifies even when ComDocumentClass was null; in that case the dictionary stays
            // empty and only the unsaved Id 0 attributes have been removed.
            RaisePropertyChanged("PseudoComDocument");
            RaisePropertyChanged("DocumentAttributeDictionary");
        }

        public void CancelChanges()
        {
            // Delegates the discard of pending changes for this company to RepositoryContext.
            RepositoryContext.RejectChanges(CompanyId);
        }

        public ComFolder ComFolder
        {
            get { return _comFolder; }
            set
            {
                // As with the other reference setters, notification happens only on an actual
                // change, and "Title" is raised alongside.
                if (value != _comFolder)
                {
                    _comFolder = value;
                    RaisePropertyChanged("ComFolder");
                    RaisePropertyChanged("Title");
                }
            }
        }

        /// <summary>
        /// first and last are inclusive indices into the pattern; for bracketed tokens, token keeps
        /// the brackets.
        /// </summary>
        public class Token
        {
            public int first;
            public int last;
            public string token;
            public TokenType tokenType;
        }
        /// <summary>
        /// getToken recognises bracketed names through these enum member names, for example
        /// "[Date]" or "[Description]", not through the numbers.
        /// </summary>
        public enum TokenType
        {
            DocClass = 0,
            Date = 1,
            Time = 2,
            Description = 3,
            Attribute, // 4
            Text // 5
        }
        /// <summary>
        /// Reads one token starting at index i. If i is on '[', it returns the bracketed span up to
        /// the next ']' and throws when no ']' follows. Otherwise it returns literal text up to the
        /// next '[' or the end. Example with "[Date]_x": i = 0 gives "[Date]", 0..5, Date; i = 6
        /// gives "_x", 6..7, Text.
        /// </summary>
        public Token getToken(int i, string namePattern)
        {
            var token = new Token();
            if (namePattern[i] == '[')
            {
                token.first = i;
                int endindex = namePattern.IndexOf(']', token.first);
                if (endindex > -1)
                {
                    token.last = endindex;
                    token.token = namePattern.Substring(i, endindex - i + 1);
                    if (string.Equals(token.token, "[" + TokenType.DocClass + "]"))
                    {
                        token.tokenType = TokenType.DocClass;
                    }
                    else if (string.Equals(token.token, "[" + TokenType.Date + "]"))
                    {
                        token.tokenType = TokenType.Date;
                    }
                    else if (string.Equals(token.token, "[" + TokenType.Time + "]"))
                    {
                        token.tokenType = TokenType.Time;
                    }
                    else if (string.Equals(token.token, "[" + TokenType.Description + "]"))
                    {
                        token.tokenType = TokenType.Description;
                    }
                    else
                    {
                        // Any bracketed name other than the four known ones, including
                        // "[Attribute]" and "[Text]", is typed as Attribute.
                        token.tokenType = TokenType.Attribute;
                    }
                    return token;
                }

                throw new Exception("Invalid syntax");
            }


            token.first = i;
            int tn = namePattern.IndexOf('[', token.first);


            if (tn > -1)
            {
                token.last = tn - 1;
                token.token = namePattern.Substring(i, tn - i);
                token.tokenType = TokenType.Text;
                return token;
            }

            token.last = namePattern.Length - 1;
            token.token = namePattern.Substring(i, token.last - i + 1);
            token.tokenType = TokenType.Text;
            return token;
        }

        /// <summary>
        /// Builds PseudoComDocument.Name from the class's FileNamingPattern and sets
        /// DateExistsInPattern when the pattern includes a date. useDocumentDate decides whether an
        /// existing DocumentDate or a date attribute's value wins. Without a class or pattern, the
        /// name is the cleaned description plus the file extension.
        /// </summary>
        public void SetDocumentName(bool useDocumentDate)
        {
            var docClass = ComDocumentClass;
            PseudoComDocument.DateExistsInPattern = false; // reset

            if (docClass == null || docClass.FileNamingPattern == null || docClass.FileNamingPattern == "")
            {
                PseudoComDocument.Name = FileOperationHelper.GetCleanFileName(PseudoComDocument.Description + FileExtion);
                RaisePropertyChanged("PseudoComDocument");
                return;
            }
            // duDate.VariableValue is used below as the date format string.
            ComSystemSetting duDate = RepositoryLocal.GetComSystemSetting_ById(CompanyId, 2);
            ComSystemSetting duTime = RepositoryLocal.GetComSystemSetting_ById(CompanyId, 3);

            var s = docClass.FileNamingPattern;
            var startAt = s.IndexOf("[");
            string result = null;
            // Each pass appends the literal text before '[' and takes the name up to the first ']'
            // in the remaining text, then drops everything through that ']'. Example:
            // "INV-[DOCUMENT CLASS]-[Amount]" yields "INV-", then "DOCUMENT CLASS", then "-" and
            // "Amount". With class "Invoice" and an integer attribute of 120, the result is
            // "INV-Invoice-120".
            while (startAt > -1)
            {
                result += s.Substring(0, startAt);
                var endAt = s.IndexOf("]");
                var token = s.Substring(startAt + 1, endAt - startAt - 1);
                s = s.Substring(endAt + 1);
                // Attribute names are checked first, so an attribute literally named "DOCUMENT
                // CLASS" would take precedence over the built-in token.
                var documentAttribute = DocumentAttributeDictionary.Select(e => e.Value as PseudoComDocumentAttribute).FirstOrDefault(p => p?.ComAttributeName == token);

                if (documentAttribute != null)
                {
                    if (documentAttribute.ComAtomicDataTypeId == 1)
                    {
                        PseudoComDocument.DateExistsInPattern = true;
                        // When useDocumentDate is false, a set attribute value overwrites
                        // DocumentDate. In both modes, if the document has no date yet, it gets
                        // the current time and that time is written back into the attribute.
                        if (!useDocumentDate)
                        {
                            if (documentAttribute.DateTimeValue != null)
                            {
                                PseudoComDocument.DocumentDate = documentAttribute.DateTimeValue.Value.DateTime;
                                result += ((DateTime)PseudoComDocument.DocumentDate).ToString(duDate.VariableValue);
                            }
                            else
                            {
                                if (PseudoComDocument.DocumentDate == null)
                                {
                                    PseudoComDocument.DocumentDate = DateTime.Now;
                                    documentAttribute.DateTimeValue = PseudoComDocument.DocumentDate;
                                }
                                result += ((DateTime)PseudoComDocument.DocumentDate).ToString(duDate.VariableValue);
                            }
                        }
                        else
                        {
                            if (PseudoComDocument.DocumentDate == null)
                            {
                                PseudoComDocument.DocumentDate = DateTime.Now;
                                documentAttribute.DateTimeValue = PseudoComDocument.DocumentDate;
                            }
                            result += ((DateTime)PseudoComDocument.DocumentDate).ToString(duDate.VariableValue);
                        }
                    }
                    else if (documentAttribute.ComAtomicDataTypeId == 0)
                    {
                        if (documentAttribute.StringValue != null)
                            result += documentAttribute.StringValue;
                    }
                    else if (documentAttribute.ComAtomicDataTypeId == 3)
                    {
                        if (documentAttribute.IntegerValue != null)
                            result += documentAttribute.IntegerValue.ToString();
                    }
                    else if (documentAttribute.ComAtomicDataTypeId == 2)
                    {
                        if (documentAttribute.BooleanValue != null)
                            result += documentAttribute.BooleanValue.Value.ToString();
                    }
                }
                else
                {
                    // Bracketed names that match neither an attribute nor one of these built-ins
                    // add no text to the name.
                    if (token == "DOCUMENT CLASS")
                    {
                        result += ComDocumentClass.Name;
                    }
                    if (token == "DOCUMENT DESCRIPTION")
                    {
                        result += PseudoComDocument.Description;
                    }
                    else if (token == "DOCUMENT CREATION DATE")
                    {
                        PseudoComDocument.DateExistsInPattern = true;
                        if (PseudoComDocument.DocumentDate == null)
                        {
                            // The creation date from the file or the message's sent time is used
                            // only when no DocumentDate was set earlier.
                            PseudoComDocument.DocumentDate = this.CreationDateTime.DateTime;
                        }
                        result += ((DateTime)PseudoComDocument.DocumentDate).ToString(duDate.VariableValue);
                    }
                    else if (token == "DOCUMENT UPLOAD DATE")
                    {
                        PseudoComDocument.DateExistsInPattern = true;
                        if (PseudoComDocument.DocumentDate == null)
                        {
                            PseudoComDocument.DocumentDate = this.ModificationDateTime.DateTime;
                        }
                        // The text appended here always comes from ModificationDateTime, even when
                        // DocumentDate already held a different date.
                        result += ModificationDateTime.ToString(duDate.VariableValue);
                    }
                }
                startAt = s.IndexOf("[");
            }
            // Text after the last ']' is kept. A pattern with no brackets therefore passes through
            // whole, since appending to the null result just gives s.
            result += s;
            PseudoComDocument.Name = FileOperationHelper.GetCleanFileName(result + FileExtion);
            RaisePropertyChanged("PseudoComDocument");
        }
    }
}
