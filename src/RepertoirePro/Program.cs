/*
 * Runs the app as a Blazor server site: registers the shared services, migrates the database and
 * loads language and licence state before serving requests.
 */
using RepertoirePro;
using RepertoirePro.Components;

var builder = WebApplication.CreateBuilder(args);
builder.Services.AddRazorComponents().AddInteractiveServerComponents();
builder.Services.RegistrarServicios();

var app = builder.Build();
await MauiProgram.IniciarAsync(app.Services);

app.UseAntiforgery();
app.MapStaticAssets();
app.MapGet("/", () => Results.Redirect("/temas"));
app.MapRazorComponents<App>().AddInteractiveServerRenderMode();
app.Run();
