/*
 * Declares the callback signature for login events, taking a sender and LoginEventArgs.
 */
namespace Lansara.Security
{
	public delegate void LoginEventHandler(object sender, LoginEventArgs e);
}
