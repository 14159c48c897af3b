/*
 * Applies an ExchangeOption to one BranchOffice, through their two id properties. It carries an
 * optional validity window plus activation and deactivation stamps with a note.
 */
using System;
using VallaLio.Solution.SmartLoyalty.Domain.FranchiseContext;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.ExchangeOptionContext
{
	///<summary>
	/// Clase de dominio de ExchangeOptionApplyFranchise. 
	/// </summary>
	public class ExchangeOptionApplyFranchise : EntityAutoInc
	{

		public int ExchangeOptionId { get; set; }
		public virtual ExchangeOption ExchangeOption { get; set; }

		public Guid BranchOfficeId { get; set; }
		public virtual BranchOffice BranchOffice { get; set; }




		/// <summary>
		/// The validity bounds are plain nullable DateTime values. The activation stamps below are
		/// DateTimeOffset values and keep their offset.
		/// </summary>
		public DateTime? ValidSinceDate { get; set;}

		public DateTime? ValidToDate { get; set; }

		public DateTimeOffset? ActivatedDate { get; set;}

		public DateTimeOffset? DeactivatedDate { get; set; }

		public string DeactivateNote { get; set;}

		public ExchangeOptionApplyFranchise ()
		{
		}
	}
}
