/*
 * Keeps the units available for one named measurement and which one is current. SetCurrentUnit
 * chooses by symbol, and UnitService calls it when a unit system is applied.
 */
using System.Collections;
namespace TorraVia.Units
{
	public class Measurement:CollectionBase
	{
		public Unit CurrentUnit;
		private string l_Name="";
		public Measurement(string name)
		{
			Name=name;
		}


		/// <summary>
		/// Picks the first unit whose Symbol matches exactly. If none matches, it falls back to the
		/// first unit, or to null when the list is empty, so an unknown symbol never leaves the
		/// previous unit selected.
		/// </summary>
		public void SetCurrentUnit(string UnitSymbol)
		{
			foreach (Unit u in this)
			{
				if (u.Symbol==UnitSymbol)
				{
					CurrentUnit=u;
					return;
				}
			}
			if (Count>0)
			{
				CurrentUnit=this[0];
			}
			else
			{
				CurrentUnit=null;
			}
		}
		#region Properties
		public string Name
		{
			get
			{
				return l_Name;
				
			}
			set
			{
				l_Name=value;
			}
		}
		#endregion Properties

		#region CollectionBase Wrappers
		public void Add(Unit unit)
		{
			List.Add(unit);
		}
		
		public Unit this[int index]
		{
			get {return (Unit) List[index];}
			set {List[index]=value;}
		}
		#endregion
	}


}
