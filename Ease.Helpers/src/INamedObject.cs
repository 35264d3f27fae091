namespace Ease.Helpers
{
	/// <summary>
	/// Specifies the "Name" property for object.
	/// </summary>
	public interface INamedObject
	{
		/// <summary>
		/// Name of an object.
		/// </summary>
		string Name { get; }
	}
}
