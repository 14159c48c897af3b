/*
 * Builds a report of how many times each promotion was used on each sale day. The query gets the
 * date range with its end moved a day later, the franchise group, the region and the client's
 * current UTC offset text. Its rows feed deduplicated day and promotion dimensions, a use-count
 * measure keyed by day id and promotion id, and two totals, and the filters and totals are
 * attached as strings.
 */
namespace VallaLio.Solution.SmartLoyalty.Domain.ReportContext
{
    using Service.ReportContext.Dimension;
    using Service.ReportContext.Measure;
    using Service.ReportContext.Report;
    using Shared.Infrastructure.Common;
    using Solution.SmartLoyalty.Code;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using Solution.SmartLoyalty.Domain.Infrastructure;
    using Solution.SmartLoyalty.Domain.Query;

    internal partial class ReportService : DomainService
    {
        #region Method

        /// <summary>
        /// Obtiene Reporte 018: cantidad de usos de cada promoción por día de venta, filtrado por región y rango de fechas.
        /// </summary>
        public Report018 GetReport018(int? regionId, DateTimeOffset? sinceDate, DateTimeOffset? toDate, Guid? franchiseGroupId, string timeZoneParam)
        {
            // The offset is read at the current instant, so a zone with daylight saving sends
            // today's offset (for example "-03:00") even for dates in another season.
            TimeZoneInfo clientTimeZone = TimeZoneInfo.FromSerializedString(timeZoneParam);
            //Se le agrega un día al dia final del reporte para que se cubra todo ese día.
            DateTimeOffset? toDatePlusOne = toDate == null ? (DateTimeOffset?)null : ((DateTimeOffset)toDate).AddDays(1);
            
            //Results
            var rows = Context.ExecuteQuery<Result019, Query019>(sinceDate, toDatePlusOne, franchiseGroupId,regionId, DateTimeOffset.UtcNow.ToOffset(clientTimeZone.GetUtcOffset(DateTime.UtcNow)).ToString("zzz", CultureInfo.InvariantCulture)).ToList();
            #region Report
            // Day ids are "yyyyMMdd" in both the SaleDate dimension and the measure's Id1, so each
            // cell joins to its day; with no rows every list is empty and both totals are 0.
            Report018 report018 = new Report018();
            //Dimensions

            report018.Dimensions.SaleDate = rows.Select(d => new VallaLio.Solution.SmartLoyalty.Service.ReportContext.Dimension.Day{Id=d.PromotionSaleDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture), Date = d.PromotionSaleDate.Date}).Distinct(new EqualityDay()).ToList();
            report018.Dimensions.Promotions = rows.Select(p => new Service.ReportContext.Dimension.Promotion{PromotionId=p.PromotionId, PromotionName=p.PromotionName}).Distinct(new EqualityPromotion()).ToList();
            //Measure
            report018.Measures.PromotionAmount = rows.Select(c => new Service.ReportContext.Measure.TwoDimension<string, int,int> { Id1 = c.PromotionSaleDate.ToString("yyyyMMdd", CultureInfo.InvariantCulture), Id2=c.PromotionId, Value = c.Amount }).ToList();    
          
            //Calcular totales de promociones y usos a mostrar.
            var amountPromotions = rows.GroupBy(p => p.PromotionId).Count();
            // Rows (day1, P1, 3), (day2, P1, 2), (day1, P2, 4) give 2 promotions and 9 uses; the
            // int sum is checked and throws OverflowException past int.MaxValue.
            var promotionsCountTotal = rows.Sum(p=>p.Amount);
            #endregion
            #region Input&Output Data

            report018.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.RegionId.Code, regionId.ToString()));
            report018.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.SinceDate.Code, sinceDate.ToString()));
            // The echoed end date is the one received, not the extended one, and these dates use
            // the current culture while the totals use the invariant culture.
            report018.InputData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.ToDate.Code, toDate.ToString()));
            report018.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.AmountPromotions.Code, amountPromotions.ToString(CultureInfo.InvariantCulture)));
            report018.ResultData.Add(new KeyValuePair<string, string>(CodeConst.ReportAttribute.PromotionsCountTotal.Code, promotionsCountTotal.ToString(CultureInfo.InvariantCulture)));
            #endregion

            return report018;
        }

        #endregion Method
    }
}
