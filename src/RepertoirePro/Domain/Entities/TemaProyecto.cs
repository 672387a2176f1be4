/*
 * Join row pairing one Tema with one Proyecto; both IDs form its key.
 */
namespace RepertoirePro.Domain.Entities;

public class TemaProyecto
{
    public int IdTema { get; set; }

    public int IdProyecto { get; set; }

    public virtual Tema Tema { get; set; }

    public virtual Proyecto Proyecto { get; set; }
}
