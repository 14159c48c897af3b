namespace VallaLio.Solution.LoyaltyApplication.Domain.ReportContext
{
    /// <summary>
    /// Devolve a quantidade de pontos que as filiais do Franchising possuem agrupado por filial.
    /// </summary>
    public class ReportCountCustomerPointByFranchise
    {
        /// <summary>
        /// Consulta SQL para pesquisa.
        /// </summary>
        public static string Sql
        {
            // {0} and {1} are inclusive LogDate bounds, and no franchise filter applies. Rows come
            // per branch, not per franchise, so a franchise total means adding its rows. Points
            // count under the registering branch. Aliases match the property names below, and
            // branches without logs in range are left out.
            get { return "SELECT Franchise.Id as FranchiseId, Franchise.Name as FranchiseName, BranchOffice.Id as BranchOfficeId, BranchOffice.Name as BranchOfficeName, SUM(CustomerPointsLog.Points) AS CustomerPoints FROM Franchise INNER JOIN BranchOffice ON (Franchise.Id = BranchOffice.FranchiseId) INNER JOIN Customer ON (BranchOffice.Id = Customer.RegisterById) INNER JOIN CustomerPointsLog ON (CustomerPointsLog.CustomerId = Customer.Id) WHERE (CustomerPointsLog.LogDate >= {0}) AND (CustomerPointsLog.LogDate <= {1}) GROUP BY Franchise.Id, Franchise.Name, BranchOffice.Id, BranchOffice.Name;"; }
        }

        /// <summary>
        /// Id do franchising
        /// </summary>
        public System.Guid FranchiseId { get; set; }
        /// <summary>
        /// Nome do franchising
        /// </summary>
        public string FranchiseName { get; set; }
        /// <summary>
        /// Id da filial
        /// </summary>
        public System.Guid BranchOfficeId { get; set; }
        /// <summary>
        /// Nome da filial
        /// </summary>
        public string BranchOfficeName { get; set; }
        /// <summary>
        /// Total de pontos que a filial possui
        /// </summary>
        public int CustomerPoints { get; set; }
    }
}
