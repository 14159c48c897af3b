/*
 * Holds one logged operation: who ran it and when, its code, and the XML detail text that
 * LoggService builds. The code and the detail are required.
 */
using System;
using System.ComponentModel.DataAnnotations;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.LoyaltyApplication.Domain.LoggContext
{
    public class OperationLogg : EntityAutoInc
    {
        public Guid? UserId { get; set; }
        public DateTimeOffset OperationDate { get; set; }

        [Required(ErrorMessage = "Logg: The operation code is required.")]
        public string OperationCode { get; set; }

        [Required(ErrorMessage = "Logg: The operation detail is required.")]

        public string OperationDetail { get; set; }
    }
}
