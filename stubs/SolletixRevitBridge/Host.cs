// Stand-in for SolletixRevitBridge.dll: the real bridge ships separately, signed with the maker's key,
// and talks to the SOLLETIX sign-in service, which is not rebuilt. This one only keeps a device token
// in a file under the per-version folder that the loader hands to Start.
using System;
using System.IO;
using Autodesk.Revit.UI;

namespace SolletixRevitBridge
{
    public static class Host
    {
        private static string root;

        private static string TokenPath { get { return Path.Combine(root, "device.token"); } }

        public static string Start(UIControlledApplication app, string root)
        {
            Host.root = root;
            return null;
        }

        public static void Connect()
        {
            Console.WriteLine("Pairing code:");
            string code = (Console.ReadLine() ?? "").Trim();
            if (code.Length == 0) throw new InvalidOperationException("No pairing code was entered.");
            File.WriteAllText(TokenPath, code + ":" + Guid.NewGuid().ToString("N"));
            TaskDialog.Show("SOLLETIX Bridge", "Connected with pairing code " + code + "; device token stored in " + TokenPath);
        }

        public static void Status()
        {
            TaskDialog.Show("SOLLETIX Bridge", (File.Exists(TokenPath) ? "Connected" : "Not connected")
                + "; bridge version " + typeof(Host).Assembly.GetName().Version
                + (File.Exists(Path.Combine(root, "pending", "SolletixRevitBridge.dll")) ? "; an update waits for the next start" : "; no update waiting"));
        }

        public static void Disconnect()
        {
            File.Delete(TokenPath);
            TaskDialog.Show("SOLLETIX Bridge", "Disconnected; device token removed.");
        }
    }
}
