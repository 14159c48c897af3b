/*
 * Places one Article, by ArticleId, inside an ExchangeOptionGroup, by ExchangeOptionGroupId.
 */
using VallaLio.Solution.SmartLoyalty.Domain.ProductContext;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext
{
	///<summary>
	/// Clase de dominio de ExchangeOptionDetail. 
	/// </summary>
	public class ExchangeOptionDetail : EntityAutoInc
	{

		/// <summary>
		/// Both links pair an int id property with its navigation.
		/// </summary>
		public int ArticleId { get; set; }
		public virtual Article Article { get; set; }

		public int ExchangeOptionGroupId { get; set; }
		public virtual ExchangeOptionGroup ExchangeOptionGroup { get; set; }

	

		public ExchangeOptionDetail ()
		{
		}
	}
}
