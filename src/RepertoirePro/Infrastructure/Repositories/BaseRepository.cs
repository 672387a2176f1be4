/*
 * Generic EF Core repository: each method works on the DbSet of T from one shared context, and
 * every write is saved at once with SaveChangesAsync. AddAsync and UpdateAsync clear the change
 * tracker before attaching, so entities left tracked by earlier calls on the same context are
 * dropped first.
 */
using Microsoft.EntityFrameworkCore;
using RepertoirePro.Domain.Interfaces;
using RepertoirePro.Infrastructure.Data;

namespace RepertoirePro.Infrastructure.Repositories
{
    public class BaseRepository<T> : IBaseRepository<T> where T : class
    {
        protected readonly MusicListDbContext _context;
        protected readonly DbSet<T> _dbSet;

        public BaseRepository(MusicListDbContext context)
        {
            _context = context;
            _dbSet = context.Set<T>();
        }

        public async Task<IEnumerable<T>> GetAllAsync()
        {
            // Results are not tracked, so edits made to them are saved only by passing them to
            // UpdateAsync.
            return await _dbSet.AsNoTracking().ToListAsync();
        }

        public async Task<T?> GetByIdAsync(int id)
        {
            // Returns null when no row has this key; the entity needs a single int key.
            return await _dbSet.FindAsync(id);
        }

        public virtual async Task AddAsync(T entity)
        {
            // Olvida lo rastreado antes (filas editadas o de antes de un borrado total): evita choques de clave
            _context.ChangeTracker.Clear();
            await _dbSet.AddAsync(entity);
            await _context.SaveChangesAsync();
        }

        public virtual async Task UpdateAsync(T entity)
        {
            _context.ChangeTracker.Clear();
            _dbSet.Update(entity);
            await _context.SaveChangesAsync();
        }

        public async Task DeleteAsync(int id)
        {
            // An unknown id does nothing and saves nothing.
            var entity = await _dbSet.FindAsync(id);
            if (entity != null)
            {
                _dbSet.Remove(entity);
                await _context.SaveChangesAsync();
            }
        }

        public async Task<int> CountAsync()
        {
            return await _dbSet.CountAsync();
        }
    }
}
