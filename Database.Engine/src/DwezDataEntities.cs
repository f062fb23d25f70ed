/*
 * An Entity Framework context over the model's tables, with one DbSet for each entity class. Both
 * constructors pass their argument straight to DbContext. OnModelCreating refuses to build a model
 * from code, so the context depends on a model mapping supplied to Entity Framework instead of
 * code-first conventions.
 */
namespace Database.Engine.Model
{
    using System.Data.Entity;
    using System.Data.Entity.Infrastructure;
    
    public class DwezDataEntities : DbContext
    {
        /// <summary>
        /// Reads the connection string named DwezDataEntities from the application configuration.
        /// </summary>
        public DwezDataEntities()
            : base("name=DwezDataEntities")
        {
        }

        /// <summary>
        /// Accepts either a full connection string or a "name=..." reference, as DbContext does.
        /// </summary>
        public DwezDataEntities(string connectionString)
            : base(connectionString)
        {
        }
    
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            // Throwing here stops Entity Framework from inferring a model by convention, so the
            // context works only with a supplied model mapping.
            throw new UnintentionalCodeFirstException();
        }
    
        public virtual DbSet<AnalogOutputParameterRelationship> AnalogOutputParameterRelationships { get; set; }
        public virtual DbSet<AnalogOutput> AnalogOutputs { get; set; }
        public virtual DbSet<BitParameterInfo> BitParameterInfos { get; set; }
        public virtual DbSet<BitParameterSelectValue> BitParameterSelectValues { get; set; }
        public virtual DbSet<BlockPairGroup> BlockPairGroups { get; set; }
        public virtual DbSet<BlockParameterRelationship> BlockParameterRelationships { get; set; }
        public virtual DbSet<Block> Blocks { get; set; }
        public virtual DbSet<BlockSubTab> BlockSubTabs { get; set; }
        public virtual DbSet<BlockTab> BlockTabs { get; set; }
        public virtual DbSet<Language> Languages { get; set; }
        public virtual DbSet<Parameter> Parameters { get; set; }
        public virtual DbSet<Port> Ports { get; set; }
        public virtual DbSet<PortType> PortTypes { get; set; }
        public virtual DbSet<ScanTimeConnectionLimit> ScanTimeConnectionLimits { get; set; }
        public virtual DbSet<SpecialConnectionInfo> SpecialConnectionInfoes { get; set; }
        public virtual DbSet<SpecialConnectionInfoType> SpecialConnectionInfoTypes { get; set; }
        public virtual DbSet<SpecialParameterStatus> SpecialParameterStatuses { get; set; }
        public virtual DbSet<SystemIdentification> SystemIdentifications { get; set; }
        public virtual DbSet<TextResourceKey> TextResourceKeys { get; set; }
        public virtual DbSet<TextResourceValue> TextResourceValues { get; set; }
    }
}
