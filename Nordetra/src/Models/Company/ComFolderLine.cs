/*
 * Entity for a parent–child edge between two ComFolder rows, keyed by the pair of folder ids
 * rather than by a single Id, with every value stored through BaseEntity's GetValue and SetValue.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace Nordetra.Models.Company
{
    public class ComFolderLine : BaseEntity
    {


        #region Scalar Properties

        /// <summary>
        /// Key together with Column Order 0 makes this the first part of a composite key, and
        /// ChildFolderId is the second. For example, parent 5 and child 9 form key (5, 9): a second
        /// 5→9 line would repeat that key, while 9→5 is a different row.
        /// </summary>
        [Key]
        [Column(Order = 0)]
        public long ParentFolderId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComFolder ParentFolder
        {
            get { return GetValue<ComFolder>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        [Key]
        [Column(Order = 1)]
        public long ChildFolderId
        {
            get { return GetValue<long>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Reference Properties

        public ComFolder ChildFolder
        {
            get { return GetValue<ComFolder>(); }
            set { SetValue(value); }
        }

        #endregion

        #region Scalar Properties

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        public int ToBeDeleted
        {
            get { return GetValue<int>(); }
            set { SetValue(value); }
        }

        #endregion
    }
}
