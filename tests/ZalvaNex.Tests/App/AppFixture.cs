using System;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Xml.Linq;
using Xunit;
using ZalvaNex.CP.App;

// The application, its norm and data managers and LotteryDataNorm.Maps are static: one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ZalvaNex.Tests.App
{
    /// <summary>
    /// Reads the shipped Configs/*.xml from the repository, as ApplicationLinker reads them from
    /// the exe's resources.
    /// </summary>
    public class TestAppLinker : AppLinker
    {
        public static readonly string ConfigFolder = FindConfigFolder();

        private static string FindConfigFolder([CallerFilePath] string sourcePath = "")
        {
            foreach (string start in new[] { AppContext.BaseDirectory, Path.GetDirectoryName(sourcePath) })
            {
                for (var dir = new DirectoryInfo(start); dir != null; dir = dir.Parent)
                {
                    string path = Path.Combine(dir.FullName, "004_ZalvaNexCPApp", "Configs");
                    if (Directory.Exists(path)) return path;
                }
            }
            throw new DirectoryNotFoundException("004_ZalvaNexCPApp/Configs");
        }

        public override XElement GetAppConfig()
        {
            XElement target = new XElement("Config");
            target.Add(XElement.Load(Path.Combine(ConfigFolder, "AppConfig.xml")).Elements());
            target.Add(XElement.Load(Path.Combine(ConfigFolder, "BrandConfig.xml")).Elements());
            return target;
        }

        public override XElement GetNormConfig(int serviceState)
        {
            string suffix = serviceState < 0 ? "" : Math.Min(Math.Max(serviceState, 1), 3).ToString();
            return XElement.Load(Path.Combine(ConfigFolder, "NormConfig" + suffix + ".xml"));
        }
    }

    /// <summary>
    /// The one LotteryApp of the test process (CoreApp.SetCurrentApplication takes one app per
    /// process). LotteryApp's own constructor stores a WPF-typed field, so the app is created
    /// uninitialized and only the base constructors run; its settings live in a temp folder.
    /// </summary>
    public sealed class AppFixture
    {
        private static readonly Lazy<AppFixture> _instance = new Lazy<AppFixture>(() => new AppFixture());

        public static AppFixture Instance { get { return _instance.Value; } }

        public LotteryApp App { get; private set; }

        public string RootPath { get; private set; }

        private AppFixture()
        {
            RootPath = Path.Combine(Path.GetTempPath(), "ZalvaNexApp_" + Guid.NewGuid().ToString("N")) + Path.DirectorySeparatorChar;
            Directory.CreateDirectory(RootPath);
            AppLinker.SetCurrentAppLinker(new TestAppLinker());
            App = (LotteryApp)RuntimeHelpers.GetUninitializedObject(typeof(LotteryApp));
            typeof(CoreApp<LotteryApp, LotteryClient, CoreAppExtendProperties>)
                .GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public, null, Type.EmptyTypes, null)
                .Invoke(App, null);
            typeof(CoreApp).GetProperty("ConfigRootPath").GetSetMethod(true).Invoke(App, new object[] { RootPath });
            CoreApp.SetCurrentApplication(App);
        }

        /// <summary>
        /// A norm manager over the trial NormConfig and the given (or a new) user norms file.
        /// </summary>
        public LotteryNormManager NewNormManager(string extendPath = null)
        {
            return new LotteryNormManager(AppLinker.Current.GetNormConfig(-1).ToString(), extendPath ?? Path.Combine(RootPath, Guid.NewGuid().ToString("N") + ".xml"));
        }

        /// <summary>
        /// Runs on a foreground thread, as the UI thread is: the data manager marshals change
        /// events from background (pool) threads to the dispatcher.
        /// </summary>
        public static void RunForeground(Action action)
        {
            Exception error = null;
            var thread = new Thread(() =>
            {
                try { action(); }
                catch (Exception ex) { error = ex; }
            });
            thread.Start();
            thread.Join();
            if (error != null) throw new Exception(error.Message, error);
        }
    }
}
