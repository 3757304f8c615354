// Stand-in for the external common library's entity contracts: only the members the library uses.
namespace Morabaa.X.Common.Core.Entities;

public interface IEntity<TId>
{
    TId Id { get; }
}

public interface IDeletableEntity<TId> : IEntity<TId>
{
    DateTimeOffset? DeletedAt { get; set; }
}

/// <summary>
/// Plain marker; the id types are written by hand in the library.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class GenerateEntityIdAttribute : Attribute;
