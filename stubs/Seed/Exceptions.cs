// Stand-in for the maker's framework (VallaLio.Seed.NLayer.ExceptionHandling): the exceptions the services throw.
using System;

namespace VallaLio.Seed.NLayer.ExceptionHandling
{
    /// <summary>A business rule was broken; Code names the rule.</summary>
    public class BusinessRulesException : Exception
    {
        public BusinessRulesException(string message, string code) : base(message) { Code = code; }
        public string Code { get; private set; }
    }

    /// <summary>A resource the service depends on (the database) failed.</summary>
    public class DistributedServiceException : Exception
    {
        public DistributedServiceException(string message, string code, Exception innerException = null)
            : base(message, innerException) { Code = code; }
        public string Code { get; private set; }
    }
}
