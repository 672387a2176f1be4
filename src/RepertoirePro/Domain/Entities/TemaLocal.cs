/*
 * Join row pairing one Tema with one Locale; both IDs form its key.
 */
namespace RepertoirePro.Domain.Entities;

public class TemaLocal
{
    public int IdTema { get; set; }

    public int IdLocal { get; set; }

    public virtual Tema Tema { get; set; }

    public virtual Locale Local { get; set; }
}
