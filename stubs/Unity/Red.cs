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
        private static readonly HttpClient cliente = new HttpClient { Timeout = TimeSpan.FromSeconds(20) };
        private readonly HttpRequestMessage mensaje;
        public UploadHandler uploadHandler;
        public DownloadHandler downloadHandler;
        public string url { get; }
        public string method { get; }
        public string error { get; private set; }
        public long responseCode { get; private set; }

        public UnityWebRequest(string url, string method)
        {
            this.url = url;
            this.method = method;
            mensaje = new HttpRequestMessage(new HttpMethod(method), url);
        }

        public void SetRequestHeader(string nombre, string valor)
        {
            if (!nombre.Equals("Content-Type", StringComparison.OrdinalIgnoreCase)) mensaje.Headers.TryAddWithoutValidation(nombre, valor);
        }

        public UnityWebRequestAsyncOperation SendWebRequest()
        {
            if (uploadHandler != null)
                mensaje.Content = new ByteArrayContent(uploadHandler.datos) { Headers = { { "Content-Type", "application/json" } } };
            return new UnityWebRequestAsyncOperation { tarea = Enviar() };
        }

        private async Task Enviar()
        {
            try
            {
                using var respuesta = await cliente.SendAsync(mensaje).ConfigureAwait(false);
                responseCode = (long)respuesta.StatusCode;
                var cuerpo = await respuesta.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
                if (downloadHandler != null) downloadHandler.datos = cuerpo;
                if (!respuesta.IsSuccessStatusCode) error = "HTTP/1.1 " + responseCode;
            }
            catch (Exception e)
            {
                error = e.Message;
            }
        }

        public void Dispose() => mensaje.Dispose();
    }
}
