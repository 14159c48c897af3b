namespace VallaLio.Solution.LoyaltyApplication.Domain.ReportContext
{
    /// <summary>
    /// Contagem dos pontos dos clientes agrupado por filial.
    /// Quantidade em pontos que cada cliente de uma filial possuem.
    /// Eh calculado o total da filial.
    /// </summary>
    /// <remarks>
    /// Nao esquecer de colocar nos parametros o LogDate mais e LogDate menos...
    /// </remarks>
    public class ReportCountCustomerPointByBranchOffice
    {
        /// <summary>
        /// SQL de pesquiso que atende a busca do relatório
        /// </summary>
        public static string Sql
        {
            // {0} is a franchise Id, or null for all franchises; it appears twice, so both places
            // take the same value. {1} and {2} are inclusive LogDate bounds. Points count under
            // the branch that registered the customer. Branches without logs in range return no
            // row.
            get { return "SELECT BranchOfficeId = BranchOffice.Id, BranchOfficeName = BranchOffice.Name, [Sum] = Sum(CustomerPointsLog.Points) FROM Franchise INNER JOIN BranchOffice ON (Franchise.Id = BranchOffice.FranchiseId) INNER JOIN Customer ON (Customer.RegisterById = BranchOffice.Id) INNER JOIN CustomerPointsLog ON (CustomerPointsLog.CustomerId = Customer.Id) WHERE ({0} IS NULL OR Franchise.Id = {0}) AND (CustomerPointsLog.LogDate >= {1}) AND (CustomerPointsLog.LogDate <= {2}) GROUP BY BranchOffice.Id, BranchOffice.Name;"; }
        }
        /// <summary>
        /// Id da filial
        /// </summary>
        public System.Guid BranchOfficeId { get; set; }
        /// <summary>
        /// Nome da filial
        /// </summary>
        public string BranchOfficeName { get; set; }
        /// <summary>
        /// Valor total da soma dos pontos
        /// </summary>
        public int Sum { get; set; }
    }
}
