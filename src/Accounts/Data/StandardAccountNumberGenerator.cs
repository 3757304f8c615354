using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;

namespace ProjectLegolas.Accounts.Data;

/// <summary>
/// Uses a dot based counter.
/// </summary>
public class StandardAccountNumberGenerator<TAccount>(IAccountRepository<TAccount> repository)
	: IAccountNumberGenerator<TAccount>
	where TAccount : Account
{
	/// <summary>
	/// Kept protected so subclasses can query the same store.
	/// </summary>
	protected readonly IAccountRepository<TAccount> Repository = repository;

	/// <inheritdoc />
	public async Task<string> GenerateAsync(
		TAccount account,
		CancellationToken cancellationToken = default
	)
	{
		// Root accounts get an empty number, since there is no parent path to extend.
		if (account.ParentId is null)
			return string.Empty;
		var (number, currentChildCount) = await GetNumberAndChildCountAsync(
			account.ParentId.Value,
			account.BusinessId,
			cancellationToken
		);
		// Child number is the parent number, a slash, then the next sibling index, e.g. parent
		// "12" with 3 children gives "12/4".
		return $"{number}/{currentChildCount + 1}";
	}

	/// <inheritdoc />
	public async Task<string[]> GenerateAsync(
		AccountId? parentId,
		Guid businessId,
		int count,
		CancellationToken cancellationToken = default
	)
	{
		// Root accounts get no numbers at all, not count empty strings.
		if (parentId is null)
			return [];
		var (number, currentChildCount) = await GetNumberAndChildCountAsync(
			parentId.Value,
			businessId,
			cancellationToken
		);
		var numbers = new string[count];

		// Indexes continue from the current child count, e.g. "12/4", "12/5". The batch is not
		// reserved, so it must be saved before the next call.
		for (var i = 0; i < count; i++)
			numbers[i] = $"{number}/{currentChildCount + i + 1}";
		return numbers;
	}

	/// <summary>
	/// Fetches the parent direct child count.
	/// </summary>
	/// <exception cref="InvalidOperationException"></exception>
	private async Task<(string number, int currentCount)> GetNumberAndChildCountAsync(
		AccountId parentId,
		Guid businessId,
		CancellationToken cancellationToken = default
	)
	{
		// first try getting the last sibling
		// e.g. our standard is number/n
		var existingParentChildren = (
			await Repository.GetAsync(
				new GetAccountsQuery<TAccount>
				{
					ParentId = parentId,
					Limit = 1,
					Sort = "-id",
					BusinessId = businessId,
				},
				cancellationToken
			)
		).FirstOrDefault();
		// The newest sibling (by descending id) carries both the parent path and the latest index,
		// which saves a lookup of the parent.
		if (existingParentChildren is not null)
		{
			// if have siblings then we can get the parent number and the current child count
			var parts = existingParentChildren.Number.Split('/');
			// The last part is the index and the rest is the parent path, so a nested sibling like
			// "1/2/3" gives "1/2" and 3.
			if (parts.Length >= 2)
				return (string.Join('/', parts[..^1]), int.Parse(parts[^1]));
		}
		// if this is the first sibling, or the siblings are seeded numbers without a slash (like "181"
		// under "18"), then we can just fetch the parent number and the child count will be 0
		var parentAccount =
			await Repository.FindAsync(parentId, cancellationToken)
			?? throw new InvalidOperationException("Parent account not found.");
		// Keeps a child from being numbered under another business's parent account.
		if (parentAccount.BusinessId != businessId)
			throw new InvalidOperationException(
				"Parent account does not belong to the same business."
			);
		// Parent found with no children yet, so numbering starts at index 1.
		return (parentAccount.Number, 0);
	}
}
