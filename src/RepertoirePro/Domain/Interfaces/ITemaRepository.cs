/*
 * Song repository that can also load songs with their related entities.
 */
using RepertoirePro.Domain.Entities;

namespace RepertoirePro.Domain.Interfaces;

public interface ITemaRepository : IBaseRepository<Tema>
{
    Task<IEnumerable<Tema>> GetAllWithRelationsAsync();
}
