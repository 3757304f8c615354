/*
 * Seeds and looks up a fixed Arabic-named chart of accounts for one business, on top of the
 * generic ChartOfAccounts base that owns the repository and the account-adding logic. SeedAsync
 * writes the static Accounts tree only when the business has no accounts yet.
 * IsValidAccountForTransactionAsync filters accounts by transaction type using the leading
 * characters of the account number. The frequently-used option lookups map option keys to account
 * numbers through two dictionaries and a switch. When a leaf account is missing,
 * FindFrequentlyUsedAccountAsync finds its non-transactional parent and creates a "/1" child under
 * it.
 */
using System.Collections.ObjectModel;
using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using Transaction = ProjectLegolas.Journal.Entities.Transaction;

namespace ProjectLegolas.Accounts.Data;

public partial class IraqiChartOfAccounts<TAccount>(
    IAccountRepository<TAccount> repository,
    IAccountNumberGenerator<TAccount> accountNumberGenerator) :
    ChartOfAccounts<TAccount>(repository, accountNumberGenerator)
    where TAccount : Account, new()
{
    /// <summary>
    /// Nested seed tree passed whole to AddAsync by SeedAsync; each node's Children become its
    /// sub-accounts, so one array entry yields a top-level account plus all of its descendants.
    /// </summary>
    public static readonly AccountTreeRequest.AddAccountRequest[] Accounts =
    [
        new()
        {
            // Group nodes like this one set IsTransactional to false explicitly, while leaf nodes
            // omit it and get whatever default AddAccountRequest gives.
            Name = "الموجودات.ج",
            Number = "1",
            IsTransactional = false,
            Children =
            [
                new()
                {
                    // Account numbers here do not always extend their parent's number, e.g. "163"
                    // sits under "1" next to "18", so number prefixes are not a reliable path
                    // through this tree.
                    Name = "النقدية",
                    Number = "18",
                    IsTransactional = false,
                    Children =
                    [
                        new() { Name = "الصندوق", Number = "181", IsTransactional = false },
                        new() { Name = "المصارف", Number = "182", IsTransactional = false },
                    ]
                },
                new()
                {
                    Name = "الحسابات المشتركة",
                    Number = "163",
                    IsTransactional = false,
                    Children =
                    [
                        new() { Name = "الشركاء", Number = "1631", IsTransactional = false },
                    ]
                },
                new()
                {
                    Name = "المخزون",
                    Number = "137",
                    Children =
                    [
                        new() { Name = "المخزون السلعي", Number = "1371" },
                    ]
                },
                new()
                {
                    Name = "الفروقات",
                    Number = "166",
                    Children =
                    [
                        new()
                        {
                            // Parent and child share the same name but have distinct numbers,
                            // "1665" and "16651"; lookups in this class go by number, not name.
                            Name = "الفروقات النقدية",
                            Number = "1665",
                            IsTransactional = false,
                            Children =
                            [
                                new() { Name = "الفروقات النقدية", Number = "16651" },
                            ]
                        }
                    ]
                },
            ]
        },
        new()
        {
            Name = "المطلوبات والحقوق والإيرادات",
            Number = "2",
            IsTransactional = false,
            Children =
            [
                new()
                {
                    // Numbers containing underscores such as "2_1" and "21_1" are used only as
                    // grouping nodes here; no lookup in this class targets them.
                    Name = "المطلوبات والحقوق والإيرادات - حسابات فرعية",
                    Number = "2_1",
                    IsTransactional = false,
                    Children =
                    [
                        new()
                        {
                            // The supplier group "2614" under this node is the parent number used
                            // for the "Vendors" option.
                            Name = "المطلوبات الأخرى",
                            Number = "26",
                            IsTransactional = false,
                            Children =
                            [
                                new()
                                {
                                    // Marked non-transactional so
                                    // TryFindFrequentlyUsedParentAccountAsync, which requires
                                    // !IsTransactional, can match it.
                                    Name = "موردو السلع",
                                    Number = "2614",
                                    IsTransactional = false,
                                }
                            ]
                        },
                        new()
                        {
                            Name = "حقوق الملكية والاحتياطات",
                            Number = "21",
                            IsTransactional = false,
                            Children =
                            [
                                new() { Name = "الأرباح والخسائر", Number = "213" },
                                new()
                                {
                                    Name = "النقدية",
                                    Number = "21_1",
                                    IsTransactional = false,
                                    Children =
                                    [
                                        new() { Name = "رأس المال", Number = "211" }
                                    ]
                                },
                            ]
                        }
                    ]
                },
                new()
                {
                    Name = "الإيرادات العامة",
                    Number = "39_2_4_2",
                    IsTransactional = false,
                    Children =
                    [
                        new() { Name = "الخصومات المسموح بها", Number = "392" },
                        new() { Name = "الخصومات المكتسبة", Number = "492" },
                        new() { Name = "الإيرادات النقدية", Number = "41", IsTransactional = false, Children = [
                           new() { Name = "إيرادات المبيعات السلعية", Number = "4211" }
                        ]}
                    ]
                },
            ]
        },
        new()
        {
            Name = "المصروفات",
            Number = "3",
            IsTransactional = false,
            Children =
            [
                new()
                {
                    // Expense branch under "3"; "3511" below is the parent number listed for
                    // "COGS".
                    Name = "نفقات السلع",
                    Number = "35",
                    IsTransactional = false,
                    Children =
                    [
                        new()
                        {
                            // Non-transactional group whose only child is the cost-of-goods leaf
                            // "3511".
                            Name = "كلفة المبيعات",
                            Number = "351",
                            IsTransactional = false,
                            Children =
                            [
                                new() { Name = "كلفة البضاعة المباعة", Number = "3511" },
                            ]
                        }
                    ]
                }
            ]
        }
    ];

    /// <summary>
    /// Option keys returned by GetFrequentlyUsedAccountOptions; not every key here has an entry in
    /// both lookup dictionaries or in the switch of TryFindFrequentlyUsedAccountAsync.
    /// </summary>
    protected readonly string[] FrequentlyUsedOptions =
    [
        "Cash",
        "Customers",
        "Vendors",
        "Inventory",
        "Revenue",
        "GivenDiscount",
        "ReceivedDiscount",
        "Capital",
        "CashDifferences",
        "InventoryDifferences"
    ];

    /// <summary>
    /// Maps an option key to the number of its non-transactional parent account; keys absent here
    /// make TryFindFrequentlyUsedParentAccountAsync throw NotImplementedException.
    /// </summary>
    protected readonly ReadOnlyDictionary<string, string> FrequentlyUsedOptionsParentNumbers = new(new Dictionary<string, string>
    {
        { "Cash", "1811" },
        { "Customers", "1631" },
        { "Vendors", "2614" },
        { "COGS", "3511" },
        { "Capital", "211" },
        { "Inventory", "1371" },
        { "Revenue", "4211" },
        { "GivenDiscount", "392" },
        { "ReceivedDiscount", "492" },
    });

    /// <summary>
    /// Account numbers for frequently used options.
    /// The value is the account number, which is used to find the account.
    /// </summary>
    protected readonly ReadOnlyDictionary<string, string> FrequentlyUsedOptionsNumbers = new(new Dictionary<string, string>
    {
        { "Capital", "211/1" },
        { "Inventory", "1371/1" },
        { "Revenue", "4211/1" },
        { "GivenDiscount", "392/1" },
        { "ReceivedDiscount", "492/1" },
        { "CashDifferences", "16651/1" },
        { "InventoryDifferences", "16651/2" },
        { "COGS", "3511/1" },
    });

    /// <summary>
    /// Returns the accounts created, or an empty array when the business was already seeded, so
    /// calling it twice adds nothing the second time.
    /// </summary>
    public override async Task<TAccount[]> SeedAsync(Guid businessId, CancellationToken cancellationToken = default)
    {
        // The query filters only by BusinessId, so a single existing account of any kind blocks
        // the whole seed.
        if (await Repository.AnyAsync(new GetAccountsQuery<TAccount>(){ BusinessId = businessId }, cancellationToken))
        {
            return [];
        }

        // The request carries the shared static tree; the same node objects are reused for every
        // business, with BusinessId supplied alongside.
        var request = new AccountTreeRequest()
        {
            Accounts = Accounts,
            BusinessId = businessId,
        };

        return await AddAsync(request, cancellationToken);
    }

    /// <summary>
    /// Decides eligibility purely from IsTransactional and the number's leading characters; the
    /// answer is computed synchronously and wrapped with Task.FromResult.
    /// </summary>
    public override Task<bool> IsValidAccountForTransactionAsync<TTransaction>(TAccount account,
        CancellationToken cancellationToken = default)
    {
        // Group accounts can never be posted to, whatever the transaction type.
        if (!account.IsTransactional)
            return Task.FromResult(false);

        // Without a number, none of the prefix rules below can match, so the account is rejected
        // early.
        if (String.IsNullOrWhiteSpace(account.Number))
            return Task.FromResult(false);

        // Each branch compares the exact generic type, so a subclass of a listed transaction type
        // falls through to the final true.
        if (typeof(TTransaction) == typeof(PaymentTransaction))
        {
            // Example: "4211/1" passes because it starts with '4', while "3511/1" fails since '3'
            // is not accepted for payments.
            return Task.FromResult(
                   account.Number.StartsWith('1')
                || account.Number.StartsWith('2')
                || account.Number.StartsWith('4'));
        }

        if (typeof(TTransaction) == typeof(ReceiptTransaction))
        {
            // Receipts accept prefixes '1', '2' and '3' but not '4'; "3511/1" passes here.
            return Task.FromResult(
                account.Number.StartsWith('1')
                || account.Number.StartsWith('2')
                || account.Number.StartsWith('3'));
        }

        if (typeof(TTransaction) == typeof(ExpenseTransaction))
        {
            // The trailing slash limits the '1' side to children of "1811", so "1811/2" passes but
            // "18110/1" does not.
            return Task.FromResult(
                account.Number.StartsWith("1811/")
                || account.Number.StartsWith('3'));
        }

        // Opening balances accept '1', '2' and '3' prefixes; a number starting with "211" also
        // starts with '2'.
        if (typeof(TTransaction) == typeof(OpeningBalanceTransaction))
        {
            return Task.FromResult(account.Number.StartsWith('1')
                || account.Number.StartsWith('2')
                || account.Number.StartsWith('3')
                || account.Number.StartsWith("211"));
        }

        if (typeof(TTransaction) == typeof(CashTransferTransaction))
        {
            // Matches any number beginning "181", e.g. "1811/1" passes and "182" does not.
            return Task.FromResult(account.Number.StartsWith("181"));
        }

        if (typeof(TTransaction) == typeof(BalanceEditTransaction))
        {
            // Same prefix set as opening balances, with "16651" also starting with '1'.
            return Task.FromResult(account.Number.StartsWith('1')
                || account.Number.StartsWith('2')
                || account.Number.StartsWith('3')
                || account.Number.StartsWith("16651"));
        }

        // Transaction types not listed above accept any transactional account with a number.
        return Task.FromResult(true);
    }

    public override string[] GetFrequentlyUsedAccountOptions() => FrequentlyUsedOptions;

    /// <summary>
    /// Returns null when no matching group exists for the business, but throws for an option with
    /// no parent number mapped.
    /// </summary>
    public override Task<TAccount?> TryFindFrequentlyUsedParentAccountAsync(Guid businessId, string option, CancellationToken cancellationToken = default)
    {
        if (!FrequentlyUsedOptionsParentNumbers.TryGetValue(option, out var number))
            throw new NotImplementedException($"Option {option} is not implemented.");

        // The !IsTransactional filter ensures only a group account is returned as a parent.
        return Repository.FindAsync(x => x.BusinessId == businessId && x.Number == number && !x.IsTransactional, cancellationToken);
    }

    /// <summary>
    /// Only five option keys resolve here; others throw NotImplementedException even when
    /// FrequentlyUsedOptionsNumbers has an entry for them, such as "COGS".
    /// </summary>
    public override Task<TAccount?> TryFindFrequentlyUsedAccountAsync(Guid businessId, string option, CancellationToken cancellationToken = default)
    {
        var number = option switch
            {
                "GivenDiscount"   => FrequentlyUsedOptionsNumbers["GivenDiscount"],
                "ReceivedDiscount" => FrequentlyUsedOptionsNumbers["ReceivedDiscount"],
                "Inventory"       => FrequentlyUsedOptionsNumbers["Inventory"],
                "Revenue"         => FrequentlyUsedOptionsNumbers["Revenue"],
                "Capital"         => FrequentlyUsedOptionsNumbers["Capital"],
                _ => null
            } ?? throw new NotImplementedException($"Option {option} is not implemented.");

        // Returns null when the business has no transactional account with that exact number,
        // which lets the caller create it.
        return Repository.FindAsync(x => x.BusinessId == businessId &&
            x.Number == number &&
            x.IsTransactional, cancellationToken);
    }

    /// <summary>
    /// Get-or-create: returns the existing leaf for the option, or adds one under its parent and
    /// returns it.
    /// </summary>
    public override async Task<TAccount> FindFrequentlyUsedAccountAsync(Guid businessId, string option, CancellationToken cancellationToken = default)
    {
        // Runs first, so an option outside its switch, such as "Cash", throws before any parent
        // lookup or creation.
        var account = await TryFindFrequentlyUsedAccountAsync(businessId, option, cancellationToken);

        if (account != null)
            return account;

        // A missing parent turns into InvalidOperationException, since the new account needs the
        // parent's Id and Nature.
        var parent = await TryFindFrequentlyUsedParentAccountAsync(businessId, option, cancellationToken) ?? throw new InvalidOperationException($"Parent account for option {option} not found.");
        // Base number and name per option; the number gets "/1" appended below, e.g. "Revenue"
        // gives "4211/1", matching the number TryFindFrequentlyUsedAccountAsync searches for.
        var (Number, Name) = option switch
        {
            "Inventory"           => ("1371", "المخزون السلعي"),
            "Revenue"             => ("4211", "إيرادات المبيعات السلعية"),
            "GivenDiscount"       => ("392", "الخصومات المسموح بها"),
            "ReceivedDiscount"    => ("492", "الخصومات المكتسبة"),
            "Capital"             => ("211", "رأس المال"),
            _                     => throw new NotImplementedException($"Option {option} is not implemented.")
        };

        // Nature is copied from the parent so the new leaf shares its parent's classification; Id
        // is generated here rather than by the repository.
        account = new TAccount
        {
            BusinessId = businessId,
            Number = $"{Number}/1",
            Name = Name,
            IsTransactional = true,
            Id = AccountId.New(),
            ParentId = parent.Id,
            Nature = parent.Nature
        };

        // Saves through the base class AddAsync; the same in-memory instance is then returned.
        await AddAsync(account, cancellationToken);

        return account;
    }
}
