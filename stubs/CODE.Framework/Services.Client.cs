// Stand-in for CODE.Framework.Services.Client (ServiceGardenLocal, ServiceClient): in-process service hosting, calls run synchronously on the caller's thread.
using System;
using System.Collections.Concurrent;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace CODE.Framework.Services.Client
{
    public static class ServiceGardenLocal
    {
        internal static readonly ConcurrentDictionary<Type, ServiceHost> Hosts = new ConcurrentDictionary<Type, ServiceHost>();

        /// <summary>
        /// Registers the implementation for a contract. One instance per contract is created on the
        /// first call and shared by every later call; registering the same pair again keeps it.
        /// </summary>
        public static void AddServiceHost(Type serviceType, Type contractType)
        {
            Hosts.AddOrUpdate(contractType, _ => new ServiceHost(serviceType),
                (_, existing) => existing.ServiceType == serviceType ? existing : new ServiceHost(serviceType));
        }
    }

    internal class ServiceHost
    {
        private readonly object _gate = new object();
        private volatile object _instance;
        private bool _creating;

        public ServiceHost(Type serviceType)
        {
            ServiceType = serviceType;
        }

        public Type ServiceType { get; }

        /// <summary>Creates the instance once; a constructor that fails is tried again on the next call.</summary>
        public object GetInstance()
        {
            if (_instance != null) return _instance;
            lock (_gate)
            {
                if (_instance != null) return _instance;
                if (_creating)
                    throw new InvalidOperationException($"The constructor of {ServiceType.FullName} calls its own service.");
                _creating = true;
                try
                {
                    _instance = Activator.CreateInstance(ServiceType);
                }
                catch (TargetInvocationException ex) when (ex.InnerException != null)
                {
                    ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                }
                finally
                {
                    _creating = false;
                }
                return _instance;
            }
        }
    }

    public static class ServiceClient
    {
        /// <summary>
        /// Runs the action against the registered implementation of TContract. Calls may nest: the
        /// implementation can itself call ServiceClient.Call inside an operation.
        /// </summary>
        public static void Call<TContract>(Action<TContract> action) where TContract : class
        {
            if (!ServiceGardenLocal.Hosts.TryGetValue(typeof(TContract), out var host))
                throw new InvalidOperationException($"No service host is registered for contract {typeof(TContract).FullName}. Call ServiceGardenLocal.AddServiceHost first.");
            action((TContract)host.GetInstance());
        }
    }
}
