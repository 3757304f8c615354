/*
 * Builds a transaction's journal lines straight from a caller-supplied list. Each request entry
 * becomes one JournalEntry with its own account, money, side and note, while the transaction id,
 * timestamp and one shared transaction type come from this transaction.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ProjectLegolas.Journal.Dtos;
using Morabaa.X.Common.Core.Entities;
using Vogen;
using ProjectLegolas.Monetary;
namespace ProjectLegolas.Journal.Entities;

public class ManualTransaction : Transaction
{
    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IManualTransactionRequest manualRequest)
        {
            throw new ArgumentException("Request must be a TransactionRequest", nameof(request));
        }
        // A blank type falls back to "ManualTransaction"; otherwise it is trimmed, so " Adjust "
        // is stored as "Adjust".
        var type = string.IsNullOrWhiteSpace(request.Type) ? "ManualTransaction" : request.Type.Trim();
        // Drops any lines already held in _journalEntries before the request's entries are
        // applied.
        _journalEntries.Clear();
        // Append manual journal entries from the request
        foreach (var entry in manualRequest.Entries)
        {
            Apply(new JournalEntry
            {
                AccountId = entry.AccountId,
                Money = (Money)entry.Money,
                TransactionId = this.Id,
                TransactionType = type,
                Type = entry.Type,
                Note = entry.Note,
                Timestamp = this.Timestamp
            });
        }
    }
}
