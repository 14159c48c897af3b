using System;

namespace VallaLio.Solution.SmartLoyalty.Service.CustomerContext
{
    /// <summary>
    /// An item of a customer's sale or exchange
    /// </summary>
    public class SaleBuyMovementsItemDto
    {
        public int Amount { get; set; }
        /// <summary>
        /// ArticleId and GroupId are both nullable, so either may be absent on an item.
        /// </summary>
        public int? ArticleId { get; set; }
        public string ArticleName { get; set; }
        public string MovementItemTypeCode { get; set; }
        public string GroupDescription { get; set; }
        public Guid? GroupId { get; set; }
    }
}
