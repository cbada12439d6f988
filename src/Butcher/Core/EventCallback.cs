namespace Butcher.Core
{
	/// <summary>
	/// A listener of a named event on an EventObject.
	/// </summary>
	public delegate void EventCallback(EventObject sender, object data);

	/// <summary>
	/// Called once every observed object has fired its event.
	/// </summary>
	public delegate void CollectiveEventListener();
}
