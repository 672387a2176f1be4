namespace RepertoirePro.Resources.Localization;

// Marca de los recursos AppResources.resx (es-ES, por defecto) y AppResources.en-US.resx para IStringLocalizer<AppResources>
public class AppResources
{
}
