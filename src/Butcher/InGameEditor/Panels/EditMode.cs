/*
 * Label object whose ToString returns the name passed to its constructor.
 */
namespace Butcher.InGameEditor.Panels
{
	public class EditMode
	{
		string name = string.Empty;

		public EditMode(string name)
		{
			this.name = name;
		}

		public override string ToString()
		{
			return name;
		}
	}
}
