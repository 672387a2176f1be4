/*
 * Join row pairing one Tema with one ConfigBandum; both IDs form its key.
 */
namespace RepertoirePro.Domain.Entities;

public class TemaConfigBanda
{
    public int IdTema { get; set; }

    public int IdConf { get; set; }

    public virtual Tema Tema { get; set; }

    public virtual ConfigBandum ConfigBanda { get; set; }
}
