using System;
using System.Reflection;
using System.Threading;

namespace MonitoringService.Tests
{
    /// <summary>
    /// Runs the service's own code in an AppDomain whose settings file is the service's copy, calling
    /// OnStart and OnStop by reflection as mono-service does.
    /// </summary>
    public sealed class InServiceDomain : MarshalByRefObject
    {
        readonly Service1 _service = new Service1();

        static void Call(object target, string method, params object[] args) =>
            target.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).Invoke(target, args);

        public static InServiceDomain Create(ServiceRun run, out AppDomain domain)
        {
            domain = AppDomain.CreateDomain("service", null, new AppDomainSetup { ApplicationBase = run.Bin, ConfigurationFile = run.Bin + "/MonitoringService.exe.config" });
            return (InServiceDomain)domain.CreateInstanceFromAndUnwrap(typeof(InServiceDomain).Assembly.Location, typeof(InServiceDomain).FullName);
        }

        public void Start() => Call(_service, "OnStart", new object[] { new string[0] });

        /// <summary>Makes the token a day old and lets the service's refresh loop find it so.</summary>
        public void RefreshAfterADay()
        {
            _service.LastTokenTime = DateTime.UtcNow.AddDays(-1).AddMinutes(-1);
            new Thread(() => Call(_service, "RefreshToken")) { IsBackground = true }.Start();
        }

        public void Stop() => Call(_service, "OnStop");
    }
}
