namespace Selrolor.WheelOfFortune
{
	/// <summary>
	/// One slice of the wheel: its place on the wheel (Order, from 1), what it gives and how
	/// likely it is.
	/// </summary>
	public class WoFReward
	{
		public int Order { get; private set; }
		public string Name { get; private set; }
		public int Quantity { get; private set; }
		public float Probability { get; private set; }

		public WoFReward(int _order, string _name, int _quantity, float _probability)
		{
			Order = _order;
			Name = _name;
			Quantity = _quantity;
			Probability = _probability;
		}
	}
}
