/*
 * Parses an Excel stream into rows ready for import review.
 */
namespace RepertoirePro.Application.Services;

public interface IExcelImportService
{
    Task<List<ExcelTemaImportDto>> ParseExcelAsync(Stream excelStream);
}
