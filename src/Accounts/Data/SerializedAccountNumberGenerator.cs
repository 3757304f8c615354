/*
 * Numbers accounts as plain integers under a parent. Both overloads fetch one existing child for
 * the same parent and business, parse its number and count up from it.
 */
using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;

namespace ProjectLegolas.Accounts.Data;

/// <summary>
/// Uses a simple counter.
/// </summary>
public class SerializedAccountNumberGenerator<TAccount>(IAccountRepository<TAccount> repository)
	: IAccountNumberGenerator<TAccount> where TAccount : Account
{
	protected readonly IAccountRepository<TAccount> Repository = repository;

	/// <inheritdoc />
	public virtual async Task<string> GenerateAsync(
		TAccount account,
		CancellationToken cancellationToken = default
	)
	{
		var children = await Repository.GetAsync(
			new GetAccountsQuery<TAccount>
			{
				ParentId = account.ParentId,
				BusinessId = account.BusinessId,
				Limit = 1,
			},
			cancellationToken
		);
		// With no child, "0" gives "1"; if the fetched child's number is "7", the result is "8".
		return (int.Parse(children.FirstOrDefault()?.Number ?? "0") + 1).ToString();
	}

	/// <inheritdoc />
	public virtual async Task<string[]> GenerateAsync(
		AccountId? parentId,
		Guid businessId,
		int count,
		CancellationToken cancellationToken = default
	)
	{
		var children = await Repository.GetAsync(
			new GetAccountsQuery<TAccount>
			{
				ParentId = parentId,
				BusinessId = businessId,
				Limit = 1,
			},
			cancellationToken
		);
		var lastChild = int.Parse(children.FirstOrDefault()?.Number ?? "0");
		var numbers = new string[count];

		// For a last child of 7 and a count of 3 this gives "8", "9" and "10"; a count of 0
		// returns an empty array.
		for (var i = 0; i < count; i++)
			numbers[i] = (lastChild + i + 1).ToString();

		return numbers;
	}
}
