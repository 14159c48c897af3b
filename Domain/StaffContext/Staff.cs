using System.ComponentModel.DataAnnotations.Schema;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.GroupContext;
using VallaLio.Solution.SmartLoyalty.Domain.PersonContext;

namespace VallaLio.Solution.SmartLoyalty.Domain.StaffContext
{
    /// <summary>
    /// Represents a staff member; it shares its identity with its person.
    /// </summary>
    public class Staff : EntityGuid
    {
        /// <summary>
        /// Id is both this staff's key and the foreign key to its person, so each person has at
        /// most one staff record.
        /// </summary>
        [ForeignKey("Id")]
        public virtual Person Person { get; set; }
        public virtual GroupStaff GroupStaff { get; set; }
    }
}
