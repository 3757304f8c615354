/*
 * Request shapes for creating accounts. AccountTreeRequest carries a whole nested tree of accounts
 * for one business, where each node holds its own children. The top-level AddAccountRequest adds a
 * single account and can place it under an existing parent by id.
 */
using ProjectLegolas.Accounts.Entities;
using System.ComponentModel.DataAnnotations;

namespace ProjectLegolas.Accounts.Dtos;

public class AccountTreeRequest
{
    public Guid BusinessId { get; set; }
    public required AddAccountRequest[] Accounts { get; set; }
    /// <summary>
    /// This nested type is distinct from the top-level AddAccountRequest. Its Children array lets
    /// nodes nest to any depth.
    /// </summary>
    public class AddAccountRequest
    {
        public AccountNature Nature { get; set; }
        public bool IsTransactional { get; set; }
        public string Name { get; set; } = string.Empty;
        public string Number { get; set; } = string.Empty;
        public string? Note { get; set; }
        public AddAccountRequest[]? Children { get; set; }
    }
}
public class AddAccountRequest
{
    public AccountNature? Nature { get; set; }
    public AccountId? ParentId { get; set; }
    public required Guid BusinessId { get; set; }
    public string? Number { get; set; }
    public string? Note { get; set; }
    public required string Name { get; set; } = string.Empty;
    /// <summary>
    /// An omitted value stays true.
    /// </summary>
    public bool IsTransactional { get; set; } = true;
    public string? PhoneNumber { get; set; }
    public string? Address { get; set; }
}
