/*
 * Generic asynchronous listing, adding, updating and deleting by id for an entity.
 */
namespace RepertoirePro.Domain.Interfaces;

public interface IBaseRepository<T> where T : class
{
    Task<IEnumerable<T>> GetAllAsync();

    Task AddAsync(T entity);

    Task UpdateAsync(T entity);

    Task DeleteAsync(int id);
}
