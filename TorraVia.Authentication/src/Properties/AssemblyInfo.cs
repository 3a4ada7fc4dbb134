using System.Runtime.CompilerServices;

// The tests reach the internal query encryption and licence processing.
[assembly: InternalsVisibleTo("TorraVia.Tests")]
