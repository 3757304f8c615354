namespace ProjectLegolas.Accounts.Entities;

/// <summary>
/// Defines how an account behaves during calculation.
/// </summary>
public enum AccountNature
{
	/// <summary>
	/// Credit-Normal. Debit reduces the balance, and credit increases it.
	/// </summary>
	CreditNormal,

	/// <summary>
	/// Debit-Normal. Debit increases the balance, and credit reduces it.
	/// </summary>
	DebitNormal,
}
