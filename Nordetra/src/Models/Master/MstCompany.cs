/*
 * Breeze entity for a company row of the master catalogue. Each property reads and writes through
 * BaseEntity's GetValue and SetValue, so values live in the entity's tracked state rather than in
 * fields. MaintainCompanyViewModel creates or loads one of these and saves it through
 * RepositoryContext.
 */
using System;
using Breeze.Sharp;
using System.ComponentModel.DataAnnotations;
using Nordetra.Models;

namespace Nordetra.Models.Master
{
    /// <summary>
    /// A company in the master catalogue; RecordState 1 is live.
    /// </summary>
    public class MstCompany : BaseEntity
    {
        /// <summary>
        /// Marked [Required]. MaintainCompanyViewModel reads this value as CompanyId for every
        /// company-scoped call.
        /// </summary>
        [Required]
        public Int64 Id
        {
            get { return GetValue<Int64>(); }
            set { SetValue(value); }
        }

        public String Name
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String Abbreviation
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        public String Database
        {
            get { return GetValue<String>(); }
            set { SetValue(value); }
        }

        /// <summary>
        /// Follows the numbering of CompanyRecordStatesEnum: 0 offline, 1 live, 2 read-only.
        /// </summary>
        public Int32 RecordState
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }

        public Byte[] AutoTimeStamp
        {
            get { return GetValue<Byte[]>(); }
            set { SetValue(value); }
        }

        public Int32 ToBeDeleted
        {
            get { return GetValue<Int32>(); }
            set { SetValue(value); }
        }
    }
}
