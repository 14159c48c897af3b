/*
 * Builds loyalty report results by running numbered, parameterized queries through the data
 * context and turning their rows into DTOs and report objects. Date ranges become half-open
 * windows: the end date moves to midnight of the following day, so the whole last day is included.
 * GetReportResults joins several aggregate rows and converts point totals into kilograms using an
 * exchange index read over a 60-day window ending at the end date. GetReport001 pairs branch
 * office dimensions from FranchiseService with per-branch measures, and records the input dates
 * and overall totals as string pairs.
 */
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
		/// <summary>
		/// The data context goes to the base class, and the Context used by every query below reads
		/// from it.
		/// </summary>
		public ReportService(
			IDataContext context)
			: base(context)
		{
		}

		/// <summary>
		/// Asks Context for the view on each access; nothing is kept in a field.
		/// </summary>
		private IDataView<CustomerPointsLog, int> ViewCustomerPointsLog
		{
			get
			{
				return Context.GetView<CustomerPointsLog, int>();
			}
		}

		/// <summary>
		/// Like the points-log view, this is requested from Context on every read.
		/// </summary>
		private IDataView<Customer, Guid> ViewCustomer
		{
			get
			{
				return Context.GetView<Customer, Guid>();
			}
		}

		/// <summary>
		/// Counts customers per branch office of one franchise group. The region argument is passed
		/// as null, and limitSale is forwarded unchanged, defaulting to 0.
		/// </summary>
		public IEnumerable<Result030> QueryReportCountCustomerByBranchOffice(Guid franchiseGroupId, DateTime? sinceDate, DateTime? toDate, int? limitSale = 0)
		{
			// An end of day D at 15:30 becomes day D+1 at 00:00, used as an exclusive bound.
			// sinceDate is passed without truncation, so its time of day still applies.
			DateTime? toDateExclusive = (toDate == null ? null : new DateTime?(toDate.Value.AddDays(1d).Date));
			return Context.ExecuteQuery<Result030, Query030>(sinceDate, toDateExclusive, franchiseGroupId, null, limitSale);
		}

		public ReportCountCustomerByStatusDto QueryReportCountCustomerByStatus()
		{
			// Only the first row is used. When the query yields no row, a DTO with default counts
			// is returned instead of null.
			Result024 result024 = Context.ExecuteQuery<Result024, Query024>().FirstOrDefault();

			if (result024 == null)
			{
				return new ReportCountCustomerByStatusDto();
			}

			return new ReportCountCustomerByStatusDto()
			                                                                {
				                                                                CountCardPending = result024.CountCardPending,
				                                                                CountCustomer = result024.CountCustomer,
				                                                                CountCustomerPending = result024.CountCustomerPending,
			                                                                };
		}

		public IEnumerable<Result036> QueryReportCountCustomersAndPendingCustomers()
		{
			return Context.ExecuteQuery<Result036, Query036>();
		}

		public IEnumerable<Result037> QueryReportCardsIndicator()
		{
			// ToList runs the query and materializes its rows before they are returned.
			return Context.ExecuteQuery<Result037, Query037>().ToList();
		}


		public ReportResultsDto GetReportResults(DateTime? sinceDate, DateTime? toDate)
		{
			// The start is cut to midnight, so the whole first day counts, unlike the per-branch
			// count methods.
			DateTime? sinceDay = sinceDate == null ? null : new DateTime?(sinceDate.Value.Date);
			DateTime? toDateExclusive = toDate == null ? null : new DateTime?(toDate.Value.Date.AddDays(1d));
			// The exchange index window starts 60 days before the end date's day, or before
			// today's UTC date when no end date is given. It still ends at toDateExclusive, which
			// may be null.
			DateTime? indexSinceDate = toDate == null ? DateTime.UtcNow.Date.AddDays(-60) : toDate.Value.Date.AddDays(-60);

			// Eight aggregate queries each give at most one row. They share the same window,
			// except the index query, which uses the 60-day start.
			Result027 sumCustomerTypeSalePoint = Context.ExecuteQuery<Result027, Query027B>(sinceDay, toDateExclusive).FirstOrDefault();
			Result027 sumCustomerTypeGiftPoint = Context.ExecuteQuery<Result027, Query027C>(sinceDay, toDateExclusive).FirstOrDefault();
			Result027 sumBranchOfficeIdExchange = Context.ExecuteQuery<Result027, Query027D>(sinceDay, toDateExclusive).FirstOrDefault();
			Result027 sumTotalPaybackGift = Context.ExecuteQuery<Result027, Query027E>(sinceDay, toDateExclusive).FirstOrDefault();
			Result027 sumTotalPaybackClub = Context.ExecuteQuery<Result027, Query027F>(sinceDay, toDateExclusive).FirstOrDefault();
			Result027 indexPointExchange = Context.ExecuteQuery<Result027, Query027G>(indexSinceDate, toDateExclusive).FirstOrDefault();
			Result027 sumBranchOfficeIdSale = Context.ExecuteQuery<Result027, Query027H>(sinceDay, toDateExclusive).FirstOrDefault();
			Result027 sumPendingPoints = Context.ExecuteQuery<Result027, Query027A>(sinceDay, toDateExclusive).FirstOrDefault();

			// If any of these six rows is missing, the result is an all-default DTO. The index and
			// pending-points rows are optional and count as 0 when absent.
			if (sumCustomerTypeSalePoint == null || sumCustomerTypeGiftPoint == null || sumTotalPaybackClub == null || sumBranchOfficeIdSale == null || sumTotalPaybackGift == null || sumBranchOfficeIdExchange == null)
			{
				return new ReportResultsDto();
			}

			// Point totals times the index give kilograms, rounded with decimal Math.Round
			// (midpoint to even). For example, 1250 points at 0.4 gives 500, and 2.5 rounds to 2.
			// Without an index row, every point-based kilogram figure becomes 0.
			return new ReportResultsDto()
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
		}

		/// <summary>
		/// Same query as the franchise-group count, but filtered by region, with the franchise
		/// group passed as null. toDate is widened to the next midnight the same way.
		/// </summary>
		public IEnumerable<Result030> QueryReportCountCustomerByFranchise(DateTime? sinceDate, DateTime? toDate, int? regionId, int? limitCountPendingSales = 0)
		{
			DateTime? toDateExclusive = (toDate == null ? null : new DateTime?(toDate.Value.AddDays(1d).Date));
			return Context.ExecuteQuery<Result030, Query030>(sinceDate, toDateExclusive, null, regionId, limitCountPendingSales);
		}

		public Report001 GetReport001(DateTimeOffset sinceDate, DateTimeOffset toDate, int? regionId)
		{
			// Sale and exchange points use the window from the start date's day up to midnight
			// after the end date. Customer counts take only that end bound, with the region
			// filter.
			var salePoints = Context.ExecuteQuery<Result004, Query004>(sinceDate.Date, toDate.AddDays(1d).Date, null, regionId).ToList();
			var exchangePoints = Context.ExecuteQuery<Result005, Query005>(sinceDate.Date, toDate.AddDays(1d).Date, null, regionId).ToList();
			var customerCounts = Context.ExecuteQuery<Result003, Query003>(toDate.AddDays(1d).Date, regionId).ToList();

			var franchiseService = new FranchiseService(this.Context);
			// Keeps branch offices whose AddressId is not null; the service reads through this
			// same context.
			var branchOffices = franchiseService.GetAllBranchOffice().Where(bo => !bo.AddressId.Equals(null)).Distinct();


			// The dimension list is built from branch offices alone. Location, region and state
			// fields are fixed to 0 or null. Each measure is keyed by BranchOfficeId, so the
			// consumer can match it to the dimension rows.
			var report = new Report001()
			             {
				             //Dimensiones
				             Dimensions =
				             {
					             BranchOffice = branchOffices.Select(r => new DimensionBranchOffice()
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
					             CountCustomers = customerCounts.Select(r => new OneDimension<Guid, int>()
					                                                       {
						                                                       Id1 = r.BranchOfficeId,
						                                                       Value = r.CountCustomers
					                                                       }).ToList(),
					             PointsPerSale = salePoints.Select(r => new OneDimension<Guid, int>()
					                                                      {
						                                                      Id1 = r.BranchOfficeId,
						                                                      Value = r.TotalPoints
					                                                      }).ToList(),
					             PointsPerExchange = exchangePoints.Select(r => new OneDimension<Guid, int>()
					                                                          {
						                                                          Id1 = r.BranchOfficeId,
						                                                          Value = r.TotalPoints
					                                                          }).ToList()
				             }
			             };

			// The input dates use DateTimeOffset.ToString(), which follows the current culture,
			// while the totals below use the invariant culture.
			report.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString()));
			report.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString()));

			// Totals are summed from the lists already materialized, so no query runs again; an
			// empty list sums to 0.
			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.CustomerCountTotal.Code, customerCounts.Sum(r => r.CountCustomers).ToString(CultureInfo.InvariantCulture)));
			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SalesPointsTotal.Code, salePoints.Sum(r => r.TotalPoints).ToString(CultureInfo.InvariantCulture)));
			report.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ExchangePointsTotal.Code, exchangePoints.Sum(r => r.TotalPoints).ToString(CultureInfo.InvariantCulture)));

			// The report is returned with its dimensions, measures, input data and result data
			// filled in.
			return report;
		}
	}
}
