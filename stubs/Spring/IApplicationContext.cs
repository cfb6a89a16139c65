// Replacement for Spring.NET (Spring.Core, not served on NuGet): the application context type that
// ContextRegistry.GetContext() returns. This program uses no member of it.
namespace Spring.Context
{
    public interface IApplicationContext
    {
    }
}
