/*
 * Backs up, restores or clears the database, each returning a status string.
 */
namespace RepertoirePro.Application.Services;

public interface IDatabaseMaintenanceService
{
    Task<string> BackupDatabaseAsync(string backupPath);

    Task<string> RestoreDatabaseAsync(string backupPath);

    Task<string> ClearDatabaseAsync();
}
