/*
 * Lookup entity; Temas holds the Tema rows whose IdGenero matches its key, starting empty.
 */
using System.Collections.Generic;

namespace RepertoirePro.Domain.Entities;

public class Genero
{
    public int IdGenero { get; set; }

    public string Genero1 { get; set; }

    public virtual ICollection<Tema> Temas { get; set; } = new List<Tema>();
}
