/*
 * Reads and writes Tema records through the EF Core context inherited from BaseRepository. Read
 * methods run no-tracking queries that eagerly load the related band, genre, language and link
 * entities, and the paged query filters, counts and then pages. On writes, the incoming links to
 * projects, locales and band configurations are reduced to lists of ids. Ids not above zero are
 * dropped, and new link rows are built from the rest. AddAsync inserts in two saves inside one
 * transaction, while UpdateAsync loads the tracked record, copies its fields and replaces all its
 * link rows in a single save.
 */
using Microsoft.EntityFrameworkCore;
using RepertoirePro.Domain.Entities;
using RepertoirePro.Domain.Interfaces;

namespace RepertoirePro.Infrastructure.Repositories;

public class TemaRepository : BaseRepository<Tema>, ITemaRepository
{
    public TemaRepository(Data.MusicListDbContext context) : base(context) { }

    /// <summary>
    /// Returns up to count themes, highest IdTema first, with only the performing band loaded; for
    /// example, count 5 yields the five largest ids.
    /// </summary>
    public async Task<IEnumerable<Tema>> GetRecientesAsync(int count)
    {
        return await _context.Temas
            .AsNoTracking()
            .Include(t => t.IdBandaInterpreteNavigation)
            .OrderByDescending(t => t.IdTema) // Orden por ID de forma descendente (asumiendo autoincremental)
            .Take(count)
            .ToListAsync();
    }

    public async Task<int> GetCountAsync()
    {
        return await _context.Temas.CountAsync();
    }

    /// <summary>
    /// AsSplitQuery sends one SQL query per included collection rather than a single join, which
    /// would multiply rows across the three link collections.
    /// </summary>
    public async Task<IEnumerable<Tema>> GetAllWithRelationsAsync()
    {
        return await _context.Temas
            .AsNoTracking()
            .Include(t => t.IdBandaInterpreteNavigation)
            .Include(t => t.IdGeneroNavigation)
            .Include(t => t.IdIdiomaNavigation)
            .Include(t => t.TemaProyectos)
                .ThenInclude(tp => tp.Proyecto)
            .Include(t => t.TemaLocales)
                .ThenInclude(tl => tl.Local)
            .Include(t => t.TemaConfigBandas)
                .ThenInclude(tc => tc.ConfigBanda)
            .AsSplitQuery()
            .ToListAsync();
    }

    /// <summary>
    /// Returns one page of matches sorted by Nombre, together with the number of matches before
    /// paging.
    /// </summary>
    public async Task<(IEnumerable<Tema> Items, int TotalCount)> GetPagedAsync(
        int page, int pageSize, string? searchTerm = null,
        int? bandaId = null, int? generoId = null, int? idiomaId = null,
        string? año = null)
    {
        var query = _context.Temas
            .AsNoTracking()
            .Include(t => t.IdBandaInterpreteNavigation)
            .Include(t => t.IdGeneroNavigation)
            .Include(t => t.IdIdiomaNavigation)
            .AsQueryable();

        // Each filter is added only when its argument is supplied, and the supplied filters
        // combine with AND.
        if (!string.IsNullOrWhiteSpace(searchTerm))
            query = query.Where(t => t.Nombre != null && t.Nombre.Contains(searchTerm));

        if (bandaId.HasValue)
            query = query.Where(t => t.IdBandaInterprete == bandaId.Value);

        if (generoId.HasValue)
            query = query.Where(t => t.IdGenero == generoId.Value);

        if (idiomaId.HasValue)
            query = query.Where(t => t.IdIdioma == idiomaId.Value);

        if (!string.IsNullOrWhiteSpace(año))
            query = query.Where(t => t.Año == año);

        // The count runs on the filtered query before ordering and paging, so TotalCount covers
        // every match rather than just this page.
        var totalCount = await query.CountAsync();
        // With page 3 and pageSize 20, Skip is (3-1)*20 = 40, so rows 41 to 60 are returned.
        var items = await query
            .OrderBy(t => t.Nombre)
            .Skip((page - 1) * pageSize)
            .Take(pageSize)
            .ToListAsync();

        return (items, totalCount);
    }

    public override async Task AddAsync(Tema entity)
    {
        // The link ids are captured before the collections are replaced; a null collection gives
        // an empty list.
        var proyectoIds = entity.TemaProyectos?.Select(tp => tp.IdProyecto).ToList() ?? new();
        var localIds = entity.TemaLocales?.Select(tl => tl.IdLocal).ToList() ?? new();
        var configIds = entity.TemaConfigBandas?.Select(tc => tc.IdConf).ToList() ?? new();

        // The collections are emptied so that the first save inserts only the Tema row.
        entity.TemaProyectos = new List<TemaProyecto>();
        entity.TemaLocales = new List<TemaLocal>();
        entity.TemaConfigBandas = new List<TemaConfigBanda>();

        // Tema y enlaces se guardan juntos o nada; lo rastreado de un alta fallida no se reintenta
        _context.ChangeTracker.Clear();
        await using var transaccion = await _context.Database.BeginTransactionAsync();
        _context.Temas.Add(entity);
        // The first save assigns entity.IdTema, which every link row built below needs.
        await _context.SaveChangesAsync();

        // Only positive ids become link rows.
        foreach (var pid in proyectoIds.Where(x => x > 0))
            _context.Set<TemaProyecto>().Add(new TemaProyecto { IdTema = entity.IdTema, IdProyecto = pid });
        foreach (var lid in localIds.Where(x => x > 0))
            _context.Set<TemaLocal>().Add(new TemaLocal { IdTema = entity.IdTema, IdLocal = lid });
        foreach (var cid in configIds.Where(x => x > 0))
            _context.Set<TemaConfigBanda>().Add(new TemaConfigBanda { IdTema = entity.IdTema, IdConf = cid });

        await _context.SaveChangesAsync();
        // If either save throws, the commit is never reached and disposing the transaction rolls
        // back both inserts.
        await transaccion.CommitAsync();
    }

    public override async Task UpdateAsync(Tema entity)
    {
        var proyectoIds = entity.TemaProyectos?.Select(tp => tp.IdProyecto).ToList() ?? new();
        var localIds = entity.TemaLocales?.Select(tl => tl.IdLocal).ToList() ?? new();
        var configIds = entity.TemaConfigBandas?.Select(tc => tc.IdConf).ToList() ?? new();

        // The record is loaded tracked, with its current links, so that those links can be
        // deleted.
        var existing = await _context.Temas
            .Include(t => t.TemaProyectos)
            .Include(t => t.TemaLocales)
            .Include(t => t.TemaConfigBandas)
            .AsSplitQuery()
            .FirstOrDefaultAsync(t => t.IdTema == entity.IdTema);

        // An unknown IdTema changes nothing and raises no error.
        if (existing == null) return;

        existing.Nombre = entity.Nombre;
        existing.IdBandaInterprete = entity.IdBandaInterprete;
        existing.IdGenero = entity.IdGenero;
        existing.IdIdioma = entity.IdIdioma;
        existing.Año = entity.Año;
        existing.Tonalidad = entity.Tonalidad;
        existing.Duracion = entity.Duracion;
        existing.ProgramaGt = entity.ProgramaGt;
        existing.ProgramaVe = entity.ProgramaVe;
        existing.TemaMontado = entity.TemaMontado;

        // The old links are marked for deletion and the new ones are added to the same
        // collections, so the final save applies both in one call.
        _context.TemaProyectos.RemoveRange(existing.TemaProyectos);
        _context.TemaLocales.RemoveRange(existing.TemaLocales);
        _context.TemaConfigBandas.RemoveRange(existing.TemaConfigBandas);

        foreach (var pid in proyectoIds.Where(x => x > 0))
            existing.TemaProyectos.Add(new TemaProyecto { IdTema = entity.IdTema, IdProyecto = pid });
        foreach (var lid in localIds.Where(x => x > 0))
            existing.TemaLocales.Add(new TemaLocal { IdTema = entity.IdTema, IdLocal = lid });
        foreach (var cid in configIds.Where(x => x > 0))
            existing.TemaConfigBandas.Add(new TemaConfigBanda { IdTema = entity.IdTema, IdConf = cid });

        await _context.SaveChangesAsync();
    }
}
