namespace Nordetra.Models
{
    public enum SettingNamesEnum
    {
        /// <summary>
        /// Every value is explicit and starts at 0, so each setting keeps its number, and a default
        /// value reads as NordetraWebUrl.
        /// </summary>
        NordetraWebUrl = 0,
        ActualTempFolderPath = 1,
        ActualDataInPath = 2,
        TempFolderPath = 3,
        MyDocument = 4,
        CheckOutCheckInFolderLocation = 5,
        DataOut = 6,
        DataIn = 7,
        LostAndFound = 8,
        WorkingFolderLocation = 9,
        DefaultWorkingFolderLocation = 10,
        ProgramLocation = 11,
        DefaultPushOutgoingEmailToNordetra =12,
        PushOutgoingEmailToNordetra = 13
    }
}
