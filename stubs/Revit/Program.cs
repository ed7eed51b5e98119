// Stand-in for Revit, the CAD host program, which is not rebuilt: it does Revit's part for one add-in.
// Usage: Revit <manifest.addin> [button name ...]. It starts the add-in named in the manifest, lists
// its ribbon buttons, presses the named ones in order and shuts the add-in down.
using System;
using System.IO;
using System.Linq;
using System.Runtime.Loader;
using System.Xml.Linq;
using Autodesk.Revit.DB;
using Autodesk.Revit.UI;

XElement addIn = XDocument.Load(args[0]).Root.Element("AddIn");
string assembly = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(args[0])), (string)addIn.Element("Assembly"));
IExternalApplication application = (IExternalApplication)AssemblyLoadContext.Default
    .LoadFromAssemblyPath(assembly).CreateInstance((string)addIn.Element("FullClassName"));
UIControlledApplication app = new UIControlledApplication("2025");

Console.WriteLine("OnStartup: " + application.OnStartup(app));
foreach (RibbonPanel panel in app.Panels)
    foreach (PushButtonData button in panel.Items)
        Console.WriteLine(panel.Tab + " > " + panel.Name + " > " + button.Name + ": " + button.ClassName);

foreach (string name in args.Skip(1))
{
    PushButtonData button = app.Panels.SelectMany(p => p.Items).First(b => b.Name == name);
    IExternalCommand command = (IExternalCommand)AssemblyLoadContext.Default
        .LoadFromAssemblyPath(button.AssemblyName).CreateInstance(button.ClassName);
    string message = "";
    Console.WriteLine(name + ": " + command.Execute(new ExternalCommandData(), ref message, new ElementSet()));
}
Console.WriteLine("OnShutdown: " + application.OnShutdown(app));
