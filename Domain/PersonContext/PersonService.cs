/*
 * Finds or creates Person entities from PersonDto data and copies DTO data into existing ones, all
 * through one shared IDataContext. GetOrNewPerson searches by the identification pair and, when
 * nothing matches, builds a new person, fills it through UpdatePerson and adds it to the view.
 * UpdatePerson hands the address to a LocationService on the same context and merges phones by
 * their ids.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Domain.LocationContext;
using VallaLio.Solution.SmartLoyalty.Domain.PhoneContext;
using VallaLio.Solution.SmartLoyalty.Service.BaseDto;

namespace VallaLio.Solution.SmartLoyalty.Domain.PersonContext
{
    internal class PersonService
    {
        private readonly IDataContext context;

        public PersonService(IDataContext context)
        {
            this.context = context;
        }

        private IDataView<Person, Guid> ViewPerson
        {
            get { return this.context.GetView<Person, Guid>(); }
        }

        /// <summary>
        /// The person with the given identification, or a new one (not yet persisted) made from its data
        /// </summary>
        public Person GetOrNewPerson(PersonDto personInfo)
        {
            // Both identification fields must match, compared with invariant culture and ignoring
            // case. If several persons share the pair, the first returned wins.
            var person = ViewPerson.Query(p => p.UidCode.Equals(personInfo.UidCode, StringComparison.InvariantCultureIgnoreCase)
                                            && p.UidSerie.Equals(personInfo.UidSerie, StringComparison.InvariantCultureIgnoreCase))
                                   .FirstOrDefault();
            if (person != null)
                return person;

            // Phones starts as an empty list because UpdatePerson searches and appends to it.
            person = new Person { Phones = new List<PersonPhone>() };
            // The Guid is generated before the entity reaches the view, so callers such as
            // StaffService can use person.Id right away.
            person.GenerateNewIdentity();
            UpdatePerson(personInfo, person);
            ViewPerson.Add(person);
            return person;
        }

        /// <summary>
        /// Copies the person's data, address and phones into the entity
        /// </summary>
        public void UpdatePerson(PersonDto personInfo, Person person)
        {
            person.UidCode = personInfo.UidCode;
            person.UidSerie = personInfo.UidSerie;
            person.FirstName = personInfo.FirstName;
            person.LastName = personInfo.LastName;
            person.Email = personInfo.Email;
            person.BirthDate = personInfo.BirthDate;
            person.GenderCode = personInfo.GenderCode;
            // The address becomes whatever LocationService returns for the DTO address and the
            // current one, which may be the same object or a new one.
            person.Address = new LocationService(this.context).UpdateOrNewAddress(personInfo.Address, person.Address);

            // A null phone list leaves the existing phones as they are, and phones absent from the
            // DTO are never removed.
            foreach (var phoneInfo in personInfo.Phones ?? new List<PhoneDto>())
            {
                // A DTO phone matches an existing one only by a nonzero Id, so every phone with Id
                // 0 is added as new. For example, DTO phones with ids 5 and 0 update phone 5 in
                // place and append the other.
                var phone = person.Phones.FirstOrDefault(p => p.Id == phoneInfo.Id && p.Id != 0);
                if (phone == null)
                    person.Phones.Add(phoneInfo.AdaptTo<PersonPhone>());
                else
                    phoneInfo.AdaptToPhone(phone);
            }
        }
    }
}
