using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("Opto32.Tests")]
