/*
 * Callback receiving one INI entry as its section, name and value strings.
 */
namespace Ease.Helpers
{
	public delegate void ReadIniLineDelegate(string section, string name, string value);
}
