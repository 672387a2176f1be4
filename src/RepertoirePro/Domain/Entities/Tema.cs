/*
 * Central record holding a Tema's text details plus three int foreign keys, which cannot be null
 * and so are required, to BandaInterprete, Genero and Idioma, each with a matching navigation. Its
 * three collections hold join rows that link it many-to-many to Proyecto, Locale and ConfigBandum.
 */
using System.Collections.Generic;

namespace RepertoirePro.Domain.Entities;

public class Tema
{
    public int IdTema { get; set; }

    public string Nombre { get; set; }

    public int IdBandaInterprete { get; set; }

    public int IdGenero { get; set; }

    public int IdIdioma { get; set; }

    /// <summary>
    /// Año is kept as text, which the context limits to four characters, such as "1987".
    /// </summary>
    public string Año { get; set; }

    public string Tonalidad { get; set; }

    public string ProgramaGt { get; set; }

    public string ProgramaVe { get; set; }

    public bool TemaMontado { get; set; }

    public string Duracion { get; set; }

    public virtual BandaInterprete IdBandaInterpreteNavigation { get; set; }

    public virtual Genero IdGeneroNavigation { get; set; }

    public virtual Idioma IdIdiomaNavigation { get; set; }

    public virtual ICollection<TemaProyecto> TemaProyectos { get; set; } = new List<TemaProyecto>();

    public virtual ICollection<TemaLocal> TemaLocales { get; set; } = new List<TemaLocal>();

    public virtual ICollection<TemaConfigBanda> TemaConfigBandas { get; set; } = new List<TemaConfigBanda>();
}
