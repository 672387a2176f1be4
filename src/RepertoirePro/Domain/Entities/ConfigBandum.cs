/*
 * Lookup entity joined many-to-many to Tema through TemaConfigBanda rows, which are
 * cascade-deleted with it.
 */
using System.Collections.Generic;

namespace RepertoirePro.Domain.Entities;

public class ConfigBandum
{
    public int IdConf { get; set; }

    public string Configuracion { get; set; }

    public virtual ICollection<TemaConfigBanda> TemaConfigBandas { get; set; } = new List<TemaConfigBanda>();
}
