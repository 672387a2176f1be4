// Sustituto de Microsoft.Maui.Controls y Microsoft.Maui.Dispatching para el host web: no es parte de .NET MAUI.
// Una ventana con una página; los diálogos son confirm() y alert() del navegador; Quit termina el proceso.
using Microsoft.JSInterop;
using Microsoft.Maui.Dispatching;

namespace Microsoft.Maui.Controls
{
    public class Application
    {
        public Application()
        {
            Current = this;
        }

        public static Application? Current { get; private set; }

        public IReadOnlyList<Window> Windows { get; } = [new Window()];

        public void Quit() => Environment.Exit(0);
    }

    public class Window
    {
        public Page Page { get; } = new();
    }

    public class Page
    {
        public IDispatcher Dispatcher { get; } = new Despachador();

        public Task<bool> DisplayAlertAsync(string title, string message, string accept, string cancel) =>
            Navegador.JS.InvokeAsync<bool>("confirm", $"{title}\n\n{message}").AsTask();

        public Task DisplayAlertAsync(string title, string message, string cancel) =>
            Navegador.JS.InvokeVoidAsync("alert", $"{title}\n\n{message}").AsTask();
    }

    // Ejecuta la llamada tal cual: Blazor ya la hace en el contexto de la página
    internal class Despachador : IDispatcher
    {
        public Task<T> DispatchAsync<T>(Func<Task<T>> funcion) => funcion();

        public Task DispatchAsync(Func<Task> funcion) => funcion();
    }
}

namespace Microsoft.Maui.Dispatching
{
    public interface IDispatcher
    {
        Task<T> DispatchAsync<T>(Func<Task<T>> funcion);

        Task DispatchAsync(Func<Task> funcion);
    }
}
