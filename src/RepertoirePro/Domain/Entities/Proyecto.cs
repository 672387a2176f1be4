/*
 * Lookup entity joined many-to-many to Tema through TemaProyecto rows, which are cascade-deleted
 * with it.
 */
using System.Collections.Generic;

namespace RepertoirePro.Domain.Entities;

public class Proyecto
{
    public int IdProyecto { get; set; }

    public string Nombre { get; set; }

    public virtual ICollection<TemaProyecto> TemaProyectos { get; set; } = new List<TemaProyecto>();
}
