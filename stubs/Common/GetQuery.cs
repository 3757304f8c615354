// Stand-in for the external common library's query base: a text query, a limit, a sort and the filter.
namespace Morabaa.X.Common.Core.DTOs.Queries;

public interface IGetQuery<T>
{
    string? Query { get; set; }
    int? Limit { get; set; }
    /// <summary>
    /// "id" sorts by id ascending, "-id" descending.
    /// </summary>
    string? Sort { get; set; }
    IQueryable<T> GetFiltered(IQueryable<T> queryable);
}

public interface IGetQuery<T, TId> : IGetQuery<T>;

public abstract class GetQuery<T, TId> : IGetQuery<T, TId>
{
    public string? Query { get; set; }
    public int? Limit { get; set; }
    public string? Sort { get; set; }
    public abstract IQueryable<T> GetFiltered(IQueryable<T> queryable);
}
