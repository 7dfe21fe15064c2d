using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("J3Main.Tests")]
