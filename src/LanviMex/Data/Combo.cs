/*
 * XML record for a combo: two ingredient card ids, the result card id and a startTime.
 */
using DorvaDex.Data;

namespace LanviMex.Data
{
	public class Combo : XmlObject
	{
		public Combo ()
		{
		}

		public int resultCardID { get; set; }
		public int comboCard1ID { get; set; }
		public int comboCard2ID { get; set; }
		public int startTime { get; set; }

		public override string ToString ()
		{
			return string.Format ("[Combo: Card1={0}, Card2={1}, Result={2}]",
			                      comboCard1ID, comboCard2ID, resultCardID);
		}
		
		/// <summary>
		/// Equal when the results match and the ingredient ids match in either order, so 1+2 giving
		/// 5 equals 2+1 giving 5; startTime is not compared.
		/// </summary>
		public bool Equals(Combo other)
		{
			return this.resultCardID == other.resultCardID && ((this.comboCard1ID == other.comboCard1ID && this.comboCard2ID == other.comboCard2ID) || (this.comboCard2ID == other.comboCard1ID && this.comboCard1ID == other.comboCard2ID));
		}
	}
}
