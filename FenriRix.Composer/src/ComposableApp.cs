/*
 * Supplies MEF composition with an AggregateCatalog by overriding the base application's catalog
 * hook, so parts come from this assembly and six engine assemblies.
 */
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using Ixbeza.App;

namespace FenriRix.Composer
{
    public abstract class ComposableApp : IxbezaApp
    {
        protected ComposableApp(System.Guid guid) : base(guid)
        {
        }

        protected override System.ComponentModel.Composition.Hosting.AggregateCatalog GetCatalogs()
        {
            // GetExecutingAssembly yields the assembly holding this method, not a derived app's
            // assembly. Each engine type serves only to locate its assembly, and a new catalog is
            // built per call.
            return new AggregateCatalog
            {
                Catalogs =
                {
                    new AssemblyCatalog(Assembly.GetExecutingAssembly()),
                    new AssemblyCatalog(typeof(Database.Engine.DatabaseEngine).Assembly),
                    new AssemblyCatalog(typeof(Parameter.Engine.ParameterEngine).Assembly),
                    new AssemblyCatalog(typeof(Communication.Engine.CommunicationEngine).Assembly),
                    new AssemblyCatalog(typeof(DriveState.Engine.DriveStateEngine).Assembly),
                    new AssemblyCatalog(typeof(Compilation.Engine.CompilationEngine).Assembly),
                    new AssemblyCatalog(typeof(Update.Engine.UpdateEngine).Assembly),
                }
            };
        }
    }
}
