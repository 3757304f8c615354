/*
 * Appends a transaction to the journal by validating it and its journal entries, checking every
 * fetched account against a chart of accounts resolved from the service provider for the account
 * type given, then saving the transaction and entries and applying the entries to the accounts.
 * Reverting goes the other way: it loads the accounts behind the entries, calls Revert once per
 * entry and saves each account. The remaining members pass straight through to the transaction or
 * journal entry repository. Each append or revert needs an IChartOfAccounts<TAccount> registration
 * for the account type used, or it throws InvalidOperationException.
 */
using ProjectLegolas.Accounts.Data;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Data;

/// <summary>
/// Every public member is virtual, so a subclass can replace any step.
/// </summary>
public class Journal<TTransaction, TJournalEntry>(ITransactionRepository<TTransaction> transactionRepository,
    IJournalEntryRepository<TJournalEntry> journalEntryRepository, IServiceProvider serviceProvider,
    ITransactionNumberGenerator transactionNumberGenerator) : IJournal<TTransaction, TJournalEntry>
    where TTransaction : Transaction where TJournalEntry : JournalEntry
{
    /// <summary>
    /// The repositories, number generator and service provider are protected so subclasses can use
    /// them directly.
    /// </summary>
    protected readonly IJournalEntryRepository<TJournalEntry> JournalEntryRepository = journalEntryRepository;

    protected readonly ITransactionRepository<TTransaction> TransactionRepository = transactionRepository;
    protected readonly ITransactionNumberGenerator TransactionNumberGenerator = transactionNumberGenerator;
    protected readonly IServiceProvider ServiceProvider = serviceProvider;

    public virtual async Task AppendAsync<TAccount>(TTransaction transaction,
        CancellationToken cancellationToken = default) where TAccount : Account
    {
        // All checks run before the first write, so a failing check leaves nothing saved by this
        // method.
        if (!transaction.IsValid())
            throw new InvalidOperationException("Cannot append an invalid transaction.");

        // Cast throws if an entry is not a TJournalEntry but lets null entries through, which is
        // why the null test follows; a null entry gets the same message as an empty list.
        var entries = transaction.JournalEntries.Cast<TJournalEntry>().ToArray();
        if (entries.Length < 1 || entries.Any(x => x is null))
            throw new InvalidOperationException("Cannot append a transaction with no journal entries.");
        var chartOfAccounts = ServiceProvider.GetService(typeof(IChartOfAccounts<TAccount>)) as IChartOfAccounts<TAccount>
                              ?? throw new InvalidOperationException(
                                  $"No service found for {typeof(IChartOfAccounts<TAccount>)}");
        // Distinct makes an account used by several entries get fetched and checked once, e.g.
        // entries on accounts A, B, A give ids [A, B].
        var ids = entries.Select(x => x.AccountId).Distinct().ToArray();
        // Only the accounts that GetAsync returns are checked in the loop below.
        var accounts = (await chartOfAccounts.GetAsync(ids, cancellationToken)).Values.ToArray();
        foreach (var account in accounts)
        {
            if (!await chartOfAccounts.IsValidAccountForTransactionAsync<TTransaction>(account, cancellationToken))
                throw new InvalidOperationException($"Account {account.Name} ({account.Number}) is not valid for transaction {transaction.GetType().Name}.");

            if (account.BusinessId != transaction.BusinessId)
                throw new InvalidOperationException(
                    $"Account {account.Name} doesn't belong to the same business as the transaction");
        }

        // A number is generated only when it is null, empty or whitespace, so a number the caller
        // supplied is kept.
        if (string.IsNullOrWhiteSpace(transaction.Number))
            transaction.Number = await TransactionNumberGenerator.GenerateAsync<TTransaction>(transaction, cancellationToken);
        // The transaction is saved first, then its entries, and only then are the entries applied
        // to the accounts.
        await TransactionRepository.AddAsync(transaction, cancellationToken);
        await JournalEntryRepository.AddAsync(entries, cancellationToken);
        await chartOfAccounts.ApplyEntriesAsync(entries, cancellationToken);
    }

    /// <summary>
    /// Returns (false, reason) for the same checks that AppendAsync throws on: short codes for the
    /// first two and full sentences for the account checks. A missing chart of accounts still
    /// throws, as do errors from the repositories. Success returns an empty message.
    /// </summary>
    public virtual async Task<(bool success, string message)> TryAppendAsync<TAccount>(TTransaction transaction, CancellationToken cancellationToken = default) where TAccount : Account
    {
         if (!transaction.IsValid())
            return (false, "InvalidTransaction");

        var entries = transaction.JournalEntries.Cast<TJournalEntry>().ToArray();
        if (entries.Length < 1 || entries.Any(x => x is null))
            return (false, "NoJournalEntries");
        var chartOfAccounts = ServiceProvider.GetService(typeof(IChartOfAccounts<TAccount>)) as IChartOfAccounts<TAccount>
                              ?? throw new InvalidOperationException(
                                  $"No service found for {typeof(IChartOfAccounts<TAccount>)}");
        var ids = entries.Select(x => x.AccountId).Distinct().ToArray();
        var accounts = (await chartOfAccounts.GetAsync(ids, cancellationToken)).Values.ToArray();
        foreach (var account in accounts)
        {
            if (!await chartOfAccounts.IsValidAccountForTransactionAsync<TTransaction>(account, cancellationToken))
                return (false,$"Account {account.Name} ({account.Number}) is not valid for transaction {transaction.GetType().Name}.");

            if (account.BusinessId != transaction.BusinessId)
                return (false,
                    $"Account {account.Name} doesn't belong to the same business as the transaction");
        }

        if (string.IsNullOrWhiteSpace(transaction.Number))
            transaction.Number = await TransactionNumberGenerator.GenerateAsync<TTransaction>(transaction, cancellationToken);

        await TransactionRepository.AddAsync(transaction, cancellationToken);
        await JournalEntryRepository.AddAsync(entries, cancellationToken);
        await chartOfAccounts.ApplyEntriesAsync(entries, cancellationToken);
        return (true, string.Empty);
    }

    /// <summary>
    /// These overloads use the base Account type, so they need IChartOfAccounts&lt;Account&gt; to
    /// be registered.
    /// </summary>
    public virtual Task AppendAsync(TTransaction transaction, CancellationToken cancellationToken = default)
        => AppendAsync<Account>(transaction, cancellationToken);

    public virtual Task<(bool success, string message)> TryAppendAsync(TTransaction transaction,
        CancellationToken cancellationToken = default)
        => TryAppendAsync<Account>(transaction, cancellationToken);

    public virtual Task<TJournalEntry[]> GetEntriesAsync(TransactionId transactionId,
        CancellationToken cancellationToken = default) => JournalEntryRepository.GetAsync(transactionId, cancellationToken);

    public virtual Task<TJournalEntry[]> GetEntriesAsync(GetEntriesQuery<TJournalEntry> getEntriesQuery, CancellationToken cancellationToken = default)
        => JournalEntryRepository.GetAsync(getEntriesQuery, cancellationToken);

    public virtual Task<TTransaction[]> GetTransactionsAsync(GetTransactionsQuery<TTransaction> query, CancellationToken cancellationToken = default)
        => TransactionRepository.GetAsync(query, cancellationToken);

    /// <summary>
    /// Returns an IQueryable that the caller can compose further before it is run.
    /// </summary>
    public virtual IQueryable<TTransaction> GetTransactionsQueryable(GetTransactionsQuery<TTransaction> query)
        => TransactionRepository.GetQueryable(query);

    public virtual IQueryable<TTransaction> GetTransactionsQueryable() => TransactionRepository.GetQueryable();

    public virtual Task<TTransaction> GetTransactionAsync(TransactionId id, CancellationToken cancellationToken = default) => TransactionRepository.FindAsync(id, cancellationToken);

    public virtual Task UpdateAsync(TTransaction transaction, CancellationToken cancellationToken = default) =>
        TransactionRepository.UpdateAsync(transaction, cancellationToken);

    /// <summary>
    /// Removes only the transaction and leaves account balances alone; RevertAndDeleteAsync undoes
    /// the entries first.
    /// </summary>
    public virtual Task DeleteAsync(TTransaction transaction, CancellationToken cancellationToken = default) =>
        TransactionRepository.DeleteAsync(transaction, cancellationToken);

    public virtual async Task RevertAndDeleteAsync<TAccount>(TTransaction transaction, CancellationToken cancellationToken = default) where TAccount : Account {
        // The revert comes before the delete, so if the revert throws, the transaction is kept.
        await RevertAsync<TAccount>(transaction, cancellationToken);
        await TransactionRepository.DeleteAsync(transaction, cancellationToken);
    }
    public virtual async Task RevertAsync<TAccount>(TTransaction transaction, CancellationToken cancellationToken = default) where TAccount : Account
    {
        // Fewer than two entries throws, so a transaction with exactly one entry is rejected as
        // well.
        if (transaction.JournalEntries.Count < 2)
        {
            throw new InvalidOperationException("Cannot revert a transaction with no journal entries.");
        }

        var chartOfAccounts = ServiceProvider.GetService(typeof(IChartOfAccounts<TAccount>)) as IChartOfAccounts<TAccount>
                              ?? throw new InvalidOperationException(
                                  $"No service found for {typeof(IChartOfAccounts<TAccount>)}");

        // Pull accounts
        var accountIds = transaction.JournalEntries.Select(x => x.AccountId).Distinct().ToArray();
        // The result is keyed by account id, which lets each entry look up its own account below.
        var accounts = await chartOfAccounts.GetAsync(accountIds, cancellationToken);

        // If any account is missing, this throws before Revert runs, so no account has changed.
        if (accounts.Count != accountIds.Length)
        {
            throw new InvalidOperationException("Not all accounts were found.");
        }
        
        // Revert each entry
        foreach (var entry in transaction.JournalEntries)
        {
            // Entries are not deduplicated here, so an account with two entries has Revert called
            // twice, once for each entry.
            var account = accounts[entry.AccountId];
            // A mismatch can throw after earlier entries were reverted in memory, but this still
            // comes before any UpdateAsync, so nothing has been saved yet.
            if (account.BusinessId != transaction.BusinessId)
            {
                throw new InvalidOperationException($"Account {account.Name} doesn't belong to the same business as the transaction");
            }
            
            account.Revert(entry);
        }

        // Save accounts
        foreach (var (_, account) in accounts)
        {
            // Each distinct account is saved once, after all of its entries have been reverted.
            await chartOfAccounts.UpdateAsync(account, cancellationToken);
        }
    }
}
