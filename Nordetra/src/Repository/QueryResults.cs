using Newtonsoft.Json;

namespace Nordetra.Repository
{
    /// <summary>The shape of the GetHasFolders reply: { hasFolders }.</summary>
    public class HasFoldersResult<T>
    {
        public HasFoldersResult(T hasFolders)
        {
            this.hasFolders = hasFolders;
        }

        public T hasFolders { get; set; }
    }

    /// <summary>The shape of the GetAllowedOperations reply: { allowedOperations } (comma-separated ids).</summary>
    public class AllowedOperationsResult<T>
    {
        public AllowedOperationsResult(T allowedOperationCsv)
        {
            this.allowedOperationCsv = allowedOperationCsv;
        }

        [JsonProperty("allowedOperations")]
        public T allowedOperationCsv { get; set; }
    }
}
