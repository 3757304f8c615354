// Stand-in for the external common library's repository contract.
namespace Morabaa.X.Common.Core.Repositories;

public interface ICRUDRepository<T>;
