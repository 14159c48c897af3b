using System;
using System.Collections.Generic;
using System.Linq;
using VallaLio.Business.Membership.Service.UserManagement;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.ExceptionHandling;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CampaignContext;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeContext;
using VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext;
using VallaLio.Solution.SmartLoyalty.Service.CampaignContext;
using Xunit;

namespace VallaLio.Solution.SmartLoyalty.Tests
{
    [Collection("Database")]
    public class CampaignTests
    {
        // The codes are registered in the valid campaign that comes first by name: this one.
        private const string CodesCampaign = "0 Campaña de códigos";

        private readonly Database database;
        private readonly InMemoryUserManagementService users = new InMemoryUserManagementService();

        public CampaignTests(Database database)
        {
            this.database = database;
        }

        /// <summary>The campaign in force for promotional codes, created once a run, with the codes given.</summary>
        private static Campaign CodesCampaignWith(DataContext context, params string[] codes)
        {
            var service = new CampaignService(context);
            var campaign = service.QueryCampaign(1, 1, new List<SortInfo>(), new FilterInfo { Spec = "Name", Value = CodesCampaign }).FirstOrDefault()
                ?? service.AddCampaign(new CampaignDto
                {
                    Name = CodesCampaign, Description = "Códigos de bienvenida", CreatedDate = DateTimeOffset.UtcNow,
                    ActivatedDate = DateTimeOffset.UtcNow, ValidSince = DateTimeOffset.UtcNow.AddDays(-2), ValidTo = DateTimeOffset.UtcNow.AddDays(10)
                });
            foreach (var code in codes)
                context.GetView<PromotionalCode, int>().Add(new PromotionalCode { CampaignId = campaign.Id, Code = code });
            context.ApplyChanges();
            return campaign;
        }

        [Fact]
        public void CampaignWithCodesIsCreatedACodeValidatedReservedAndLookedUp()
        {
            using (var context = database.NewContext())
            {
                var service = new CampaignService(context);
                var campaign = CodesCampaignWith(context, "BIENVENIDA-C1", "VERANO-C1");
                Assert.True(service.ValidatePromotionalCode(campaign.Id, "bienvenida-c1"));
                Assert.True(service.ValidatePromotionalCode(campaign.Id, "BIENVENIDA-C1", "DNI", "35100100"));
                Assert.True(service.ValidatePromotionalCode(campaign.Id, "DNI", "35100100"));

                var reserved = service.AddCampaignPromotionalCode(new CampaignPromotionalCodeDto
                {
                    PromotionalCode = new PromotionalCodeDto { Code = "bienvenida-c1" }, UidCode = "DNI", UidSerie = "35100100"
                });
                Assert.Null(reserved.CustomerId);
                Assert.Equal(campaign.Id, reserved.PromotionalCode.CampaignId);
            }
            using (var context = database.NewContext())
            {
                var service = new CampaignService(context);
                var campaign = CodesCampaignWith(context);
                Assert.Equal("BIENVENIDA-C1", service.GetPromotionalCode("DNI", "35100100"));
                Assert.Equal("BIENVENIDA-C1", service.ValidateReservePromotionalCode("BIENVENIDA-C1", "DNI", "35100100").Code);
                Assert.Null(service.ValidateReservePromotionalCode("VERANO-C1", "DNI", "35100100"));
                var code = service.GetPromotionalCode("verano-c1");
                Assert.Equal(code.Id, service.GetPromotionalCode(campaign.Id, "VERANO-C1").Id);
                var use = service.GetCampaignPromotionalCode(campaign.Id, "dni", "35100100");
                Assert.Equal(use.Id, service.GetCampaignPromotionalCodeByPromotionalCodeId(use.PromotionalCodeId).Id);
                var dto = use.AdaptToCampaignPromotionalCodeDto();
                Assert.Equal(CodesCampaign, dto.PromotionalCode.Campaign.Name);
                Assert.Null(dto.Customer);
                Assert.Equal(CodesCampaign, service.GetCampaign(campaign.Id).AdaptToCampaignDto().Name);
            }
        }

        [Fact]
        public void PromotionalCodeBonusIsGrantedToTheNewlyRegisteredCustomer()
        {
            Guid customerId;
            using (var context = database.NewContext())
            {
                var campaign = CodesCampaignWith(context, "AMIGO-C2");
                new CampaignService(context).AddCampaignPromotionalCode(new CampaignPromotionalCodeDto
                {
                    PromotionalCode = new PromotionalCodeDto { Code = "AMIGO-C2" }, UidCode = "DNI", UidSerie = "35200200"
                });
                customerId = ExchangeTests.NewCustomerWithPoints(context, users, "C2", "35200200", 20).Id;
            }
            using (var context = database.NewContext())
            {
                var campaign = CodesCampaignWith(context);
                Assert.True(new CampaignService(context).AddBenefit(campaign.Id, customerId, "DNI", "35200200", 100, "Bono amigo"));
            }
            using (var context = database.NewContext())
            {
                var customer = new CustomerService(context).GetCustomer(customerId);
                Assert.Equal(20 + 100, customer.Points);
                Assert.Equal(CodeConst.EventType.BonusByCampaignPromotionalCode.Description, customer.PointsLog.Single(p => p.EventTypeCode == CodeConst.EventType.BonusByCampaignPromotionalCode.Code).Note);
                Assert.Equal(customerId, new CampaignService(context).GetCampaignPromotionalCode(CodesCampaignWith(context).Id, "DNI", "35200200").CustomerId);
            }
        }
    }
}
