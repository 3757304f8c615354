using Morabaa.X.Common.Core.Entities;
using Vogen;

namespace ProjectLegolas.ProfitCenters.Entities;

[ValueObject<Ulid>]
public readonly partial struct ProfitCenterId
{
    public static ProfitCenterId New() => From(Ulid.NewUlid());
}

/// <summary>
/// A node in a business's profit center hierarchy; ParentId links it to the center above.
/// </summary>
public class ProfitCenter : IEntity<ProfitCenterId>
{
    public ProfitCenterId Id { get; set; }
    public Guid BusinessId { get; set; }
    public string Name { get; set; } = string.Empty;
    public ProfitCenterId? ParentId { get; set; }
}
