/*
 * Defines the fields shared by every request that creates a transaction: business, optional
 * timestamp, note, number and type. The generic parameter carries no data and only ties each
 * request to the transaction type it builds.
 */
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Dtos;

public interface IBaseTransactionRequest<TTransaction>
    where TTransaction : BaseTransaction
{
    public Guid BusinessId { get; set; }
    public DateTimeOffset? Timestamp { get; set; }
    public string Note { get; set; }
    public string Number { get; set; }
    public string Type { get; set; }
}

public abstract class BaseTransactionRequest<TTransaction>
    : IBaseTransactionRequest<TTransaction>
    where TTransaction : BaseTransaction
{
    public Guid BusinessId { get; set; }
    public DateTimeOffset? Timestamp { get; set; }
    public string Note { get; set; }
    public string Number { get; set; }
    public string Type { get; set; }
}
