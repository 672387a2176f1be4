/*
 * Creates the first SQLite schema for the repertoire database and can remove it again. Up first
 * creates six lookup tables with auto-increment keys. It then creates Temas, which points at three
 * of those lookups, and three link tables that pair each Temas row with rows of Config_Banda,
 * Locales or Proyecto. It finishes with indexes on the foreign-key columns. Down drops the same
 * ten tables, each one before any table it references. The designer class holds the model snapshot
 * with the same columns, keys and constraint names, so the two must be changed together.
 */
using Microsoft.EntityFrameworkCore.Migrations;

#nullable disable

namespace RepertoirePro.Migrations
{
    /// <inheritdoc />
    public partial class InitialCreateSqlite : Migration
    {
        /// <inheritdoc />
        protected override void Up(MigrationBuilder migrationBuilder)
        {
            // The Autoincrement annotation makes SQLite add AUTOINCREMENT to the key, so an id is
            // never handed out again, even after the row with the highest id is deleted. Nombre
            // may be null, and its 25-character limit lives only in the model, because SQLite does
            // not enforce TEXT lengths.
            migrationBuilder.CreateTable(
                name: "Banda_interprete",
                columns: table => new
                {
                    Id_Banda_interprete = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", unicode: false, maxLength: 25, nullable: true)
                },
                constraints: table =>
                {
                    // Single-column key that Temas.Id_Banda_interprete points at through the
                    // EsTocadoPor constraint.
                    table.PrimaryKey("PK_Banda_interprete", x => x.Id_Banda_interprete);
                });

            // Lookup table referenced only by the link table Tema_Config_Banda.
            migrationBuilder.CreateTable(
                name: "Config_Banda",
                columns: table => new
                {
                    Id_Conf = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Configuracion = table.Column<string>(type: "TEXT", unicode: false, maxLength: 25, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Config_Banda", x => x.Id_Conf);
                });

            // Generos and Idiomas are both referenced by Temas, so they are created before it.
            migrationBuilder.CreateTable(
                name: "Generos",
                columns: table => new
                {
                    Id_genero = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Genero = table.Column<string>(type: "TEXT", unicode: false, maxLength: 25, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Generos", x => x.Id_genero);
                });

            // Idioma allows only 10 characters, fewer than the 25 used by the other lookup names.
            migrationBuilder.CreateTable(
                name: "Idiomas",
                columns: table => new
                {
                    Id_idioma = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Idioma = table.Column<string>(type: "TEXT", unicode: false, maxLength: 10, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Idiomas", x => x.Id_idioma);
                });

            migrationBuilder.CreateTable(
                name: "Locales",
                columns: table => new
                {
                    Id_local = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", unicode: false, maxLength: 25, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Locales", x => x.Id_local);
                });

            migrationBuilder.CreateTable(
                name: "Proyecto",
                columns: table => new
                {
                    Id_proyecto = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", unicode: false, maxLength: 25, nullable: true)
                },
                constraints: table =>
                {
                    table.PrimaryKey("PK_Proyecto", x => x.Id_proyecto);
                });

            // The three id columns are not nullable, so every song row must name a language, a
            // genre and a band. Tema_montado is a bool stored as an INTEGER column. Año holds at
            // most four characters, so a value such as 1999 fills it exactly.
            migrationBuilder.CreateTable(
                name: "Temas",
                columns: table => new
                {
                    Id_tema = table.Column<int>(type: "INTEGER", nullable: false)
                        .Annotation("Sqlite:Autoincrement", true),
                    Nombre = table.Column<string>(type: "TEXT", unicode: false, maxLength: 50, nullable: true),
                    Id_idioma = table.Column<int>(type: "INTEGER", nullable: false),
                    Id_genero = table.Column<int>(type: "INTEGER", nullable: false),
                    Id_Banda_interprete = table.Column<int>(type: "INTEGER", nullable: false),
                    Año = table.Column<string>(type: "TEXT", unicode: false, maxLength: 4, nullable: true),
                    Tonalidad = table.Column<string>(type: "TEXT", unicode: false, maxLength: 10, nullable: true),
                    Programa_GT = table.Column<string>(type: "TEXT", unicode: false, maxLength: 10, nullable: true),
                    Programa_VE = table.Column<string>(type: "TEXT", unicode: false, maxLength: 10, nullable: true),
                    Tema_montado = table.Column<bool>(type: "INTEGER", nullable: false),
                    Duracion = table.Column<string>(type: "TEXT", unicode: false, maxLength: 5, nullable: true)
                },
                constraints: table =>
                {
                    // Songs are identified by Id_tema, which all three link tables reference.
                    table.PrimaryKey("PK_Temas", x => x.Id_tema);
                    // No onDelete is given, so the default NoAction applies. When SQLite enforces
                    // foreign keys, deleting a band that is still used by a song is refused rather
                    // than removing the song.
                    table.ForeignKey(
                        name: "EsTocadoPor",
                        column: x => x.Id_Banda_interprete,
                        principalTable: "Banda_interprete",
                        principalColumn: "Id_Banda_interprete");
                    // The same NoAction rule applies to genres: a genre cannot be deleted while
                    // any song points at it.
                    table.ForeignKey(
                        name: "PerteneceA",
                        column: x => x.Id_genero,
                        principalTable: "Generos",
                        principalColumn: "Id_genero");
                    // The same NoAction rule applies to languages: a language cannot be deleted
                    // while any song points at it.
                    table.ForeignKey(
                        name: "SeCantaEn",
                        column: x => x.Id_idioma,
                        principalTable: "Idiomas",
                        principalColumn: "Id_idioma");
                });

            // Link table with no column of its own beyond the two ids; each row pairs one song
            // with one Config_Banda row.
            migrationBuilder.CreateTable(
                name: "Tema_Config_Banda",
                columns: table => new
                {
                    Id_tema = table.Column<int>(type: "INTEGER", nullable: false),
                    Id_Conf = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // The composite key allows each pair only once, so inserting (Id_tema 3,
                    // Id_Conf 7) a second time fails.
                    table.PrimaryKey("PK_Tema_Config_Banda", x => new { x.Id_tema, x.Id_Conf });
                    // Deleting a Config_Banda row removes its link rows but leaves the songs
                    // themselves in place.
                    table.ForeignKey(
                        name: "FK_Tema_Config_Banda_Config_Banda_Id_Conf",
                        column: x => x.Id_Conf,
                        principalTable: "Config_Banda",
                        principalColumn: "Id_Conf",
                        onDelete: ReferentialAction.Cascade);
                    // Deleting a song removes its link rows here, so songs never need manual
                    // unlinking first.
                    table.ForeignKey(
                        name: "FK_Tema_Config_Banda_Temas_Id_tema",
                        column: x => x.Id_tema,
                        principalTable: "Temas",
                        principalColumn: "Id_tema",
                        onDelete: ReferentialAction.Cascade);
                });

            // Same link pattern as Tema_Config_Banda, pairing songs with Locales rows.
            migrationBuilder.CreateTable(
                name: "Tema_Local",
                columns: table => new
                {
                    Id_tema = table.Column<int>(type: "INTEGER", nullable: false),
                    Id_local = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Composite key: a song can be linked to a given Locales row only once.
                    table.PrimaryKey("PK_Tema_Local", x => new { x.Id_tema, x.Id_local });
                    // Removing a Locales row drops only its link rows.
                    table.ForeignKey(
                        name: "FK_Tema_Local_Locales_Id_local",
                        column: x => x.Id_local,
                        principalTable: "Locales",
                        principalColumn: "Id_local",
                        onDelete: ReferentialAction.Cascade);
                    // Removing a song drops its links to Locales.
                    table.ForeignKey(
                        name: "FK_Tema_Local_Temas_Id_tema",
                        column: x => x.Id_tema,
                        principalTable: "Temas",
                        principalColumn: "Id_tema",
                        onDelete: ReferentialAction.Cascade);
                });

            // Same link pattern, pairing songs with Proyecto rows.
            migrationBuilder.CreateTable(
                name: "Tema_Proyecto",
                columns: table => new
                {
                    Id_tema = table.Column<int>(type: "INTEGER", nullable: false),
                    Id_proyecto = table.Column<int>(type: "INTEGER", nullable: false)
                },
                constraints: table =>
                {
                    // Composite key: a song can belong to a given project only once.
                    table.PrimaryKey("PK_Tema_Proyecto", x => new { x.Id_tema, x.Id_proyecto });
                    // Removing a project drops its link rows, not the songs.
                    table.ForeignKey(
                        name: "FK_Tema_Proyecto_Proyecto_Id_proyecto",
                        column: x => x.Id_proyecto,
                        principalTable: "Proyecto",
                        principalColumn: "Id_proyecto",
                        onDelete: ReferentialAction.Cascade);
                    // Removing a song drops its project links.
                    table.ForeignKey(
                        name: "FK_Tema_Proyecto_Temas_Id_tema",
                        column: x => x.Id_tema,
                        principalTable: "Temas",
                        principalColumn: "Id_tema",
                        onDelete: ReferentialAction.Cascade);
                });

            // The composite key already serves lookups by Id_tema, its leading column, so only the
            // second column needs its own index, for finding all songs linked to one
            // configuration.
            migrationBuilder.CreateIndex(
                name: "IX_Tema_Config_Banda_Id_Conf",
                table: "Tema_Config_Banda",
                column: "Id_Conf");

            // Serves lookups of all songs linked to one Locales row.
            migrationBuilder.CreateIndex(
                name: "IX_Tema_Local_Id_local",
                table: "Tema_Local",
                column: "Id_local");

            // Serves lookups of all songs in one project.
            migrationBuilder.CreateIndex(
                name: "IX_Tema_Proyecto_Id_proyecto",
                table: "Tema_Proyecto",
                column: "Id_proyecto");

            // The three Temas indexes cover its foreign-key columns, which joins and the NoAction
            // checks on parent deletes search by.
            migrationBuilder.CreateIndex(
                name: "IX_Temas_Id_Banda_interprete",
                table: "Temas",
                column: "Id_Banda_interprete");

            migrationBuilder.CreateIndex(
                name: "IX_Temas_Id_genero",
                table: "Temas",
                column: "Id_genero");

            migrationBuilder.CreateIndex(
                name: "IX_Temas_Id_idioma",
                table: "Temas",
                column: "Id_idioma");
        }

        /// <inheritdoc />
        protected override void Down(MigrationBuilder migrationBuilder)
        {
            // Link tables go first because they reference both Temas and the lookup tables.
            migrationBuilder.DropTable(
                name: "Tema_Config_Banda");

            migrationBuilder.DropTable(
                name: "Tema_Local");

            migrationBuilder.DropTable(
                name: "Tema_Proyecto");

            // Config_Banda, Locales and Proyecto are referenced only by the link tables dropped
            // above.
            migrationBuilder.DropTable(
                name: "Config_Banda");

            migrationBuilder.DropTable(
                name: "Locales");

            migrationBuilder.DropTable(
                name: "Proyecto");

            // Temas must go before Banda_interprete, Generos and Idiomas, because its foreign keys
            // point at them.
            migrationBuilder.DropTable(
                name: "Temas");

            migrationBuilder.DropTable(
                name: "Banda_interprete");

            migrationBuilder.DropTable(
                name: "Generos");

            // Last table; nothing references Idiomas once Temas is gone.
            migrationBuilder.DropTable(
                name: "Idiomas");
        }
    }
}
