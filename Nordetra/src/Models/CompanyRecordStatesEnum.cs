namespace Nordetra.Models
{
    /// <summary>MstCompany.RecordState, as the server numbers it.</summary>
    public enum CompanyRecordStatesEnum
    {
        Offline,
        Live,
        Readonly
    }
}
