/*
 * Backs up, restores and empties the app's SQLite database. SQL goes through the injected EF Core
 * context, and the database file itself is handled with plain file copies in the MAUI app data
 * folder. Each operation catches every exception and reports its outcome as a string instead of
 * throwing. That string is either "SUCCESS" or a message starting with "ERROR: ", so callers must
 * check for that prefix rather than rely on exceptions.
 */
using System.IO;
using Microsoft.EntityFrameworkCore;
using RepertoirePro.Domain.Interfaces;
using RepertoirePro.Infrastructure.Data;
using Microsoft.Maui.Storage;

namespace RepertoirePro.Application.Services;

public class DatabaseMaintenanceService : IDatabaseMaintenanceService
{
    private readonly MusicListDbContext _context;
    /// <summary>
    /// Fixed when the service is created. Backup reads this one path, and restore overwrites it and
    /// deletes its "-wal" and "-shm" companions beside it.
    /// </summary>
    private readonly string _dbPath = Path.Combine(FileSystem.AppDataDirectory, "RepertoirePro.db");

    public DatabaseMaintenanceService(MusicListDbContext context)
    {
        _context = context;
    }

    public async Task<string> BackupDatabaseAsync(string backupPath)
    {
        try
        {
            // Asegurar que el directorio de destino existe
            var dir = Path.GetDirectoryName(backupPath);
            // An empty directory name means backupPath is a bare file name, so there is nothing to
            // create and the copy lands relative to the current directory.
            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }

            if (File.Exists(_dbPath))
            {
                // A full WAL checkpoint first writes the pending pages from the -wal file into the
                // main file. Only the main file is copied, so without this the backup could miss
                // recent changes.
                await _context.Database.ExecuteSqlRawAsync("PRAGMA wal_checkpoint(FULL);");
                
                // Copia la base de datos al destino especificado
                File.Copy(_dbPath, backupPath, true);
                // File.Copy with overwrite true replaces any earlier backup already sitting at
                // backupPath.
                return "SUCCESS";
            }
            
            return "ERROR: Archivo de base de datos no encontrado.";
        }
        catch (Exception ex)
        {
            return $"ERROR: {ex.Message}";
        }
    }

    public async Task<string> RestoreDatabaseAsync(string backupPath)
    {
        try
        {
            if (!File.Exists(backupPath))
                return "ERROR: El archivo de respaldo no existe.";

            // 1. Forzar el cierre de la conexión y liberar el bloqueo del archivo
            await _context.Database.CloseConnectionAsync();
            Microsoft.Data.Sqlite.SqliteConnection.ClearAllPools();
            GC.Collect();
            GC.WaitForPendingFinalizers();

            // 2. Eliminar archivos de caché WAL si existen
            var walFile = _dbPath + "-wal";
            var shmFile = _dbPath + "-shm";
            // Leftover -wal and -shm files belong to the database being replaced and could
            // otherwise be applied to the restored file when it is next opened.
            if (File.Exists(walFile)) File.Delete(walFile);
            if (File.Exists(shmFile)) File.Delete(shmFile);

            // 3. Sobrescribir la base de datos con el respaldo
            File.Copy(backupPath, _dbPath, true);

            return "SUCCESS";
        }
        catch (Exception ex)
        {
            return $"ERROR: {ex.Message}";
        }
    }

    public async Task<string> ClearDatabaseAsync()
    {
        try
        {
            var sql = @"
                DELETE FROM Temas;
                DELETE FROM Banda_interprete;
                DELETE FROM Generos;
                DELETE FROM Idiomas;
                DELETE FROM Locales;
                DELETE FROM Proyecto;
                DELETE FROM Config_Banda;
                DELETE FROM Tema_Proyecto;
                DELETE FROM Tema_Local;
                DELETE FROM Tema_Config_Banda;
                
                -- Resetear los IDs autoincrementales en SQLite
                DELETE FROM sqlite_sequence WHERE name IN ('Temas', 'Banda_interprete', 'Generos', 'Idiomas', 'Locales', 'Proyecto', 'Config_Banda');
            ";

            // All statements run in one call. Removing the sqlite_sequence rows makes new rows in
            // the seven listed tables start numbering again from 1, while the three Tema_* link
            // tables are emptied but not listed there.
            await _context.Database.ExecuteSqlRawAsync(sql);
            return "SUCCESS";
        }
        catch (Exception ex)
        {
            return $"ERROR: {ex.Message}";
        }
    }
}
