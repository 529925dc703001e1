/*
 * Declares the delegate types for person, place, item and contact-list events, each taking a
 * sender and its own event-args type.
 */
namespace CbModel
{
	public delegate void PersonEventHandler(object sender, PersonEventArgs e);
	public delegate void PlaceEventHandler(object sender, PlaceEventArgs e);
	public delegate void ItemEventHandler(object sender, ItemEventArgs e);
	public delegate void ContactListEventHandler(object sender, ContactListEventArgs e);
}
