/*
 * Supplies a path to save to, or a picked file's path.
 */
namespace RepertoirePro.Application.Services;

public interface IPickerService
{
    Task<string> SaveFileAsync(string suggestedName, string extension);

    Task<string?> PickFileAsync(string[] extensions);
}
