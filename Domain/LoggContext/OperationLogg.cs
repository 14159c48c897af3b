using System;
using VallaLio.Seed.NLayer.Domain;
using System.ComponentModel.DataAnnotations;

namespace VallaLio.Solution.SmartLoyalty.Domain.LoggContext
{
    /// <summary>
    /// Represents a operation logg for any entity in system
    /// </summary>
    public class OperationLogg : EntityAutoInc
    {
        /// <summary>
        /// Get user ID reference
        /// </summary>
        public Guid? UserId { get; set; }

        /// <summary>
        /// The date and time of the operation sequence 
        /// </summary>
        public DateTimeOffset OperationDate { get; set; }

        /// <summary>
        /// The operation code operation
        /// </summary>
        [Required(ErrorMessage = "Logg: The operation code is required.")]
        public string OperationCode { get; set; }

        /// <summary>
        /// The operation detail operation
        /// </summary>
        [Required(ErrorMessage = "Logg: The operation detail is required.")]
        public string OperationDetail { get; set; }
    
    }

}
