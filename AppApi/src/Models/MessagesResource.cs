namespace AppApi.Models
{
    /// <summary>
    /// Message texts of the service. Callers send the member's name (nameof) as the error text.
    /// </summary>
    public static class MessagesResource
    {
        public static string SPECIFIED_COMPANY_IS_NOT_LIVE
        {
            get { return "The specified company does not exist or is not live."; }
        }
    }
}
