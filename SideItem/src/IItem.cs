namespace SideItem {
	using System.Drawing;
	using System.Windows.Forms;

	using GroupLab.Networking;

	/// <summary>
	/// An item type: a public class with a parameterless constructor, in a DLL in the items folder.
	/// It is started on the dictionary path that holds its Map before any view is asked for.
	/// </summary>
	public interface IItem {
		void StartItem(SharedDictionary sd, string path, bool master);
		void StopItem();
		Control GetTile(Size size);
		Control GetTransientFocus(Size size);
		void SeparateItem();
		int MaxHeight();
		int MinHeight();
		void SetWidth(int width);
	}
}
