// Stand-in de UnityEngine.Networking (no es Unity): UnityWebRequest envía HTTP de verdad con HttpClient;
// la corrutina que hace yield de SendWebRequest() sigue cuando la respuesta llegó.
using System;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;

namespace UnityEngine.Networking
{
    public class UploadHandler { internal byte[] datos; }
    public sealed class UploadHandlerRaw : UploadHandler { public UploadHandlerRaw(byte[] data) { datos = data; } }

    public class DownloadHandler
    {
        internal byte[] datos = Array.Empty<byte>();
        public string text => Encoding.UTF8.GetString(datos);
    }

    public sealed class DownloadHandlerBuffer : DownloadHandler { }

    public sealed class UnityWebRequestAsyncOperation : AsyncOperation
    {
        internal Task tarea;
        public override bool isDone => tarea.IsCompleted;
    }

    public class UnityWebRequest : IDisposable
    {
        /// <summary>
        /// Every request has a fixed 20-second timeout, unlike Unity, where a UnityWebRequest has
        /// no timeout by default.
        /// </summary>
        private static readonly HttpClient cliente = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        private readonly HttpRequestMessage mensaje;
        private string tipoContenido;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;

        public UnityWebRequest(string url, string method)
        {
            mensaje = new HttpRequestMessage(new HttpMethod(method), url);
        }

        public void SetRequestHeader(string nombre, string valor)
        {
            if (nombre.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) tipoContenido = valor;
            else mensaje.Headers.TryAddWithoutValidation(nombre, valor);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (uploadHandler != null)
            {
                mensaje.Content = new ByteArrayContent(uploadHandler.datos);
                if (tipoContenido != null) mensaje.Content.Headers.TryAddWithoutValidation("Content-Type", tipoContenido);
            }
            return new UnityWebRequestAsyncOperation { tarea = Enviar() };
        }

        private async Task Enviar()
        {
            // Si no hay respuesta (servidor caído), downloadHandler.text queda vacío, como en Unity.
            try
            {
                // A failed connection gives no result or error to read, only an empty body, unlike
                // Unity's UnityWebRequest, which reports the failure.
                using var respuesta = await cliente.SendAsync(mensaje).ConfigureAwait(false);
                var cuerpo = await respuesta.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (downloadHandler != null) downloadHandler.datos = cuerpo;
            }
            catch (HttpRequestException) { }
            catch (TaskCanceledException) { }
        }

        public void Dispose() => mensaje.Dispose();
    }
}
