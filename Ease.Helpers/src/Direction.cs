/*
 * Compass directions as bit values; diagonals OR two cardinal bits, e.g. NorthEast = 1 | 16 = 17.
 */
namespace Ease.Helpers
{
	public enum Direction
	{
		None = 0,
		NorthWest = North | West,
		North = 1,
		NorthEast = North | East,
		East = 16,
		West = 32,
		SouthWest = South | West,
		South = 2,
		SouthEast = South | East,
	}
}
