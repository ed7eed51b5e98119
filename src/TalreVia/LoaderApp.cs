using System;
using System.IO;
using System.Reflection;
using System.Runtime.Loader;
using Autodesk.Revit.Attributes;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;
using SolraVex;

namespace TalreVia
{
    // Stable shell: this is the only piece that ever needs adding into Revit's
    // folder. It verifies the real bridge (SolletixRevitBridge.dll, either next to this
    // loader or a signed per-user copy under %AppData%\WAI\RevitBridge\R<version>\
    // current\), loads it from the verified location and forwards ribbon actions
    // to it. Updating the bridge is therefore a signed file-swap per user with no
    // Admin rights and no Revit-folder write access.
    public class LoaderApp : IExternalApplication
    {
        internal static string LoadError = "";
        internal static string LoadedFrom = "";
        internal static Type HostType;

        public Result OnStartup(UIControlledApplication app)
        {
            string rev = app.ControlledApplication.VersionNumber;
            string loaderDir = Path.GetDirectoryName(typeof(LoaderApp).Assembly.Location);
            // The folder is per Revit version, so a bridge built for one release is never picked
            // up by another.
            string root = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData),
                "SOLLETIX", "RevitBridge", "R" + rev);
            try
            {
                Directory.CreateDirectory(root);
                string embedded = Path.Combine(loaderDir, "SolletixRevitBridge.dll");
                string current = Path.Combine(root, "current", "SolletixRevitBridge.dll");
                // Staging is promoted before choosing a target, so an update staged last session
                // is the one that gets compared and loaded.
                ApplyPending(root, current);

                string target = embedded;
                // The per-user copy needs a valid signature and a higher assembly version; on an
                // equal version the copy beside the loader wins, so reinstalling never gets
                // overridden by an older user copy.
                if (File.Exists(current) && UpdateSignature.VerifyFile(current))
                {
                    // Take the per-user copy only when it is newer than the install copy.
                    if (!File.Exists(embedded) || AssemblyName.GetAssemblyName(current).Version
                        > AssemblyName.GetAssemblyName(embedded).Version)
                        target = current;
                }
                // Reached when neither copy exists; the message ends up in LoadError and is shown
                // when a ribbon button is pressed.
                if (!File.Exists(target)) throw new FileNotFoundException("SolletixRevitBridge.dll is missing - run install.bat again.");

                // Loading into the loader's own context lets the bridge resolve the same Revit API
                // assemblies the loader already uses.
                Assembly bridge = (AssemblyLoadContext.GetLoadContext(typeof(LoaderApp).Assembly)
                                   ?? AssemblyLoadContext.Default).LoadFromAssemblyPath(target);
                HostType = bridge.GetType("SolletixRevitBridge.Host", true);
                LoadedFrom = target;
                // A non-empty string returned by Start is kept as a warning, while HostType stays
                // set so the buttons still work.
                string note = (string)HostType.GetMethod("Start").Invoke(null, new object[] { app, root });
                if (!string.IsNullOrEmpty(note)) LoadError = note;
            }
            catch (Exception ex) { LoadError = ex.GetBaseException().Message; }

            // The ribbon is built even when the bridge failed to load, so users get a Status
            // button that reports LoadError.
            try
            {
                // CreateRibbonTab throws AlreadyExistsException when the tab is already
                // there (a second add-in, or a restart) - that is fine, not an error.
                try { app.CreateRibbonTab("SOLLETIX"); } catch { }
                RibbonPanel panel = app.CreateRibbonPanel("SOLLETIX", "SOLLETIX Bridge");
                string loaderAsm = typeof(LoaderApp).Assembly.Location;
                panel.AddItem(new PushButtonData("SolletixConnect", "SOLLETIX\nConnect", loaderAsm,
                    typeof(ConnectCmd).FullName) { ToolTip = "Connect this Revit to your SOLLETIX account with the pairing code shown in SOLLETIX > CAD > Revit." });
                panel.AddItem(new PushButtonData("SolletixStatus", "SOLLETIX\nStatus", loaderAsm,
                    typeof(StatusCmd).FullName) { ToolTip = "Connection status, add-in version and updates." });
                panel.AddItem(new PushButtonData("SolletixDisconnect", "SOLLETIX\nDisconnect", loaderAsm,
                    typeof(DisconnectCmd).FullName) { ToolTip = "Disconnect this Revit from SOLLETIX (removes the stored device token)." });
            }
            catch (Exception ex)
            {
                TaskDialog.Show("SOLLETIX Bridge", "SOLLETIX ribbon could not be created: " + ex.Message);
            }
            // Always Succeeded, so Revit does not disable the add-in over a bridge problem;
            // failures surface through the buttons.
            return Result.Succeeded;
        }

        // A staged update becomes live here, on a fresh Revit session, if its
        // signature still checks out (the bridge is still loaded during the swap,
        // so the move waits until now). A bad staging is discarded.
        private static void ApplyPending(string root, string current)
        {
            string staged = Path.Combine(root, "pending", "SolletixRevitBridge.dll");
            if (!File.Exists(staged)) return;
            try
            {
                if (!UpdateSignature.VerifyFile(staged))
                {
                    // An unsigned staging is deleted rather than retried, so it cannot block later
                    // valid updates.
                    File.Delete(staged);
                    if (File.Exists(staged + ".sig")) File.Delete(staged + ".sig");
                    return;
                }
                Directory.CreateDirectory(Path.GetDirectoryName(current));
                // File.Move does not overwrite, so both old files must go first; the DLL moves
                // before its ".sig", and if the second move fails VerifyFile rejects the lone DLL
                // and the install copy is used.
                if (File.Exists(current)) File.Delete(current);
                if (File.Exists(current + ".sig")) File.Delete(current + ".sig");
                File.Move(staged, current);
                File.Move(staged + ".sig", current + ".sig");
            }
            catch { } // locked or half-written staging is retried on the next start
        }

        public Result OnShutdown(UIControlledApplication app)
        {
            // Stop is optional on the bridge and shutdown errors are swallowed so Revit can close
            // normally.
            try { HostType?.GetMethod("Stop")?.Invoke(null, null); }
            catch { }
            return Result.Succeeded;
        }

        internal static Result Call(string method)
        {
            if (HostType == null)
            {
                TaskDialog.Show("SOLLETIX Bridge", "SOLLETIX Bridge did not start: " + LoadError);
                return Result.Failed;
            }
            // Bridge entry points are public static and parameterless; exceptions from reflection
            // are unwrapped so the dialog shows the bridge's own message.
            try { HostType.GetMethod(method).Invoke(null, null); return Result.Succeeded; }
            catch (Exception ex) { TaskDialog.Show("SOLLETIX Bridge", method + " failed: " + ex.GetBaseException().Message); return Result.Failed; }
        }
    }

    [Transaction(TransactionMode.Manual)]
    public class ConnectCmd : IExternalCommand
    {
        public Result Execute(ExternalCommandData data, ref string message, ElementSet elements) { return LoaderApp.Call("Connect"); }
    }

    [Transaction(TransactionMode.ReadOnly)]
    public class StatusCmd : IExternalCommand
    {
        public Result Execute(ExternalCommandData data, ref string message, ElementSet elements)
        {
            if (LoaderApp.HostType == null) { TaskDialog.Show("SOLLETIX Bridge", "SOLLETIX Bridge did not start: " + LoaderApp.LoadError); return Result.Failed; }
            return LoaderApp.Call("Status");
        }
    }

    [Transaction(TransactionMode.ReadOnly)]
    public class DisconnectCmd : IExternalCommand
    {
        public Result Execute(ExternalCommandData data, ref string message, ElementSet elements) { return LoaderApp.Call("Disconnect"); }
    }
}
