using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using FenriRix.Base;
using Xunit;

namespace FenriRix.Tests
{
    public class ComposerTests
    {
        /// <summary>
        /// In place of the program's OutputConsole, which the program composes as a part: it imports ProgrammingViewModel,
        /// whose fields are WPF types (PresentationFramework), so Mono can't load the part it imports.
        /// </summary>
        public class TestOutputConsole : IOutputConsole
        {
            public void Print(string text) { }
            public void Clear() { }
        }

        public class EngineConsumer
        {
            [Import] public IDatabaseEngine Database { get; set; }
            [Import] public IParameterEngine Parameter { get; set; }
            [Import] public ICommunicationEngine Communication { get; set; }
            [Import] public IDriveStateEngine DriveState { get; set; }
            [Import] public ICompilationEngine Compilation { get; set; }
            [Import] public IUpdateEngine Update { get; set; }
            [Import] public IOutputConsole Console { get; set; }
        }

        private static object Imported(object part, string property) =>
            part.GetType().GetProperty(property, BindingFlags.Instance | BindingFlags.NonPublic).GetValue(part);

        [Fact]
        public void EveryEngineIsComposedWithItsOwnImportsSatisfied()
        {
            // The engine assemblies of ComposableApp.GetCatalogs, found through the same types
            // (ComposableApp itself is a WPF Application, which Mono can't load).
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(typeof(Database.Engine.DatabaseEngine).Assembly),
                new AssemblyCatalog(typeof(Parameter.Engine.ParameterEngine).Assembly),
                new AssemblyCatalog(typeof(Communication.Engine.CommunicationEngine).Assembly),
                new AssemblyCatalog(typeof(DriveState.Engine.DriveStateEngine).Assembly),
                new AssemblyCatalog(typeof(Compilation.Engine.CompilationEngine).Assembly),
                new AssemblyCatalog(typeof(Update.Engine.UpdateEngine).Assembly),
                new TypeCatalog(typeof(TestOutputConsole)));
            var consumer = new EngineConsumer();
            new CompositionContainer(catalog, CompositionOptions.DisableSilentRejection).ComposeParts(consumer);

            Assert.IsType<Database.Engine.DatabaseEngine>(consumer.Database);
            Assert.IsType<Parameter.Engine.ParameterEngine>(consumer.Parameter);
            Assert.IsType<Communication.Engine.CommunicationEngine>(consumer.Communication);
            Assert.IsType<DriveState.Engine.DriveStateEngine>(consumer.DriveState);
            Assert.IsType<Compilation.Engine.CompilationEngine>(consumer.Compilation);
            Assert.IsType<Update.Engine.UpdateEngine>(consumer.Update);

            Assert.Same(consumer.Parameter, Imported(consumer.DriveState, "ParameterEngine"));
            Assert.Same(consumer.Communication, Imported(consumer.DriveState, "CommunicationEngine"));
            Assert.Same(consumer.Console, Imported(consumer.DriveState, "OutputConsole"));
        }
    }
}
