namespace BarInterface
{
	/// <summary>
	/// A section of the bar: its Title over its groups.
	/// </summary>
	public class Section : StackedControl
	{
		public void AddGroup(Group group)
		{
			AddStacked(group);
		}

		public void RemoveGroup(Group group)
		{
			RemoveStacked(group);
		}
	}
}
