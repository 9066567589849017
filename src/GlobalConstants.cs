/*
 * An empty class with only a public parameterless constructor.
 */
namespace AspDotNetProjectFtp
{
	public class GlobalConstants
	{
		public GlobalConstants()
		{
		}
	}
}
