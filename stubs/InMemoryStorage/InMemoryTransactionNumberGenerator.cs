// Stand-in for the caller's numbering: a counter per business.
using ProjectLegolas.Journal.Data;
using ProjectLegolas.Journal.Entities;

namespace InMemoryStorage;

public class InMemoryTransactionNumberGenerator : ITransactionNumberGenerator
{
    private readonly Dictionary<Guid, int> _lastNumbers = [];

    public Task<string> GenerateAsync<TTransaction>(TTransaction transaction, CancellationToken cancellationToken = default)
        where TTransaction : Transaction
    {
        var number = _lastNumbers.GetValueOrDefault(transaction.BusinessId) + 1;
        _lastNumbers[transaction.BusinessId] = number;
        return Task.FromResult(number.ToString());
    }
}
