/*
 * Caches Breeze EntityManagers: GetMaster and GetCompany build one on first request and return the
 * same instance afterwards. The service address and the bearer token are read only when a manager
 * is created, so a cached manager keeps the address and Authorization header it started with.
 * RemoveAuthorizationFromHeaders strips that header from every cached manager.
 */
using System.Collections.Generic;
using Breeze.Sharp;

namespace Nordetra.Services
{
    /// <summary>
    /// One Breeze EntityManager for the master service and one per company, created on first use
    /// on the current web address. Each carries the bearer token of the signed-in user.
    /// </summary>
    public class EntityManagerProvider
    {
        private EntityManager _master;
        private readonly Dictionary<long, EntityManager> _companies = new Dictionary<long, EntityManager>();

        public EntityManager GetMaster()
        {
            if (_master == null)
            {
                _master = Create(Branding.ApiBaseUri + "breeze/master/0/");
            }
            return _master;
        }

        public EntityManager GetCompany(long companyId)
        {
            EntityManager em;
            if (!_companies.TryGetValue(companyId, out em))
            {
                // ApiBaseUri always ends in "/", so for company 42 the service name is ApiBaseUri
                // followed by breeze/company/42/.
                em = Create(Branding.ApiBaseUri + "breeze/company/" + companyId + "/");
                _companies.Add(companyId, em);
            }
            return em;
        }

        private static EntityManager Create(string serviceName)
        {
            var em = new EntityManager(serviceName);
            // When no token is set, no Authorization header is added.
            if (AuthenticationToken.AccessToken != null)
            {
                em.DataService.HttpClient.DefaultRequestHeaders.Add("Authorization", "Bearer " + AuthenticationToken.AccessToken);
            }
            return em;
        }

        public void RemoveAuthorizationFromHeaders()
        {
            _master?.DataService.HttpClient.DefaultRequestHeaders.Remove("Authorization");
            foreach (var em in _companies.Values)
            {
                em.DataService.HttpClient.DefaultRequestHeaders.Remove("Authorization");
            }
        }
    }
}
