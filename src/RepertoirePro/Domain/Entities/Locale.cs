/*
 * Lookup entity joined many-to-many to Tema through TemaLocal rows, cascade-deleted with it.
 */
using System.Collections.Generic;

namespace RepertoirePro.Domain.Entities;

public class Locale
{
    public int IdLocal { get; set; }

    public string Nombre { get; set; }

    public virtual ICollection<TemaLocal> TemaLocales { get; set; } = new List<TemaLocal>();
}
