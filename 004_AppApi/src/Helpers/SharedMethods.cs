namespace AppApi.Helpers
{
    using System.Security.Claims;
    using System.Security.Principal;
    using AppApi.Providers;
    using AppModel;
    using AppModel.Archive;
    using AppModel.Company;
    using AppUow;
    using AppUow.Company;
    using AppUow.Helpers;
    using MsgReader.Outlook;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    /// <summary>
    /// This type declares no members.
    /// </summary>
    public class SharedMethods
    {
    }
}
