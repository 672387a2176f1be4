/*
 * Reads a spreadsheet of songs into ExcelTemaImportDto rows and matches each row against the
 * existing bands, genres, languages and songs so a caller can preview the import before saving.
 * ParseExcelAsync loads every song and catalogue list once. For each row it pulls cells by header
 * text, using a case- and accent-insensitive fallback, and resolves each lookup to the first entry
 * whose Levenshtein similarity reaches a threshold. A row is flagged as a duplicate only when its
 * band matched and that band already has a song of the same name. Duplicate rows also record which
 * of year, key and duration differ. Nothing is written to the repositories here.
 */
using System.IO;
using RepertoirePro.Domain.Entities;
using RepertoirePro.Domain.Interfaces;

namespace RepertoirePro.Application.Services;

/// <summary>
/// One parsed spreadsheet row plus the results of matching it. The text fields hold trimmed cell
/// text and are empty when a column is missing.
/// </summary>
public class ExcelTemaImportDto
{
    public string Nombre { get; set; } = "";
    public string Idioma { get; set; } = "";
    public string Banda { get; set; } = "";
    public string Genero { get; set; } = "";
    public string Año { get; set; } = "";
    public string Tonalidad { get; set; } = "";
    public string Duracion { get; set; } = "";

    public bool IsDuplicate { get; set; }
    public bool HasDiscrepancy { get; set; }
    public Tema? ExistingTema { get; set; }
    /// <summary>
    /// The Resolved*Id values are set only when the matching IsNew* flag is false; for new entries
    /// they stay 0.
    /// </summary>
    public int ResolvedBandaId { get; set; }
    public int ResolvedGeneroId { get; set; }
    public int ResolvedIdiomaId { get; set; }
    public List<string> Discrepancies { get; set; } = new();

    public bool IsNewBanda { get; set; }
    public bool IsNewGenero { get; set; }
    public bool IsNewIdioma { get; set; }

    /// <summary>
    /// Starts as "overwrite"; nothing in this service reads or changes it.
    /// </summary>
    public string ImportAction { get; set; } = "overwrite";
}

public class ExcelImportService : IExcelImportService
{
    private readonly ITemaRepository _temaRepo;
    private readonly IBaseRepository<BandaInterprete> _bandaRepo;
    private readonly IBaseRepository<Genero> _generoRepo;
    private readonly IBaseRepository<Idioma> _idiomaRepo;

    public ExcelImportService(
        ITemaRepository temaRepo,
        IBaseRepository<BandaInterprete> bandaRepo,
        IBaseRepository<Genero> generoRepo,
        IBaseRepository<Idioma> idiomaRepo)
    {
        _temaRepo = temaRepo;
        _bandaRepo = bandaRepo;
        _generoRepo = generoRepo;
        _idiomaRepo = idiomaRepo;
    }

    public async Task<List<ExcelTemaImportDto>> ParseExcelAsync(Stream excelStream)
    {
        // With useHeaderRow the first sheet row becomes the keys of each row dictionary, so cells
        // are looked up by header text below. All rows are read into memory at once.
        var rows = MiniExcelLibs.MiniExcel.Query(excelStream, useHeaderRow: true).ToList();
        var dtos = new List<ExcelTemaImportDto>();

        // Loaded once before the loop so that every row is matched in memory instead of querying
        // the repositories per row.
        var allTemas = (await _temaRepo.GetAllWithRelationsAsync()).ToList();
        var allBandas = (await _bandaRepo.GetAllAsync()).ToList();
        var allGeneros = (await _generoRepo.GetAllAsync()).ToList();
        var allIdiomas = (await _idiomaRepo.GetAllAsync()).ToList();

        foreach (var row in rows)
        {
            // Rows that are not dictionaries are skipped without being reported.
            if (row is IDictionary<string, object?> dict)
            {
                var dto = new ExcelTemaImportDto
                {
                    Nombre = GetValue(dict, "Nombre del Tema"),
                    Idioma = GetValue(dict, "Idioma"),
                    Banda = GetValue(dict, "Banda o Artista"),
                    Genero = GetValue(dict, "Género"),
                    Año = GetValue(dict, "Año"),
                    Tonalidad = GetValue(dict, "Tonalidad"),
                    Duracion = GetValue(dict, "Duración")
                };

                // Rows without a song name are dropped, so the result can have fewer entries than
                // the sheet has rows.
                if (string.IsNullOrWhiteSpace(dto.Nombre)) continue;

                // Resolve foreign keys dynamically based on similarity or default to new
                var banda = allBandas.FirstOrDefault(b => IsSimilar(b.Nombre ?? "", dto.Banda, 95));
                if (banda != null) { dto.ResolvedBandaId = banda.IdBandaInterprete; dto.IsNewBanda = false; }
                else { dto.IsNewBanda = true; }

                var genero = allGeneros.FirstOrDefault(g => IsSimilar(g.Genero1 ?? "", dto.Genero, 85));
                if (genero != null) { dto.ResolvedGeneroId = genero.IdGenero; dto.IsNewGenero = false; }
                else { dto.IsNewGenero = true; }

                var idioma = allIdiomas.FirstOrDefault(i => IsSimilar(i.Idioma1 ?? "", dto.Idioma, 85));
                if (idioma != null) { dto.ResolvedIdiomaId = idioma.IdIdioma; dto.IsNewIdioma = false; }
                else { dto.IsNewIdioma = true; }

                // Detect duplicates (exact name match + same band ID to avoid false asks)
                if (!dto.IsNewBanda)
                {
                    // Names are compared ignoring case only, without the accent stripping used for
                    // lookups: "Cancion" and "Canción" do not count as the same song.
                    var existing = allTemas.FirstOrDefault(t => 
                        t.Nombre?.Equals(dto.Nombre, StringComparison.OrdinalIgnoreCase) == true && 
                        t.IdBandaInterprete == dto.ResolvedBandaId);

                    if (existing != null)
                    {
                        dto.IsDuplicate = true;
                        dto.ExistingTema = existing;
                        CheckDiscrepancies(dto, existing);
                    }
                }

                dtos.Add(dto);
            }
        }

        return dtos;
    }

    /// <summary>
    /// Tries the exact header first. If that key is missing or its value is null, it scans every
    /// key comparing normalized forms, so a header written "Genero" or "GÉNERO" still supplies the
    /// "Género" column.
    /// </summary>
    private string GetValue(IDictionary<string, object?> dict, string key)
    {
        if (dict.TryGetValue(key, out var val) && val != null)
            return val.ToString()?.Trim() ?? "";

        var normalizedKey = Normalize(key);
        foreach (var k in dict.Keys)
        {
            if (Normalize(k) == normalizedKey)
                return dict[k]?.ToString()?.Trim() ?? "";
        }

        return "";
    }

    private void CheckDiscrepancies(ExcelTemaImportDto dto, Tema existing)
    {
        // Plain string comparison, so a formatting difference such as "3:05" against "03:05" is
        // reported too. Each entry reads old value -> new value.
        if (dto.Año != existing.Año) dto.Discrepancies.Add($"Año: {existing.Año} -> {dto.Año}");
        if (dto.Tonalidad != existing.Tonalidad) dto.Discrepancies.Add($"Tono: {existing.Tonalidad} -> {dto.Tonalidad}");
        if (dto.Duracion != existing.Duracion) dto.Discrepancies.Add($"Duración: {existing.Duracion} -> {dto.Duracion}");

        if (dto.Discrepancies.Any())
        {
            dto.HasDiscrepancy = true;
        }
    }

    /// <summary>
    /// The score is the share of the longer normalized string that needs no edits. For example,
    /// "Rock" against "rok" normalizes to "rock" and "rok", with distance 1 and length 4, giving a
    /// score of 75. That passes the default of 80 only if the threshold is 75 or lower. Blank input
    /// never matches, even when both sides are blank.
    /// </summary>
    public bool IsSimilar(string source, string target, int threshold = 80)
    {
        if (string.IsNullOrWhiteSpace(source) || string.IsNullOrWhiteSpace(target)) return false;

        var normSource = Normalize(source);
        var normTarget = Normalize(target);

        if (normSource == normTarget) return true;

        var distance = CalculateDistance(normSource, normTarget);
        var maxLength = Math.Max(normSource.Length, normTarget.Length);
        if (maxLength == 0) return true;

        var score = (1.0 - (double)distance / maxLength) * 100;
        return score >= threshold;
    }

    /// <summary>
    /// Levenshtein distance: the fewest single-character insertions, deletions or substitutions
    /// needed to turn source into target. distance[i, j] holds that cost for the first i characters
    /// of source and the first j characters of target, and the table takes (m+1)×(n+1) ints.
    /// </summary>
    public int CalculateDistance(string source, string target)
    {
        if (string.IsNullOrEmpty(source))
            return string.IsNullOrEmpty(target) ? 0 : target.Length;

        if (string.IsNullOrEmpty(target))
            return source.Length;

        int sourceLength = source.Length;
        int targetLength = target.Length;
        var distance = new int[sourceLength + 1, targetLength + 1];

        // Border cells: turning a prefix into the empty string, or the reverse, costs its length.
        for (int i = 0; i <= sourceLength; distance[i, 0] = i++) { }
        for (int j = 0; j <= targetLength; distance[0, j] = j++) { }

        for (int i = 1; i <= sourceLength; i++)
        {
            for (int j = 1; j <= targetLength; j++)
            {
                int cost = (target[j - 1] == source[i - 1]) ? 0 : 1;
                // Takes the cheapest of a deletion, an insertion, or a match or substitution from
                // the diagonal cell.
                distance[i, j] = Math.Min(
                    Math.Min(distance[i - 1, j] + 1, distance[i, j - 1] + 1),
                    distance[i - 1, j - 1] + cost);
            }
        }

        return distance[sourceLength, targetLength];
    }

    /// <summary>
    /// FormD splits accented letters into a base letter plus a combining mark, and dropping
    /// NonSpacingMark characters removes the accents. For example, "Género " becomes "genero".
    /// ToLower follows the current culture.
    /// </summary>
    private string Normalize(string text)
    {
        if (string.IsNullOrWhiteSpace(text)) return "";
        
        // Remove accents and convert to lowercase
        var normalizedString = text.Normalize(System.Text.NormalizationForm.FormD);

        return new string(normalizedString.Where(c => char.GetUnicodeCategory(c) != System.Globalization.UnicodeCategory.NonSpacingMark).ToArray())
            .ToLower()
            .Trim();
    }
}
