using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;

// General information about the client assembly. App.Main builds its single-instance name from the Guid, and the
// login sends the file version to the service as client_version.
[assembly: AssemblyTitle("Nordetra")]
[assembly: AssemblyDescription("Document management client")]
[assembly: AssemblyProduct("Nordetra")]
[assembly: AssemblyCopyright("")]
[assembly: ComVisible(false)]
[assembly: Guid("61941c65-dfec-44ed-b02e-b11f262e499a")]

[assembly: ThemeInfo(
    ResourceDictionaryLocation.None,            // no theme-specific resource dictionaries
    ResourceDictionaryLocation.SourceAssembly)] // the generic resource dictionary, if any, is in this assembly

[assembly: AssemblyVersion("1.0.0.0")]
[assembly: AssemblyFileVersion("1.0.0.0")]
