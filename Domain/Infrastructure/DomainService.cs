namespace VallaLio.Solution.SmartLoyalty.Domain.Infrastructure
{
    using VallaLio.Seed.NLayer.Data;
    /// <summary>
    /// Clase base para los servicios de dominio necesitan acceso a datos, contine objeto de acceso al Contexto de datos
    /// </summary>
    public abstract class DomainService
    {
        /// <summary>
        /// Contructor de la clase a partir del contexto de datos
        /// </summary>
        /// <param name="context"></param>
        protected DomainService(IDataContext context)
        {
            // The setter is private, so this constructor is the only place Context is assigned.
            // Subclasses can read it but not replace it.
            Context = context;
        }

        /// <summary>
        /// Contexto de datos
        /// </summary>
        public IDataContext Context
        {
            get;
            private set;
        }
    }
}
