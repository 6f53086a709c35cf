using System.Reflection;

[assembly: AssemblyVersion(NORNERIO.Wwise.Version.AssemblyVersion)]
[assembly: AssemblyFileVersion(NORNERIO.Wwise.Version.AssemblyVersion)]
[assembly: AssemblyCopyright(NORNERIO.Wwise.Version.CopyrightNotice)]
[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("MigrationLib.Tests")]
