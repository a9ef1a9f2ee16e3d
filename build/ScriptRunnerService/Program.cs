// The start of the backend service ScriptRunnerService. It creates what the service runs on, in this order: settings and
// logging, the event logger, AppSystem, the business layer (BLLayer) and the Web API / OData hosts (the primary port of
// [General] IPPort and, with STS on, the secondary one of [STS] LocalPort). It runs until it is told to stop (SIGTERM,
// Ctrl+C, TryCancelService) and shuts down in the reverse order.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Threading;
using Com.JalteRix.Util.Logging;
using Com.JalteRix.Util.Util;
using Com.JalteRix.Util.Windows;
using Com.JalteRix.VSR.Base.Services;
using Com.JalteRix.VSR.Base.Settings;
using Com.JalteRix.VSR.BE.ResourceMgr;
using Com.JalteRix.VSR.SCR.BLServices;
using Com.JalteRix.VSR.SCR.WebApiHost;

namespace Com.JalteRix.VSR.Service
{
    public class ScriptRunnerService : IServiceStatus
    {
        private readonly CancellationTokenSource _cancel;
        private readonly List<IDisposable> _hosts = new List<IDisposable>();
        private ServiceEventLogger _events;
        private AppSystem _sys;
        private BLLayer _bl;
        private ASRuntime _uptime;
        private Version _version;

        public ScriptRunnerService() : this(new CancellationTokenSource())
        {
        }

        private ScriptRunnerService(CancellationTokenSource cancel) : base(cancel)
        {
            _cancel = cancel;
        }

        public AppEnv Env { get; private set; }

        /// <summary>The base addresses that the service listens on.</summary>
        public List<string> Urls { get; } = new List<string>();

        /// <summary>Starts the service on the installed settings (HKLM\Software\ScriptRunner\Service), or on env.</summary>
        public void Start(AppEnv env = null)
        {
            AppStrings.SetServiceVariant();
            Env = env ?? new AppEnv(new INIRegistry(INIRegistry.RegistryHive.LocalMachine, AppStrings.Variant.Registry, AppStrings.Variant.Registry32));
            LogMgr.Instance.InitializeLogging(Env, Env.INI);
            _events = new ServiceEventLogger(AppStrings.Variant.EventlogSource);
            _version = WinHelper.GetVersion();
            _uptime = new ASRuntime();
            _events.IStartupCommand(AppStrings.Variant.ServiceName, _version, Environment.MachineName);
            try
            {
                _sys = new AppSystem(Env, _events);
                _bl = new BLLayer(_sys);
                var options = Env.GetSTSOptions();
                Startup.Initialize(Env, _bl, AppStrings.ODataRoute, options, _events, AppEnv.DebugMode);
                var primary = ConfigHelper.GetServiceBase(Env, Env.ServerHost(), true);
                _Open(primary.Port, primary.ToString());
                if (options.STSEnable)
                    _Open(options.LocalPort, new UriBuilder(options.ForceHttp ? "http" : "https", Env.ServerHost(), options.LocalPort).ToString());
                _events.IStartupSuccess(AppStrings.Variant.ServiceName, _version, string.Join(", ", Urls) + " (" + options.AuthMsg(options.STSEnable) + ")", Environment.MachineName);
            }
            catch (Exception ex)
            {
                _events.EApplicationError(AppStrings.Variant.ServiceName, _version, ex.GetInnerExceptionsString());
                Stop();
                throw;
            }
        }

        private void _Open(int port, string url)
        {
            _hosts.Add(Startup.OpenHost(port, url));
            Urls.Add(url);
        }

        /// <summary>Closes the hosts, the business layer and AppSystem, in this order.</summary>
        public void Stop()
        {
            _events.IShutdownCommand(AppStrings.Variant.ServiceName, _version);
            for (int i = _hosts.Count - 1; i >= 0; i--)
                _hosts[i].Dispose();
            _hosts.Clear();
            _bl?.Dispose();
            _sys?.Dispose();
            _bl = null;
            _sys = null;
            _events.IShutdownSuccess(AppStrings.Variant.ServiceName, _version, _uptime.Elapsed);
        }

        public override void TryCancelService()
        {
            _cancel.Cancel();
        }

        public override void ErrorOccured()
        {
            Log.ASR.Error("A serious error occurred: the service stops.");
            TryCancelService();
        }

        public static int Main(string[] args)
        {
            var service = new ScriptRunnerService();
            Console.CancelKeyPress += (sender, e) => { e.Cancel = true; service.TryCancelService(); };
            using (PosixSignalRegistration.Create(PosixSignal.SIGTERM, context => { context.Cancel = true; service.TryCancelService(); }))
            {
                try
                {
                    service.Start();
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.GetInnerExceptionsString());
                    return 1;
                }
                Console.WriteLine("{0} listening on {1}", AppStrings.Variant.ServiceName, string.Join(", ", service.Urls));
                service.CancelServiceToken.WaitHandle.WaitOne();
                service.Stop();
            }
            return 0;
        }
    }
}
