using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Design;

namespace RepertoirePro.Infrastructure.Data;

/// <summary>
/// Fábrica necesaria para que EF Core pueda crear el DbContext en entornos de tiempo de diseño (como las migraciones).
/// </summary>
public class MusicListDbContextFactory : IDesignTimeDbContextFactory<MusicListDbContext>
{
    public MusicListDbContext CreateDbContext(string[] args)
    {
        var optionsBuilder = new DbContextOptionsBuilder<MusicListDbContext>();
        // Used only when design-time tools build the context. The database file name is fixed and
        // args are ignored.
        optionsBuilder.UseSqlite("Data Source=RepertoirePro_Design.db");
        return new MusicListDbContext(optionsBuilder.Options);
    }
}
