/*
 * Backs a document properties view. Init loads one document with its folder, the list of document
 * classes the user may choose from and the folder's possible attribute values, then reads a date
 * back out of the stored file name. PrimaryModeOfOperation drives the attribute grid: each change
 * refills DocumentAttributeDictionary. In "View" the grid shows the stored attributes; in "Edit"
 * it shows a merged set with value lists. SetDocumentName builds the file name from the class's
 * bracketed naming pattern, and InitializeDocumentDate walks the same pattern in reverse.
 * SaveChanges and CancelChanges both end by calling Init, which puts the view back in "View".
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Dynamic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using Breeze.Sharp;
using DevExpress.Mvvm;
using DevExpress.Xpf.LayoutControl;
using Nordetra.Helpers;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using DevExpress.Xpf.Docking;
using Nordetra.Extensions;
using Nordetra.Services;
using Nordetra.Models;
using System.Globalization;
using System.ComponentModel;
using System.Media;
using System.Net.Http;
using System.Windows.Controls;
using Clipboard = System.Windows.Clipboard;
using LayoutControl = DevExpress.Xpf.LayoutControl.LayoutControl;

namespace Nordetra.Views.Main.Explorer
{
    /// <summary>
    /// Exposes bindable state through INotifyPropertyChanged. Each setter raises its own name, and
    /// some setters also raise the names of dependent properties such as Title or Description.
    /// </summary>
    public class MaintainDocumentViewModel : INotifyPropertyChanged
    {
        #region Variables

        /// <summary>
        /// Entity manager for the company, taken from the application's provider in Init.
        /// </summary>
        private EntityManager _em;
        private long _companyId;
        private string _location;
        private MstUser _loggedInUser;
        private ComDocument _comDocument;
        /// <summary>
        /// Possible attribute values for the document's folder, filled in Init. Each key is read as
        /// an attribute id, a '-', then any suffix: "12-0" and "12-1" both give values for
        /// attribute 12. The text before the first '-' must convert to a long.
        /// </summary>
        public Dictionary<string, string> PossibleValuesDictionary;
        private DateTime? _documentDate;
        private bool _dateExistsInPattern;
        /// <summary>
        /// Records whether a date was found at load time. InitializeDocumentDate only ever sets it
        /// to true, and CancelChanges uses it to restore DateExistsInPattern.
        /// </summary>
        private bool _dateExistsInPatternOld;
        private Int64 _comDocumentClassId;
        private bool _isWaitIndicatorVisible;
        private string _waitIndicatorText;
        private string _primaryModeOfOperation;
        private bool _Bool;

        #region Notifications

        /// <summary>
        /// Raised by CancelChanges in "New" mode so the host can close the view.
        /// </summary>
        public event System.EventHandler OnRequestClose;
        public Int64 CompanyId => _companyId;

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Property names are passed as literal strings, so each must match its property's name
        /// exactly or bindings will not refresh.
        /// </summary>
        public void RaisePropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion Notifications

        #endregion Variables

        #region Bindables

        /// <summary>
        /// Keyed by the attribute's Id as a string, with ComDocumentAttribute values.
        /// FillDocumentAttributeDictionary rebuilds it whenever the mode changes.
        /// </summary>
        private DocumentAttributeDictionary _documentAttributeDictionary = new DocumentAttributeDictionary();

        private ObservableCollection<ComDocumentClass> _comDocumentClasses = new
            ObservableCollection<ComDocumentClass>();

        #endregion Bindables

        #region Constructors, INotifyPropertyChanged Implementations and Properties

        public MaintainDocumentViewModel()
        {
        }

        public MstUser LoggedInUser
        {
            get { return _loggedInUser; }
            set
            {
                _loggedInUser = value;
                RaisePropertyChanged("LoggedInUser");
            }
        }

        public DateTime? DocumentDate
        {
            get { return _documentDate; }
            set
            {
                _documentDate = value;
                RaisePropertyChanged("DocumentDate");
            }
        }

        /// <summary>
        /// Becomes true when a date token in the naming pattern is matched to an attribute. Both
        /// InitializeDocumentDate and SetDocumentName set it.
        /// </summary>
        public bool DateExistsInPattern
        {
            get { return _dateExistsInPattern; }
            set
            {
                _dateExistsInPattern = value;
                RaisePropertyChanged("DateExistsInPattern");
            }
        }

        public DocumentAttributeDictionary DocumentAttributeDictionary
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

        public long ComDocumentClassId
        {
            get { return _comDocumentClassId; }
            set
            {
                _comDocumentClassId = value;
                RaisePropertyChanged("ComDocumentClassId");
            }
        }

        /// <summary>
        /// The code compares this string against "View", "Edit" and "New". The setter rebuilds the
        /// attribute dictionary for the current class before notifying, so ComDocument must already
        /// be loaded when it is set.
        /// </summary>
        public string PrimaryModeOfOperation
        {
            get { return _primaryModeOfOperation; }
            set
            {

                _primaryModeOfOperation = value;
                FillDocumentAttributeDictionary(ComDocument.ComDocumentClass);
                RaisePropertyChanged("PrimaryModeOfOperation");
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

        public string WaitIndicatorText
        {
            get { return _waitIndicatorText; }
            set
            {
                _waitIndicatorText = value;
                RaisePropertyChanged("WaitIndicatorText");
            }
        }

        /// <summary>
        /// Null-conditional comparison: with no document, null &lt; 1 is false, so the title reads
        /// "Document Properties". Only a loaded document with an Id of 0 or below gives "New
        /// Document".
        /// </summary>
        public string Title => ComDocument?.Id < 1 ? "New Document" : "Document Properties";

        public ComDocument ComDocument
        {
            get { return _comDocument; }
            set
            {
                // Notifications fire only when the instance changes, which is why Init raises
                // ComDocument again after reloading. Title, Description and
                // AllowModificationOfProperties depend on the document, so they are refreshed here
                // too.
                if (value != _comDocument)
                {
                    _comDocument = value;
                    RaisePropertyChanged("ComDocument");
                    RaisePropertyChanged("Title");
                    RaisePropertyChanged("Description");
                    RaisePropertyChanged("AllowModificationOfProperties");
                }
            }
        }

        public string Description
        {
            get
            {
                if (ComDocument == null)
                {
                    return null;
                }
                // Requires the document to carry an attribute named exactly "DOCUMENT
                // DESCRIPTION". First throws InvalidOperationException when there is none.
                ComDocumentAttribute cda = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT DESCRIPTION");
                return cda.StringValue;
            }
            set
            {
                ComDocumentAttribute cda = ComDocument.ComDocumentAttributes.First(p => p.ComAttribute.Name == "DOCUMENT DESCRIPTION");
                cda.StringValue = value;
                // Renames after the description changes. SetDocumentName(false) takes dates from
                // the attributes rather than from DocumentDate. It writes the name only in "Edit"
                // mode or when the class has no naming pattern.
                SetDocumentName(false);
                RaisePropertyChanged("Description");
                RaisePropertyChanged("ComDocument");
            }
        }

        /// <summary>
        /// Init sets it from the caller, then replaces it with the folder's NamePath once the
        /// folder has been fetched.
        /// </summary>
        public string Location
        {
            get { return _location; }
            set
            {
                _location = value;
                RaisePropertyChanged("Location");
                RaisePropertyChanged("Title");
            }
        }

        public bool Bool
        {
            get { return _Bool; }
            set
            {
                _Bool = value;
                RaisePropertyChanged("Bool");
            }
        }

        #endregion Constructors, INotifyPropertyChanged Implementations and Properties

        #region Methods

        /// <summary>
        /// Initializes the specified company identifier.
        /// </summary>
        /// <param name="companyId">The company identifier.</param>
        /// <param name="location">The location.</param>
        /// <param name="comFolderParentId">The parent folder identifier.</param>
        /// <param name="comFolderId">The folder identifier.</param>
        /// <param name="comDocumentId">The document identifier.</param>
        public async Task<bool> Init(Int64 companyId, string location, Int64? comFolderParentId, long? comFolderId,
            Int64? comDocumentId)
        {
            // Exceptions propagate to the caller, and the finally block still hides the wait
            // indicator. Whenever the body finishes, the result is true.
            try
            {
                WaitIndicatorText = "Please wait...";
                IsWaitIndicatorVisible = true;
                _em = App.EntityManagerProvider.GetCompany(companyId);
                _companyId = companyId;
                Location = location;

                // Looks up the current user by the name held in AuthenticationToken.
                MstUser loggedInUser = RepositoryLocal.GetMstUser_ByUserName(AuthenticationToken.Username);
                LoggedInUser = loggedInUser;

                // comDocumentId must have a value; casting a null long? to long throws
                // InvalidOperationException.
                ComDocument = await RepositoryServer.GetComDocument_ById(companyId, (long)comDocumentId); //Get existing
                ComDocumentClassId = ComDocument.ComDocumentClassId;
                // Awaited before ComDocument.ComFolder.NamePath is read on the next statement.
                await RepositoryComFolder.FetchFolder(companyId, ComDocument.ComFolderId, "", "");
                Location = ComDocument.ComFolder.NamePath;
                // Setting the mode fills DocumentAttributeDictionary with every stored attribute.
                // InitializeDocumentDate later searches that dictionary by name. "View" mode does
                // not read PossibleValuesDictionary, so it can be loaded afterwards.
                PrimaryModeOfOperation = "View";
                // When ActionOnModification equals 3, the choice comes from the task class list
                // and keeps every active class offered for manual selection. Otherwise it comes
                // from the document class list and keeps active classes whose
                // IsAvailableForManualSelection matches the current class's.
                if (ComDocument.ComDocumentClass.ActionOnModification == 3)
                {
                    List<ComDocumentClass> comDocumentclass =
                        RepositoryLocal.GetAllComDocumentClassesForTask(_companyId)
                            .Where
                            (
                                p =>
                                    p.IsAvailableForManualSelection &&
                                    p.IsActive).ToList();
                    // The collection is cleared and refilled rather than replaced, so bindings
                    // keep the same instance.
                    ComDocumentClasses.Clear();
                    ComDocumentClasses.AddRange(comDocumentclass);
                }
                else
                {
                    List<ComDocumentClass> comDocumentclass =
                        RepositoryLocal.GetAllComDocumentClassesForDocument(_companyId)
                            .Where
                            (
                                p =>
                                    p.IsAvailableForManualSelection == ComDocument.ComDocumentClass.IsAvailableForManualSelection &&
                                    p.IsActive).ToList();
                    ComDocumentClasses.Clear();
                    ComDocumentClasses.AddRange(comDocumentclass);
                }

                // Loaded per folder. FillDocumentAttributeDictionary reads it in "Edit" mode to
                // build value lists, so EditRecord depends on Init having completed.
                PossibleValuesDictionary =
                    await RepositoryServer.GetListOfPossibleValues(CompanyId, ComDocument.ComFolderId);

                InitializeDocumentDate();

                // Raised again because the ComDocument setter stays silent if the repository
                // returns the same instance.
                RaisePropertyChanged("ComDocument");
                RaisePropertyChanged("ComDocumentClassId");
                RaisePropertyChanged("Title");
            }
            finally
            {
                IsWaitIndicatorVisible = false;
            }
            return true;
        }

        /// <summary>
        /// Fills the document attribute dictionary.
        /// </summary>
        /// <param name="comDocumentClass">The document class.</param>
        public void FillDocumentAttributeDictionary(ComDocumentClass comDocumentClass)
        {
            // The dictionary is rebuilt from scratch on every call.
            DocumentAttributeDictionary.Clear();

            // Each attribute of the document still in Added state is detached. This stops unsaved
            // attributes from piling up across rebuilds or being saved. The ToList snapshot keeps
            // the loop off the live collection, which detaching may change.
            List<ComDocumentAttribute> trucks2Remove =
                ComDocument.ComDocumentAttributes.Where(p => p.EntityAspect.EntityState == EntityState.Added)
                    .ToList();

            while (trucks2Remove.Count > 0)
            {
                ComDocumentAttribute An_Item = trucks2Remove[0];
                An_Item.EntityAspect.EntityState = EntityState.Detached;
                trucks2Remove.Remove(An_Item);
            }

            if (ComDocument == null)
                return;
            // With no mode set, the dictionary stays empty.
            if (PrimaryModeOfOperation == null)
                return;
            // "View" lists every stored attribute, keyed by its Id, with no value lists.
            if (PrimaryModeOfOperation == "View")
            {
                foreach (ComDocumentAttribute comDocumentAttribute in ComDocument.ComDocumentAttributes)
                {
                    DocumentAttributeDictionary.Add(comDocumentAttribute.Id.ToString(), comDocumentAttribute);
                }
            }

            else
            {
                //Update property list
                List<long> lst = comDocumentClass.ComDocumentClassAttributes.Where(p => !p.IsValueAutoManaged)
                    .Select(q => q.ComAttributeId).ToList();
                // First stage: stored attributes whose attribute belongs to the class and is not
                // auto-managed. Each gets the distinct values whose keys start with its id and a
                // '-'. The trailing '-' keeps attribute 12 from picking up keys of attribute 112.
                List<ComDocumentAttribute> lst2 =
                    ComDocument.ComDocumentAttributes.Where(p => lst.Contains(p.ComAttributeId)).ToList();
                foreach (ComDocumentAttribute comDocumentAttribute in lst2)
                {
                    List<string> lstValues =
                        PossibleValuesDictionary.Where(p => p.Key.StartsWith(comDocumentAttribute.ComAttributeId + "-"))
                            .Select(p => p.Value).Distinct().ToList();
                    comDocumentAttribute.ListOfValues = lstValues;

                    DocumentAttributeDictionary.Add(comDocumentAttribute.Id.ToString(), comDocumentAttribute);
                }

                //Add attributes of the class which do not exist in the document yet
                List<long> existing =
                    ComDocument.ComDocumentAttributes.Select(p => p.ComAttributeId).ToList();

                // Second stage: class attributes the document lacks get a new attribute from
                // RepositoryCreator. This list is not filtered on IsValueAutoManaged, so
                // auto-managed class attributes are added here as well.
                List<ComDocumentClassAttribute> lst3 =
                    comDocumentClass.ComDocumentClassAttributes.Where(p => !existing.Contains(p.ComAttributeId))
                        .ToList();
                foreach (ComDocumentClassAttribute atr in lst3)
                {
                    List<string> lstValues =
                        PossibleValuesDictionary.Where(p => p.Key.StartsWith(atr.ComAttributeId + "-"))
                            .Select(p => p.Value).Distinct().ToList();
                    ComDocumentAttribute itm = RepositoryCreator.NewComDocumentAttribute(CompanyId, ComDocument.Id,
                        atr.ComAttributeId);
                    itm.ListOfValues = lstValues;

                    DocumentAttributeDictionary.Add(itm.Id.ToString(), itm);
                }


                //Add the attributes which have possible values in the folder
                IEnumerable<long> already_existing =
                    DocumentAttributeDictionary.Select(q => q.Value as ComDocumentAttribute).Select(q => q.ComAttributeId);
                // Attribute ids taken from the possible-value keys as the text before the first
                // '-'. The query is lazy and re-runs wherever it is used. Every key therefore
                // needs a '-', and the text before it must be numeric for Convert.ToInt64.
                IEnumerable<string> existsIn =
                    PossibleValuesDictionary.Select(p => p.Key.Substring(0, p.Key.IndexOf('-')));

                // Third stage: stored attributes that have folder values but were not added yet.
                // Examples are auto-managed class attributes, skipped in the first stage, and
                // attributes outside the class. already_existing is evaluated by the ToList below,
                // before the loop adds anything.
                List<ComDocumentAttribute> listofcolDocAtr =
                    ComDocument.ComDocumentAttributes
                        .Where(p => existsIn.Select(q => Convert.ToInt64(q)).Contains(p.ComAttributeId)).ToList();

                List<ComDocumentAttribute> itemsToAdd =
                    listofcolDocAtr.Where(p => !already_existing.Contains(p.ComAttributeId)).ToList();

                foreach (ComDocumentAttribute comDocumentAttribute in itemsToAdd)
                {
                    List<string> lstValues =
                        PossibleValuesDictionary.Where(p => p.Key.StartsWith(comDocumentAttribute.ComAttributeId + "-"))
                            .Select(p => p.Value).Distinct().ToList();
                    comDocumentAttribute.ListOfValues = lstValues;

                    DocumentAttributeDictionary.Add(comDocumentAttribute.Id.ToString(), comDocumentAttribute);
                }

                IEnumerable<string> itemsInDictionary =
                    DocumentAttributeDictionary.Select(q => q.Value as ComDocumentAttribute).Select(q => q.ComAttributeId.ToString());

                // Fourth stage: ids that appear in the possible values but have no attribute in
                // the dictionary get a new attribute. Distinct collapses "12-0" and "12-1" into a
                // single "12". ToList fixes the set before the loop adds entries.
                IEnumerable<string> itemsNotInDictionary = existsIn.Where(p => !itemsInDictionary.Contains(p))
                    .Distinct()
                    .ToList();
                foreach (string atr in itemsNotInDictionary)
                {
                    List<string> lstValues =
                        PossibleValuesDictionary.Where(p => p.Key.StartsWith(atr + "-"))
                            .Select(p => p.Value).Distinct().ToList();

                    ComDocumentAttribute itm = RepositoryCreator.NewComDocumentAttribute(CompanyId, ComDocument.Id,
                        Convert.ToInt64(atr));
                    itm.ListOfValues = lstValues;

                    DocumentAttributeDictionary.Add(itm.Id.ToString(), itm);
                }

                RaisePropertyChanged("DocumentAttributeDictionary");
            }
        }

        /// <summary>
        /// Reads the date back out of the stored file name. It rebuilds the pattern's text from the
        /// current attribute values and records where each date token starts (gap_beg) and ends
        /// (gap_end). The name's characters from gap_beg up to the text that follows the date are
        /// then taken as the date string. Positions in the rebuilt text are used directly in
        /// ComDocument.Name, so the text before the date must have the same length in both.
        /// </summary>
        public void InitializeDocumentDate()
        {
            ComDocumentClass cls = ComDocument.ComDocumentClass;
            // Without a naming pattern nothing is parsed; only the notifications at the end run.
            if (cls.FileNamingPattern != null && cls.FileNamingPattern != "")
            {
                //Pattern Check
                ComSystemSetting comDateFormatSystemSetting = RepositoryLocal.GetComSystemSetting_ById(CompanyId, 2);
                ComSystemSetting comDateFormatExpressionSystemSetting =
                    RepositoryLocal.GetComSystemSetting_ById(CompanyId, 3);

                // A value of -1 means no date token has been seen yet.
                int gap_beg = -1, gap_end = -1;
                string pattern = cls.FileNamingPattern;
                // Tokens sit in square brackets. For "INV-[Date]-[No]" with No = 7, the loop
                // appends "INV-", sets gap_beg to 4 and appends the formatted date if there is
                // one. It then appends "-" and "7". After the loop, the text following the date is
                // "-7", and the name's characters from index 4 up to "-7" are parsed as the date.
                int start_idx = pattern.IndexOf("[");
                string pattern2 = null;
                string last_gap = "";
                while (start_idx > -1)
                {
                    pattern2 += pattern.Substring(0, start_idx);

                    // The first ']' in the remaining text closes the token. The text is then cut
                    // after it, so tokens are handled left to right.
                    int end_idx = pattern.IndexOf("]");
                    string token = pattern.Substring(start_idx + 1, end_idx - start_idx - 1);

                    pattern = pattern.Substring(end_idx + 1);

                    // The dictionary, filled in "View" mode by Init, is searched first, matching
                    // ComAttribute.Name exactly. Date positions are tracked only for attributes
                    // found here.
                    ComDocumentAttribute atr1 = DocumentAttributeDictionary.Select(e => e.Value as ComDocumentAttribute)
                        .FirstOrDefault(p => p?.ComAttribute.Name == token);
                    if (atr1 != null)
                    {
                        if (atr1.ComAttribute.ComAtomicDataTypeId ==
                            (long) ApplicationConstants.ComAtomicDataTypeClassification.DateTime)
                        {
                            // A second date token closes the previous gap. The text added since
                            // the previous date marks where that date ends in the name, and it is
                            // parsed before the new position is recorded.
                            if (gap_beg != -1)
                            {
                                last_gap = pattern2.Substring(gap_end);
                                int last_gap_beg = ComDocument.Name.IndexOf(last_gap, gap_beg,
                                    StringComparison.Ordinal);
                                if (last_gap_beg != -1)
                                {
                                    string gap_date = ComDocument.Name.Substring(gap_beg, last_gap_beg - gap_beg);
                                    if (DateTime.TryParseExact(gap_date, comDateFormatSystemSetting.VariableValue,
                                        CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                                    {
                                        DocumentDate = dt;
                                        DateExistsInPattern = true;
                                        _dateExistsInPatternOld = true;
                                    }
                                }
                            }
                            // gap_beg marks where this date starts. If the value is null nothing
                            // is appended, so gap_beg equals gap_end.
                            gap_beg = pattern2.Length;
                            if (atr1.DateTimeValue != null)
                            {
                                pattern2 += atr1.DateTimeValue.Value.ToString(comDateFormatSystemSetting.VariableValue);
                            }

                            gap_end = pattern2.Length;
                        }
                        else if (atr1.ComAttribute.ComAtomicDataTypeId ==
                                 (long) ApplicationConstants.ComAtomicDataTypeClassification.Alphanumeric)
                        {
                            if (atr1.StringValue != null)
                            {
                                pattern2 += atr1.StringValue;
                            }
                        }
                        else if (atr1.ComAttribute.ComAtomicDataTypeId ==
                                 (long) ApplicationConstants.ComAtomicDataTypeClassification.Numeric)
                        {
                            if (atr1.IntegerValue != null)
                            {
                                pattern2 += atr1.IntegerValue.ToString();
                            }
                        }
                        else if (atr1.ComAttribute.ComAtomicDataTypeId ==
                                 (long) ApplicationConstants.ComAtomicDataTypeClassification.Boolean)
                        {
                            if (atr1.BooleanValue != null)
                            {
                                pattern2 += atr1.BooleanValue.Value.ToString();
                            }
                        }
                    }
                    else
                    {
                        // Fallback to the document's own attributes. A date found here only sets
                        // the flags and is formatted into the text; no position is recorded, so it
                        // is never parsed back.
                        ComDocumentAttribute atr2 =
                            ComDocument.ComDocumentAttributes.FirstOrDefault(
                                p => (p as ComDocumentAttribute)?.ComAttribute.Name == token);
                        if (atr2 != null)
                        {
                            if (atr2.ComAttribute.ComAtomicDataTypeId ==
                                (long) ApplicationConstants.ComAtomicDataTypeClassification.DateTime)
                            {
                                DateExistsInPattern = true;
                                _dateExistsInPatternOld = true;
                                if (atr2.DateTimeValue != null)
                                {
                                    pattern2 += atr2.DateTimeValue.Value.ToString(comDateFormatSystemSetting.VariableValue);
                                }
                            }
                            else if (atr2.ComAttribute.ComAtomicDataTypeId ==
                                     (long) ApplicationConstants.ComAtomicDataTypeClassification.Alphanumeric)
                            {
                                if (atr2.StringValue != null)
                                {
                                    pattern2 += atr2.StringValue;
                                }
                            }
                            else if (atr2.ComAttribute.ComAtomicDataTypeId ==
                                     (long) ApplicationConstants.ComAtomicDataTypeClassification.Numeric)
                            {
                                if (atr2.IntegerValue != null)
                                {
                                    pattern2 += atr2.IntegerValue.ToString();
                                }
                            }
                            else if (atr2.ComAttribute.ComAtomicDataTypeId ==
                                     (long) ApplicationConstants.ComAtomicDataTypeClassification.Boolean)
                            {
                                if (atr2.BooleanValue != null)
                                {
                                    pattern2 += atr2.BooleanValue.Value.ToString();
                                }
                            }
                        }
                    }
                    start_idx = pattern.IndexOf("[");
                }

                // Parses the last date seen. Literal text after the final token is never appended
                // here, so the search text stops at the last token.
                if (gap_beg != -1)
                {
                    last_gap = pattern2.Substring(gap_end);
                    int i = ComDocument.Name.IndexOf(last_gap, gap_beg, StringComparison.Ordinal);
                    if (i != -1)
                    {
                        string gap_date = ComDocument.Name.Substring(gap_beg, i - gap_beg);
                        // Parsed with the invariant culture. A failed parse leaves DocumentDate
                        // and both flags as they were.
                        if (DateTime.TryParseExact(gap_date, comDateFormatSystemSetting.VariableValue,
                            CultureInfo.InvariantCulture, DateTimeStyles.None, out DateTime dt))
                        {
                            DocumentDate = dt;
                            DateExistsInPattern = true;
                            _dateExistsInPatternOld = true;
                        }
                    }
                }
            }

            // Also raised when there is no pattern, in which case neither setter ran.
            RaisePropertyChanged("DateExistsInPattern");
            RaisePropertyChanged("DocumentDate");
        }

        /// <summary>
        /// Rebuilds ComDocument.Name from the class's pattern. With useDocumentDate false, date
        /// tokens copy the attribute's value into DocumentDate. With true, DocumentDate wins and,
        /// in "Edit" mode, is written back to the attribute.
        /// </summary>
        public void SetDocumentName(bool useDocumentDate)
        {
            ComDocumentClass cls = ComDocument.ComDocumentClass;
            // Reset first; any date token found below sets it again.
            DateExistsInPattern = false;
            if (cls.FileNamingPattern == null || cls.FileNamingPattern == "")
            {
                // With no pattern, the name is the description plus the extension's name, passed
                // through GetCleanFileName, whatever the mode.
                ComDocument.Name = FileOperationHelper.GetCleanFileName(Description + ComDocument.ComDocumentExtension.Name);
            }
            else
            {
                //Pattern Check
                ComSystemSetting comDateFormatSystemSetting = RepositoryLocal.GetComSystemSetting_ById(CompanyId, 2);
                ComSystemSetting comDateFormatExpressionSystemSetting =
                    RepositoryLocal.GetComSystemSetting_ById(CompanyId, 3);

                // For "INV-[Customer]-[Date]" with Customer "North" and a yyyyMMdd format,
                // pattern2 becomes "INV-North-" followed by the eight formatted digits. Any
                // trailing literal is then appended and the extension added.
                string pattern = cls.FileNamingPattern;
                int start_idx = pattern.IndexOf("[");
                string pattern2 = null;
                while (start_idx > -1)
                {
                    pattern2 += pattern.Substring(0, start_idx);

                    int end_idx = pattern.IndexOf("]");
                    string token = pattern.Substring(start_idx + 1, end_idx - start_idx - 1);

                    pattern = pattern.Substring(end_idx + 1);

                    ComDocumentAttribute atr1 = DocumentAttributeDictionary.Select(e => e.Value as ComDocumentAttribute)
                        .FirstOrDefault(p => p?.ComAttribute.Name == token);
                    if (atr1 != null)
                    {
                        if (atr1.ComAttribute.ComAtomicDataTypeId ==
                            (long) ApplicationConstants.ComAtomicDataTypeClassification.DateTime)
                        {
                            DateExistsInPattern = true;
                            if (!useDocumentDate)
                            {
                                if (atr1.DateTimeValue != null)
                                {
                                    DocumentDate = atr1.DateTimeValue.Value.DateTime;
                                    pattern2 += DocumentDate.Value.ToString(comDateFormatSystemSetting.VariableValue);
                                }
                                else
                                {
                                    // With no stored date and no DocumentDate yet, both take the
                                    // current time. A DocumentDate that is already set is kept and
                                    // formatted.
                                    if (DocumentDate == null)
                                    {
                                        DocumentDate = DateTime.Now;
                                        atr1.DateTimeValue = DateTime.Now;
                                    }
                                    pattern2 += DocumentDate.Value.ToString(comDateFormatSystemSetting.VariableValue);
                                }
                            }
                            else
                            {
                                // DocumentDate.Value requires DocumentDate to be set whenever
                                // useDocumentDate is true.
                                if (PrimaryModeOfOperation == "Edit")
                                    atr1.DateTimeValue = DocumentDate;
                                pattern2 += DocumentDate.Value.ToString(comDateFormatSystemSetting.VariableValue);
                            }
                        }
                        else if (atr1.ComAttribute.ComAtomicDataTypeId ==
                                 (long) ApplicationConstants.ComAtomicDataTypeClassification.Alphanumeric)
                        {
                            if (atr1.StringValue != null)
                            {
                                pattern2 += atr1.StringValue;
                            }
                        }
                        else if (atr1.ComAttribute.ComAtomicDataTypeId ==
                                 (long) ApplicationConstants.ComAtomicDataTypeClassification.Numeric)
                        {
                            if (atr1.IntegerValue != null)
                            {
                                pattern2 += atr1.IntegerValue.ToString();
                            }
                        }
                        else if (atr1.ComAttribute.ComAtomicDataTypeId ==
                                 (long) ApplicationConstants.ComAtomicDataTypeClassification.Boolean)
                        {
                            if (atr1.BooleanValue != null)
                            {
                                pattern2 += atr1.BooleanValue.Value.ToString();
                            }
                        }
                    }
                    else
                    {
                        ComDocumentAttribute atr2 =
                            ComDocument.ComDocumentAttributes.FirstOrDefault(
                                p => (p as ComDocumentAttribute)?.ComAttribute.Name == token);
                        if (atr2 != null)
                        {
                            if (atr2.ComAttribute.ComAtomicDataTypeId ==
                                (long) ApplicationConstants.ComAtomicDataTypeClassification.DateTime)
                            {
                                DateExistsInPattern = true;
                                // For an attribute outside the dictionary, a missing DocumentDate
                                // shows a warning. It is then filled from the attribute or the
                                // current time so a name can still be built; the attribute itself
                                // is not changed.
                                if (DocumentDate == null)
                                {
                                    MessageBox.Show("Kindly correct the Document Date to match the date in the document name in order to proceed!", "Document Date Correction!",
                                        MessageBoxButton.OK, MessageBoxImage.Exclamation);
                                    if (atr2.DateTimeValue != null)
                                    {
                                        DocumentDate = atr2.DateTimeValue?.DateTime;
                                    }
                                    else
                                    {
                                        DocumentDate = DateTime.Now;
                                    }

                                    pattern2 += DocumentDate.Value.ToString(comDateFormatSystemSetting.VariableValue);
                                }
                                else
                                {
                                    pattern2 += DocumentDate.Value.ToString(comDateFormatSystemSetting.VariableValue);
                                }
                            }
                            else if (atr2.ComAttribute.ComAtomicDataTypeId ==
                                     (long) ApplicationConstants.ComAtomicDataTypeClassification.Alphanumeric)
                            {
                                if (atr2.StringValue != null)
                                {
                                    pattern2 += atr2.StringValue;
                                }
                            }
                            else if (atr2.ComAttribute.ComAtomicDataTypeId ==
                                     (long) ApplicationConstants.ComAtomicDataTypeClassification.Numeric)
                            {
                                if (atr2.IntegerValue != null)
                                {
                                    pattern2 += atr2.IntegerValue.ToString();
                                }
                            }
                            else if (atr2.ComAttribute.ComAtomicDataTypeId ==
                                     (long) ApplicationConstants.ComAtomicDataTypeClassification.Boolean)
                            {
                                if (atr2.BooleanValue != null)
                                {
                                    pattern2 += atr2.BooleanValue.Value.ToString();
                                }
                            }
                        }
                    }
                    start_idx = pattern.IndexOf("[");
                }

                // Literal text after the last token, such as a suffix, is kept.
                pattern2 += pattern;
                ComDocumentExtension extension = ComDocument.ComDocumentExtension;
                // Outside "Edit" the pattern is still walked for its effect on DocumentDate and
                // the date flag, but the name is left alone.
                if (PrimaryModeOfOperation == "Edit")
                {
                    ComDocument.Name = FileOperationHelper.GetCleanFileName(pattern2 + extension.Name);
                }
            }
            RaisePropertyChanged("ComDocument");
        }

        #region CRUD - Create, Read, Update and Delete

        /// <summary>
        /// Adds the document.
        /// </summary>
        public async Task<bool> AddComDocument()
        {
            // Saves the company's pending changes, then reloads through Init. The reload also
            // resets the mode to "View".
            SaveResult sr = await RepositoryContext.SaveChanges(_companyId);
            await Init(_companyId, _location, null, ComDocument.ComFolderId, ComDocument.Id);
            return true;
        }

        /// <summary>
        /// Used to switch to edit mode
        /// </summary>
        public void EditRecord()
        {
            ((IEditableObject)ComDocument.EntityAspect.Entity).BeginEdit();
            // The mode setter rebuilds the dictionary with value lists and creates new attributes
            // as needed. Those new attributes are then part of the edit that BeginEdit opened.
            PrimaryModeOfOperation = "Edit";
        }

        /// <summary>
        /// Saves the changes.
        /// </summary>
        public async Task<bool> SaveChanges()
        {
            // Same save-then-reload sequence as AddComDocument. The reload rebuilds the attribute
            // dictionary and reads the date again from the saved name.
            SaveResult sr = await RepositoryContext.SaveChanges(_companyId);
            await Init(_companyId, _location, null, ComDocument.ComFolderId, ComDocument.Id);
            return true;
        }

        /// <summary>
        /// Cancels the changes.
        /// </summary>
        public async void CancelChanges()
        {
            // Restores the date state captured at load. If no date was found then, DocumentDate is
            // cleared, and DateExistsInPattern goes back to the saved flag.
            if (_dateExistsInPatternOld == false)
            {
                DocumentDate = null;
            }

            DateExistsInPattern = _dateExistsInPatternOld;

            // Pending changes are rejected before Description is raised, so bindings show the
            // restored value.
            RepositoryContext.RejectChanges(CompanyId);

            RaisePropertyChanged("Description");
            // In "New" mode the view is asked to close. In "Edit" mode it drops back to "View",
            // which rebuilds the dictionary, and then reloads.
            if (PrimaryModeOfOperation == "New")
            {
                OnRequestClose?.Invoke(this, new EventArgs());
            }
            if (PrimaryModeOfOperation == "Edit")
            {
                PrimaryModeOfOperation = "View";
                await Init(_companyId, _location, null, ComDocument.ComFolderId, ComDocument.Id);
            }
            RaisePropertyChanged("PrimaryModeOfOperation");
        }

        #endregion CRUD - Create, Read, Update and Delete

        #endregion Methods

        #region Security

        /// <summary>
        /// Gets a value indicating whether allow modification of properties. Based on ComPermission 2 Modify
        /// </summary>
        public bool AllowModificationOfProperties
        {
            get
            {
                try
                {
                    // With no document or folder the properties are read-only. A ComFolderId below
                    // 1 allows modification without asking the server.
                    if (ComDocument == null)
                        return false;
                    if (ComDocument.ComFolder == null)
                        return false;
                    if (ComDocument.ComFolderId < 1)
                        return true;
                    // The allowed operations are fetched once and cached on the folder;
                    // Task.Run(...).Result blocks the getter until the server answers. The
                    // folder's state is then set back to Unchanged so the cached value does not
                    // count as a pending change.
                    if (ComDocument.ComFolder.AllowedOperations == null)
                    {
                        var res = Task.Run(() => RepositoryServer.GetAllowedOperations_ByFolderId(CompanyId, ComDocument.ComFolderId));
                        ComDocument.ComFolder.AllowedOperations = res.Result;
                        ComDocument.ComFolder.EntityAspect.EntityState = EntityState.Unchanged;
                    }

                    // AllowedOperations is a comma-separated list of operation codes. Modification
                    // is allowed when the list contains the Update code written as an integer
                    // string.
                    List<string> lst = ComDocument.ComFolder.AllowedOperations.Split(',').ToList();


                    if (lst.Any(o => o == ((int)(ApplicationConstants.Operations.Update)).ToString()))
                        return true;
                    return false;
                }
                catch (Exception ee)
                {
                    // Any exception, including one from the server call, is shown in a message box
                    // and gives false.
                    string msg = ExceptionHelper.GetCustomMessage(ee);
                    MessageBox.Show(msg, "Error");
                    return false;
                }
            }
        }

        #endregion Security
    }
}
