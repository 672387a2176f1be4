/*
 * Tracks the trial and premium state of this installation using a licensing web API and a locally
 * stored copy of its answers. InitializeAsync must run first. It creates or loads the device id,
 * rebuilds the state offline from SecureStorage with checks for a rolled-back clock and for 7 days
 * without a sync, then refreshes price and status online. SyncStatusAsync is the only method that
 * saves the premium flag, expiry and sync time, and activation and recovery call it after a
 * successful request. Changes are announced through OnStatusChanged, and problems are logged and
 * shown through LastSyncError instead of being thrown.
 */
using System.Net.Http.Json;
using Microsoft.Maui.Storage;
using System.Text.Json.Serialization;
using Microsoft.Extensions.Logging;

namespace RepertoirePro.Application.Services;

public interface ILicensingService
{
    string DeviceId { get; }
    string ProductId { get; }
    string AppVersion { get; }
    bool IsPremium { get; }
    bool IsTrialExpired { get; }
    decimal PriceUSD { get; }
    int DaysRemaining { get; }
    string LastSyncError { get; }
    UpdateInfo? AvailableUpdate { get; }
    
    event Action? OnStatusChanged;
    
    Task InitializeAsync();
    Task FetchConfigAsync();
    Task SyncStatusAsync();
    Task<bool> RecoverPremiumAsync(string referenceNumber);
    Task<bool> ActivateLicenseAsync(string referenceNumber);
    Task<UpdateInfo?> CheckForUpdatesAsync();
    Task OpenFeedbackPageAsync();
    Task OpenUpdateDownloadUrlAsync(string url);
    void Purchase();
}

/// <summary>
/// Version-check reply; the attributes bind the API's camelCase JSON names.
/// </summary>
public class UpdateInfo
{
    [JsonPropertyName("success")] public bool Success { get; set; }
    [JsonPropertyName("isUpdateAvailable")] public bool IsUpdateAvailable { get; set; }
    [JsonPropertyName("productName")] public string ProductName { get; set; } = string.Empty;
    [JsonPropertyName("latestVersion")] public string LatestVersion { get; set; } = string.Empty;
    [JsonPropertyName("lastUpdate")] public string LastUpdate { get; set; } = string.Empty;
    [JsonPropertyName("downloadUrl")] public string DownloadUrl { get; set; } = string.Empty;
    [JsonPropertyName("changelog")] public string Changelog { get; set; } = string.Empty;
    [JsonPropertyName("description")] public string Description { get; set; } = string.Empty;
}

public class LicensingService : ILicensingService
{
    /// <summary>
    /// The device id and price go to Preferences and the other keys to SecureStorage. Stored dates
    /// are UTC round-trip ("o") strings.
    /// </summary>
    private const string DeviceIdKey = "rp_device_id";
    private const string PriceKey = "rp_price";
    private const string IsPremiumKey = "rp_is_premium_secure";
    private const string ExpirationDateKey = "rp_trial_expiration_date";
    private const string LastSeenDateKey = "rp_last_seen_date";
    private const string LastSyncDateKey = "rp_last_sync_date";
    
    public string ProductId => "RepertoirePro";
    /// <summary>
    /// ToString(3) yields major.minor.build, the form compared against LatestVersion in
    /// CheckForUpdatesAsync.
    /// </summary>
    public string AppVersion => Microsoft.Maui.ApplicationModel.AppInfo.Current.Version.ToString(3);
    /// <summary>
    /// Used until the cached price or FetchConfigAsync replaces it.
    /// </summary>
    public decimal PriceUSD { get; private set; } = 19.99m;
    public string DeviceId { get; private set; } = string.Empty;
    public UpdateInfo? AvailableUpdate { get; private set; }
    public int DaysRemaining { get; private set; }
    public string LastSyncError { get; private set; } = string.Empty;
    public bool IsTrialExpired { get; private set; }
    public bool IsPremium { get; private set; }

    public event Action? OnStatusChanged;

    private readonly HttpClient _httpClient;
    private readonly ILogger<LicensingService> _logger;

    public LicensingService(ILogger<LicensingService> logger)
    {
        _logger = logger;
        var baseUrl = "https://licensing.example/";
        // One client lives as long as the service, and every API path below is relative to this
        // base address.
        _httpClient = new HttpClient { BaseAddress = new Uri(baseUrl) };
    }

    public async Task InitializeAsync()
    {
        try 
        {
            DeviceId = GetMachineId();
            // The price is cached as a double because Preferences stores doubles, so it is
            // converted back to decimal here.
            PriceUSD = (decimal)Preferences.Get(PriceKey, 19.99);

            // 1. Anti-Time Travel detection
            var nowStr = DateTime.UtcNow.ToString("o");
            var lastSeenStr = await SecureStorage.GetAsync(LastSeenDateKey);
            bool timeTravelDetected = false;
            
            // RoundtripKind keeps the UTC kind from the "o" string, so the comparison with UtcNow
            // is direct. A missing or unparsable value skips the check.
            if (!string.IsNullOrEmpty(lastSeenStr) && DateTime.TryParse(lastSeenStr, null, System.Globalization.DateTimeStyles.RoundtripKind, out var lastSeen))
            {
                // If time moved back by more than 5 minutes, flag tampering
                if (DateTime.UtcNow < lastSeen.AddMinutes(-5))
                {
                    timeTravelDetected = true;
                    _logger.LogWarning("Time travel detected! Clock was moved back.");
                }
            }
            // Saved on every start, tampering or not, so the next launch compares against this
            // moment.
            await SecureStorage.SetAsync(LastSeenDateKey, nowStr);

            // 2. Load local premium and expiration state
            var premiumStr = await SecureStorage.GetAsync(IsPremiumKey);
            // Any stored value other than "true", including none at all, counts as not premium.
            IsPremium = premiumStr == "true";

            if (!IsPremium)
            {
                var expDateStr = await SecureStorage.GetAsync(ExpirationDateKey);
                var lastSyncStr = await SecureStorage.GetAsync(LastSyncDateKey);
                
                // Clock tampering overrides whatever expiry is stored.
                if (timeTravelDetected)
                {
                    IsTrialExpired = true;
                    DaysRemaining = 0;
                    LastSyncError = "Error de seguridad: Manipulación del reloj del sistema detectada.";
                }
                else if (string.IsNullOrEmpty(expDateStr))
                {
                    // Never connected in SecureStorage: Expire trial
                    IsTrialExpired = true;
                    DaysRemaining = 0;
                    LastSyncError = "Para iniciar su periodo de prueba, necesita conectarse a internet por primera vez.";
                }
                else
                {
                    // Calculate offline days remaining
                    if (DateTime.TryParse(expDateStr, null, System.Globalization.DateTimeStyles.RoundtripKind, out var expDate))
                    {
                        var remainingTimespan = expDate - DateTime.UtcNow;
                        // TimeSpan.Days truncates, so 2 days 20 hours shows 2. Expiry uses total
                        // seconds, so the final partial day stays usable while showing 0.
                        DaysRemaining = remainingTimespan.Days > 0 ? remainingTimespan.Days : 0;
                        IsTrialExpired = remainingTimespan.TotalSeconds <= 0;

                        // Check offline connection limit (7 days max offline sync)
                        if (!IsTrialExpired && !string.IsNullOrEmpty(lastSyncStr))
                        {
                            if (DateTime.TryParse(lastSyncStr, null, System.Globalization.DateTimeStyles.RoundtripKind, out var lastSync))
                            {
                                var offlineTimespan = DateTime.UtcNow - lastSync;
                                if (offlineTimespan.TotalDays >= 7)
                                {
                                    IsTrialExpired = true;
                                    DaysRemaining = 0;
                                    LastSyncError = "Requisito de seguridad: Conéctese a internet (Han pasado 7 días sin conexión).";
                                }
                            }
                        }
                    }
                    else 
                    {
                        // An unparsable stored expiry is treated as expired.
                        IsTrialExpired = true;
                        DaysRemaining = 0;
                    }
                }
            }
            else 
            {
                IsTrialExpired = false;
            }

            // 3. Attempt background refresh from API
            await FetchConfigAsync();
            await SyncStatusAsync();
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, "Error initializing LicensingService");
        }
    }

    private string GetMachineId()
    {
        var saved = Preferences.Get(DeviceIdKey, string.Empty);
        if (string.IsNullOrEmpty(saved))
        {
            saved = Guid.NewGuid().ToString();
            Preferences.Set(DeviceIdKey, saved);
        }
        return saved;
    }

    public async Task FetchConfigAsync()
    {
        try
        {
            // Any failure, missing product or non-positive price leaves the current price. Only a
            // positive price replaces it and is cached.
            var response = await _httpClient.GetAsync("api/config");
            if (response.IsSuccessStatusCode)
            {
                var data = await response.Content.ReadFromJsonAsync<ConfigResponse>();
                if (data?.Products != null)
                {
                    var product = data.Products.FirstOrDefault(p => p.ProductId == ProductId);
                    if (product != null && product.priceUSD > 0)
                    {
                        PriceUSD = product.priceUSD;
                        Preferences.Set(PriceKey, (double)PriceUSD);
                    }
                }
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning("Failed to fetch config, using cached price: " + ex.Message);
        }
    }

    public async Task SyncStatusAsync()
    {
        // Mantener el mensaje de advertencia de seguridad si la aplicación detectó manipulación del reloj o falta de internet inicial
        bool hasSecurityBlock = LastSyncError != null && (
            LastSyncError.Contains("Manipulación") || 
            LastSyncError.Contains("conectarse a internet por primera vez") ||
            LastSyncError.Contains("Han pasado 7 días"));

        if (!hasSecurityBlock)
        {
            // Errors left by an earlier sync are cleared before retrying; security messages
            // survive unless this sync succeeds.
            LastSyncError = string.Empty;
        }

        try
        {
            // The device is identified by DeviceId and the product by ProductId in the query
            // string.
            var response = await _httpClient.GetAsync($"api/status?deviceId={DeviceId}&productId={ProductId}");
            
            if (response.IsSuccessStatusCode)
            {
                var data = await response.Content.ReadFromJsonAsync<SyncResponse>();
                if (data != null)
                {
                    IsPremium = data.IsPremium;
                    DaysRemaining = data.DaysRemaining;
                    // The server's day count decides expiry: not premium with 0 or fewer days left
                    // means expired.
                    IsTrialExpired = !IsPremium && DaysRemaining <= 0;

                    // A "Lifetime" licence type forces premium even if isPremium came back false.
                    if (data.LicenseType == "Lifetime")
                    {
                        IsPremium = true;
                        IsTrialExpired = false;
                    }

                    // Persist locally
                    await SecureStorage.SetAsync(IsPremiumKey, IsPremium ? "true" : "false");
                    // The expiry is stored as now plus the server's days, which InitializeAsync
                    // uses offline on the next launch. For premium devices the previously stored
                    // expiry is left as it was.
                    if (!IsPremium)
                    {
                        var newExpDate = DateTime.UtcNow.AddDays(DaysRemaining);
                        await SecureStorage.SetAsync(ExpirationDateKey, newExpDate.ToString("o"));
                    }
                    // Restarts the 7-day offline window checked in InitializeAsync.
                    await SecureStorage.SetAsync(LastSyncDateKey, DateTime.UtcNow.ToString("o"));
                    
                    // Limpiar error de conexión/servidor solo si el sync fue exitoso
                    LastSyncError = string.Empty;

                    // Raised only after a parsed successful reply; HTTP errors and exceptions just
                    // set LastSyncError and log.
                    OnStatusChanged?.Invoke();
                }
            }
            else
            {
                if (!hasSecurityBlock)
                {
                    LastSyncError = $"Server error: {response.StatusCode}";
                }
                _logger.LogWarning($"Server returned {response.StatusCode} during sync.");
            }
        }
        catch (Exception ex)
        {
            if (!hasSecurityBlock)
            {
                LastSyncError = "Sin conexión con el servidor de licencias.";
            }
            _logger.LogWarning("Offline or server error during sync: " + ex.Message);
        }
    }

    public async Task<bool> RecoverPremiumAsync(string referenceNumber)
    {
        try 
        {
            // PostAsJsonAsync uses web JSON defaults, so this is sent as deviceId, productId and
            // referenceNumber.
            var req = new { DeviceId, ProductId, ReferenceNumber = referenceNumber };
            var response = await _httpClient.PostAsJsonAsync($"api/license/recover", req);
            if (response.IsSuccessStatusCode)
            {
                // Returns true once the POST succeeds, even if the following sync fails.
                await SyncStatusAsync(); // Refresh status after success
                return true;
            }
        }
        catch (Exception ex) { _logger.LogError(ex, "Error recovering license"); }
        return false;
    }
    
    public async Task<bool> ActivateLicenseAsync(string referenceNumber)
    {
        try 
        {
            var req = new { DeviceId, ProductId, ReferenceNumber = referenceNumber };
            var response = await _httpClient.PostAsJsonAsync($"api/license/activate", req);
            if (response.IsSuccessStatusCode)
            {
                // Same flow as recovery: a successful POST is followed by a sync so the stored
                // state matches the server.
                await SyncStatusAsync();
                return true;
            }
        }
        catch (Exception ex) { _logger.LogError(ex, "Error activating license"); }
        return false;
    }

    public async Task<UpdateInfo?> CheckForUpdatesAsync()
    {
        try
        {
            var response = await _httpClient.GetAsync($"api/version-check/{ProductId}");
            if (response.IsSuccessStatusCode)
            {
                var update = await response.Content.ReadFromJsonAsync<UpdateInfo>();
                // AvailableUpdate is set only when the server reports an update and its version
                // parses and is newer, for example 1.3.0 against 1.2.5. The reply is returned
                // either way, so callers get it even when nothing newer exists.
                if (update != null && update.IsUpdateAvailable && Version.TryParse(update.LatestVersion, out var ultima) && ultima > Version.Parse(AppVersion))
                {
                    AvailableUpdate = update;
                    OnStatusChanged?.Invoke();
                }
                return update;
            }
        }
        catch (Exception ex)
        {
            _logger.LogWarning("Error checking for updates: " + ex.Message);
        }
        return null;
    }
    
    public async Task OpenFeedbackPageAsync()
    {
        var baseUrl = "https://licensing.example/"; 
        // The rating page receives the device and product ids so the server can link the rating to
        // this installation.
        var url = $"{baseUrl}calificar/{ProductId}?DeviceId={DeviceId}&ProductId={ProductId}";
        await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri(url));
    }

    public async Task OpenUpdateDownloadUrlAsync(string url)
    {
        if (string.IsNullOrEmpty(url)) return;
        
        Uri uri;
        // Absolute URLs open as given, while relative ones are resolved against the licensing API
        // base address.
        if (Uri.IsWellFormedUriString(url, UriKind.Absolute))
        {
            uri = new Uri(url);
        }
        else
        {
            uri = new Uri(_httpClient.BaseAddress!, url);
        }
        
        await Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(uri);
    }

    public void Purchase()
    {
        var baseUrl = "https://licensing.example/";
        var url = $"{baseUrl}Pagos?DeviceId={DeviceId}&ProductId={ProductId}&PlanId=lifetime_plan";
        // Opens the lifetime-plan payment page in the system browser. The launch is not awaited,
        // so Purchase returns at once; the new state arrives through a later sync or activation.
        Microsoft.Maui.ApplicationModel.Launcher.Default.OpenAsync(new Uri(url));
    }

    /// <summary>
    /// Status reply from api/status, bound through explicit camelCase names.
    /// </summary>
    private class SyncResponse 
    {
        [JsonPropertyName("isPremium")] public bool IsPremium { get; set; }
        [JsonPropertyName("hasRated")] public bool HasRated { get; set; }
        [JsonPropertyName("daysRemaining")] public int DaysRemaining { get; set; }
        [JsonPropertyName("licenseType")] public string LicenseType { get; set; } = string.Empty;
    }

    /// <summary>
    /// These have no name attributes; ReadFromJsonAsync uses case-insensitive web defaults, so
    /// "products" and "priceUSD" still bind.
    /// </summary>
    private class ConfigResponse { public List<ProductDto> Products { get; set; } = new(); }
    private class ProductDto { public string ProductId { get; set; } = string.Empty; public decimal priceUSD { get; set; } public string MonetizationType { get; set; } = string.Empty; }
}
