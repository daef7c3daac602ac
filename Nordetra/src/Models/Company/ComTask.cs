/*
 * Entity for a task tied to a ComDocument, holding integer kind and status codes, three people as
 * strings, a priority flag and a timestamp. It also carries four references, to ComTaskOpen,
 * ComTaskClosed, ComTaskPublic and ComTaskPrivate, and a ComTaskHistoryEntries collection whose
 * entries point back through ComTaskId. All values are read and written through BaseEntity's
 * GetValue and SetValue.
 */
using System;
using System.Threading.Tasks;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComTask : BaseEntity
    {

        public ComTask()
        {
        }

        #region Scalar Properties

        public long Id
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComDocument ComDocument
        {
            get { return GetValue<ComDocument>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Kind and status are raw ints; this class defines no names for their values and checks no
        /// range.
        /// </summary>
        public int TaskKind
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        public int TaskStatus
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// These three are plain strings, not ComUser references, so unlike
        /// ComTaskHistoryEntry.Actor they give no navigation to a user.
        /// </summary>
        public String TaskCreator
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String TaskSupervisor
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String TaskOwner
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public bool IsHighPriority
        {
            get { return GetValue<bool>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        /// <summary>
        /// Each of the four references is set on its own. Nothing in this class ties them to
        /// TaskStatus or stops more than one from being set at once.
        /// </summary>
        public ComTaskOpen ComTaskOpen
        {
            get { return GetValue<ComTaskOpen>(); }
            set { SetValue(value); }
        }

        public ComTaskClosed ComTaskClosed
        {
            get { return GetValue<ComTaskClosed>(); }
            set { SetValue(value); }
        }

        public ComTaskPublic ComTaskPublic
        {
            get { return GetValue<ComTaskPublic>(); }
            set { SetValue(value); }
        }

        public ComTaskPrivate ComTaskPrivate
        {
            get { return GetValue<ComTaskPrivate>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Collection Properties

        /// <summary>
        /// ComTaskHistoryEntries
        /// </summary>
        public NavigationSet<ComTaskHistoryEntry> ComTaskHistoryEntries
        {
            get { return GetValue<NavigationSet<ComTaskHistoryEntry>>(); }
        }

        #endregion
    }
}
