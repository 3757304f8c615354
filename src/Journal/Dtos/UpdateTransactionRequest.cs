/*
 * Input for updating a transaction, limited to its timestamp and note.
 */
using System;

namespace ProjectLegolas.Journal.Dtos;

public class UpdateTransactionRequest : IUpdateTransactionRequest
{
    public DateTimeOffset? Timestamp { get; set; }
    public string Note { get; set; }
}
