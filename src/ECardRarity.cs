/// <summary>
/// Card rarities as the card data numbers them, from 1.
/// </summary>
public enum ECardRarity
{
	common = 1,
	rare,
	epic,
	legendary,
	mythic,
}
