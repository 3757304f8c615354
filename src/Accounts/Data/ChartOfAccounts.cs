using ProjectLegolas.Accounts.Dtos;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Entities;
using Ulid = System.Ulid;

namespace ProjectLegolas.Accounts.Data;

/// <summary>
/// Provides functionality to manage the chart of accounts, including creating, retrieving, and seeding account
/// information.
/// </summary>
/// <remarks>This class extends <see cref="ChartOfAccounts{TAccount}"/>  to provide specific implementations for
/// managing accounts in the chart of accounts.  It relies on an  <see cref="IAccountRepository{TAccount}"/> for data
/// access and an  <see cref="IAccountNumberGenerator{TAccount}"/> for generating unique account numbers.</remarks>
public class ChartOfAccounts : ChartOfAccounts<Account>, IChartOfAccounts
{
    public ChartOfAccounts(
      IAccountRepository<Account> repository, 
      IAccountNumberGenerator<Account> accountNumberGenerator) : base(repository, accountNumberGenerator)
    {
    }
}

/// <summary>
/// Provides functionality for managing a hierarchical chart of accounts, including creation, retrieval, and seeding of
/// accounts.
/// </summary>
/// <remarks>This class implements <see cref="IChartOfAccounts{TAccount}"/> and serves as a base for managing
/// account hierarchies in a business context. It supports operations such as creating individual accounts, seeding
/// predefined account structures, and building hierarchical account trees. The class is designed to work with account
/// entities that can form a parent-child relationship, enabling nested account structures.</remarks>
/// <typeparam name="TAccount">The type of account entity, which must inherit from <see cref="Account"/>  and provide a parameterless
/// constructor.</typeparam>
public class ChartOfAccounts<TAccount>(
  IAccountRepository<TAccount> repository, 
  IAccountNumberGenerator<TAccount> accountNumberGenerator)
  
  : IChartOfAccounts<TAccount>
  where TAccount : Account, new()
{
    protected readonly IAccountRepository<TAccount> Repository = repository;
    protected readonly IAccountNumberGenerator<TAccount> AccountNumberGenerator = accountNumberGenerator;
    
    /// <summary>
    /// Determines whether the specified account is valid for a transaction of the given type.
    /// </summary>
    /// <remarks>This method checks whether the account is marked as transactional. Accounts that are not
    /// transactional are not eligible for recording transactions.</remarks>
    /// <typeparam name="TTransaction">The type of transaction to validate against.</typeparam>
    /// <param name="account">The account to validate. Must not be <see langword="null"/>.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests.</param>
    /// <returns><see langword="true"/> if the account is valid for the specified transaction type; otherwise,  <see
    /// langword="false"/>. An account is considered valid if its <see cref="Account.IsTransactional"/> property  is set
    /// to <see langword="true"/>.</returns>
    public virtual Task<bool> IsValidAccountForTransactionAsync<TTransaction>(TAccount account,
      CancellationToken cancellationToken = default)
      where TTransaction : Transaction =>
      Task.FromResult(account.IsTransactional);

    /// <summary>
    /// Seeds initial account data for the specified business identifier.
    /// </summary>
    /// <remarks>This method is typically used to initialize account data for a new business. The specific
    /// seeding logic is determined by the implementation.</remarks>
    /// <param name="businessId">The unique identifier of the business for which to seed account data.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>An array of <typeparamref name="TAccount"/> objects representing the seeded accounts. Returns an empty array
    /// if no accounts are seeded.</returns>
    public virtual Task<TAccount[]> SeedAsync(
      Guid businessId,
      CancellationToken cancellationToken = default) =>
      Task.FromResult(Array.Empty<TAccount>());

    /// <summary>
    /// Adds a new account to the repository based on the specified request.
    /// </summary>
    /// <remarks>The method generates a new account ID and account number, validates the account hierarchy, and
    /// assigns default values as necessary. An account must have either a parent account or a nature specified; if a
    /// parent account is provided, the nature is inherited from the parent. The method ensures that the account number
    /// and nature are set before persisting the account to the repository.</remarks>
    /// <param name="addAccountRequest">The request containing the account details to be added, including name, number, nature, and optional
    /// parent account.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>A task that represents the asynchronous operation. The task result contains the newly created account entity.</returns>
    /// <exception cref="InvalidDataException">Thrown if the account does not have either a parent ID or a nature specified.</exception>
    /// <exception cref="InvalidOperationException">Thrown if the specified parent account is not found in the repository.</exception>
    public virtual async Task<TAccount> AddAsync(
      AddAccountRequest addAccountRequest,
      CancellationToken cancellationToken = default)
    {
        // The equality check rejects both "neither set" and "both set": a child account may not
        // carry its own nature, and a root account must carry one. Exactly one of ParentId and
        // Nature has to be supplied.
        if(addAccountRequest.ParentId.HasValue == addAccountRequest.Nature.HasValue)
            throw new InvalidDataException("Account must have either a parent or a nature");
        
        if (addAccountRequest.ParentId.HasValue)
        {
            var parent = await Repository.FindAsync(addAccountRequest.ParentId.Value, cancellationToken);
            if (parent is null)
                throw new InvalidOperationException($"Parent account {addAccountRequest.ParentId} not found");
            // The nature is copied from the parent, so a child always gets the parent's nature.
            // This overwrites the request object the caller passed in, which the caller will see
            // after the call returns.
            addAccountRequest.Nature = parent.Nature;
        }
        
        // This check can only fail when the parent is found but Nature is still null afterwards.
        // The earlier check already rejects a missing nature on a root request.
        if(!addAccountRequest.Nature.HasValue)
            throw new InvalidDataException("Account must have a nature");
        
        var account = new TAccount
        {
            Name = addAccountRequest.Name,
            Note = addAccountRequest.Note,
            Id = AccountId.From(Ulid.NewUlid()),
            BusinessId = addAccountRequest.BusinessId,
            Nature = addAccountRequest.Nature.Value,
            Number = addAccountRequest.Number ?? "",
            IsTransactional = addAccountRequest.IsTransactional,
            ParentId = addAccountRequest.ParentId,
            Address = addAccountRequest.Address,
            PhoneNumber = addAccountRequest.PhoneNumber
        }; 
       
        // A null Number was turned into "" above, so the generator runs for null, empty and
        // whitespace-only numbers alike. It runs after every other field is set, so it can read
        // the whole account, including ParentId and Nature. Unlike the TAccount overload, this
        // method does not check the generated value afterwards.
        if (string.IsNullOrWhiteSpace(account.Number))
            account.Number = await AccountNumberGenerator.GenerateAsync(account, cancellationToken);
        
        await Repository.AddAsync(account, cancellationToken);
        return account;
    }

    /// <summary>
    /// Adds a new account asynchronously by generating an account number if it is not already provided.
    /// </summary>
    /// <remarks>If the account number is not provided, it will be generated using the configured account
    /// number generator. The operation will fail if the account number is still null or empty  after the generation
    /// attempt.</remarks>
    /// <param name="account">The account to be added. The <see cref="Account.Number"/> property must be set, or it will be generated if
    /// empty.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>A task that represents the asynchronous operation.</returns>
    /// <exception cref="InvalidOperationException">Thrown if the account number is null or empty after attempting to generate it.</exception>
    public virtual async Task AddAsync(
      TAccount account,
      CancellationToken cancellationToken = default)
    {
        // Only blank numbers are generated. A caller-supplied number is stored as given, with no
        // check here that it is unique.
        if (string.IsNullOrWhiteSpace(account.Number))
        {
            account.Number = await AccountNumberGenerator.GenerateAsync(account, cancellationToken);
            // The generator's result is checked again, so the repository never receives an account
            // whose number is still blank.
            if (string.IsNullOrWhiteSpace(account.Number))
                throw new InvalidOperationException("Account number is required");
        }
        
        await Repository.AddAsync(account, cancellationToken);
    }

    /// <summary>
    /// Builds and adds a hierarchical chart of accounts based on the specified request.
    /// </summary>
    /// <remarks>This method initializes a chart of accounts for a business by creating a root account and
    /// recursively adding child accounts as defined in the request. The chart of accounts is unique per business and
    /// cannot be created if it already exists.</remarks>
    /// <param name="accountTreeRequest">The request containing the structure and details of the accounts to be added. Must include the business
    /// identifier and account definitions.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>An array of <typeparamref name="TAccount"/> objects representing all accounts that were added, including the
    /// root account and its descendants.</returns>
    /// <exception cref="InvalidOperationException">Thrown if a chart of accounts already exists for the business.</exception>
    public virtual async Task<TAccount[]> AddAsync(
      AccountTreeRequest accountTreeRequest, 
      CancellationToken cancellationToken = default)
    {
        // An empty tree returns before the existence check, so an empty request succeeds even for
        // a business that already has accounts.
        if (accountTreeRequest.Accounts.Length < 1)
            return [];
        // The check is whether the business has any account at all, not just a root. A business
        // with one account added through the single-account path can therefore no longer receive a
        // tree. Nothing here makes this check and the adds below atomic, so two concurrent calls
        // can both pass it.
        if (await Repository.AnyAsync(new GetAccountsQuery<TAccount> { BusinessId = accountTreeRequest.BusinessId }, cancellationToken))
            throw new InvalidOperationException("Chart of accounts already exists");
            
        List<TAccount> accounts = new();
        
        foreach (var account in accountTreeRequest.Accounts)
        {
            // Top-level accounts in the tree get no ParentId. Their Nature and Number come from
            // the request as given; the number generator is not used for trees.
            var account1 = new TAccount
            {
                Name = account.Name,
                Note = account.Note,
                Id = AccountId.From(Ulid.NewUlid()),
                BusinessId = accountTreeRequest.BusinessId,
                Nature = account.Nature,
                Number = account.Number,
                IsTransactional = account.IsTransactional,
            };
            
            // The parent is added to the list before its children, so the list is in pre-order.
            // Example: roots A and B, where A has child C, gives [A, C, B]. Every parent therefore
            // comes before its descendants when the accounts are added below.
            accounts.Add(account1);
            
            // The null-conditional comparison is false when Children is null, so leaf nodes may
            // leave Children unset.
            if(account.Children?.Length > 0)
                accounts.AddRange(GetAccountsToAdd(account1, account.Children));
        }
        
        // Accounts are added one at a time in pre-order, so each parent is added before any child
        // that points to it. A failure partway leaves the earlier accounts already handed to the
        // repository.
        foreach (var account in accounts)
            await Repository.AddAsync(account, cancellationToken);

        return accounts.ToArray();
    }

    /// <summary>
    /// Applies a collection of journal entries to their corresponding accounts and updates the repository.
    /// </summary>
    /// <remarks>This method retrieves the accounts associated with the provided journal entries, applies the
    /// entries to these accounts, and updates the repository. Ensure that all account IDs in the journal entries are
    /// valid and exist in the repository to avoid exceptions.</remarks>
    /// <param name="entries">The journal entries to apply. Each entry must reference a valid account ID.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests during the operation.</param>
    /// <returns>A task that represents the asynchronous operation. The task completes when the entries have been applied and the
    /// repository has been updated.</returns>
    /// <exception cref="InvalidOperationException">Thrown if an entry references an account that is not found.</exception>
    public virtual async Task ApplyEntriesAsync(
      IEnumerable<JournalEntry> entries,
      CancellationToken cancellationToken = default)
    {
        // The sequence is materialised once because it is read twice: once for the ids and once
        // for posting. Enumerating a lazy source twice could produce different entries.
        var arr = entries.ToArray();
        if(arr.Length < 1) 
            return;
        
        // Distinct ids mean each account is fetched once, even when many entries post to it.
        // Example: entries on accounts X, X and Y fetch just X and Y.
        var accountIds = arr
            .Select(x => x.AccountId)
            .Distinct()
            .ToArray();
        
        var accounts = await GetAsync(accountIds, cancellationToken);

        foreach (var journalEntry in arr)
        {
            // A missing account throws after earlier entries in the array may already have been
            // applied in memory. Those changes are not saved, because UpdateRangeAsync runs only
            // after the whole loop.
            if(!accounts.TryGetValue(journalEntry.AccountId, out var account))
                throw new InvalidOperationException($"Account {journalEntry.AccountId} not found");
            
            // Entries are applied in their input order. Several entries for one account all change
            // the same instance taken from the dictionary.
            account.Apply(journalEntry);
        }
        
        // Every fetched account is updated, one call for all of them. Whether this is persisted
        // immediately depends on the repository; SaveChangesAsync is exposed separately.
        await UpdateRangeAsync(accounts.Values, cancellationToken);
    }

    /// <summary>
    /// Retrieves a collection of <see cref="JournalEntry"/> objects associated with the specified account.
    /// </summary>
    /// <param name="accountId">The unique identifier of the account for which to retrieve journal entries.</param>
    /// <param name="idGt">An optional identifier of a <see cref="JournalEntry"/> to retrieve entries with an ID greater than the specified
    /// value.</param>
    /// <param name="limit">The maximum number of journal entries to retrieve. The default value is 25.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>A collection of <see cref="JournalEntry"/> objects associated with the specified account. If no journal entries are
    /// found,  an empty collection is returned.</returns>
    public virtual Task<JournalEntry[]> GetEntriesAsync(
      AccountId accountId, 
      JournalEntryId? idGt = null, 
      int limit = 25,
      CancellationToken cancellationToken = default) =>
      Repository.GetEntriesAsync(accountId, idGt, limit, cancellationToken);
    
    /// <summary>
    /// Asynchronously retrieves the account associated with the specified identifier.
    /// </summary>
    /// <param name="id">The unique identifier of the account to retrieve.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>The account corresponding to the specified identifier, or <see langword="null"/> if no account is found.</returns>
    public virtual Task<TAccount?> FindAsync(AccountId id, 
      CancellationToken cancellationToken = default) =>
      Repository.FindAsync(id, cancellationToken);
    
    /// <summary>
    /// Retrieves a collection of accounts corresponding to the specified account identifiers.
    /// </summary>
    /// <param name="ids">The unique identifiers of the accounts to retrieve.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>A dictionary of <typeparamref name="TAccount"/> objects keyed by their identifiers, holding only the accounts
    /// that exist for the provided IDs. An empty dictionary is returned if no IDs are given.</returns>
    public virtual async Task<Dictionary<AccountId, TAccount>> GetAsync(
      IEnumerable<AccountId> ids,
      CancellationToken cancellationToken = default)
    {
        // The ids are materialised once, so an empty input can skip the repository call entirely.
        var arr = ids.ToArray();
        if (arr.Length < 1)
        {
            return new Dictionary<AccountId, TAccount>();
        }
        var accounts = await Repository.GetAsync(arr, cancellationToken);
        // ToDictionary throws on duplicate keys. This line relies on the repository returning each
        // account only once. Ids with no matching account are simply absent from the result rather
        // than causing an error.
        return accounts.ToDictionary(x => x.Id);
    }

    /// <summary>
    /// Retrieves a collection of accounts based on the specified query parameters.
    /// </summary>
    /// <remarks>This method allows filtering accounts using paging, searching, and other criteria defined in
    /// the <typeparamref name="TQuery"/> object.</remarks>
    /// <typeparam name="TQuery">The type of query object used to define the search and filter criteria. Must inherit from <see
    /// cref="GetAccountsQuery{TAccount}"/>.</typeparam>
    /// <param name="query">The query object containing filter, sorting, and paging parameters for retrieving accounts.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>A task representing the asynchronous operation. The task result contains an array of <typeparamref name="TAccount"/>
    /// objects that match the specified query criteria.</returns>
    public virtual Task<TAccount[]> GetAsync<TQuery>(
      TQuery query, 
      CancellationToken cancellationToken = default) where TQuery : GetAccountsQuery<TAccount> => 
      Repository.GetAsync(query, cancellationToken);

    /// <summary>
    /// Retrieves a queryable collection of accounts based on the specified query parameters.
    /// </summary>
    /// <remarks>This method delegates the query execution to the underlying repository. The returned queryable
    /// can be further refined using LINQ operations.</remarks>
    /// <typeparam name="TQuery">The type of query object that defines the search and filter criteria for accounts. Must inherit from <see
    /// cref="GetAccountsQuery{TAccount}"/>.</typeparam>
    /// <param name="query">The query object containing the filter and search parameters used to retrieve accounts.</param>
    /// <returns>An <see cref="IQueryable{TAccount}"/> representing the collection of accounts that match the specified query
    /// criteria.</returns>
    public virtual IQueryable<TAccount> GetQueryable<TQuery>(TQuery query) where TQuery : GetAccountsQuery<TAccount> =>
      Repository.GetQueryable(query);

    /// <summary>
    /// Retrieves a queryable collection of accounts.
    /// </summary>
    /// <returns>An <see cref="IQueryable{T}"/> representing the collection of accounts.</returns>
    public virtual IQueryable<TAccount> GetQueryable() => Repository.GetQueryable();

    /// <summary>
    /// Asynchronously saves all changes made in the repository.
    /// </summary>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>A task that represents the asynchronous save operation.</returns>
    public virtual Task<int> SaveChangesAsync(
      CancellationToken cancellationToken = default) =>
      Repository.SaveChangesAsync(cancellationToken);

    /// <summary>
    /// Updates the specified account in the repository asynchronously.
    /// </summary>
    /// <param name="account">The account to update. Must not be <see langword="null"/>.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>A task that represents the asynchronous update operation.</returns>
    public virtual Task UpdateAsync(TAccount account,
      CancellationToken cancellationToken = default) =>
      Repository.UpdateAsync(account, cancellationToken);

    /// <summary>
    /// Updates a collection of accounts asynchronously.
    /// </summary>
    /// <param name="account">The collection of accounts to be updated.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>A task that represents the asynchronous update operation.</returns>
    public virtual Task UpdateRangeAsync(IEnumerable<TAccount> account,
      CancellationToken cancellationToken = default) =>
      Repository.UpdateRangeAsync(account, cancellationToken);
    
    /// <summary>
    /// Deletes the specified account from the repository asynchronously.
    /// </summary>
    /// <param name="account">The account to be deleted. Cannot be <see langword="null"/>.</param>
    /// <param name="cancellationToken">A token to observe while waiting for the task to complete, allowing the operation to be canceled.</param>
    /// <returns>A task that represents the asynchronous delete operation.</returns>
    public virtual Task DeleteAsync(TAccount account,
      CancellationToken cancellationToken = default) =>
      Repository.DeleteAsync(account, cancellationToken);

    /// <summary>
    /// Asynchronously deletes a range of accounts from the repository.
    /// </summary>
    /// <param name="account">The collection of accounts to be deleted.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>A task that represents the asynchronous delete operation.</returns>
    public virtual Task DeleteRangeAsync(IEnumerable<TAccount> account,
      CancellationToken cancellationToken = default) =>
      Repository.DeleteRangeAsync(account, cancellationToken);

    /// <summary>
    /// Deletes the specified account asynchronously by its unique identifier.
    /// </summary>
    /// <param name="accountId">The unique identifier of the account to be deleted.</param>
    /// <param name="cancellationToken">A token to monitor for cancellation requests. The operation will be canceled if the token is triggered.</param>
    /// <returns>A task that represents the asynchronous delete operation.</returns>
    public virtual Task DeleteAsync(AccountId accountId, 
      CancellationToken cancellationToken = default) =>
      Repository.DeleteAsync(accountId, cancellationToken);

    /// <summary>
    /// Builds the subtree under parent in pre-order: each child comes before its own children.
    /// Every child takes BusinessId and ParentId from the parent object passed in, so the whole
    /// subtree links to the ids generated above. Nature is not inherited here, unlike
    /// AddAsync(AddAccountRequest): each node uses the Nature from its own request entry.
    /// </summary>
    protected virtual List<TAccount> GetAccountsToAdd(
        Account parent, 
        IEnumerable<AccountTreeRequest.AddAccountRequest> children) 
    {
        List<TAccount> accounts = new();
        
        foreach (var account in children)
        {
            // The Id is generated before the recursive call, because the child accounts need it as
            // their ParentId.
            var account1 = new TAccount
            {
                Name = account.Name,
                Note = account.Note,
                Id = AccountId.From(Ulid.NewUlid()),
                BusinessId = parent.BusinessId,
                Nature = account.Nature,
                ParentId = parent.Id,
                Number = account.Number,
                IsTransactional = account.IsTransactional
            };
            
            accounts.Add(account1);
            
            // The recursion depth equals the depth of the request tree; each level adds one call
            // frame.
            if(account.Children?.Length > 0)
                accounts.AddRange(GetAccountsToAdd(account1, account.Children));
        }
        
        return accounts;
    }

    #region Feature: FEATURE_FREQUENTLY_USED_ACCOUNTS
    /// <summary>
    /// Empty in this class, so GetFrequentlyUsedAccountOptions returns no options unless a derived
    /// class overrides it. The same array instance is returned to every caller.
    /// </summary>
    private readonly string[] _frequentlyUsedAccountOptions = [];

    /// <summary>
    /// Retrieves a list of frequently used account options.
    /// </summary>
    /// <returns>An array of strings representing the frequently used account options.  If no options are available, an empty
    /// array is returned.</returns>
    public virtual string[] GetFrequentlyUsedAccountOptions() => _frequentlyUsedAccountOptions;

    /// <summary>
    /// Attempts to asynchronously find a frequently used account for the specified business and option.
    /// </summary>
    /// <param name="businessId">The unique identifier of the business for which to find the account.</param>
    /// <param name="option">The specific option or category used to filter frequently used accounts.</param>
    /// <param name="cancellationToken">A token to observe while waiting for the task to complete, allowing the operation to be canceled.</param>
    /// <returns>A task that represents the asynchronous operation. The base implementation always returns
    /// <see langword="null"/>.</returns>
    public virtual Task<TAccount?> TryFindFrequentlyUsedAccountAsync(
        Guid businessId, string option,
        CancellationToken cancellationToken = default) =>
        Task.FromResult<TAccount?>(null);

    /// <summary>
    /// Finds the grouping account a frequently used account is created under. The base
    /// implementation always returns <see langword="null"/>.
    /// </summary>
    public virtual Task<TAccount?> TryFindFrequentlyUsedParentAccountAsync(
        Guid businessId, string option,
        CancellationToken cancellationToken = default) =>
        Task.FromResult<TAccount?>(null);

    /// <summary>
    /// Same lookup as TryFindFrequentlyUsedAccountAsync, but throws when nothing is found.
    /// </summary>
    /// <exception cref="InvalidOperationException">Thrown if no account is found for the option.</exception>
    public virtual async Task<TAccount> FindFrequentlyUsedAccountAsync(
        Guid businessId, string option,
        CancellationToken cancellationToken = default) =>
        await TryFindFrequentlyUsedAccountAsync(businessId, option, cancellationToken)
        ?? throw new InvalidOperationException($"Account for option {option} not found.");
    #endregion
}
