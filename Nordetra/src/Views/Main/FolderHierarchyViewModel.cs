/*
 * Holds the state behind a folder-hierarchy view: company, caller, current folder, selected
 * tree-list nodes and a wait indicator, each raising PropertyChanged when its property is set.
 * SetActiveFolder loads the current folder from the repository. FillAttributeDictionary rebuilds
 * DocumentAttributeDictionary with new, unsaved document attributes for a folder. It adds one per
 * non-auto-managed attribute of a document class, plus one per attribute with an external
 * application code that has entries in PossibleValuesDictionary but is not in that class.
 * PossibleValuesDictionary must be assigned before filling; its keys are matched by an attribute
 * id followed by a hyphen.
 */
using DevExpress.Xpf.Grid;
using Nordetra.Models;
using Nordetra.Models.Company;
using Nordetra.Models.Master;
using Nordetra.Repository;
using Nordetra.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Nordetra.Views.Main {
    public class FolderHierarchyViewModel : System.ComponentModel.INotifyPropertyChanged {
    #region fields

        ComFolder _currentFolder = null;

        private MstUser _loggedInUser;

        private long _companyId;

        private string _caller;

        private bool _isWaitIndicatorVisible;

        private bool _exactMatch = false;

        private string _waitIndicatorText;



        private PseudoDocumentAttributeDictionary _documentAttributeDictionary = new PseudoDocumentAttributeDictionary();
        /// <summary>
        /// Keys begin with an attribute id and a hyphen; while this is null,
        /// FillAttributeDictionary leaves the attribute dictionary unchanged.
        /// </summary>
        public Dictionary<string, string> PossibleValuesDictionary;
        public List<TreeListNode> _selectedNodes = new List<TreeListNode>();

        #endregion fields

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        public ObjectStatesEnum ConsolidatedObjectState { get; set; }

        public List<TreeListNode> SelectedNodes {
            get {
                return _selectedNodes;
            }
            set {
                _selectedNodes = value;
                this.RaisePropertyChanged("SelectedNodes");
            }
        }


        /// <summary>
        /// Changing the list in place raises nothing, so callers use this to tell bindings the
        /// selection changed.
        /// </summary>
        public void raiseSelectedNodes() {
            this.RaisePropertyChanged("SelectedNodes");
        }
        public PseudoDocumentAttributeDictionary DocumentAttributeDictionary {
            get {
                return _documentAttributeDictionary;
            }
            set {
                _documentAttributeDictionary = value;
                this.RaisePropertyChanged("DocumentAttributeDictionary");
            }
        }


        protected void RaisePropertyChanged(string propertyName) {
            // The null-conditional call makes raising safe when no handler is subscribed.
            this.PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }

        public bool IsWaitIndicatorVisible {
            get {
                return _isWaitIndicatorVisible;
            }
            set {
                _isWaitIndicatorVisible = value;
                this.RaisePropertyChanged("IsWaitIndicatorVisible");
            }
        }


        public bool ExactMatch {
            get {
                return _exactMatch;
            }
            set {
                _exactMatch = value;
                this.RaisePropertyChanged("ExactMatch");
            }
        }

        public string WaitIndicatorText {
            get {
                return _waitIndicatorText;
            }
            set {
                _waitIndicatorText = value;
                this.RaisePropertyChanged("WaitIndicatorText");
            }
        }



        public long CompanyId {
            get {
                return _companyId;
            }
            set {
                _companyId = value;
                this.RaisePropertyChanged("CompanyId");
            }
        }

        public string Caller {
            get {
                return _caller;
            }
            set {
                _caller = value;
                this.RaisePropertyChanged("Caller");
            }
        }


        public ComFolder CurrentFolder {
            get {
                return _currentFolder;
            }
            set {
                _currentFolder = value;
                this.RaisePropertyChanged("CurrentFolder");
            }
        }





        /// <summary>
        /// ConsolidatedObjectState is a plain auto-property and raises no notification, unlike
        /// CompanyId and Caller.
        /// </summary>
        public FolderHierarchyViewModel(long companyId, string caller, ObjectStatesEnum consolidatedObjectState) {
            ConsolidatedObjectState = consolidatedObjectState;
            CompanyId = companyId;
            Caller = caller;
        }



        public bool Init() {

            return true;
        }


        public async Task<bool> SetActiveFolder(long folderId) {
            // Assigning through CurrentFolder notifies bound views; a repository exception
            // propagates to the awaiting caller, otherwise the result is true.
            CurrentFolder = await RepositoryComFolder.FetchFolder(CompanyId, folderId, "", "");
            return true;
        }



        /// <summary>
        /// Builds an attribute that is not yet saved; comAttribute and possibleValues must not be
        /// null, while comDocumentClassAttribute may be.
        /// </summary>
        public static PseudoComDocumentAttribute NewComDocumentAttribute(
            long companyId, long comDocumentId, long comFolderId, ComAttribute comAttribute, ComDocumentClassAttribute comDocumentClassAttribute, List<string> possibleValues) {
            PseudoComDocumentAttribute newComDocumentAttribute = new PseudoComDocumentAttribute();
            newComDocumentAttribute.CompanyId = companyId;

                newComDocumentAttribute.ComFolderId = comFolderId;

            newComDocumentAttribute.ComDocumentClassId = comDocumentClassAttribute?.ComDocumentClassId;
       
            
            newComDocumentAttribute.ComAttributeId = comAttribute.Id;
            newComDocumentAttribute.ComAttributeName = comAttribute.Name;
            // The new GUID becomes the key in DocumentAttributeDictionary, so two attributes built
            // from the same ComAttribute never collide.
            newComDocumentAttribute.Gid = Guid.NewGuid().ToString();
            newComDocumentAttribute.Name = comAttribute.Name;
            newComDocumentAttribute.ComAtomicDataTypeId = comAttribute.ComAtomicDataTypeId;
            // Without a class attribute the defaults are multi-valued, not mandatory, built-in and
            // not auto-managed, and ComDocumentClassId stays null.
            newComDocumentAttribute.IsMultiValued = comDocumentClassAttribute != null ? comDocumentClassAttribute.IsMultiValued : true;
            newComDocumentAttribute.IsMandatory = comDocumentClassAttribute != null ? comDocumentClassAttribute.IsMandatory : false;
            newComDocumentAttribute.IsBuiltIn = comDocumentClassAttribute != null ? comDocumentClassAttribute.IsBuiltIn : true;
            newComDocumentAttribute.IsValueAutoManaged = comDocumentClassAttribute != null ? comDocumentClassAttribute.IsValueAutoManaged : false;
            newComDocumentAttribute.ComDocumentId = comDocumentId;

            newComDocumentAttribute.AutoTimeStamp = new byte[4];

            // A single value is also preselected: ["A"] sets StringValue to "A", ["A","B"] only
            // fills the list, and an empty input gets a fresh empty list.
            if (possibleValues.Count == 1) {
                newComDocumentAttribute.ListOfValues = possibleValues;
                newComDocumentAttribute.StringValue = possibleValues[0];
            } else if (possibleValues.Count > 1) {
                newComDocumentAttribute.ListOfValues = possibleValues;
            } else {
                newComDocumentAttribute.ListOfValues = new List<string>();
            }


            return newComDocumentAttribute;
        }



        public void FillAttributeDictionary(long fldrId,
ComDocumentClass ComDocumentClass) {
            // Returns before clearing, so an earlier dictionary survives when no possible values
            // were supplied.
            if (PossibleValuesDictionary == null) return;

            // Entries are removed from the same instance without notification; one PropertyChanged
            // is raised after all entries are added.
            DocumentAttributeDictionary.Clear();
            List<ComDocumentClassAttribute> lst1;
            lst1 = ComDocumentClass.ComDocumentClassAttributes.Where(p =>p.IsValueAutoManaged == false).ToList();

            foreach (ComDocumentClassAttribute atr in lst1) {
                // The trailing hyphen keeps ids apart: id 12 matches "12-x" but not "123-x".
                // Distinct drops repeated values.
                List<string> possibleValues = PossibleValuesDictionary
                            .Where(p => p.Key.StartsWith(atr.ComAttributeId.ToString() + "-"))
                            .Select(p => p.Value).Distinct().ToList<string>();

                // Built with document id 0 and the class attribute, so its flags come from the
                // class definition.
                PseudoComDocumentAttribute newComDocumentAttribute = FolderHierarchyViewModel.NewComDocumentAttribute(CompanyId, 0, fldrId, atr.ComAttribute, atr, possibleValues);

                DocumentAttributeDictionary.Add(newComDocumentAttribute.Gid.ToString(), newComDocumentAttribute);
            }

            // Keeps only dictionary entries whose key matches none of the class's non-auto-managed
            // attributes; the query is lazy and re-evaluated inside each Any below.
            IEnumerable<KeyValuePair<string, string>> lst2 = PossibleValuesDictionary.Where(p => !lst1.Any(p2 => p.Key.StartsWith(p2.ComAttributeId.ToString() + "-")));
            var lst3 = RepositoryLocal.GetAllComAttributes(CompanyId);
            // Example: with class attribute 5 and keys "5-a" and "7-b", only attribute 7 is added
            // here, and only if it has an external application code.
            var r = lst3.Where(p => p.ComExternalApplicationCd != null && lst2.Any(p2 => p2.Key.ToString().StartsWith(p.Id.ToString() + "-"))).ToList();

            foreach (ComAttribute atr in r) {
                List<string> possibleValues = PossibleValuesDictionary
                            .Where(p => p.Key.StartsWith(atr.Id.ToString() + "-"))
                            .Select(p => p.Value).Distinct().ToList<string>();


                // Passing no class attribute gives these extra attributes the default flags from
                // NewComDocumentAttribute.
                PseudoComDocumentAttribute newComDocumentAttribute = FolderHierarchyViewModel.NewComDocumentAttribute(CompanyId, 0, fldrId, atr, null, possibleValues);

                DocumentAttributeDictionary.Add(newComDocumentAttribute.Gid.ToString(), newComDocumentAttribute);
            }
            this.RaisePropertyChanged("DocumentAttributeDictionary");
        }

    }
}
