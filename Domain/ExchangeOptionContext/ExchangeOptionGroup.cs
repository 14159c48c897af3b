/*
 * Groups ExchangeOptionDetail rows under one ExchangeOption, with one integer Amount per group.
 */
using System.Collections.Generic;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext
{
	///<summary>
	/// Clase de dominio de ExchangeOptionGroup. 
	/// </summary>
	public class ExchangeOptionGroup : EntityAutoInc
	{

		public int Amount { get; set; }

		/// <summary>
		/// Details are the group's side of ExchangeOptionDetail.ExchangeOptionGroupId.
		/// </summary>
		public virtual ICollection<ExchangeOptionDetail> Details{ get; set;}

		public int ExchangeOptionId { get; set; }
		public virtual ExchangeOption ExchangeOption { get; set; }

		

		public ExchangeOptionGroup ()
		{
		}
	}
}
