// Replacement for Spring.NET (Spring.Core, not served on NuGet), holding only the members this
// program calls: ContextRegistry.GetContext() and ContextRegistry.Clear(). The context is read from
// the `spring/context` section of the program's configuration file; each <object> it names is
// created and its <property> values are set (static properties included), converted from their
// string form to the property type.
using System;
using System.Configuration;

namespace Spring.Context.Support
{
    public class ContextRegistry
    {
        private const string ContextSectionName = "spring/context";
        private static readonly object syncRoot = new object();
        private static IApplicationContext rootContext;

        /// <summary>Returns the root context, creating it from the `spring/context` section on first use.</summary>
        public static IApplicationContext GetContext()
        {
            lock (syncRoot)
            {
                if (rootContext == null)
                {
                    rootContext = ConfigurationManager.GetSection(ContextSectionName) as IApplicationContext;
                    if (rootContext == null)
                    {
                        // Spring.NET throws ApplicationContextException here; this stub throws
                        // InvalidOperationException.
                        throw new InvalidOperationException("No context registered. Use the '" + ContextSectionName + "' section from your configuration file.");
                    }
                }
                return rootContext;
            }
        }

        /// <summary>Removes the root context; the next GetContext() reads the configuration again.</summary>
        public static void Clear()
        {
            lock (syncRoot)
            {
                (rootContext as IDisposable)?.Dispose();
                rootContext = null;
                ConfigurationManager.RefreshSection(ContextSectionName);
            }
        }
    }
}
