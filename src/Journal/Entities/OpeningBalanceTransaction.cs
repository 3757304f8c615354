/*
 * Records an opening balance as two lines for the same Money: the new account takes the requested
 * side and a capital account takes the opposite side. SetProps copies the account ids and amount
 * from the request after the base properties. IsValid checks the request and those copied ids, and
 * Validate turns a failed check into an exception carrying the reason code. AppendJournalEntries
 * reads accounts and amount from the properties rather than the request, so it relies on SetProps
 * having filled them.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ProjectLegolas.Accounts.Entities;
using ProjectLegolas.Journal.Dtos;
using Morabaa.X.Common.Core.Entities;
using Vogen;
using ProjectLegolas.Monetary;
namespace ProjectLegolas.Journal.Entities;

public class OpeningBalanceTransaction : Transaction
{
    public AccountId CaptialAccountId { get; set; }
    public Account CaptialAccount { get; set; }
    public AccountId NewAccountId { get; set; }
    public Account NewAccount { get; set; }
    /// <summary>
    /// Stays a zero USD amount until SetProps copies the request's money.
    /// </summary>
    public Money Money { get; set; } = new Money("USD", 0);
    protected override void AppendJournalEntries<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IOpeningBalanceRequest oRequest)
        {
            throw new ArgumentException("Request must be an OpeningBalanceRequest", nameof(request));
        }
        _journalEntries.Clear();
        // The capital line takes the opposite side: a Debit BalanceState gives a Credit here, and
        // any other state gives a Debit, so the two lines offset.
        Apply(new JournalEntry
        {
            AccountId = CaptialAccountId,
            Money = Money,
            Type = oRequest.BalanceState == JournalEntryType.Debit ? JournalEntryType.Credit : JournalEntryType.Debit,
            TransactionId = this.Id,
            TransactionType = "OpeningBalanceTransaction",
            Timestamp = this.Timestamp
        });
        // The new account takes the requested state for the same amount. For example, Debit 500 on
        // the new account is matched by Credit 500 on capital.
        Apply(new JournalEntry
        {
            AccountId = NewAccountId,
            Money = Money,
            Type = oRequest.BalanceState,
            TransactionId = this.Id,
            TransactionType = "OpeningBalanceTransaction",
            Timestamp = this.Timestamp
        });

    }

    protected override void Validate<TTransaction, TRequest>(TRequest request)
    {
        var (isValid, message) = IsValid<TTransaction, TRequest>(request);
        if (!isValid)
        {
            throw new Exception(message);
        }
    }

    protected override (bool, string) IsValid<TTransaction, TRequest>(TRequest request)
    {
        if (request is not IOpeningBalanceRequest oRequest)
        {
            return (false, "NotOpeningBalanceRequest");
        }
        // This compares the request's ids, while the empty-id checks below read this instance's
        // copies, which hold request values only after SetProps.
        if (oRequest.CaptialAccountId == oRequest.NewAccountId)
        {
            return (false, "SameCapitalAndNewAccount");
        }
        // Zero fails as well as negatives.
        if (oRequest.Money.Amount <= 0)
        {
            return (false, "NonPositiveMoney");
        }
        if (this.NewAccountId.Value == Ulid.Empty)
        {
            return (false, "EmptyNewAccountId");
        }
        if (this.CaptialAccountId.Value == Ulid.Empty)
        {
            return (false, "EmptyCapitalAccountId");
        }
        return (true, string.Empty);
    }

    protected override void SetProps<TTransaction, TRequest>(TRequest request)
    {
        // The base properties are set before the type check, so a request of the wrong type throws
        // only after base.SetProps has run.
        base.SetProps<TTransaction, TRequest>(request);
        if (request is not IOpeningBalanceRequest oRequest)
        {
            throw new ArgumentException("Request must be an OpeningBalanceRequest", nameof(request));
        }
        this.CaptialAccountId = oRequest.CaptialAccountId;
        this.NewAccountId = oRequest.NewAccountId;
        this.Money = (Money)oRequest.Money;
    }
}
