/*
 * A unit given by its symbol, scale and offset. UnitService converts a value out of SI as value
 * times Scale plus Offset, and back into SI by undoing those two steps.
 */
namespace TorraVia.Units
{
	public class Unit
	{
		private double l_Offset;
		private string l_Symbol="";
		private double l_Scale=1;

		public Unit(string symbol, double scale, double offset)
		{
			Symbol=symbol;
			Scale=scale;
			Offset=offset;
		}

		#region Properties
		public string Symbol
		{
			get
			{
				return l_Symbol;
				
			}
			set
			{
				l_Symbol=value;
			}
		}

		public double Scale
		{
			get
			{
				return l_Scale;
			}
			set
			{
				l_Scale=value;
			}
		}

		public double Offset
		{
			get
			{
				return l_Offset;
			}
			set
			{
				l_Offset=value;
			}
		}
		#endregion Properties
	}
}
