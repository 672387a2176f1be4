/*
 * Maps the ten entity classes onto a relational schema through EF Core's fluent API in
 * OnModelCreating, setting keys, table and column names, string sizes and foreign keys. Tema is at
 * the centre and holds required keys to three lookup tables whose deletes get no database cascade.
 * Three join tables with composite keys link it many-to-many to Proyecto, Locale and ConfigBandum,
 * and deleting either side of a join row removes that row.
 */
using Microsoft.EntityFrameworkCore;
using RepertoirePro.Domain.Entities;

namespace RepertoirePro.Infrastructure.Data;

public class MusicListDbContext : DbContext
{
    /// <summary>
    /// This class has no OnConfiguring override, so the provider and connection come through the
    /// options constructor below.
    /// </summary>
    public MusicListDbContext()
    {
    }

    public MusicListDbContext(DbContextOptions<MusicListDbContext> options)
        : base(options)
    {
    }

    public virtual DbSet<BandaInterprete> BandaInterpretes { get; set; }

    public virtual DbSet<ConfigBandum> ConfigBanda { get; set; }

    public virtual DbSet<Genero> Generos { get; set; }

    public virtual DbSet<Idioma> Idiomas { get; set; }

    public virtual DbSet<Locale> Locales { get; set; }

    public virtual DbSet<Proyecto> Proyectos { get; set; }

    public virtual DbSet<Tema> Temas { get; set; }

    public virtual DbSet<TemaProyecto> TemaProyectos { get; set; }

    public virtual DbSet<TemaLocal> TemaLocales { get; set; }

    public virtual DbSet<TemaConfigBanda> TemaConfigBandas { get; set; }

    protected override void OnModelCreating(ModelBuilder modelBuilder)
    {
        modelBuilder.Entity<BandaInterprete>(entity =>
        {
            // The key is neither Id nor BandaInterpreteId, so EF's naming convention would not
            // find it and HasKey is required; the same holds for every entity here.
            entity.HasKey(e => e.IdBandaInterprete);
            entity.ToTable("Banda_interprete");
            entity.Property(e => e.IdBandaInterprete).HasColumnName("Id_Banda_interprete");
            // Without HasColumnName the column keeps the name Nombre; IsUnicode(false) with
            // HasMaxLength(25) gives a varchar(25)-style column.
            entity.Property(e => e.Nombre)
                .HasMaxLength(25)
                .IsUnicode(false);
        });

        modelBuilder.Entity<ConfigBandum>(entity =>
        {
            entity.HasKey(e => e.IdConf);
            // Overrides the table name the ConfigBanda DbSet would otherwise give.
            entity.ToTable("Config_Banda");
            entity.Property(e => e.IdConf).HasColumnName("Id_Conf");
            entity.Property(e => e.Configuracion)
                .HasMaxLength(25)
                .IsUnicode(false);
        });

        // There is no ToTable here, so the table takes the DbSet property name, Generos; Idiomas,
        // Locales and Temas are named the same way.
        modelBuilder.Entity<Genero>(entity =>
        {
            entity.HasKey(e => e.IdGenero);
            entity.Property(e => e.IdGenero).HasColumnName("Id_genero");
            // C# forbids a member named like its enclosing class, so the property is Genero1 and
            // HasColumnName maps it back to the Genero column; Idioma1 below works the same way.
            entity.Property(e => e.Genero1)
                .HasMaxLength(25)
                .IsUnicode(false)
                .HasColumnName("Genero");
        });

        modelBuilder.Entity<Idioma>(entity =>
        {
            entity.HasKey(e => e.IdIdioma);
            entity.Property(e => e.IdIdioma).HasColumnName("Id_idioma");
            entity.Property(e => e.Idioma1)
                .HasMaxLength(10)
                .IsUnicode(false)
                .HasColumnName("Idioma");
        });

        modelBuilder.Entity<Locale>(entity =>
        {
            entity.HasKey(e => e.IdLocal);
            entity.Property(e => e.IdLocal).HasColumnName("Id_local");
            entity.Property(e => e.Nombre)
                .HasMaxLength(25)
                .IsUnicode(false);
        });

        modelBuilder.Entity<Proyecto>(entity =>
        {
            entity.HasKey(e => e.IdProyecto);
            // A singular name, unlike the DbSet Proyectos.
            entity.ToTable("Proyecto");
            entity.Property(e => e.IdProyecto).HasColumnName("Id_proyecto");
            entity.Property(e => e.Nombre)
                .HasMaxLength(25)
                .IsUnicode(false);
        });

        modelBuilder.Entity<Tema>(entity =>
        {
            entity.HasKey(e => e.IdTema);
            entity.Property(e => e.IdTema).HasColumnName("Id_tema");
            // Año and Duracion are short text columns: "1987" fills the 4 characters of Año, and
            // "04:35" fills the 5 of Duracion.
            entity.Property(e => e.Año)
                .HasMaxLength(4)
                .IsUnicode(false);
            entity.Property(e => e.Duracion)
                .HasMaxLength(5)
                .IsUnicode(false);
            entity.Property(e => e.IdBandaInterprete).HasColumnName("Id_Banda_interprete");
            entity.Property(e => e.IdGenero).HasColumnName("Id_genero");
            entity.Property(e => e.IdIdioma).HasColumnName("Id_idioma");
            entity.Property(e => e.Nombre)
                .HasMaxLength(50)
                .IsUnicode(false);
            entity.Property(e => e.ProgramaGt)
                .HasMaxLength(10)
                .IsUnicode(false)
                .HasColumnName("Programa_GT");
            entity.Property(e => e.ProgramaVe)
                .HasMaxLength(10)
                .IsUnicode(false)
                .HasColumnName("Programa_VE");
            entity.Property(e => e.TemaMontado).HasColumnName("Tema_montado");
            entity.Property(e => e.Tonalidad)
                .HasMaxLength(10)
                .IsUnicode(false);

            // The int foreign keys cannot be null, so these three links are required.
            // ClientSetNull leaves the database constraint without a cascade, so deleting a
            // BandaInterprete, Genero or Idioma does not remove its Tema rows. HasConstraintName
            // sets the constraint names.
            entity.HasOne(d => d.IdBandaInterpreteNavigation).WithMany(p => p.Temas)
                .HasForeignKey(d => d.IdBandaInterprete)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("EsTocadoPor");

            entity.HasOne(d => d.IdGeneroNavigation).WithMany(p => p.Temas)
                .HasForeignKey(d => d.IdGenero)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("PerteneceA");

            entity.HasOne(d => d.IdIdiomaNavigation).WithMany(p => p.Temas)
                .HasForeignKey(d => d.IdIdioma)
                .OnDelete(DeleteBehavior.ClientSetNull)
                .HasConstraintName("SeCantaEn");

            // Dependiente de Tema: si se elimina el tema, se eliminan las relaciones intermedias
            entity.HasMany(d => d.TemaProyectos).WithOne(p => p.Tema)
                .HasForeignKey(d => d.IdTema)
                .OnDelete(DeleteBehavior.Cascade);

            // TemaLocales and TemaConfigBandas get the same Tema-side cascade; the opposite side
            // of each join is configured in that join entity's block.
            entity.HasMany(d => d.TemaLocales).WithOne(p => p.Tema)
                .HasForeignKey(d => d.IdTema)
                .OnDelete(DeleteBehavior.Cascade);

            entity.HasMany(d => d.TemaConfigBandas).WithOne(p => p.Tema)
                .HasForeignKey(d => d.IdTema)
                .OnDelete(DeleteBehavior.Cascade);
        });

        // Only the Proyecto side is set here; the Tema side is in the Tema block.
        modelBuilder.Entity<TemaProyecto>(entity =>
        {
            // Composite key: pairing Tema 3 with Proyecto 7 twice violates the key, so each pair
            // is stored at most once.
            entity.HasKey(e => new { e.IdTema, e.IdProyecto });
            entity.ToTable("Tema_Proyecto");
            entity.Property(e => e.IdTema).HasColumnName("Id_tema");
            entity.Property(e => e.IdProyecto).HasColumnName("Id_proyecto");

            // Deleting Proyecto 7 removes every Tema_Proyecto row with Id_proyecto 7 but leaves
            // the Tema rows.
            entity.HasOne(d => d.Proyecto).WithMany(p => p.TemaProyectos)
                .HasForeignKey(d => d.IdProyecto)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<TemaLocal>(entity =>
        {
            entity.HasKey(e => new { e.IdTema, e.IdLocal });
            entity.ToTable("Tema_Local");
            entity.Property(e => e.IdTema).HasColumnName("Id_tema");
            entity.Property(e => e.IdLocal).HasColumnName("Id_local");

            // Deleting a Locale removes only its Tema_Local rows, as with Proyecto above.
            entity.HasOne(d => d.Local).WithMany(p => p.TemaLocales)
                .HasForeignKey(d => d.IdLocal)
                .OnDelete(DeleteBehavior.Cascade);
        });

        modelBuilder.Entity<TemaConfigBanda>(entity =>
        {
            entity.HasKey(e => new { e.IdTema, e.IdConf });
            entity.ToTable("Tema_Config_Banda");
            entity.Property(e => e.IdTema).HasColumnName("Id_tema");
            entity.Property(e => e.IdConf).HasColumnName("Id_Conf");

            // ConfigBandum gets the same cascade onto its Tema_Config_Banda rows.
            entity.HasOne(d => d.ConfigBanda).WithMany(p => p.TemaConfigBandas)
                .HasForeignKey(d => d.IdConf)
                .OnDelete(DeleteBehavior.Cascade);
        });
    }
}
