/*
 * Finds or creates Staff entities through the shared data context. It reuses PersonService so that
 * each staff member is tied to a person found or created from the DTO's identification.
 */
using System;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.PersonContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Domain.StaffContext
{
    internal class StaffService
    {
        private readonly IDataContext context;

        public StaffService(IDataContext context)
        {
            this.context = context;
        }

        private IDataView<Staff, Guid> ViewStaff
        {
            get { return this.context.GetView<Staff, Guid>(); }
        }

        public Staff GetStaff(Guid id)
        {
            return ViewStaff.Get(id);
        }

        /// <summary>
        /// The staff member of the person with the given identification, or a new one (not yet persisted)
        /// </summary>
        public Staff GetOrNewStaff(StaffDto staffInfo)
        {
            // The staff lookup uses the person's Id because Staff shares its identity with its
            // person. A person created just now already carries a generated Id.
            var person = new PersonService(this.context).GetOrNewPerson(staffInfo.Person);
            var staff = GetStaff(person.Id);
            if (staff != null)
                return staff;

            // A new staff member takes the person's Id and reference and is only added to the
            // view, not saved.
            staff = new Staff { Id = person.Id, Person = person };
            ViewStaff.Add(staff);
            return staff;
        }

        public void UpdateStaff(StaffDto staffInfo, Staff staff)
        {
            // Only the person data changes here. staff.Person must be loaded, because UpdatePerson
            // writes into it directly.
            new PersonService(this.context).UpdatePerson(staffInfo.Person, staff.Person);
        }
    }
}
