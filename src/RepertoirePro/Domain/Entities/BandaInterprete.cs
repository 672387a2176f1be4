/*
 * Lookup entity; Temas holds the Tema rows whose IdBandaInterprete matches its key.
 */
using System.Collections.Generic;

namespace RepertoirePro.Domain.Entities;

public class BandaInterprete
{
    public int IdBandaInterprete { get; set; }

    public string Nombre { get; set; }

    public virtual ICollection<Tema> Temas { get; set; } = new List<Tema>();
}
