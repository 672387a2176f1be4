using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.Infrastructure;
using Microsoft.EntityFrameworkCore.Migrations;
using RepertoirePro.Infrastructure.Data;

#nullable disable

namespace RepertoirePro.Migrations
{
    [DbContext(typeof(MusicListDbContext))]
    [Migration("20260227150241_InitialCreateSqlite")]
    partial class InitialCreateSqlite
    {
        /// <inheritdoc />
        protected override void BuildTargetModel(ModelBuilder modelBuilder)
        {
#pragma warning disable 612, 618
            modelBuilder.HasAnnotation("ProductVersion", "10.0.3");

            modelBuilder.Entity("RepertoirePro.Models.BandaInterprete", b =>
                {
                    b.Property<int>("IdBandaInterprete")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_Banda_interprete");

                    b.Property<string>("Nombre")
                        .HasMaxLength(25)
                        .IsUnicode(false)
                        .HasColumnType("TEXT");

                    b.HasKey("IdBandaInterprete");

                    b.ToTable("Banda_interprete", (string)null);
                });

            modelBuilder.Entity("RepertoirePro.Models.ConfigBandum", b =>
                {
                    b.Property<int>("IdConf")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_Conf");

                    b.Property<string>("Configuracion")
                        .HasMaxLength(25)
                        .IsUnicode(false)
                        .HasColumnType("TEXT");

                    b.HasKey("IdConf");

                    b.ToTable("Config_Banda", (string)null);
                });

            modelBuilder.Entity("RepertoirePro.Models.Genero", b =>
                {
                    b.Property<int>("IdGenero")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_genero");

                    b.Property<string>("Genero1")
                        .HasMaxLength(25)
                        .IsUnicode(false)
                        .HasColumnType("TEXT")
                        .HasColumnName("Genero");

                    b.HasKey("IdGenero");

                    b.ToTable("Generos");
                });

            modelBuilder.Entity("RepertoirePro.Models.Idioma", b =>
                {
                    b.Property<int>("IdIdioma")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_idioma");

                    b.Property<string>("Idioma1")
                        .HasMaxLength(10)
                        .IsUnicode(false)
                        .HasColumnType("TEXT")
                        .HasColumnName("Idioma");

                    b.HasKey("IdIdioma");

                    b.ToTable("Idiomas");
                });

            modelBuilder.Entity("RepertoirePro.Models.Locale", b =>
                {
                    b.Property<int>("IdLocal")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_local");

                    b.Property<string>("Nombre")
                        .HasMaxLength(25)
                        .IsUnicode(false)
                        .HasColumnType("TEXT");

                    b.HasKey("IdLocal");

                    b.ToTable("Locales");
                });

            modelBuilder.Entity("RepertoirePro.Models.Proyecto", b =>
                {
                    b.Property<int>("IdProyecto")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_proyecto");

                    b.Property<string>("Nombre")
                        .HasMaxLength(25)
                        .IsUnicode(false)
                        .HasColumnType("TEXT");

                    b.HasKey("IdProyecto");

                    b.ToTable("Proyecto", (string)null);
                });

            modelBuilder.Entity("RepertoirePro.Models.Tema", b =>
                {
                    b.Property<int>("IdTema")
                        .ValueGeneratedOnAdd()
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_tema");

                    b.Property<string>("Año")
                        .HasMaxLength(4)
                        .IsUnicode(false)
                        .HasColumnType("TEXT");

                    b.Property<string>("Duracion")
                        .HasMaxLength(5)
                        .IsUnicode(false)
                        .HasColumnType("TEXT");

                    b.Property<int>("IdBandaInterprete")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_Banda_interprete");

                    b.Property<int>("IdGenero")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_genero");

                    b.Property<int>("IdIdioma")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_idioma");

                    b.Property<string>("Nombre")
                        .HasMaxLength(50)
                        .IsUnicode(false)
                        .HasColumnType("TEXT");

                    b.Property<string>("ProgramaGt")
                        .HasMaxLength(10)
                        .IsUnicode(false)
                        .HasColumnType("TEXT")
                        .HasColumnName("Programa_GT");

                    b.Property<string>("ProgramaVe")
                        .HasMaxLength(10)
                        .IsUnicode(false)
                        .HasColumnType("TEXT")
                        .HasColumnName("Programa_VE");

                    b.Property<bool>("TemaMontado")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Tema_montado");

                    b.Property<string>("Tonalidad")
                        .HasMaxLength(10)
                        .IsUnicode(false)
                        .HasColumnType("TEXT");

                    b.HasKey("IdTema");

                    b.HasIndex("IdBandaInterprete");

                    b.HasIndex("IdGenero");

                    b.HasIndex("IdIdioma");

                    b.ToTable("Temas");
                });

            modelBuilder.Entity("RepertoirePro.Models.TemaConfigBanda", b =>
                {
                    b.Property<int>("IdTema")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_tema");

                    b.Property<int>("IdConf")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_Conf");

                    b.HasKey("IdTema", "IdConf");

                    b.HasIndex("IdConf");

                    b.ToTable("Tema_Config_Banda", (string)null);
                });

            modelBuilder.Entity("RepertoirePro.Models.TemaLocal", b =>
                {
                    b.Property<int>("IdTema")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_tema");

                    b.Property<int>("IdLocal")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_local");

                    b.HasKey("IdTema", "IdLocal");

                    b.HasIndex("IdLocal");

                    b.ToTable("Tema_Local", (string)null);
                });

            modelBuilder.Entity("RepertoirePro.Models.TemaProyecto", b =>
                {
                    b.Property<int>("IdTema")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_tema");

                    b.Property<int>("IdProyecto")
                        .HasColumnType("INTEGER")
                        .HasColumnName("Id_proyecto");

                    b.HasKey("IdTema", "IdProyecto");

                    b.HasIndex("IdProyecto");

                    b.ToTable("Tema_Proyecto", (string)null);
                });

            modelBuilder.Entity("RepertoirePro.Models.Tema", b =>
                {
                    b.HasOne("RepertoirePro.Models.BandaInterprete", "IdBandaInterpreteNavigation")
                        .WithMany("Temas")
                        .HasForeignKey("IdBandaInterprete")
                        .IsRequired()
                        .HasConstraintName("EsTocadoPor");

                    b.HasOne("RepertoirePro.Models.Genero", "IdGeneroNavigation")
                        .WithMany("Temas")
                        .HasForeignKey("IdGenero")
                        .IsRequired()
                        .HasConstraintName("PerteneceA");

                    b.HasOne("RepertoirePro.Models.Idioma", "IdIdiomaNavigation")
                        .WithMany("Temas")
                        .HasForeignKey("IdIdioma")
                        .IsRequired()
                        .HasConstraintName("SeCantaEn");

                    b.Navigation("IdBandaInterpreteNavigation");

                    b.Navigation("IdGeneroNavigation");

                    b.Navigation("IdIdiomaNavigation");
                });

            modelBuilder.Entity("RepertoirePro.Models.TemaConfigBanda", b =>
                {
                    b.HasOne("RepertoirePro.Models.ConfigBandum", "ConfigBanda")
                        .WithMany("TemaConfigBandas")
                        .HasForeignKey("IdConf")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("RepertoirePro.Models.Tema", "Tema")
                        .WithMany("TemaConfigBandas")
                        .HasForeignKey("IdTema")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("ConfigBanda");

                    b.Navigation("Tema");
                });

            modelBuilder.Entity("RepertoirePro.Models.TemaLocal", b =>
                {
                    b.HasOne("RepertoirePro.Models.Locale", "Local")
                        .WithMany("TemaLocales")
                        .HasForeignKey("IdLocal")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("RepertoirePro.Models.Tema", "Tema")
                        .WithMany("TemaLocales")
                        .HasForeignKey("IdTema")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Local");

                    b.Navigation("Tema");
                });

            modelBuilder.Entity("RepertoirePro.Models.TemaProyecto", b =>
                {
                    b.HasOne("RepertoirePro.Models.Proyecto", "Proyecto")
                        .WithMany("TemaProyectos")
                        .HasForeignKey("IdProyecto")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.HasOne("RepertoirePro.Models.Tema", "Tema")
                        .WithMany("TemaProyectos")
                        .HasForeignKey("IdTema")
                        .OnDelete(DeleteBehavior.Cascade)
                        .IsRequired();

                    b.Navigation("Proyecto");

                    b.Navigation("Tema");
                });

            modelBuilder.Entity("RepertoirePro.Models.BandaInterprete", b =>
                {
                    b.Navigation("Temas");
                });

            modelBuilder.Entity("RepertoirePro.Models.ConfigBandum", b =>
                {
                    b.Navigation("TemaConfigBandas");
                });

            modelBuilder.Entity("RepertoirePro.Models.Genero", b =>
                {
                    b.Navigation("Temas");
                });

            modelBuilder.Entity("RepertoirePro.Models.Idioma", b =>
                {
                    b.Navigation("Temas");
                });

            modelBuilder.Entity("RepertoirePro.Models.Locale", b =>
                {
                    b.Navigation("TemaLocales");
                });

            modelBuilder.Entity("RepertoirePro.Models.Proyecto", b =>
                {
                    b.Navigation("TemaProyectos");
                });

            modelBuilder.Entity("RepertoirePro.Models.Tema", b =>
                {
                    b.Navigation("TemaConfigBandas");

                    b.Navigation("TemaLocales");

                    b.Navigation("TemaProyectos");
                });
#pragma warning restore 612, 618
        }
    }
}
