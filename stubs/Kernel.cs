// Stand-in for the host framework's kernel: the elements provider, the services manager (which
// records notifications and runs registered services), the files manager and the service base
// classes whose public entry points call the hooks the plug-in overrides.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using ArchitectureLayer.Services;

namespace ArchitectureLayer.Architecture
{
    public interface IArchitectureElement
    {
        object GetElement(string path);
    }

    public class Kernel
    {
        private readonly string _root;

        /// <param name="domainId">The plug-in's domain, the first part of every element id.</param>
        /// <param name="root">The plug-in folder: it holds data\ and the bin files.</param>
        public Kernel(string domainId, string root)
        {
            DomainId = domainId;
            _root = root;
            ElementsProvider = new ElementsProvider();
            ServicesManager = new ServicesManager();
            FilesManager = new FilesManager(this);
        }

        public string DomainId { get; }
        public ElementsProvider ElementsProvider { get; }
        public ServicesManager ServicesManager { get; }
        public FilesManager FilesManager { get; }
        public bool IsControlInterfacePlus { get; set; }

        /// <summary>The code names data files with backslashes; they become paths of this machine.</summary>
        public string GetFullAbsoluteDataPath(object module, string relativePath) =>
            Path.Combine(_root, relativePath.Replace('\\', Path.DirectorySeparatorChar));

        public string GetFullAbsoluteBinPath(string relativePath) => GetFullAbsoluteDataPath(null, relativePath);
    }

    public class ElementsProvider
    {
        private readonly Dictionary<string, object> _elements = new Dictionary<string, object>();

        public void Register(string fullId, object element) => _elements[fullId] = element;

        public bool ContainsElement(string fullId) => fullId != null && _elements.ContainsKey(fullId);

        public T GetElement<T>(string fullId) where T : class => GetElementObject(fullId) as T;

        public IArchitectureElement GetElement(string fullId) => GetElementObject(fullId) as IArchitectureElement;

        public List<T> GetElements<T>() where T : class => _elements.Values.OfType<T>().Distinct().ToList();

        private object GetElementObject(string fullId) =>
            fullId != null && _elements.TryGetValue(fullId, out var element) ? element : null;
    }

    public class FilesManager
    {
        private readonly Kernel _kernel;

        public FilesManager(Kernel kernel)
        {
            _kernel = kernel;
        }

        /// <summary>The stand-in plug-in folder is never zipped.</summary>
        public bool DataFolderZipped => false;

        public string[] ExtractFileToIsoLatedStorage(string relativePath)
        {
            var copy = Path.Combine(Path.GetTempPath(), Path.GetFileName(relativePath.Replace('\\', Path.DirectorySeparatorChar)));
            File.Copy(_kernel.GetFullAbsoluteDataPath(null, relativePath), copy, true);
            return new[] { copy };
        }
    }
}

namespace ArchitectureLayer.Architecture.Attributes
{
    /// <summary>Marks the service the host runs by default for its id.</summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DefaultServiceAttribute : Attribute
    {
        public DefaultServiceAttribute(bool isDefault)
        {
        }
    }
}

namespace ArchitectureLayer.Services
{
    using ArchitectureLayer.Architecture;

    public interface IServiceOwner
    {
        Kernel Kernel { get; }
    }

    public enum ErrorLevel
    {
        Info,
        Information = Info,
        Warning,
        Critical,
        RUNTIME
    }

    public class ServicesManager
    {
        private readonly Dictionary<string, Service> _services = new Dictionary<string, Service>();

        /// <summary>Every NotifyError and NotifyEvent, in order, as "Level: text" and "Event: name xml".</summary>
        public List<string> Notifications { get; } = new List<string>();

        public CultureInfo UICulture { get; } = CultureInfo.InvariantCulture;

        public void Register(string serviceId, Service service) => _services[serviceId] = service;

        public Service GetService(string serviceId) => _services.TryGetValue(serviceId, out var service) ? service : null;

        public bool SynchronousServiceRegistered(string serviceId) => GetService(serviceId) is SynchronousService;

        public object[] ExecuteInternalService(string serviceId, object[] arguments) => Execute(serviceId, arguments);

        public object[] Execute(string serviceId, params object[] arguments)
        {
            var service = GetService(serviceId) ?? throw new ArgumentException("No service is registered under the id " + serviceId);
            return service.Execute(arguments ?? new object[0]);
        }

        public void NotifyError(ErrorLevel level, string message) => Notifications.Add(level + ": " + message);

        public void NotifyEvent(string eventName, string xml) => Notifications.Add("Event: " + eventName + " " + xml);

        public CultureInfo GetUICulture() => UICulture;
    }

    /// <summary>Base of every service: the host runs it through Execute.</summary>
    public abstract class Service
    {
        protected Kernel kernel;
        protected IServiceOwner owner;

        protected Service(string serviceId, object serviceOwner)
        {
            Id = serviceId;
            owner = serviceOwner as IServiceOwner;
            kernel = owner?.Kernel;
        }

        public string Id { get; }

        public abstract object[] Execute(params object[] arguments);
    }

    public abstract class SynchronousService : Service
    {
        protected SynchronousService(string serviceId, IServiceOwner serviceOwner) : base(serviceId, serviceOwner)
        {
        }

        protected abstract object[] DoExecute(params object[] arguments);

        public virtual void EndExecute()
        {
        }

        public override object[] Execute(params object[] arguments)
        {
            try
            {
                return DoExecute(arguments);
            }
            finally
            {
                EndExecute();
            }
        }
    }

    /// <summary>BeforeRun, then OnRun on a worker thread, then AfterRun with its result.</summary>
    public abstract class AsynchronousService : Service
    {
        protected AsynchronousService(string serviceId, IServiceOwner serviceOwner) : base(serviceId, serviceOwner)
        {
        }

        public virtual bool BeforeRun(params object[] arguments) => true;

        protected abstract void OnRun(params object[] arguments);

        public virtual object[] AfterRun(bool interrupted, params object[] arguments) => arguments;

        public override object[] Execute(params object[] arguments)
        {
            if (!BeforeRun(arguments))
            {
                return AfterRun(true, arguments);
            }
            var worker = new Thread(() => OnRun(arguments));
            worker.Start();
            worker.Join();
            return AfterRun(false, arguments);
        }
    }
}
