/*
 * Runs LoaderApp against the Revit API stub: each test object gets a fresh temporary
 * XDG_CONFIG_HOME, so the per-version folder the tests expect the loader to use starts empty. Each
 * test also clears LoaderApp's static LoadedFrom and LoadError. A test then calls OnStartup and
 * checks the ribbon it built, the device token the bridge commands write and remove, and that
 * unsigned or wrongly signed bridge copies are set aside in favour of the embedded one.
 */
using System;
using System.IO;
using System.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using Xunit;

namespace TalreVia.Tests
{
    // LoaderApp keeps static state, so these tests run one after another in this one class.
    public class LoaderAppTests
    {
        private readonly string root;
        /// <summary>
        /// The bridge DLL that sits in the loader's own output folder; when no other copy is
        /// accepted, LoadedFrom must equal this path.
        /// </summary>
        private readonly string embedded = Path.Combine(Path.GetDirectoryName(typeof(LoaderApp).Assembly.Location), "SolletixRevitBridge.dll");

        public LoaderAppTests()
        {
            // xUnit builds a new instance for every test, so each test gets its own temporary
            // folder and no token or staged DLL carries over.
            string config = Directory.CreateTempSubdirectory().FullName;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            root = Path.Combine(config, "SOLLETIX", "RevitBridge", "R2025");
            // Without this reset, LoadedFrom would still hold the path from an earlier test's
            // startup.
            LoaderApp.LoadedFrom = LoaderApp.LoadError = "";
        }

        private static UIControlledApplication Start()
        {
            UIControlledApplication app = new UIControlledApplication("2025");
            // Checked here so that a failed startup stops the test before any ribbon or file
            // assertion runs.
            Assert.Equal(Result.Succeeded, new LoaderApp().OnStartup(app));
            return app;
        }

        private static Result Press(IExternalCommand command)
        {
            string message = "";
            return command.Execute(new ExternalCommandData(), ref message, new ElementSet());
        }

        [Fact]
        public void StartupLoadsTheBridgeBesideTheLoaderAndBuildsTheRibbon()
        {
            RibbonPanel panel = Assert.Single(Start().Panels);
            Assert.Equal(embedded, LoaderApp.LoadedFrom);
            Assert.Equal("SOLLETIX", panel.Tab);
            Assert.Equal(new[] { typeof(ConnectCmd).FullName, typeof(StatusCmd).FullName, typeof(DisconnectCmd).FullName },
                panel.Items.Select(b => b.ClassName));
        }

        [Fact]
        public void ConnectStoresADeviceTokenThatDisconnectRemoves()
        {
            Start();
            string token = Path.Combine(root, "device.token");
            // An empty line makes the stub bridge's Connect throw, and the command must turn that
            // into Failed without writing a token.
            Console.SetIn(new StringReader("\n"));
            Assert.Equal(Result.Failed, Press(new ConnectCmd()));
            Assert.False(File.Exists(token));
            Console.SetIn(new StringReader("123456\n"));
            Assert.Equal(Result.Succeeded, Press(new ConnectCmd()));
            Assert.True(File.Exists(token));
            Assert.Equal(Result.Succeeded, Press(new StatusCmd()));
            Assert.Equal(Result.Succeeded, Press(new DisconnectCmd()));
            Assert.False(File.Exists(token));
        }

        [Fact]
        public void UnsignedStagedAndPerUserCopiesAreRefused()
        {
            // Copies with a higher assembly version than the bridge, so only the signature keeps them out:
            // the staged one has no ".sig", the per-user one a ".sig" that does not match.
            string newer = typeof(FactAttribute).Assembly.Location;
            string staged = Path.Combine(root, "pending", "SolletixRevitBridge.dll");
            string current = Path.Combine(root, "current", "SolletixRevitBridge.dll");
            Directory.CreateDirectory(Path.GetDirectoryName(staged));
            Directory.CreateDirectory(Path.GetDirectoryName(current));
            File.Copy(newer, staged);
            File.Copy(newer, current);
            File.WriteAllText(current + ".sig", Convert.ToBase64String(new byte[384]));
            Start();
            // The staged copy is deleted, but the per-user copy and its .sig stay on disk; the
            // loader falls back to the embedded bridge.
            Assert.False(File.Exists(staged));
            Assert.True(File.Exists(current + ".sig"));
            Assert.Equal(embedded, LoaderApp.LoadedFrom);
        }
    }
}
