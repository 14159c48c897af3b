using System;
using System.Linq;
using Microsoft.EntityFrameworkCore;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.PersonContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class SchemaTests
    {
        private readonly Database database;

        public SchemaTests(Database database)
        {
            this.database = database;
        }

        [Fact]
        public void SchemaHoldsEveryEntityAndAnEntityRoundTripsThroughAView()
        {
            var personId = Guid.NewGuid();
            using (var context = database.NewContext())
            {
                Assert.Contains(context.Model.GetEntityTypes(), t => t.GetTableName() == "BranchOffice");
                var group = new FranchiseGroup { Code = "FG1", Name = "Group", CreatedDate = DateTimeOffset.Now };
                group.GenerateNewIdentity();
                var office = new BranchOffice { Code = "BO1", Name = "Office", FranchiseGroup = group, CreatedDate = DateTimeOffset.Now };
                office.GenerateNewIdentity();
                context.GetView<BranchOffice, Guid>().Add(office);
                var person = new Person { Id = personId, UidCode = "DNI", UidSerie = "30111222", FirstName = "Ana", LastName = "Paz", BirthDate = new DateTime(1990, 5, 1) };
                context.GetView<Customer, Guid>().Add(new Customer { Id = personId, Person = person, CreatedDate = DateTimeOffset.Now, FormDate = DateTime.Today, RegisterBy = office });
                context.ApplyChanges(false);
            }
            using (var context = database.NewContext())
            {
                var customer = context.GetView<Customer, Guid>().Get(personId);
                Assert.Equal("Paz", customer.Person.LastName);
                Assert.Equal(new DateTime(1990, 5, 1), customer.Person.BirthDate);
                Assert.Equal("FG1", customer.RegisterBy.FranchiseGroup.Code);
            }
        }
    }
}
