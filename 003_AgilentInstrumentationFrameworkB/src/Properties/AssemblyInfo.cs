using System.Runtime.CompilerServices;

// The test project reaches the application's internal classes (CoreIntergration, UserManagement).
[assembly: InternalsVisibleTo("CommonCompactTestProject")]
