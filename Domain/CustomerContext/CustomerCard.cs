/*
 * Join entity tying one Customer, through CustomerId, to one Card.
 */
using System.ComponentModel.DataAnnotations.Schema;
using System;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.CustomerContext
{
	///<summary>
	/// Clase de dominio de CustomerCard. 
	/// </summary>
	public class CustomerCard : EntityAutoInc
	{
		public Guid CustomerId { get; set; }
		public virtual Customer Customer{ get; set;}
		/// <summary>
		/// The Card link uses this entity's own Id as its foreign key, so it points at the Card
		/// with the same Id.
		/// </summary>
		[ForeignKey("Id")]
		public virtual CardContext.Card Card { get; set;}


		public CustomerCard ()
		{
		}
	}

}
