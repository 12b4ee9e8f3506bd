// Ayudante de las pruebas: el stand-in de la API en un puerto libre con datos propios, y la escena armada
// con el mismo código del arranque (Escena.Armar).
using System.Net;
using System.Net.Sockets;
using ApiStandIn;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public sealed class Tienda : IDisposable
{
    private readonly Servidor api;
    public readonly Escena Escena;
    public readonly string Carpeta = Directory.CreateTempSubdirectory("tpv").FullName;
    public readonly List<string> Modales = new();
    public readonly List<(LogType tipo, string mensaje)> Registros = new();

    public Tienda()
    {
        System.Globalization.CultureInfo.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
        var escucha = new TcpListener(IPAddress.Loopback, 0);
        escucha.Start();
        int puerto = ((IPEndPoint)escucha.LocalEndpoint).Port;
        escucha.Stop();
        api = new Servidor(Path.Combine(AppContext.BaseDirectory, "datos.json"));
        api.Iniciar($"http://127.0.0.1:{puerto}/");
        Debug.Salida = (tipo, m) => Registros.Add((tipo, m));
        Escena = Escena.Armar(new Configuracion
        {
            Api = $"http://127.0.0.1:{puerto}/", Sucursal = 1, NombreSucursal = "Local Uno", Caja = 1,
            IdCajero = 1, NombreCajero = "Cajera Test", CarpetaDatos = Carpeta
        });
        Escena.Evento<GameEventStringSO>("Modal").OnEventRaised += Modales.Add;
    }

    public T Get<T>() where T : Component => Escena.Get<T>();
    public DataManager Datos => Get<DataManager>();

    public T Abrir<T>() where T : Component
    {
        var pantalla = Get<T>();
        pantalla.gameObject.SetActive(true);
        Correr();
        return pantalla;
    }

    public static void Correr() => Motor.CorrerHastaInactivo();

    /// <summary>Llama como un botón o una respuesta y corre los cuadros hasta que la API contestó.</summary>
    public static void Hacer(Action accion)
    {
        accion();
        Correr();
    }

    public static object Campo(object c, string nombre) => Escena.ValorCampo(c, nombre);

    public static string Texto(object c, string campo) => Campo(c, campo) switch
    {
        TMP_Text t => t.text,
        TMP_InputField i => i.text,
        global::Campo propio => propio.GetInput(),
        var otro => throw new ArgumentException($"{campo}: {otro}")
    };

    public static void Escribir(object c, string campo, string texto)
    {
        var input = Campo(c, campo) switch
        {
            TMP_InputField i => i,
            var propio => (TMP_InputField)Escena.ValorCampo(propio, propio is DatePicker ? "fecha_Input" : "input")
        };
        input.text = texto;
        Correr();
    }

    public static bool Activo(object c, string boton) => ((Button)Campo(c, boton)).interactable;
    public static bool Visible(object c, string objeto) => ((GameObject)Campo(c, objeto)).activeSelf;

    public static void FijarPorPagina(Component pantalla, int n) =>
        pantalla.GetType().GetField("elementosPorPagina", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic).SetValue(pantalla, n);

    /// <summary>Las filas que muestra la lista de una pantalla (sin el encabezado).</summary>
    public static List<T> Filas<T>(Component pantalla) where T : Component => Consola.Filas(pantalla).Cast<T>().ToList();

    public void Dispose()
    {
        Motor.Reiniciar();
        api.Dispose();
        Directory.Delete(Carpeta, true);
    }
}
