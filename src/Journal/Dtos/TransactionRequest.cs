/*
 * Base of the transaction requests that ties each one to its Transaction type and carries the id,
 * business, time, note, number and type fields they share.
 */
using System;
using ProjectLegolas.Journal.Entities;

namespace ProjectLegolas.Journal.Dtos;

public abstract class TransactionRequest<TTransaction> : ITransactionRequest<TTransaction>
    where TTransaction : Transaction
{
    /// <summary>
    /// Nullable, so a request may come without an id.
    /// </summary>
    public TransactionId? Id { get; set; }
    public Guid BusinessId { get; set; }
    public DateTimeOffset? Timestamp { get; set; }
    public string Note { get; set; }
    public string Number { get; set; }
    public string Type { get; set; }
}
