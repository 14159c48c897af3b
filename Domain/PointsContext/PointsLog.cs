using System;
using VallaLio.Seed.NLayer.Domain;

namespace VallaLio.Solution.SmartLoyalty.Domain.PointsContext
{
	///<summary>
	/// Clase de dominio base de PointsLog. 
	/// </summary>
	public abstract class PointsLog : EntityAutoInc
	{

		public DateTimeOffset LogDate { get; set; }

		public string Note { get; set; }

		public int Points { get; set; }

		public string EventTypeCode { get; set; }



		/// <summary>
		/// Protected so that only concrete subclasses of this abstract log can be instantiated.
		/// </summary>
		protected PointsLog ()
		{
		}
	}
}
