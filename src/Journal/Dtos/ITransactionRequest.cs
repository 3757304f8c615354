/*
 * Gives every typed transaction request a shared header: optional id, business, optional
 * timestamp, note, number and type.
 */
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Dtos;
public interface ITransactionRequest<TTransaction> : IBaseTransactionRequest<TTransaction> where TTransaction : Transaction
{
    TransactionId? Id { get; set; }
    Guid BusinessId { get; set; }
    DateTimeOffset? Timestamp { get; set; }
    string Note { get; set; }
    string Number { get; set; }
    string Type { get; set; }
}

/// <summary>
/// The update contract stands apart from ITransactionRequest and carries only the timestamp and
/// note.
/// </summary>
public interface IUpdateTransactionRequest
{
    DateTimeOffset? Timestamp { get; set; }
    string Note { get; set; }
}
