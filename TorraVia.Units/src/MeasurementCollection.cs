/*
 * Typed list of measurements that UnitService fills from its catalog and searches by name when it
 * applies a unit system's mappings.
 */
using System.Collections;

namespace TorraVia.Units
{
	public class MeasurementCollection:CollectionBase
	{
		#region CollectionBase Wrappers
		public void Add(Measurement meas)
		{
			List.Add(meas);
		}
		
		public Measurement this[int index]
		{
			get {return (Measurement) List[index];}
			set {List[index]=value;}
		}

		/// <summary>
		/// Returns the first exact, case-sensitive name match, or null.
		/// </summary>
		public Measurement GetMeasurement(string name)
		{
			foreach (Measurement m in this)
			{
				if (m.Name==name)
				{
					return m;
				}
			}
			return null;
		}
		#endregion
	}

}
