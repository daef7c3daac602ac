using System;
using AppModel.Master;
using AppUow.Master;

namespace AppApi
{
    /// <summary>Kinds of client application (MstClientApplication.ApplicationType).</summary>
    public enum ClientApplicationType : byte
    {
        DesktopClient = 1,
        WebClient = 2
    }

    /// <summary>Reads the registered client applications of the master database.</summary>
    public class AuthRepository : IDisposable
    {
        private readonly MasterDbContext _context = new MasterDbContext();

        public MstClientApplication FindClient(string clientId)
        {
            return clientId == null ? null : _context.MstClientApplications.Find(clientId);
        }

        public void Dispose()
        {
            _context.Dispose();
        }
    }
}
