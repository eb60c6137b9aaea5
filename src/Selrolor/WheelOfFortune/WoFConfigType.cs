namespace Selrolor.WheelOfFortune
{
	/// <summary>
	/// The free wheel is for the first spin of a day; later spins of the day use the premium one.
	/// </summary>
	public enum WoFConfigType
	{
		Free,
		Premium
	}
}
