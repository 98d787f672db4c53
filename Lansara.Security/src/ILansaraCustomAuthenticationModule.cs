/*
 * Declares a module contract whose only member returns an account manager.
 */
namespace Lansara.Security
{
	public interface ILansaraCustomAuthenticationModule
	{
		ILansaraAccountManager GetAccountManager();
	}
}
