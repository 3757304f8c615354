using ProjectLegolas.Accounts.Entities;

namespace ProjectLegolas.Accounts.Data;

/// <summary>
/// Produces account numbers before an account is added. Results depend on siblings already stored,
/// so unsaved accounts are not counted.
/// </summary>
public interface IAccountNumberGenerator<TAccount>
	where TAccount : Account
{
	/// <summary>
	/// Generates the number for the given account.
	/// </summary>
	Task<string> GenerateAsync(TAccount account, CancellationToken cancellationToken = default);

	/// <summary>
	/// Generates numbers for siblings under the given parent. Should be called before adding an account.
	/// </summary>
	Task<string[]> GenerateAsync(
		AccountId? parentId,
		Guid businessId,
		int count,
		CancellationToken cancellationToken = default
	);
}
