using System.Runtime.CompilerServices;

// The tests swap the licence invokers of VMxFlexLmLicenseHandler (internal setters).
[assembly: InternalsVisibleTo("Middleware.Tests")]
