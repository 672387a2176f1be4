// Sustituto de MAUI para el host web: selector de archivos del navegador para FilePicker.PickAsync.
let elegido = null;

export function elegirArchivo(accept) {
    return new Promise(resolver => {
        const input = document.createElement('input');
        input.type = 'file';
        input.accept = accept;
        input.addEventListener('change', () => {
            elegido = input.files[0] ?? null;
            resolver(elegido ? elegido.name : null);
        });
        input.addEventListener('cancel', () => resolver(null));
        input.click();
    });
}

export async function leerArchivo() {
    return new Uint8Array(await elegido.arrayBuffer());
}
