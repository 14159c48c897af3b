using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using VallaLio.Seed.NLayer.Data;
using VallaLio.Seed.NLayer.Domain;
using VallaLio.Solution.SmartLoyalty.Code;
using VallaLio.Solution.SmartLoyalty.Domain.CustomerContext;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Solution.SmartLoyalty.Domain.Infrastructure;
using VallaLio.Solution.SmartLoyalty.Domain.Query;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Measure;
using VallaLio.Solution.SmartLoyalty.Service.ReportContext.Report;
using DimensionBranchOffice = VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension.BranchOffice;

namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
	internal partial class ReportService : DomainService
	{
		public ReportService(
			IDataContext context)
			: base(context)
		{
		}

		private IDataView<CustomerPointsLog, int> ViewCustomerPointsLog
		{
			get
			{
				return Context.GetView<CustomerPointsLog, int>();
			}
		}

		private IDataView<Customer, Guid> ViewCustomer
		{
			get
			{
				return Context.GetView<Customer, Guid>();
			}
		}

		public IEnumerable<Result030> QueryReportCountCustomerByBranchOffice(Guid franchiseGroupId, DateTime? sinceDate, DateTime? toDate, int? limitSale = 0)
		{
			DateTime? toDate2 = (toDate == null ? null : new DateTime?(toDate.Value.AddDays(1d).Date));
			return Context.ExecuteQuery<Result030, Query030>(sinceDate, toDate2, franchiseGroupId, null, limitSale);
		}

		public ReportCountCustomerByStatusDto QueryReportCountCustomerByStatus()
		{
			Result024 result024 = Context.ExecuteQuery<Result024, Query024>().FirstOrDefault();

			if (result024 == null)
			{
				return new ReportCountCustomerByStatusDto();
			}

			ReportCountCustomerByStatusDto reportCountCustomerByStatusDto = new ReportCountCustomerByStatusDto()
			                                                                {
				                                                                CountCardPending = result024.CountCardPending,
				                                                                CountCustomer = result024.CountCustomer,
				                                                                CountCustomerPending = result024.CountCustomerPending,
			                                                                };

			return reportCountCustomerByStatusDto;
		}

		public IEnumerable<Result036> QueryReportCountCustomersAndPendingCustomers()
		{
			var data = Context.ExecuteQuery<Result036, Query036>();
			return data;
		}

		public IEnumerable<Result037> QueryReportCardsIndicator()
		{
			var data = Context.ExecuteQuery<Result037, Query037>().ToList();
			return data;
		}


		public ReportResultsDto GetReportResults(DateTime? sinceDate, DateTime? toDate)
		{
			DateTime? sinceDate2 = sinceDate == null ? null : new DateTime?(sinceDate.Value.Date);
			DateTime? toDate2 = toDate == null ? null : new DateTime?(toDate.Value.Date.AddDays(1d));
			DateTime? toDate4 = toDate == null ? DateTime.UtcNow.Date.AddDays(-60) : toDate.Value.Date.AddDays(-60);

			Result027 sumCustomerTypeSalePoint = Context.ExecuteQuery<Result027, Query027B>(sinceDate2, toDate2).FirstOrDefault();
			Result027 sumCustomerTypeGiftPoint = Context.ExecuteQuery<Result027, Query027C>(sinceDate2, toDate2).FirstOrDefault();
			Result027 sumBranchOfficeIdExchange = Context.ExecuteQuery<Result027, Query027D>(sinceDate2, toDate2).FirstOrDefault();
			Result027 sumTotalPaybackGift = Context.ExecuteQuery<Result027, Query027E>(sinceDate2, toDate2).FirstOrDefault();
			Result027 sumTotalPaybackClub = Context.ExecuteQuery<Result027, Query027F>(sinceDate2, toDate2).FirstOrDefault();
			Result027 indexPointExchange = Context.ExecuteQuery<Result027, Query027G>(toDate4, toDate2).FirstOrDefault();
			Result027 sumBranchOfficeIdSale = Context.ExecuteQuery<Result027, Query027H>(sinceDate2, toDate2).FirstOrDefault();
			Result027 sumPendingPoints = Context.ExecuteQuery<Result027, Query027A>(sinceDate2, toDate2).FirstOrDefault();

			if (sumCustomerTypeSalePoint == null || sumCustomerTypeGiftPoint == null || sumTotalPaybackClub == null || sumBranchOfficeIdSale == null || sumTotalPaybackGift == null || sumBranchOfficeIdExchange == null)
			{
				return new ReportResultsDto();
			}

			var reportResults = new ReportResultsDto()
			                    {
				                    SaleKgs = sumCustomerTypeSalePoint.SaleKgs,
				                    ClubPromoKgs = sumTotalPaybackGift.ClubPromotionKg,
				                    SaleLiabilityKgs = (long)Math.Round(sumCustomerTypeSalePoint.SalePoints * (indexPointExchange == null ? 0m : indexPointExchange.ExchangeOnePointKgs)),
				                    GiftPointsKgs = (long)Math.Round(sumCustomerTypeGiftPoint.GiftPoints * (indexPointExchange == null ? 0m : indexPointExchange.ExchangeOnePointKgs)),
				                    ClubPromoGiftKgs = sumTotalPaybackClub.ClubPromotionKg,
				                    ClubPromoWithPointsInKgs = (long)Math.Round(sumBranchOfficeIdExchange.ClubPromotionPoints * (indexPointExchange == null ? 0m : indexPointExchange.ExchangeOnePointKgs)),
				                    ExchangeKgs = (long)Math.Round(sumBranchOfficeIdSale.ExchangeKgs),
				                    IndexPointExchangeKgs = indexPointExchange == null ? 0m : indexPointExchange.ExchangeOnePointKgs,
				                    PendingPointsKgs = (long)Math.Round(((sumPendingPoints == null ? 0 : sumPendingPoints.PendingPoints))*(indexPointExchange == null ? 0m : indexPointExchange.ExchangeOnePointKgs))
			                    };
			return reportResults;
		}

		public IEnumerable<Result030> QueryReportCountCustomerByFranchise(DateTime? sinceDate, DateTime? toDate, int? regionId, int? limitCountPendingSales = 0)
		{
			DateTime? toDate2 = (toDate == null ? null : new DateTime?(toDate.Value.AddDays(1d).Date));
			return Context.ExecuteQuery<Result030, Query030>(sinceDate, toDate2, null, regionId, limitCountPendingSales);
		}

		public Report001 GetReport001(DateTimeOffset sinceDate, DateTimeOffset toDate, int? regionId)
		{
			var queryResult1 = Context.ExecuteQuery<Result004, Query004>(sinceDate.Date, toDate.AddDays(1d).Date, null, regionId).ToList();
			var queryResult2 = Context.ExecuteQuery<Result005, Query005>(sinceDate.Date, toDate.AddDays(1d).Date, null, regionId).ToList();
			var queryResult3 = Context.ExecuteQuery<Result003, Query003>(toDate.AddDays(1d).Date, regionId).ToList();

			var franchiseService = new FranchiseService(this.Context);
			var branchofficeList = franchiseService.GetAllBranchOffice().Where(bo => !bo.AddressId.Equals(null)).Distinct();


			var report = new Report001()
			             {
				             //Dimensiones
				             Dimensions =
				             {
					             BranchOffice = branchofficeList.Select(r => new DimensionBranchOffice()
					                                                         {
						                                                         BranchOfficeId = r.Id,
						                                                         BranchOfficeName = r.Name,
						                                                         FranchiseGroupName = r.FranchiseGroup.Name,
								                                                 FranchiseGroupId = r.FranchiseGroup.Id,
								                                                 BranchOfficeCode = r.Code,
								                                                 FranchiseGroupCode = r.FranchiseGroup.Code,
						                                                 LocationId = 0,
						                                                 LocationName = null,
						                                                 RegionId = 0,
						                                                 RegionName = null,
						                                                 StateId = 0,
						                                                 StateName = null
					                                                         }).ToList()
				             },
				             //Medidas
				             Measures =
				             {
					             CountCustomers = queryResult3.Select(r => new OneDimension<Guid, int>()
					                                                       {
						                                                       Id1 = r.BranchOfficeId,
						                                                       Value = r.CountCustomers
					                                                       }).ToList(),
					             PointsPerSale = queryResult1.Select(r => new OneDimension<Guid, int>()
					                                                      {
						                                                      Id1 = r.BranchOfficeId,
						                                                      Value = r.TotalPoints
					                                                      }).ToList(),
					             PointsPerExchange = queryResult2.Select(r => new OneDimension<Guid, int>()
					                                                          {
						                                                          Id1 = r.BranchOfficeId,
						                                                          Value = r.TotalPoints
					                                                          }).ToList()
				             }
			             };

			report.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString()));
			report.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString()));

			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotal.Code, queryResult3.Sum(r => r.CountCustomers).ToString(CultureInfo.InvariantCulture)));
			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SalesPointsTotal.Code, queryResult1.Sum(r => r.TotalPoints).ToString(CultureInfo.InvariantCulture)));
			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ExchangePointsTotal.Code, queryResult2.Sum(r => r.TotalPoints).ToString(CultureInfo.InvariantCulture)));

			return report;
		}
	}
}
