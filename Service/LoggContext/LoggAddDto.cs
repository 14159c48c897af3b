using System;
using System.Collections.Generic;

namespace VallaLio.Solution.SmartLoyalty.Service.LoggContext
{
    /// <summary>
    /// Data of an operation to record in the logg
    /// </summary>
    public class LoggAddDto
    {
        public string OperationCode { get; set; }
        public string OperationNote { get; set; }
        /// <summary>
        /// Nullable, so an entry can be recorded without a user; Data is null until set.
        /// </summary>
        public Guid? UserId { get; set; }
        public IDictionary<string, string> Data { get; set; }
    }
}
