// Stand-in for Revit's API, which no registry serves: only the members the loader calls. Revit itself
// is not rebuilt. The ribbon calls keep what they create so that the host stand-in (stubs/Revit) and
// the tests can list the buttons and press them; TaskDialog writes to standard output.
using System;
using System.Collections.Generic;
using Autodesk.Revit.DB;

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { }
    }
}

namespace Autodesk.Revit.DB
{
    public class ElementSet { }
}

namespace Autodesk.Revit.UI
{
    public enum Result { Succeeded, Failed }

    public interface IExternalApplication
    {
        Result OnStartup(UIControlledApplication application);
        Result OnShutdown(UIControlledApplication application);
    }

    public interface IExternalCommand
    {
        Result Execute(ExternalCommandData commandData, ref string message, ElementSet elements);
    }

    public class ExternalCommandData { }

    public class ControlledApplication
    {
        public string VersionNumber { get; set; }
    }

    public class UIControlledApplication
    {
        public ControlledApplication ControlledApplication { get; } = new ControlledApplication();
        public List<string> Tabs { get; } = new List<string>();
        public List<RibbonPanel> Panels { get; } = new List<RibbonPanel>();

        public UIControlledApplication(string versionNumber) { ControlledApplication.VersionNumber = versionNumber; }

        public void CreateRibbonTab(string tabName)
        {
            if (Tabs.Contains(tabName)) throw new InvalidOperationException("The tab " + tabName + " already exists.");
            Tabs.Add(tabName);
        }

        public RibbonPanel CreateRibbonPanel(string tabName, string panelName)
        {
            RibbonPanel panel = new RibbonPanel { Tab = tabName, Name = panelName };
            Panels.Add(panel);
            return panel;
        }
    }

    public class RibbonPanel
    {
        public string Tab { get; set; }
        public string Name { get; set; }
        public List<PushButtonData> Items { get; } = new List<PushButtonData>();

        /// <summary>
        /// Revit's AddItem returns the created RibbonItem; this one returns nothing and only
        /// records the data.
        /// </summary>
        public void AddItem(PushButtonData item) { Items.Add(item); }
    }

    public class PushButtonData
    {
        public string Name { get; }
        public string AssemblyName { get; }
        public string ClassName { get; }
        public string ToolTip { get; set; }

        /// <summary>
        /// The text argument is dropped here, unlike Revit's PushButtonData, which keeps it as the
        /// button's caption.
        /// </summary>
        public PushButtonData(string name, string text, string assemblyName, string className)
        {
            Name = name;
            AssemblyName = assemblyName;
            ClassName = className;
        }
    }

    public static class TaskDialog
    {
        public static void Show(string title, string mainInstruction) { Console.WriteLine("[" + title + "] " + mainInstruction); }
    }
}
