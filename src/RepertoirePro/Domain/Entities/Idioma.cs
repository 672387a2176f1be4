/*
 * Lookup entity; Temas holds the Tema rows whose IdIdioma matches its key, starting empty.
 */
using System.Collections.Generic;

namespace RepertoirePro.Domain.Entities;

public class Idioma
{
    public int IdIdioma { get; set; }

    public string Idioma1 { get; set; }

    public virtual ICollection<Tema> Temas { get; set; } = new List<Tema>();
}
